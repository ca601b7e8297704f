/*
 * One saved login per row; Password holds AES ciphertext that is decrypted with the row's own
 * Salt.
 */
using SQLite;

namespace BrameBex.Database
{
	public class UserTable
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		public string Username { get; set; }

		public byte[] Password { get; set; }

		public byte[] Salt { get; set; }

		public bool CurrentUser { get; set; }
	}
}
