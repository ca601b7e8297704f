/*
 * Declares a Button subclass with only an empty constructor and no members.
 */
using Xamarin.Forms;

namespace BrameBex.Controls
{
    public class CustomButton : Button
    {
        public CustomButton()
        {
        }
    }
}
