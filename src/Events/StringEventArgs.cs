/*
 * Immutable event arguments carrying one string value set at construction.
 */
using System;
namespace BrameBex.Events
{
	public class StringEventArgs : EventArgs
	{
		public string Value { get; }

		public StringEventArgs(string text)
		{
			Value = text;
		}
	}
}
