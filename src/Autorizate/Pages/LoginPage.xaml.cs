/*
 * Runs a WPF login page: each instance loads all users from DatabaseManager, matches the typed
 * login and password against that list, and on success stores the user in the static avt_user,
 * opens Main and closes the host window. A text file under the local application data folder
 * remembers the last login, the user's stored Password value and an Auto flag. The parameterless
 * constructor reads that file and logs in with no input when Auto is True. Password entry stacks a
 * plain text box (Password_block) over a masked PasswordBox (Password): two eye icons choose which
 * one is live, and a "Password" placeholder appears when both are empty. Most focus handlers
 * repeat the same sync steps to keep the two boxes consistent, while slide, fade and glow
 * animations wrap page changes and hover feedback.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Shapes;
using Autorizate.Windows;
using Autorizate.Classes;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Autorizate.MessageBox;

namespace Autorizate.Pages
{
    /// <summary>
    /// Логика взаимодействия для LoginPage.xaml
    /// </summary>
    public partial class LoginPage : Page
    {
        /// <summary>
        /// Static, so every LoginPage instance shares it; it is set just before Loading_start,
        /// which hands it to the new Main window.
        /// </summary>
        public static User avt_user; // для отправления пользователя
        /// <summary>
        /// Filled in each constructor before InitializeComponent, so matching uses a snapshot taken
        /// when the page was built; users added to the database later are only seen by a new page.
        /// </summary>
        private List<User> User_list = new List<User>();

        private DatabaseManager dbManager = new DatabaseManager();

        /// <summary>
        /// Set to true only while focus is being moved from Password_block into the masked Password
        /// box, so that Password_block_LostFocus does not restore the placeholder during that
        /// hand-off.
        /// </summary>
        bool pass_focus = false;

        public LoginPage()
        {
            User_list = dbManager.GetAllUsers(User_list);

            InitializeComponent();

            // Only this constructor reads the remember file, so auto-login can happen only when
            // the page is created without arguments.
            Remember_start();
        }

        public LoginPage(int regpage)
        {
            User_list = dbManager.GetAllUsers(User_list);

            InitializeComponent();

            // Slides the Test panel in from the left, from minus the page width to 0, over 0.25 s.
            // The int argument only selects this overload.
            DoubleAnimation translateAnimation = new DoubleAnimation
            {
                From = -this.Width,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.25)
            };
            Test.RenderTransform = new TranslateTransform();
            Test.RenderTransform.BeginAnimation(TranslateTransform.XProperty, translateAnimation);
        }

        public LoginPage(string login, string password)
        {
            User_list = dbManager.GetAllUsers(User_list);

            InitializeComponent();

            DoubleAnimation translateAnimation = new DoubleAnimation
            {
                From = -this.Width,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.25)
            };
            Test.RenderTransform = new TranslateTransform();
            Test.RenderTransform.BeginAnimation(TranslateTransform.XProperty, translateAnimation);

            // Opens the page in masked mode with both boxes holding the same text, so switching
            // between show and hide keeps the value.
            Login.Text = login;
            Password_block.Visibility = Visibility.Collapsed;
            Password.Visibility = Visibility.Visible;
            Password.Password = password;
            Password_block.Text = password;
        }

        /// <summary>
        /// Reads the remember file if it exists and acts only when it holds a non-empty login and
        /// password and Auto is True. Otherwise the form is left untouched.
        /// </summary>
        void Remember_start()
        {
            string directoryPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JaldetixApp");
            string filePath = System.IO.Path.Combine(directoryPath, "userData.txt");

            if (System.IO.File.Exists(filePath))
            {
                string fileText = System.IO.File.ReadAllText(filePath);
                // Lines are split on '\n' only; the Trim calls below strip any trailing '\r', so
                // files with "\r\n" endings parse the same way.
                string[] lines = fileText.Split('\n');

                string login = null;
                string password = null;
                bool autoLogin = false;

                foreach (string line in lines)
                {
                    if (line.StartsWith("Login: "))
                    {
                        login = line.Replace("Login: ", "").Trim();
                    }
                    else if (line.StartsWith("Password: "))
                    {
                        password = line.Replace("Password: ", "").Trim();
                    }
                    else if (line.StartsWith("Auto: "))
                    {
                        // Any value other than "True", compared case-insensitively, leaves
                        // auto-login off.
                        autoLogin = line.Replace("Auto: ", "").Trim().Equals("True", StringComparison.OrdinalIgnoreCase);
                    }
                }

                if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(password))
                {

                    if (autoLogin)
                    {
                        Login.Text = login;
                        Password.Password = password;
                        Password_block.Text = password;

                        Password_block.Visibility = Visibility.Hidden;
                        Password.Visibility = Visibility.Visible;

                        User matchedUser = null;
                        if (User_list != null && User_list.Any())
                        {
                            // A direct equality check is used rather than VerifyPassword, because
                            // the file holds matchedUser.Password as Loading_Click wrote it, not
                            // the typed text.
                            matchedUser = User_list.FirstOrDefault(user => user.Login == login && user.Password == password);
                        }

                        if (matchedUser != null)
                        {
                            // Shows the checked remember icon so that a later manual login through
                            // Loading_Click keeps Auto set to True.
                            Remember_uncheck.Visibility = Visibility.Hidden;
                            Remember_check.Visibility = Visibility.Visible;

                            avt_user = matchedUser;

                            // Dims the form while Loading_start waits its 250 ms.
                            Test.Opacity = 0.3;
                            Loading_start();
                        }
                        else
                        {
                            MessageWindow message = new MessageWindow("Invalid login or password. Please try again.");
                            message.Topmost = true;
                            message.ShowDialog();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits 250 ms so the dimming or slide can show, then opens Main with avt_user and closes
        /// the window hosting this page. It expects the page to sit inside a Window, since it
        /// closes whatever Window.GetWindow returns.
        /// </summary>
        public async void Loading_start()
        {
            await System.Threading.Tasks.Task.Delay(250);

            Window parentWindow = Window.GetWindow(this);

            Main mainWindow = new Main(avt_user);
            mainWindow.Show();

            parentWindow.Close();
        }

        private void Menu_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image = sender as Image;

            DoubleAnimation animation = new DoubleAnimation(0.8, new Duration(TimeSpan.FromSeconds(0.3)));
            image.BeginAnimation(Image.OpacityProperty, animation);
        }

        private void Menu_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image = sender as Image;

            DoubleAnimation animation = new DoubleAnimation(0.5, new Duration(TimeSpan.FromSeconds(0.3)));
            image.BeginAnimation(Image.OpacityProperty, animation);

            image.Effect = null;
        }

        /// <summary>
        /// Runs the shared password sync before clearing the login placeholder. In masked mode
        /// (Hide_password visible) a stale Password_block is cleared; in plain mode (Show_password
        /// visible) a stale PasswordBox is cleared. If both are then empty, the placeholder comes
        /// back.
        /// </summary>
        private void Login_GotFocus(object sender, RoutedEventArgs e)
        {
            pass_focus = false;

            if (Hide_password.Visibility == Visibility.Visible)
            {
                if (Password.Password == "" && Password_block.Text != "")
                    Password_block.Text = "";
            }

            if (Show_password.Visibility == Visibility.Visible)
            {
                if (Password_block.Text == "" && Password.Password != "")
                    Password.Password = "";
            }

            if (Password_block.Text == "" && Password.Password == "")
            {
                Password_block.Text = "Password";
                Password.Visibility = Visibility.Hidden;
                Password_block.Visibility = Visibility.Visible;
            }

            // Clears the "Login" placeholder only when it is the exact text; Login_LostFocus puts
            // it back when the box is left empty.
            if (Login.Text == "Login")
            {
                Login.Text = "";
                Login.CaretIndex = 0;
            }
        }

        private void Login_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Login.Text == "") Login.Text = "Login";
        }

        /// <summary>
        /// Verifies the credentials against User_list, then creates or updates the remember file to
        /// match the checkbox and starts loading Main. A failed match only shows a message window.
        /// </summary>
        private void Loading_Click(object sender, RoutedEventArgs e)
        { 
            string enteredPassword;
            string enteredLogin = Login.Text;

            // Show_password being visible means the plain text box is the live editor, so its text
            // is the password. Otherwise the masked box is used.
            if (Show_password.Visibility == Visibility.Visible)
                enteredPassword = Password_block.Text;
            else
                enteredPassword = Password.Password;

            User matchedUser = null;
            if (User_list != null && User_list.Any())
            {
                // DatabaseManager.VerifyPassword compares the stored value with the typed text;
                // FirstOrDefault takes the first user in list order that passes both checks.
                matchedUser = User_list.FirstOrDefault(user => user.Login == enteredLogin && DatabaseManager.VerifyPassword(user.Password, enteredPassword));
            }

            if (matchedUser != null)
            {
                string directoryPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JaldetixApp");
                string filePath = System.IO.Path.Combine(directoryPath, "userData.txt");

                if (System.IO.File.Exists(filePath))
                {
                    string fileText = System.IO.File.ReadAllText(filePath);
                    string loginPattern = "Login: ";
                    string passwordPattern = "Password: ";
                    string autoPattern = "Auto: ";

                    int loginIndex = fileText.IndexOf(loginPattern);
                    int passwordIndex = fileText.IndexOf(passwordPattern);
                    int autoIndex = fileText.IndexOf(autoPattern);

                    // All three markers must be present, and each must be followed by a '\n',
                    // before the old values can be cut out; otherwise the file is treated as
                    // malformed.
                    if (loginIndex != -1 && passwordIndex != -1 && autoIndex != -1)
                    {
                        int endOfLogin = fileText.IndexOf("\n", loginIndex);
                        int endOfPassword = fileText.IndexOf("\n", passwordIndex);
                        int endOfAutoLine = fileText.IndexOf("\n", autoIndex);

                        if (endOfLogin != -1 && endOfPassword != -1 && endOfAutoLine != -1)
                        {
                            // Example: for "Login: anna\nPassword: X\nAuto: False\n", loginIndex
                            // is 0 and endOfLogin is 11, so Substring(7, 4) yields "anna".
                            string oldLogin = fileText.Substring(loginIndex + loginPattern.Length, endOfLogin - (loginIndex + loginPattern.Length));
                            string oldPassword = fileText.Substring(passwordIndex + passwordPattern.Length, endOfPassword - (passwordIndex + passwordPattern.Length));

                            // The visible remember icon decides whether Auto becomes True or
                            // False, and the login and stored password are overwritten with the
                            // current user's values. string.Replace swaps every occurrence of each
                            // old text.
                            if (Remember_uncheck.Visibility == Visibility.Visible)
                            {
                                fileText = fileText.Replace("Auto: True", "Auto: False");
                                fileText = fileText.Replace($"Login: {oldLogin}", $"Login: {enteredLogin}");
                                fileText = fileText.Replace($"Password: {oldPassword}", $"Password: {matchedUser.Password}");
                            }
                            else if (Remember_check.Visibility == Visibility.Visible)
                            {
                                fileText = fileText.Replace("Auto: False", "Auto: True");
                                fileText = fileText.Replace($"Login: {oldLogin}", $"Login: {enteredLogin}");
                                fileText = fileText.Replace($"Password: {oldPassword}", $"Password: {matchedUser.Password}");
                            }

                            System.IO.File.WriteAllText(filePath, fileText);

                            avt_user = matchedUser;

                            Test.Opacity = 0.3;
                            Loading_start();
                        }
                        else
                        {
                            // The malformed file is deleted, then this method runs again; because
                            // the file is now missing, the second call takes the create branch and
                            // writes a fresh file, so the recursion goes only one level deep.
                            System.IO.File.Delete(filePath);
                            Loading_Click(null, null);
                        }
                    }
                    else
                    {
                        System.IO.File.Delete(filePath);
                        Loading_Click(null, null);
                    }
                }
                else
                {
                    // The folder is created first because File.WriteAllText does not create
                    // missing directories.
                    if (!System.IO.Directory.Exists(directoryPath))
                    {
                        System.IO.Directory.CreateDirectory(directoryPath);
                    }

                    string autoLogin;

                    if (Remember_uncheck.Visibility == Visibility.Visible)
                        autoLogin = "False";
                    else
                        autoLogin = "True";

                    // Writes three '\n'-terminated lines, e.g. "Login: anna\nPassword: <stored
                    // value>\nAuto: True\n", the layout that Remember_start and the update branch
                    // both parse.
                    string text = "Login: " + enteredLogin + "\nPassword: " + matchedUser.Password + "\nAuto: " + autoLogin + "\n";

                    System.IO.File.WriteAllText(filePath, text);

                    avt_user = matchedUser;

                    Test.IsEnabled = false;
                    Test.Opacity = 0.3;
                    Loading_start();
                }
            }
            else
            {
                MessageWindow message = new MessageWindow("Invalid login or password. Please try again.");
                message.Topmost = true;
                message.ShowDialog();
            }
        }

        /// <summary>
        /// Looks up the template part named Loading_Border and fades it to 0.8, adding a 40-pixel
        /// glow around the button. Nothing happens if the template lacks that part.
        /// </summary>
        private void Loading_MouseEnter(object sender, MouseEventArgs e)
        {
            Button button = sender as Button;
            Border borderLoading = button?.Template?.FindName("Loading_Border", button) as Border;

            if (borderLoading != null)
            {
                DoubleAnimation animation = new DoubleAnimation(0.8, new Duration(TimeSpan.FromSeconds(0.3)));
                borderLoading.BeginAnimation(Border.OpacityProperty, animation);

                button.Effect = new DropShadowEffect
                {
                    BlurRadius = 40,
                    ShadowDepth = 0,

                    Color = Color.FromRgb(118, 126, 238)
                };
            }
        }

        private void Loading_MouseLeave(object sender, MouseEventArgs e)
        {
            Button button = sender as Button;
            Border borderLoading = button?.Template?.FindName("Loading_Border", button) as Border;

            if (borderLoading != null)
            {
                DoubleAnimation animation = new DoubleAnimation(0.5, new Duration(TimeSpan.FromSeconds(0.3)));
                borderLoading.BeginAnimation(Border.OpacityProperty, animation);

                button.Effect = null;
            }
        }

        /// <summary>
        /// Switches to plain-text mode by showing Password_block, hiding the PasswordBox and
        /// swapping the eye icons. When only the placeholder is present, nothing is copied;
        /// otherwise the masked text is copied into the text box. Focus then moves to bugs_fix so
        /// that neither box keeps the caret.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Hide_password.Visibility == Visibility.Visible)
            {
                if (Password.Password == "" && Password_block.Text != "")
                    Password_block.Text = "";
            }

            if (Show_password.Visibility == Visibility.Visible)
            {
                if (Password_block.Text == "" && Password.Password != "")
                    Password.Password = "";
            }

            if (Password_block.Text == "Password" && Password.Password == "")
            {
                Hide_password.Visibility = Visibility.Hidden;
                Show_password.Visibility = Visibility.Visible;
                Password_block.Visibility = Visibility.Visible;
                Password.Visibility = Visibility.Hidden;
                pass_focus = false;
                Password_block_LostFocus(null, null);
                bugs_fix.Focus();
            }
            else
            {
                Hide_password.Visibility = Visibility.Hidden;
                Show_password.Visibility = Visibility.Visible;
                Password_block.Visibility = Visibility.Visible;
                Password.Visibility = Visibility.Hidden;
                pass_focus = false;
                Password_block.Text = Password.Password;
                Password_block_LostFocus(null, null);
                bugs_fix.Focus();
            }
        }

        /// <summary>
        /// Mirror of the handler above: switches back to masked mode by copying the text box into
        /// the PasswordBox and showing it. If only the placeholder is present, the text block stays
        /// visible showing "Password".
        /// </summary>
        private void Show_password_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Hide_password.Visibility == Visibility.Visible)
            {
                if (Password.Password == "" && Password_block.Text != "")
                    Password_block.Text = "";
            }

            if (Show_password.Visibility == Visibility.Visible)
            {
                if (Password_block.Text == "" && Password.Password != "")
                    Password.Password = "";
            }

            if (Password_block.Text == "Password" && Password.Password == "")
            {
                Hide_password.Visibility = Visibility.Visible;
                Show_password.Visibility = Visibility.Hidden;
                Password_block.Visibility = Visibility.Visible;
                Password.Visibility = Visibility.Hidden;
                pass_focus = false;
                Password_block_LostFocus(null, null);
                bugs_fix.Focus();
            }
            else
            {
                Hide_password.Visibility = Visibility.Visible;
                Show_password.Visibility = Visibility.Hidden;
                Password_block.Visibility = Visibility.Hidden;
                Password.Visibility = Visibility.Visible;
                pass_focus = false;
                Password.Password = Password_block.Text;
                Password_block_LostFocus(null, null);
                bugs_fix.Focus();
            }
        }

        /// <summary>
        /// In plain mode the placeholder is simply cleared. In masked mode the text block is hidden
        /// and focus moves into the PasswordBox, with pass_focus set first because that move raises
        /// Password_block_LostFocus while both boxes are still empty.
        /// </summary>
        private void Password_block_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Show_password.Visibility == Visibility.Visible)
            {
                if (Password_block.Text == "Password" && Password.Password == "")
                {
                    Password_block.Text = "";
                    Password_block.Focus();
                }
            }

            if (Hide_password.Visibility == Visibility.Visible)
            {
                if (Password_block.Text == "Password" && Password.Password == "")
                {
                    Password_block.Text = "";
                    Password_block.Visibility = Visibility.Hidden;
                    Password.Visibility = Visibility.Visible;
                    pass_focus = true;
                    Password.Focus();
                }
            }
        }

        /// <summary>
        /// Applies the same stale-value clearing as the other focus handlers, but restores the
        /// placeholder only when pass_focus is false.
        /// </summary>
        private void Password_block_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Hide_password.Visibility == Visibility.Visible)
            {
                if (Password.Password == "" && Password_block.Text != "")
                    Password_block.Text = "";
            }

            if (Show_password.Visibility == Visibility.Visible)
            {
                if (Password_block.Text == "" && Password.Password != "")
                    Password.Password = "";
            }

            if (!pass_focus)
            {
                if (Password_block.Text == "" && Password.Password == "")
                {
                    Password_block.Text = "Password";
                    Password.Visibility = Visibility.Hidden;
                    Password_block.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Runs when the masked box loses focus; it puts the placeholder back whenever both boxes
        /// end up empty.
        /// </summary>
        private void Password_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Hide_password.Visibility == Visibility.Visible)
            {
                if (Password.Password == "" && Password_block.Text != "")
                    Password_block.Text = "";
            }

            if (Show_password.Visibility == Visibility.Visible)
            {
                if (Password_block.Text == "" && Password.Password != "")
                    Password.Password = "";
            }

            if (Password_block.Text == "" && Password.Password == "")
            {
                Password_block.Text = "Password";
                Password.Visibility = Visibility.Hidden;
                Password_block.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The remember option is stored only as which of the two icons is visible; Loading_Click
        /// and Remember_start read that visibility as the checkbox state.
        /// </summary>
        private void Remember_uncheck_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bugs_fix.Focus();
            Remember_uncheck.Visibility = Visibility.Hidden;
            Remember_check.Visibility = Visibility.Visible;
        }

        private void Remember_check_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bugs_fix.Focus();
            Remember_uncheck.Visibility = Visibility.Visible;
            Remember_check.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hovering the remember label fades both icons and the text together, so the label and
        /// checkbox look like one control.
        /// </summary>
        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            DoubleAnimation animation = new DoubleAnimation(0.8, new Duration(TimeSpan.FromSeconds(0.3)));
            Remember_check.BeginAnimation(Image.OpacityProperty, animation);
            Remember_uncheck.BeginAnimation(Image.OpacityProperty, animation);
            Remember_text.BeginAnimation(TextBlock.OpacityProperty, animation);
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            DoubleAnimation animation = new DoubleAnimation(0.5, new Duration(TimeSpan.FromSeconds(0.3)));
            Remember_check.BeginAnimation(Image.OpacityProperty, animation);
            Remember_uncheck.BeginAnimation(Image.OpacityProperty, animation);
            Remember_text.BeginAnimation(TextBlock.OpacityProperty, animation);

            Remember_check.Effect = null;
            Remember_uncheck.Effect = null;
            Remember_text.Effect = null;
        }

        /// <summary>
        /// Clicking the label toggles the option by calling whichever icon handler matches the
        /// visible icon.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Remember_check.Visibility == Visibility.Visible)
            {
                Remember_check_MouseLeftButtonDown(null, null);
            }
            else if (Remember_uncheck.Visibility == Visibility.Visible)
            {
                Remember_uncheck_MouseLeftButtonDown(null, null);
            }
        }

        private void RegisterWin_button_MouseEnter(object sender, MouseEventArgs e)
        {
            DoubleAnimation animation = new DoubleAnimation(0.8, new Duration(TimeSpan.FromSeconds(0.3)));
            RegisterWin_button.BeginAnimation(TextBlock.OpacityProperty, animation);

            RegisterWin_button.Effect = new DropShadowEffect
            {
                BlurRadius = 5,
                ShadowDepth = 0,

                Color = Color.FromRgb(118, 126, 238)
            };
        }

        private void RegisterWin_button_MouseLeave(object sender, MouseEventArgs e)
        {
            DoubleAnimation animation = new DoubleAnimation(0.5, new Duration(TimeSpan.FromSeconds(0.3)));
            RegisterWin_button.BeginAnimation(TextBlock.OpacityProperty, animation);

            RegisterWin_button.Effect = null;
        }

        /// <summary>
        /// Slides the Test panel right by its own ActualWidth over 0.25 s, then navigates
        /// Manager.MainFrame to a new RegisterPage.
        /// </summary>
        private async void RegisterWin_button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DoubleAnimation translateAnimation = new DoubleAnimation
            {
                To = Test.ActualWidth,
                Duration = TimeSpan.FromSeconds(0.25)
            };
            Test.RenderTransform = new TranslateTransform();
            Test.RenderTransform.BeginAnimation(TranslateTransform.XProperty, translateAnimation);

            // The 250 ms delay matches the animation duration, so navigation happens only after
            // the slide-out finishes.
            await System.Threading.Tasks.Task.Delay(250);

            Manager.MainFrame.Navigate(new RegisterPage());
        }
    }
}
