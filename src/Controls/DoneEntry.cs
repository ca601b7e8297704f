/*
 * Declares an EntryCell subclass with an empty constructor and no members.
 */
using Xamarin.Forms;

namespace BrameBex.Controls
{
    public class DoneEntry : EntryCell
    {
        public DoneEntry() {}
    }
}
