/*
 * Declares an Entry subclass with only an empty constructor and no members.
 */
using Xamarin.Forms;

namespace BrameBex.Controls
{
    public class WhitePlaceHolderEntry : Entry
    {
        public WhitePlaceHolderEntry()
        {
        }
    }
}
