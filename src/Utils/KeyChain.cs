using BrameBex.Database;

namespace BrameBex.Utils
{
	public static class KeyChain
	{
		/// <summary>
		/// The user signed in on this device.
		/// </summary>
		public static string UserName { get; set; }

		public static void SaveCredential(string userName, string password)
		{
			DBManager.SaveUser(userName, password);
		}
	}
}
