/*
 * Checks that DBManager, once built over a fresh SQLite file, stores users with a password whose
 * raw bytes differ from the plain text, reads that password back decrypted, and treats the user
 * saved last as the current one.
 */
using System;
using System.IO;
using BrameBex.Database;
using SQLite;
using Xunit;

namespace BrameBex.Tests
{
    public class DBManagerTests
    {
        [Fact]
        public void SavedUsersAreReadBackDecryptedAndTheLastSavedIsCurrent()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
            using (var connection = new SQLiteConnection(file))
            {
                // The instance is discarded, and the static DBManager members used below then work
                // over this connection.
                new DBManager(connection);
                Assert.False(DBManager.UserExists);

                DBManager.SaveUser("installer", "s3cret");
                Assert.Equal("installer", DBManager.SavedUserName);
                Assert.Equal("s3cret", DBManager.SavedUserPassword);
                Assert.NotEqual("s3cret", System.Text.Encoding.UTF8.GetString(DBManager.SavedUser.Password));

                DBManager.SaveUser("second", "other");
                Assert.Equal("second", DBManager.SavedUserName);
                Assert.Equal("other", DBManager.SavedUserPassword);

                DBManager.SaveUser("installer", "changed");
                Assert.Equal("installer", DBManager.SavedUserName);
                Assert.Equal("changed", DBManager.SavedUserPassword);
                // Two names were saved three times, so saving "installer" again replaced its row
                // instead of adding a third.
                Assert.Equal(2, connection.Table<UserTable>().Count());
            }
            File.Delete(file);
        }
    }
}
