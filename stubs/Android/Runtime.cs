// Stands in for Mono.Android's Android.Runtime: handle ownership, JavaCast and the resource id
// manager the generated Resource class calls.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    public interface IJavaObject : IDisposable
    {
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            if (instance == null)
                return null;
            return instance as TResult ?? throw new InvalidCastException($"{instance.GetType()} is not {typeof(TResult)}");
        }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// The resource ids of the app are the ones its Resource class was generated with: there is
        /// no library whose ids would have to be moved.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
