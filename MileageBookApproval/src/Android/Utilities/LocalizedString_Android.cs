using System;
using Android.Content;
using MileageBook.Approval.Forms.Utilities;
using Plugin.CurrentActivity;

namespace MileageBook.Approval.Android.Utilities
{
    public class LocalizedString_Android : ILocalizedString
    {
        /// <summary>
        /// does this value exist in the android resource file
        /// </summary>
        public string GetString(string resid)
        {
            // if we have a context with resources. we need to know the package name of the app
            if (CrossCurrentActivity.Current.AppContext != null)
            {
                var packageName =  CrossCurrentActivity.Current.AppContext.PackageName;

                // See if we have a resource with the name matching the key

                int resId = CrossCurrentActivity.Current.AppContext.Resources.GetIdentifier(resid, "string", packageName);

                // If that resource exists use that other wise return the key since we want to display something
                if (resId > 0)
                {
                    return CrossCurrentActivity.Current.AppContext.GetString(resId);
                }
            }
			if (global::Android.App.Application.Context != null)
			{
				var packageName = global::Android.App.Application.Context.PackageName;

				// See if we have a resource with the name matching the key

				int resId = global::Android.App.Application.Context.Resources.GetIdentifier(resid, "string", packageName);

				// If that resource exists use that other wise return the key since we want to display something
				if (resId > 0)
				{
					return global::Android.App.Application.Context.GetString(resId);
				}
			}

            // With no matching resource the key is shown as it is, so callers always get some text
            // back.
            return resid;
        }

    }
}
