/*
 * Parameterless event delegate, plus an extension that invokes it only when subscribers exist.
 */
namespace BrameBex.Events
{
	public static class EventUtils
	{
		public delegate void NoParamsEventDelegate();

		public static void RaiseIfNotNull(this NoParamsEventDelegate handler)
		{
			if (handler != null)
			{
				handler();
			}
		}
	}
}
