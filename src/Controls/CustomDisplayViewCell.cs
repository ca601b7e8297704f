/*
 * Declares a ViewCell subclass with only an empty constructor and no members.
 */
using Xamarin.Forms;

namespace BrameBex.Controls
{
    public class CustomDisplayViewCell : ViewCell
    {
        public CustomDisplayViewCell()
        {
        }
    }
}
