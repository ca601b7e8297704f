/*
 * Declares a WebView subclass whose only addition is a plain OverrideColor string property.
 */
using Xamarin.Forms;

namespace BrameBex.Controls
{
    public class QAWebView : WebView
    {
        public string OverrideColor { get; set; }

        public QAWebView()
        {
        }
    }
}
