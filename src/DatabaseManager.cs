using Autorizate.Classes;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;






# region База данных Jaldetix; + 
public class DatabaseManager
{
    private const string DatabaseName = "JaldetixApp.db"; // Имя базы данных



    private SQLiteConnection connection;
    public DatabaseManager()
    {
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
                if (command.ExecuteScalar() == null)
                {
                    // Создание таблицы, если она не существует
                    using (SQLiteCommand newcommand = new SQLiteCommand($"CREATE TABLE Users (Id INTEGER PRIMARY KEY AUTOINCREMENT, Login NVARCHAR(14) UNIQUE, Password NVARCHAR(14), Avatar TEXT)", connection))
                    {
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

            string insertQuery = "INSERT INTO Users (Login, Password) VALUES (@Login, @Password)";
            using (SQLiteCommand insertCommand = new SQLiteCommand(insertQuery, connection))
            {
                insertCommand.Parameters.AddWithValue("@Login", newUser.Login);
                insertCommand.Parameters.AddWithValue("@Password", newUser.Password);
                insertCommand.ExecuteNonQuery();
            }
        }
    }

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
                // Делаем запрос к базе данных для обновления записи текущего пользователя
                string updateQuery = "UPDATE Users SET Login = @NewLogin, Password = @NewPassword WHERE Id = @UserId";
                using (SQLiteCommand updateCommand = new SQLiteCommand(updateQuery, connection))
                {
                    updateCommand.Parameters.AddWithValue("@NewLogin", login);
                    updateCommand.Parameters.AddWithValue("@NewPassword", password);
                    updateCommand.Parameters.AddWithValue("@UserId", Login_user.Current_user.Id);
                    updateCommand.ExecuteNonQuery();
                }

                // Делаем изменения в текущем объекте User (необязательно, если вы хотите обновить объект в памяти)
                Login_user.Current_user.Login = login;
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

        Login_user.Current_user.Avatar = avatarPath;
    }












}
#endregion
