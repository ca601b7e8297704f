/*
 * Declares a WebView subclass with only an empty constructor and no members.
 */
using Xamarin.Forms;

namespace BrameBex.Controls
{
    public class CustomWebView : WebView
    {
        public CustomWebView()
        {
        }
    }
}
