/*
 * Main window shown after sign-in: the user constructor fills the header with the user's login and
 * avatar, hands the content frame to Manager.MainFrame and stores the user in
 * Login_user.Current_user, then starts a looping gradient animation on Skeet_line. Mouse handlers
 * fade header images and tab labels between 0.5 and full opacity, and the tab handlers record the
 * active tab in the shared tab field so btn_MouseLeave keeps that label lit. Exit and account
 * deletion remove the saved userData.txt file in the local application data folder, open
 * MainWindow and close this window.
 */
namespace Autorizate.Windows
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using Autorizate.Classes;
    using Autorizate.Pages;
    using Autorizate.MessageBox;
    using System.Windows.Threading;
    /// <summary>
    /// Логика взаимодействия для Main.xaml
    /// </summary>
    public partial class Main : Window
    {
        /// <summary>
        /// Active tab: 0 before any tab is clicked, then 1 Profile, 2 Project, 3 Statictic, set by
        /// the three tab click handlers and read by btn_MouseLeave.
        /// </summary>
        public int tab = 0;
        /// <summary>
        /// Only loads the XAML; login text, frame, current user, avatar and gradient stay unset, so
        /// UpdateName would read whatever Login_user.Current_user already holds.
        /// </summary>
        public Main()
        {
            InitializeComponent();
        }
        public Main(User avt_user)
        {
            InitializeComponent();

            Login_text.Text = avt_user.Login;

            // The frame and the user are stored before anything else reads them, so Profile_btn
            // and UpdateName depend on this constructor having run.
            Manager.MainFrame = Main_frame;
            Login_user.Current_user = avt_user;

            // A null or missing avatar path keeps the border's default background from XAML
            // instead of failing.
            if (avt_user.Avatar != null)
            {
                string avtpath = avt_user.Avatar;
                if (File.Exists(avtpath))
                {
                    BitmapImage bitmap = new BitmapImage();
                    // BitmapImage properties can only be set between BeginInit and EndInit.
                    bitmap.BeginInit();
                    // new Uri(string) expects an absolute path, so a relative one is resolved
                    // against the working folder, as File.Exists above does.
                    bitmap.UriSource = new Uri(Path.GetFullPath(avtpath));
                    bitmap.EndInit();
                    ImageBrush imageBrush = new ImageBrush(bitmap);
                    Avatar_Border.Background = imageBrush;
                }

            }







            // Horizontal gradient across the middle of the shape, with three stops at offsets 0,
            // 0.5 and 1 whose hex colours equal Start, Mid and Final below.
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
            linearGradientBrush.StartPoint = new Point(0, 0.5);
            linearGradientBrush.EndPoint = new Point(1, 0.5);
            linearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFCD3CE4"), 0));
            linearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFBFD35A"), 0.5));
            linearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FF3CDCE4"), 1));

            Color Start = Color.FromArgb(255, 205, 60, 228); //цвет начала
            Color Mid = Color.FromArgb(255, 191, 211, 90); //середина
            Color Final = Color.FromArgb(255, 60, 220, 228); //конец

            Skeet_line.Fill = linearGradientBrush;


            // Left stop fades from the right-hand colour to the left-hand one over 2 s and back
            // (AutoReverse), so one full cycle lasts 4 s.
            ColorAnimation colorAnimation1 = new ColorAnimation();
            colorAnimation1.From = Final;
            colorAnimation1.To = Start;
            colorAnimation1.AutoReverse = true;
            colorAnimation1.Duration = TimeSpan.FromSeconds(2);
            colorAnimation1.RepeatBehavior = RepeatBehavior.Forever;



            // Middle stop fades from Mid to Transparent, starting 1 s late so it peaks between the
            // outer stops' turns, e.g. transparent at 3 s, 7 s, 11 s.
            ColorAnimation colorAnimation2 = new ColorAnimation();
            colorAnimation2.To = Colors.Transparent;
            colorAnimation2.From = Mid;
            colorAnimation2.BeginTime = TimeSpan.FromSeconds(1);
            colorAnimation2.AutoReverse = true;
            colorAnimation2.Duration = TimeSpan.FromSeconds(2);
            colorAnimation2.RepeatBehavior = RepeatBehavior.Forever;


            // Right stop runs the mirror of the left one, so at the 2 s mark the two end colours
            // have swapped places.
            ColorAnimation colorAnimation3 = new ColorAnimation();
            colorAnimation3.From = Start;
            colorAnimation3.To = Final;
            colorAnimation3.AutoReverse = true;
            colorAnimation3.Duration = TimeSpan.FromSeconds(2);
            colorAnimation3.RepeatBehavior = RepeatBehavior.Forever;


            // Применение анимации к первой GradientStop



            linearGradientBrush.GradientStops[0].BeginAnimation(GradientStop.ColorProperty, colorAnimation1);

            // Применение анимации ко второй GradientStop
            linearGradientBrush.GradientStops[1].BeginAnimation(GradientStop.ColorProperty, colorAnimation2);

            // Применение анимации к третьей GradientStop
            linearGradientBrush.GradientStops[2].BeginAnimation(GradientStop.ColorProperty, colorAnimation3);
        }

        /// <summary>
        /// Dragging works only from the top 20 device-independent pixels of the window; DragMove
        /// throws unless the left button is down, which the first check ensures.
        /// </summary>
        private void MainGrid_MouseDown(object sender, MouseButtonEventArgs e) // перетаскивание окна
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.GetPosition(this).Y <= 20)
                {
                    DragMove();

                }

            }
        }

        /// <summary>
        /// A DoubleAnimation with only a To value starts from the current animated opacity, so
        /// hovering mid-fade continues smoothly rather than jumping.
        /// </summary>
        private void Menu_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image = sender as Image;

            DoubleAnimation animation = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.3)));
            image.BeginAnimation(Image.OpacityProperty, animation);
        }

        private void Menu_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image = sender as Image;

            DoubleAnimation animation = new DoubleAnimation(0.5, new Duration(TimeSpan.FromSeconds(0.3)));
            image.BeginAnimation(Image.OpacityProperty, animation);

            // Leaving also drops whatever Effect the image holds.
            image.Effect = null;
        }

        private void Closed_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) // закрытие приложения
        {
            Close();
        }

        private void Resize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) // сверачивание приложения
        {
            WindowState = WindowState.Minimized;
        }


        /// <summary>
        /// Replaces the avatar background with any image source, without touching the stored user's
        /// avatar path.
        /// </summary>
        public void UpdateAvatar(ImageSource newImageSource)
        {
            // Создаем новый ImageBrush с обновленным ImageSource
            ImageBrush imageBrush = new ImageBrush(newImageSource);

            // Присваиваем новый ImageBrush в качестве фона для Avatar_Border
            Avatar_Border.Background = imageBrush;
        }

        /// <summary>
        /// Reads the login from Login_user.Current_user, so that value must be set first.
        /// </summary>
        public void UpdateName()
        {
            Login_text.Text = Login_user.Current_user.Login;
        }

        /// <summary>
        /// Opens ProfilePage for the current user, disables this label so it can't be clicked
        /// again, re-enables the others and fades them to 0.5.
        /// </summary>
        private void Profile_btn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main_frame.Navigate(new ProfilePage(Login_user.Current_user));
            Profile_btn.Opacity = 1.2;
            Profile_btn.IsEnabled = false;
            Project_btn.IsEnabled = true;
            Statictic_btn.IsEnabled = true;

            // One animation instance is shared by both labels; each BeginAnimation call runs it
            // independently on its own target.
            DoubleAnimation animation = new DoubleAnimation(0.5, new Duration(TimeSpan.FromSeconds(0.2)));
            Statictic_btn.BeginAnimation(Image.OpacityProperty, animation);
            Project_btn.BeginAnimation(Image.OpacityProperty, animation);

            Project_btn.Effect = null;
            Statictic_btn.Effect = null;

            tab = 1;
        }

        private void btn_MouseEnter(object sender, MouseEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;

            DoubleAnimation animation = new DoubleAnimation(1.2, new Duration(TimeSpan.FromSeconds(0.2)));
            textBlock.BeginAnimation(TextBlock.OpacityProperty, animation);
        }

        private void btn_MouseLeave(object sender, MouseEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;

            // && binds tighter than ||, so this tests three tab/label pairs; the label of the open
            // tab keeps its raised opacity when the pointer leaves, matched by exact text.
            if (tab == 1 && textBlock.Text == "Profile" || tab == 2 && textBlock.Text == "Project" || tab == 3 && textBlock.Text == "Statictic") // избежание нажатия
            {
                // страничку уже открыли фон не возвращаем
            }
            else
            {
                DoubleAnimation animation = new DoubleAnimation(0.5, new Duration(TimeSpan.FromSeconds(0.2)));
                textBlock.BeginAnimation(TextBlock.OpacityProperty, animation);
                textBlock.Effect = null;
            }
        }

        /// <summary>
        /// Marks Project as active and dims the other two labels without navigating the frame.
        /// </summary>
        private void Project_btn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Profile_btn.Opacity = 1.2;
            Profile_btn.IsEnabled = true;
            Project_btn.IsEnabled = false;
            Statictic_btn.IsEnabled = true;

            DoubleAnimation animation = new DoubleAnimation(0.5, new Duration(TimeSpan.FromSeconds(0.2)));
            Statictic_btn.BeginAnimation(Image.OpacityProperty, animation);
            Profile_btn.BeginAnimation(Image.OpacityProperty, animation);

            Profile_btn.Effect = null;
            Statictic_btn.Effect = null;

            tab = 2;
        }

        /// <summary>
        /// Same pattern for Statictic: its label is disabled and kept lit through tab = 3.
        /// </summary>
        private void Statictic_btn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Statictic_btn.Opacity = 1.2;
            Profile_btn.IsEnabled = true;
            Project_btn.IsEnabled = true;
            Statictic_btn.IsEnabled = false;

            DoubleAnimation animation = new DoubleAnimation(0.5, new Duration(TimeSpan.FromSeconds(0.2)));
            Profile_btn.BeginAnimation(Image.OpacityProperty, animation);
            Project_btn.BeginAnimation(Image.OpacityProperty, animation);

            Project_btn.Effect = null;
            Profile_btn.Effect = null;

            tab = 3;
        }

        private void Exit_btn_MouseEnter(object sender, MouseEventArgs e)
        {
            DoubleAnimation animation = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.2)));
            Exit_btn.BeginAnimation(Image.OpacityProperty, animation);
        }

        /// <summary>
        /// Restores half opacity and clears the Effect, matching the hover fade in
        /// Exit_btn_MouseEnter.
        /// </summary>
        private void Exit_btn_MouseLeave(object sender, MouseEventArgs e)
        {
            DoubleAnimation animation = new DoubleAnimation(0.5, new Duration(TimeSpan.FromSeconds(0.2)));
            Exit_btn.BeginAnimation(Image.OpacityProperty, animation);
            Exit_btn.Effect = null;
        }

        /// <summary>
        /// Logging out deletes the saved userData.txt so it no longer exists on the next start,
        /// then shows MainWindow before closing this one.
        /// </summary>
        private void Exit_btn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string applicationDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JaldetixApp");
            string filePath = Path.Combine(applicationDataFolderPath, "userData.txt");

            // Проверяем, существует ли файл
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            MainWindow window = new MainWindow();
            window.Show();
            Close();
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            DoubleAnimation animation = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.2)));
            Delete_btn.BeginAnimation(Image.OpacityProperty, animation);
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            DoubleAnimation animation = new DoubleAnimation(0.5, new Duration(TimeSpan.FromSeconds(0.2)));
            Delete_btn.BeginAnimation(Image.OpacityProperty, animation);
            Delete_btn.Effect = null;
        }

        /// <summary>
        /// ShowDialog blocks until the confirmation closes; cleanup and return to MainWindow run
        /// only when Login_user.Current_user is null afterwards.
        /// </summary>
        private void Delete_btn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MessageWindow messageWindow = new MessageWindow("Are you sure you want to delete your account?", 1);
            messageWindow.ShowDialog();

            if (Login_user.Current_user == null)
            {
                string applicationDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JaldetixApp");
                string filePath = Path.Combine(applicationDataFolderPath, "userData.txt");

                // Проверяем, существует ли файл
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                // Window.GetWindow(this) returns the window hosting this element, which is this
                // Main window, so it is closed after MainWindow is shown.
                var wind = Window.GetWindow(this);
                MainWindow window = new MainWindow();
                window.Show();
                wind.Close();
            }
        }
    }
}
