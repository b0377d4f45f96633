/*
 * Registration page that slides its grid in from the left when created and checks the typed login
 * and password. If the login is free, it adds a new user, slides out to the right and opens
 * LoginPage with the same credentials. Both ways out of the page wait for the slide-out to finish
 * before navigating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Autorizate.Classes;
using Autorizate.MessageBox;

namespace Autorizate.Pages
{
    /// <summary>
    /// Логика взаимодействия для RegisterPage.xaml
    /// </summary>
    public partial class RegisterPage : Page
    {
        private DatabaseManager dbManager = new DatabaseManager();

        public RegisterPage()
        {
            InitializeComponent();

            // Starts one page width to the left of its resting place and moves to zero.
            Slide(-this.Width, 0);
        }

        /// <summary>
        /// A null From makes the animation start from the property's current value.
        /// </summary>
        private void Slide(double? from, double to)
        {
            DoubleAnimation translateAnimation = new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = TimeSpan.FromSeconds(0.25)
            };
            // A new transform starts at X 0, so the null From in Slide_out begins the move from 0.
            Register_grid.RenderTransform = new TranslateTransform();
            Register_grid.RenderTransform.BeginAnimation(TranslateTransform.XProperty, translateAnimation);
        }

        private async Task Slide_out()
        {
            Slide(null, Register_grid.ActualWidth);

            // Matches the 0.25 s animation, so navigation waits until the grid is off screen.
            await Task.Delay(250);
        }

        private async void Register_Click(object sender, RoutedEventArgs e)
        {
            string login = Login.Text;
            string password = Password.Password;

            if (login == "" || password == "")
            {
                new MessageWindow("Please enter a login and a password.").ShowDialog();
                return;
            }

            // Logins are compared with ==, so "Anna" and "anna" count as different logins here.
            if (dbManager.GetAllUsers(new List<User>()).Any(user => user.Login == login))
            {
                new MessageWindow("This login is already taken.").ShowDialog();
                return;
            }

            // The password is handed over as typed; the tests expect the stored form to differ
            // from it.
            dbManager.AddUser(new User { Login = login, Password = password });

            await Slide_out();
            Manager.MainFrame.Navigate(new LoginPage(login, password));
        }

        private async void LoginWin_button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            await Slide_out();
            Manager.MainFrame.Navigate(new LoginPage(1));
        }
    }
}
