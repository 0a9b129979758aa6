/*
 * Supplies Android's packaged asset folder as the base URL for local content.
 */
using MileageBook.Approval.Forms.UI;

namespace MileageBook.Approval.Android.Renderer
{
    public class BaseUrl_Android : IBaseUrl
    {
        public string Get()
        {
            return "file:///android_asset/";
        }
    }
}
