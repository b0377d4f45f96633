/*
 * Keeps users in a local SQLite file and hashes their passwords. CreateDatabase and CreateTable
 * must run first; every other method opens its own short-lived connection to the same file. The
 * delete, update and avatar methods act on the row of Login_user.Current_user and then mirror the
 * change in that object, so it must be set before they are called. HashPassword, VerifyPassword
 * and DerivePassword together define the stored password format.
 */
using Autorizate.Classes;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;






# region База данных Jaldetix; + 
public class DatabaseManager
{
    private const string DatabaseName = "JaldetixApp.db"; // Имя базы данных



    private SQLiteConnection connection;
    public DatabaseManager()
    {
        // The file name is relative, so the database lives in the process's current working
        // directory.
        string connectionString = $"Data Source={DatabaseName};Version=3;";
        connection = new SQLiteConnection(connectionString);
    }
    public void CreateDatabase()
    {
        // Проверка наличия файла базы данных
        if (!File.Exists(DatabaseName))
        {
            // Создание файла базы данных
            SQLiteConnection.CreateFile(DatabaseName);


        }
    }
    public void CreateTable()
    {

        using (SQLiteConnection connection = new SQLiteConnection($"Data Source={DatabaseName};Version=3;"))
        {
            connection.Open();

            using (SQLiteCommand command = new SQLiteCommand($"SELECT name FROM sqlite_master WHERE type='table' AND name='Users'", connection))
            {//Если есть таблица, то запрос вернет ее Имя и не вернет NUL, если же NUl, то создаем новую таьлицу с названием Users с Заданными параметрами как тут неожиданно!
                // ExecuteScalar gives null when no row matches, meaning no Users table yet; an
                // existing table is left alone, so data survives restarts.
                if (command.ExecuteScalar() == null)
                {
                    // Создание таблицы, если она не существует
                    using (SQLiteCommand newcommand = new SQLiteCommand($"CREATE TABLE Users (Id INTEGER PRIMARY KEY AUTOINCREMENT, Login NVARCHAR(14) UNIQUE, Password NVARCHAR(14), Avatar TEXT)", connection))
                    {
                        // SQLite does not enforce the 14-character lengths, so a 76-character
                        // hashed password fits in Password.
                        newcommand.ExecuteNonQuery();
                    }
                }
            }
        }


    }
    public void AddUser(User newUser)
    {
        using (SQLiteConnection connection = new SQLiteConnection($"Data Source={DatabaseName};Version=3;"))
        {
            connection.Open();

            // Avatar is left out, so new rows hold NULL there; a login already in the table breaks
            // the UNIQUE constraint and ExecuteNonQuery throws.
            string insertQuery = "INSERT INTO Users (Login, Password) VALUES (@Login, @Password)";
            using (SQLiteCommand insertCommand = new SQLiteCommand(insertQuery, connection))
            {
                insertCommand.Parameters.AddWithValue("@Login", newUser.Login);
                insertCommand.Parameters.AddWithValue("@Password", HashPassword(newUser.Password));
                insertCommand.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Appends every row to the list passed in and returns that same list, so a non-empty list
    /// comes back with the table's rows after its existing items.
    /// </summary>
    public List<User> GetAllUsers(List<User> user_list)
    {
        using (SQLiteConnection connection = new SQLiteConnection($"Data Source={DatabaseName};Version=3;"))
        {
            connection.Open();

            string selectQuery = "SELECT * FROM Users";
            using (SQLiteCommand selectCommand = new SQLiteCommand(selectQuery, connection))
            using (SQLiteDataReader reader = selectCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    // A NULL Avatar reads as DBNull, whose ToString gives an empty string, so
                    // users without a picture get Avatar = "".
                    User user = new User
                    {

                        Id = Convert.ToInt32(reader["Id"]),
                        Login = reader["Login"].ToString(),
                        Password = reader["Password"].ToString(),
                        Avatar = reader["Avatar"].ToString()

                    };


                    user_list.Add(user);
                }
            }
        }
        return user_list;
    }







    public void DeleteUser()
    {
        using (SQLiteConnection connection = new SQLiteConnection($"Data Source={DatabaseName};Version=3;"))
        {
            connection.Open();

            string deleteQuery = "DELETE FROM Users WHERE Id = @UserId";
            using (SQLiteCommand deleteCommand = new SQLiteCommand(deleteQuery, connection))
            {
                // Targets the signed-in user's row; afterwards Current_user is cleared, leaving
                // nobody signed in.
                deleteCommand.Parameters.AddWithValue("@UserId", Login_user.Current_user.Id);
                deleteCommand.ExecuteNonQuery();
            }
        }
        Login_user.Current_user = null;
    }
    public void UpdateCurrentUser(string login, string password)
    {

        using (SQLiteConnection connection = new SQLiteConnection($"Data Source={DatabaseName};Version=3;"))
        {
            connection.Open();

            // Проверяем, есть ли текущий объект User
            if (Login_user.Current_user != null)
            {
                // ProfilePage hands back the stored value when its password box was left as it was.
                if (password != Login_user.Current_user.Password)
                {
                    // A new password is stored hashed; an unchanged one is already the stored
                    // string and is written back as is, so it is not hashed twice.
                    password = HashPassword(password);
                }

                // Делаем запрос к базе данных для обновления записи текущего пользователя
                string updateQuery = "UPDATE Users SET Login = @NewLogin, Password = @NewPassword WHERE Id = @UserId";
                using (SQLiteCommand updateCommand = new SQLiteCommand(updateQuery, connection))
                {
                    updateCommand.Parameters.AddWithValue("@NewLogin", login);
                    updateCommand.Parameters.AddWithValue("@NewPassword", password);
                    updateCommand.Parameters.AddWithValue("@UserId", Login_user.Current_user.Id);
                    // If the new login belongs to another row, the UNIQUE constraint makes this
                    // throw before the in-memory user changes.
                    updateCommand.ExecuteNonQuery();
                }

                // Делаем изменения в текущем объекте User (необязательно, если вы хотите обновить объект в памяти)
                Login_user.Current_user.Login = login;
                // Keeps the object in step with the row, including the hashed form, so it holds
                // what VerifyPassword later expects.
                Login_user.Current_user.Password = password;
            }

        }


    }

    public void RemoveAvatar()
    {
        using (SQLiteConnection connection = new SQLiteConnection($"Data Source={DatabaseName};Version=3;"))
        {
            connection.Open();
            string query = "UPDATE Users SET Avatar = NULL WHERE Id = @UserId";
            using (SQLiteCommand command = new SQLiteCommand(query, connection))
            {
                command.Parameters.AddWithValue("@UserId", Login_user.Current_user.Id);
                command.ExecuteNonQuery();
            }
        }
        // An empty string rather than null matches what GetAllUsers produces for a NULL Avatar.
        Login_user.Current_user.Avatar = "";
    }
    public void AddAvatarToUser(string avatarPath)
    {
        using (SQLiteConnection connection = new SQLiteConnection($"Data Source={DatabaseName};Version=3;"))
        {
            connection.Open();


            string query = "UPDATE Users SET Avatar = @AvatarPath WHERE Id = @UserId";
            using (SQLiteCommand command = new SQLiteCommand(query, connection))
            {
                command.Parameters.AddWithValue("@UserId", Login_user.Current_user.Id);
                command.Parameters.AddWithValue("@AvatarPath", avatarPath);
                command.ExecuteNonQuery();
            }
        }

        // Only the path text is kept, in the row and in the object; no image data is copied.
        Login_user.Current_user.Avatar = avatarPath;
    }

    // Passwords are stored as "pbkdf2:salt:hash" (PBKDF2 with SHA-256, Base64).
    public static string HashPassword(string password)
    {
        // A fresh random salt per call makes two hashes of the same password differ, so stored
        // values can only be checked through VerifyPassword.
        byte[] salt = new byte[16];
        using (RandomNumberGenerator random = RandomNumberGenerator.Create())
        {
            random.GetBytes(salt);
        }
        // The 16-byte salt is 24 Base64 characters and the 32-byte key 44, neither containing ':',
        // so the result is 76 characters in three colon-separated parts.
        return "pbkdf2:" + Convert.ToBase64String(salt) + ":" + DerivePassword(password, salt);
    }

    // A row stored before passwords were hashed holds the password itself.
    public static bool VerifyPassword(string stored, string password)
    {
        string[] parts = stored.Split(':');
        // Anything not in exactly three parts headed "pbkdf2" is compared as plain text; a stored
        // "secret", for example, splits into one part.
        if (parts.Length != 3 || parts[0] != "pbkdf2")
        {
            return stored == password;
        }
        // Re-derives with the stored salt and the same settings; equal Base64 strings mean the
        // password matches.
        return parts[2] == DerivePassword(password, Convert.FromBase64String(parts[1]));
    }

    private static string DerivePassword(string password, byte[] salt)
    {
        // 100000 iterations of SHA-256; changing the count, algorithm or output length makes every
        // stored hash stop matching.
        using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, 100000, HashAlgorithmName.SHA256))
        {
            return Convert.ToBase64String(pbkdf2.GetBytes(32));
        }
    }












}
#endregion
