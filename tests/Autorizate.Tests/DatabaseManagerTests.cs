/*
 * Tests DatabaseManager against a real database file. Each test gets a new folder, made the
 * current directory, with the database and table created before it runs and the folder removed
 * after. The static Login_user.Current_user is cleared at both ends because it is shared across
 * tests. SignIn sets it the way a real sign-in would, so UpdateCurrentUser, AddAvatarToUser and
 * DeleteUser act on whoever SignIn last returned.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Autorizate.Classes;
using Xunit;

namespace Autorizate.Tests
{
    /// <summary>
    /// Runs DatabaseManager against a real SQLite file. Its file name is relative, so each test
    /// works in a new temporary folder, set up as MainWindow does at start.
    /// </summary>
    public class DatabaseManagerTests : IDisposable
    {
        /// <summary>
        /// Captured before the switch so Dispose can put it back.
        /// </summary>
        private readonly string previousDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// A Guid per instance keeps each test's folder apart.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "autorizate-" + Guid.NewGuid());
        private readonly DatabaseManager dbManager = new DatabaseManager();

        public DatabaseManagerTests()
        {
            Directory.CreateDirectory(directory);
            Directory.SetCurrentDirectory(directory);
            // Clears any value another test left behind.
            Login_user.Current_user = null;

            dbManager.CreateDatabase();
            dbManager.CreateTable();
        }

        public void Dispose()
        {
            Login_user.Current_user = null;
            // Restored first, since Windows refuses to delete a folder that is a process's current
            // directory.
            Directory.SetCurrentDirectory(previousDirectory);
            Directory.Delete(directory, true);
        }

        private List<User> Users()
        {
            return dbManager.GetAllUsers(new List<User>());
        }

        // Signs in as LoginPage does: the Login/Password match, handed to Main as Current_user.
        private User SignIn(string login, string password)
        {
            // No match gives null, and that null still replaces Current_user, so a failed sign-in
            // also signs out.
            User user = Users().FirstOrDefault(u => u.Login == login && DatabaseManager.VerifyPassword(u.Password, password));
            Login_user.Current_user = user;
            return user;
        }

        [Fact]
        public void Start_creates_the_database_file_and_an_empty_Users_table()
        {
            Assert.True(File.Exists(Path.Combine(directory, "JaldetixApp.db")));
            Assert.Empty(Users());
        }

        [Fact]
        public void A_second_start_keeps_the_database_and_its_users()
        {
            dbManager.AddUser(new User { Login = "anna", Password = "secret" });

            // Running the start steps again must not wipe existing rows.
            dbManager.CreateDatabase();
            dbManager.CreateTable();

            Assert.Equal("anna", Assert.Single(Users()).Login);
        }

        [Fact]
        public void A_registered_user_can_sign_in_with_the_same_login_and_password()
        {
            dbManager.AddUser(new User { Login = "anna", Password = "secret" });
            dbManager.AddUser(new User { Login = "boris", Password = "pass" });

            User user = SignIn("anna", "secret");

            Assert.NotNull(user);
            // The stored password must not be the typed text, while SignIn still accepts the typed
            // text.
            Assert.NotEqual("secret", user.Password);
            // A new user's avatar comes back as an empty string, not null.
            Assert.Equal("", user.Avatar);
            Assert.Null(SignIn("anna", "pass"));
            // Each registered user must get its own Id.
            Assert.Equal(2, Users().Select(u => u.Id).Distinct().Count());
        }

        [Fact]
        public void A_second_user_with_the_same_login_is_refused()
        {
            dbManager.AddUser(new User { Login = "anna", Password = "secret" });

            // A duplicate login is expected to fail inside SQLite, and the first row must survive
            // with its password.
            Assert.Throws<SQLiteException>(() => dbManager.AddUser(new User { Login = "anna", Password = "other" }));

            Assert.True(DatabaseManager.VerifyPassword(Assert.Single(Users()).Password, "secret"));
        }

        [Fact]
        public void Changing_login_and_password_updates_only_the_current_user()
        {
            dbManager.AddUser(new User { Login = "anna", Password = "secret" });
            dbManager.AddUser(new User { Login = "boris", Password = "pass" });
            User user = SignIn("anna", "secret");

            dbManager.UpdateCurrentUser("annie", "newpass");

            // The signed-in object itself is expected to change, and its Password to equal the
            // stored value.
            Assert.Same(user, Login_user.Current_user);
            Assert.Equal("annie", user.Login);
            Assert.NotEqual("newpass", user.Password);
            Assert.Equal(user.Password, Users().Single(u => u.Login == "annie").Password);
            Assert.NotNull(SignIn("annie", "newpass"));
            Assert.Null(SignIn("anna", "secret"));
            Assert.NotNull(SignIn("boris", "pass"));
        }

        [Fact]
        public void Saving_the_profile_with_the_password_left_as_it_was_keeps_it()
        {
            dbManager.AddUser(new User { Login = "anna", Password = "secret" });
            User user = SignIn("anna", "secret");

            // ProfilePage fills its password box with the stored value.
            dbManager.UpdateCurrentUser("annie", user.Password);

            // The stored value passed back unchanged must still let the original password sign in.
            Assert.NotNull(SignIn("annie", "secret"));
        }

        [Fact]
        public void A_user_stored_before_passwords_were_hashed_can_still_sign_in()
        {
            // Writes a plain-text password straight into the table, bypassing AddUser, so
            // VerifyPassword must accept an unhashed match.
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=JaldetixApp.db;Version=3;"))
            using (SQLiteCommand command = new SQLiteCommand("INSERT INTO Users (Login, Password) VALUES (@Login, @Password)", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@Login", "anna");
                command.Parameters.AddWithValue("@Password", "secret");
                command.ExecuteNonQuery();
            }

            Assert.NotNull(SignIn("anna", "secret"));
            Assert.Null(SignIn("anna", "other"));
        }

        [Fact]
        public void Changing_login_to_one_another_user_has_is_refused()
        {
            dbManager.AddUser(new User { Login = "anna", Password = "secret" });
            dbManager.AddUser(new User { Login = "boris", Password = "pass" });
            SignIn("anna", "secret");

            // Another user's login is expected to raise SQLiteException and leave both rows as
            // they were.
            Assert.Throws<SQLiteException>(() => dbManager.UpdateCurrentUser("boris", "secret"));

            Assert.Equal(new[] { "anna", "boris" }, Users().Select(u => u.Login).OrderBy(l => l));
        }

        [Fact]
        public void Changing_login_with_nobody_signed_in_writes_nothing()
        {
            dbManager.AddUser(new User { Login = "anna", Password = "secret" });

            // Current_user is still null from the constructor, so this update must change no row.
            dbManager.UpdateCurrentUser("annie", "newpass");

            Assert.Equal("anna", Assert.Single(Users()).Login);
        }

        [Fact]
        public void An_avatar_is_stored_for_the_current_user_and_can_be_removed()
        {
            dbManager.AddUser(new User { Login = "anna", Password = "secret" });
            dbManager.AddUser(new User { Login = "boris", Password = "pass" });
            // The path only needs to be stored; no file is created there.
            string avatar = Path.Combine(directory, "avatar.png");
            User user = SignIn("anna", "secret");

            dbManager.AddAvatarToUser(avatar);

            Assert.Equal(avatar, user.Avatar);
            // Reading the row again shows the path reached the database, not only the object.
            Assert.Equal(avatar, SignIn("anna", "secret").Avatar);
            Assert.Equal("", SignIn("boris", "pass").Avatar);

            // The SignIn checks above left boris as Current_user, so anna signs in again before
            // RemoveAvatar.
            user = SignIn("anna", "secret");
            dbManager.RemoveAvatar();

            Assert.Equal("", user.Avatar);
            Assert.Equal("", SignIn("anna", "secret").Avatar);
        }

        [Fact]
        public void Deleting_the_account_removes_only_the_current_user_and_signs_out()
        {
            dbManager.AddUser(new User { Login = "anna", Password = "secret" });
            dbManager.AddUser(new User { Login = "boris", Password = "pass" });
            SignIn("anna", "secret");

            dbManager.DeleteUser();

            // Deletion must clear Current_user and keep the other user's row.
            Assert.Null(Login_user.Current_user);
            Assert.Equal("boris", Assert.Single(Users()).Login);
        }
    }
}
