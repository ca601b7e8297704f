/*
 * Static facade over Database that stores saved logins and an app launch counter. The constructor
 * must run once before any static member is used, since it fills the shared db and deviceId
 * fields. Passwords are encrypted with the device id as the key password and a fresh 16-byte salt
 * on each save, so they decrypt only with that device id.
 */
using Plugin.DeviceInfo;
using SQLite;

namespace BrameBex.Database
{
	public class DBManager
	{
		static Database db;
		static string deviceId;

		public DBManager(SQLiteConnection conn)
		{
			db = new Database(conn);
			deviceId = GetDeviceId();
		}

		/// <summary>
		/// Clears the current flag on any previous current user, then either updates the named
		/// user's row or inserts a new one, marking it current.
		/// </summary>
		public static void SaveUser(string username, string password)
		{
			var userTable = db.GetUser(username);

			//Many users can save their info, but only one can be the current user.
			db.ResetCurrentUser();

			if (userTable != null)
			{
				// This saved user is the current user
				userTable.CurrentUser = true;

				byte[] salt = Crypto.CreateSalt(16);
				userTable.Password = Crypto.EncryptAes(password, deviceId, salt);
				userTable.Salt = salt;
				db.UpdateUser(userTable);
			}
			else
			{
				// New user, Save info.
				var newUser = new UserTable();
				newUser.Username = username;
				newUser.CurrentUser = true;

				byte[] salt = Crypto.CreateSalt(16);
				newUser.Password = Crypto.EncryptAes(password, deviceId, salt);
				newUser.Salt = salt;
				db.SaveUser(newUser);
			}
		}

		public static void DeleteUser(UserTable user)
		{
			db.DeleteUser(user);
		}

		public static void ResetCurrentUser()
		{
			db.ResetCurrentUser();
		}

		public static bool UserExists
		{
			get
			{
				if (db.GetUser() == null)
					return false;
				else
					return true;
			}
		}

		public static UserTable SavedUser
		{
			get { return db.GetUser(); }
		}

		public static string SavedUserName
		{
			get { return db.GetUser().Username; }
		}

		public static string SavedUserPassword
		{
			get { return Crypto.DecryptAes(db.GetUser().Password, deviceId, db.GetUser().Salt); }
		}

		public static bool AppFirstTime
		{
			get
			{
				if (db.GetAppViewNumber() != 0)
					return false;
				else
					return true;
			}
		}

		/// <summary>
		/// The first call inserts a row with AppView 0 and later calls add one, so AppFirstTime
		/// turns false only after the second call.
		/// </summary>
		public static void SaveAppData()
		{
			if (db.GetApp() != null)
			{
				var app = db.GetApp();
				app.AppView += 1;
				db.UpdateAppData(app);
			}
			else
			{
				var app = new AppTable();
				db.SaveAppData(app);
			}
		}

		static string GetDeviceId()
		{
			return CrossDeviceInfo.Current.Id;
		}
	}
}
