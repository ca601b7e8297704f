/*
 * Declares a Picker subclass with only an empty constructor and no members.
 */
using Xamarin.Forms;

namespace BrameBex.Controls
{
    public class CustomPicker : Picker
    {
        public CustomPicker()
        {
        }
    }
}
