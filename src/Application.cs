/*
 * Lists three application values: Fleet, Wanaka and a Multiple option.
 */
namespace BrameBex.Models.Enums
{
	public enum Application
	{
        Fleet,
        Wanaka,
		Multiple
	}
}
