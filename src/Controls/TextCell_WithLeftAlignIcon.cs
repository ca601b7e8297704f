/*
 * Declares a TextCell subclass that adds only a plain ImageFileName string property.
 */
using System;

using Xamarin.Forms;

namespace BrameBex.Controls
{
    public class TextCell_WithLeftAlignIcon : TextCell
    {
        public TextCell_WithLeftAlignIcon()
        {
        }

        public String ImageFileName { get; set; }
    }
}
