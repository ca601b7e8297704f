/*
 * Declares a ContentPage subclass that adds nothing beyond an empty constructor.
 */
using Xamarin.Forms;

namespace BrameBex.Controls
{
    public class ContentPage_WithLeftToolBarItem : ContentPage
    {
        public ContentPage_WithLeftToolBarItem()
        {
        }
    }
}
