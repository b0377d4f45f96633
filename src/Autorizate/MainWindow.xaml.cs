/*
 * Hosts the app's single frame. The constructor makes sure the SQLite file and Users table exist,
 * shows LoginPage in Main_Grid, and publishes that frame through Manager.MainFrame so pages can
 * navigate. After the window loads, a header label fades in and out forever while a timer cycles
 * it through greetings in several languages. The rest drives the borderless chrome: dragging by a
 * thin top strip, close and minimize images with hover fades, and a glowing watermark that opens a
 * web page.
 */
using Autorizate.Classes;
using Autorizate.Pages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace Autorizate
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Greetings shown in turn by ChangeLanguage, in this order; any count works since the
        /// index wraps with modulo.
        /// </summary>
        private List<string> greetings = new List<string> { "Hello", "Привет", "你好", "Hola", "Bonjour", "Ciao" };
        private int currentLanguageIndex = 0;

        public MainWindow()
        {
            InitializeComponent();
            DatabaseManager databaseManager = new DatabaseManager();
            // Database and table are prepared before the first page is shown, so LoginPage starts
            // against an existing Users table.
            databaseManager.CreateDatabase();
            databaseManager.CreateTable();

            Main_Grid.Navigate(new LoginPage());

            Manager.MainFrame = Main_Grid;
        }

        private void StartPulsationWithGlow()
        {
            // Создаем анимацию пульсации прозрачности
            DoubleAnimation pulsationAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromSeconds(2),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever
            };

            // Задаем эффект свечения
            Hello_text.Effect = CreateGlowEffect();

            // Запускаем анимацию
            Hello_text.BeginAnimation(Label.OpacityProperty, pulsationAnimation);

            // The fade goes 0 to 1 in 2 s and back in 2 s, one 4 s cycle, so a 4 s tick swaps the
            // text roughly when the label has faded out again.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(4);
            timer.Tick += ChangeLanguage;
            timer.Start();
        }

        private void ChangeLanguage(object sender, EventArgs e)
        {
            // Wraps to the start: with six greetings, index 5 becomes (5 + 1) % 6 = 0, back to
            // "Hello".
            currentLanguageIndex = (currentLanguageIndex + 1) % greetings.Count;
            Hello_text.Content = greetings[currentLanguageIndex];
        }

        private DropShadowEffect CreateGlowEffect()
        {
            // Создаем эффект свечения
            return new DropShadowEffect
            {
                BlurRadius = 30,
                ShadowDepth = 0,
                Color = Color.FromRgb(118, 126, 238)
            };
        }
        # region MenuButton эффекты.
        private void Menu_MouseEnter(object sender, MouseEventArgs e)
        {
            // Эффект затемнения изображения
            Image image = sender as Image;
            // Only a target value is given, so the fade starts from the current opacity and
            // smoothly replaces any running hover animation.
            DoubleAnimation opacityAnimation = new DoubleAnimation(0.9, new Duration(TimeSpan.FromSeconds(0.3)));
            image.BeginAnimation(OpacityProperty, opacityAnimation);
        }



        private void Menu_MouseLeave(object sender, MouseEventArgs e)
        {
            // Возвращаем исходный вид изображения при убирании курсора
            Image image = sender as Image;
            DoubleAnimation opacityAnimation = new DoubleAnimation(0.5, new Duration(TimeSpan.FromSeconds(0.3)));
            image.BeginAnimation(OpacityProperty, opacityAnimation);
            image.Effect = null;
        }
        /// <summary>
        /// Same as Menu_MouseLeave but for the resize image, which rests at 0.6 and brightens to 1
        /// in Menu_MouseEnterResize instead of 0.5 and 0.9.
        /// </summary>
        private void Menu_MouseLeaveResize(object sender, MouseEventArgs e)
        {
            // Возвращаем исходный вид изображения при убирании курсора
            Image image = sender as Image;
            DoubleAnimation opacityAnimation = new DoubleAnimation(0.6, new Duration(TimeSpan.FromSeconds(0.3)));
            image.BeginAnimation(OpacityProperty, opacityAnimation);
            image.Effect = null;
        }



        private void Menu_MouseEnterResize(object sender, MouseEventArgs e)
        {

            // Эффект затемнения изображения
            Image image = sender as Image;
            DoubleAnimation opacityAnimation = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.3)));
            image.BeginAnimation(OpacityProperty, opacityAnimation);

        }
        #endregion

        #region Заголовок окна с Приветсвием Hello и вотермарк.

        // Метод, вызываемый при событии нажатия кнопки мыши
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Only the top 15 device-independent pixels act as a title bar; clicks lower down
                // are left to the page content.
                if (e.GetPosition(this).Y <= 15)
                {
                    // DragMove is only valid while the left button is down, which the check above
                    // ensures.
                    this.DragMove();
                }
            }

        }

        private void Closed_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Resize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Minimizes the window; its size is never changed here.
            this.WindowState = WindowState.Minimized;
        }



        private void TextBlock_MouseEnter_1(object sender, MouseEventArgs e)
        {
            Jaldetix_text.Effect = new DropShadowEffect
            {
                BlurRadius = 4,
                ShadowDepth = 0,
                Color = Color.FromRgb(140, 160, 255)
            };
        }

        private void TextBlock_MouseLeave_1(object sender, MouseEventArgs e)
        {
            Jaldetix_text.Effect = null;
        }

        private void TextBlock_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Hands a fixed web address to the system, which opens it with its default handler.
            Process.Start("https://vk.com/norrivan");


        }


        #endregion

        private void Window_main_Loaded(object sender, RoutedEventArgs e)
        {
            // Starting here rather than in the constructor ties the endless fade and the greeting
            // timer to the window being loaded.
            StartPulsationWithGlow();
        }
    }
}
