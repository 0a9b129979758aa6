/*
 * Renders MBEditor by copying its text color, background color and font size onto the native text
 * field. For an enabled editor that names a BackgroundResource, the background color is then
 * replaced by that drawable. All of this runs only when an element attaches.
 */
using System;
using Android.Content;
using MileageBook.Approval.Android.Renderer;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using MileageBook.Approval.Forms.Controls;

[assembly: ExportRenderer(typeof(MBEditor), typeof(MBEditorRenderer))]
namespace MileageBook.Approval.Android.Renderer
{
    public class MBEditorRenderer : EditorRenderer
    {

        public MBEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                var editor = (MBEditor)e.NewElement;
                var editText = this.Control;
                editText.SetTextColor(editor.TextColor.ToAndroid());
                editText.SetBackgroundColor(editor.BackgroundColor.ToAndroid());
                // The size is given in raw pixels, so a FontSize of 16 draws 16 physical pixels
                // rather than scaled units.
                editText.SetTextSize(global::Android.Util.ComplexUnitType.Px, (float)editor.Font.FontSize);

                if (editor.BackgroundResource != null && editor.IsEnabled == true)
                {
                    // See https://forums.xamarin.com/discussion/159924/how-to-have-background-colour-and-background-image-in-custom-renderer
                    String packageName = Context.PackageName;
                    int id = Resources.GetIdentifier(editor.BackgroundResource, "drawable", packageName);
                    // When no drawable has that name the lookup returns 0, and the background
                    // color set above stays in place.
                    if (id > 0)
                        editText.SetBackgroundResource(id);
                }
            }
        }
    }
}
