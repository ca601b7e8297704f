/*
 * SQLite table row holding an app view counter, starting at zero.
 */
using SQLite;

namespace BrameBex.Database
{
	public class AppTable
	{
		public AppTable()
		{
			AppView = 0;
		}

		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		public int AppView { get; set; }
	}
}
