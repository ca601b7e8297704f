/*
 * Thin SQLite layer for the user and app tables; the constructor creates both tables. Most methods
 * wrap their call in a lock on one per-instance object, so those calls do not interleave on this
 * connection.
 */
using System.Linq;

using SQLite;

namespace BrameBex.Database
{
	public class Database
	{
		private SQLiteConnection database;
		private object locker = new object();

		public Database(SQLiteConnection conn)
		{
			database = conn;
			database.CreateTable<UserTable>();
			database.CreateTable<AppTable>();
		}

		//User
		public void SaveUser(UserTable user)
		{
			lock (locker)
				database.Insert(user);
		}

		/// <summary>
		/// Update finds the row by its Id primary key, so the object should come from a query or an
		/// earlier insert.
		/// </summary>
		public void UpdateUser(UserTable user)
		{
			lock (locker)
				database.Update(user);
		}

		/// <summary>
		/// Returns the first row flagged as current, or null when there is none.
		/// </summary>
		public UserTable GetUser()
		{
			lock (locker)
				return database.Query<UserTable>("SELECT * FROM UserTable WHERE CurrentUser = ?", true).FirstOrDefault();
		}

		public UserTable GetUser(string name)
		{
			lock (locker)
				return database.Query<UserTable>("SELECT * FROM UserTable WHERE Username = ?", name).FirstOrDefault();
		}

		public void DeleteUser(UserTable user)
		{
			lock (locker)
				database.Delete(user);
		}

		/// <summary>
		/// Clears only the first current row found; the lookup and the update share one lock.
		/// </summary>
		public void ResetCurrentUser()
		{
			lock (locker)
			{
				var user = database.Query<UserTable>("SELECT * FROM UserTable WHERE CurrentUser = ?", true).FirstOrDefault();

				if (user != null)
				{
					user.CurrentUser = false;
					database.Update(user);
				}
			}
		}

		//AppData
		public AppTable GetApp()
		{
			return database.Query<AppTable>("SELECT * FROM AppTable").FirstOrDefault();
		}

		public int GetAppViewNumber()
		{
			lock (locker)
				return database.Query<AppTable>("SELECT * FROM AppTable").FirstOrDefault().AppView;
		}

		public void SaveAppData(AppTable app)
		{
			lock (locker)
				database.Insert(app);
		}

		public void UpdateAppData(AppTable app)
		{
			lock (locker)
				database.Update(app);
		}
	}
}
