/*
 * Edits the signed-in user's profile. The constructor fills the login and password boxes from the
 * User it is given. Each button writes through DatabaseManager and then updates the hosting Main
 * window, so its name or avatar shows the change at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autorizate.Classes;
using Autorizate.MessageBox;
using Autorizate.Windows;
using Microsoft.Win32;

namespace Autorizate.Pages
{
    /// <summary>
    /// Логика взаимодействия для ProfilePage.xaml
    /// </summary>
    public partial class ProfilePage : Page
    {
        private DatabaseManager dbManager = new DatabaseManager();
        private User user;

        public ProfilePage(User user)
        {
            InitializeComponent();

            // Kept for its Id, which the duplicate-login check below compares against.
            this.user = user;
            Login.Text = user.Login;
            // The box holds the stored value, so saving without retyping sends that same value
            // back to UpdateCurrentUser.
            Password.Password = user.Password;
        }

        private void Save_button_Click(object sender, RoutedEventArgs e)
        {
            string login = Login.Text;
            string password = Password.Password;

            // Only exactly empty strings are refused, so a login made of spaces passes.
            if (login == "" || password == "")
            {
                new MessageWindow("Please enter a login and a password.").ShowDialog();
                return;
            }

            // The user's own Id is excluded so keeping the same login is allowed: user 3 saving
            // "anna" passes unless a different Id already has "anna".
            if (dbManager.GetAllUsers(new List<User>()).Any(other => other.Login == login && other.Id != user.Id))
            {
                new MessageWindow("This login is already taken.").ShowDialog();
                return;
            }

            dbManager.UpdateCurrentUser(login, password);
            (Window.GetWindow(this) as Main).UpdateName();
        }

        private void Avatar_button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // Limits the dialog to the listed image extensions.
            dialog.Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif";

            if (dialog.ShowDialog() == true)
            {
                // Full path: Main reads Avatar with new Uri(string), which needs an absolute path.
                dbManager.AddAvatarToUser(dialog.FileName);
                (Window.GetWindow(this) as Main).UpdateAvatar(new BitmapImage(new Uri(dialog.FileName)));
            }
        }

        private void Remove_avatar_button_Click(object sender, RoutedEventArgs e)
        {
            // Clears the stored path, then sets Main's avatar border back to a plain dark fill.
            dbManager.RemoveAvatar();
            (Window.GetWindow(this) as Main).Avatar_Border.Background = (Brush)new BrushConverter().ConvertFromString("#FF3A3A3A");
        }
    }
}
