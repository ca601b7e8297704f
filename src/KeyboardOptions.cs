/*
 * Bit values to combine: CapitalizeSentence 1, SpellCheck 2, Suggestions 4; All sets every bit.
 */
namespace BrameBex
{
	public enum KeyboardOptions
	{
		None = 0,
		SpellCheck =  1 << 1,
		CapitalizeSentence = 1 << 0,
		Suggestions = 1 << 2,
		All = ~0
	}
}
