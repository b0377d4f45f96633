using System.Windows;

namespace Autorizate.MessageBox
{
    /// <summary>
    /// Логика взаимодействия для MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow(string message)
        {
            InitializeComponent();

            Message_text.Text = message;
        }

        /// <summary>
        /// Mode 1 asks to delete the signed-in account: Yes deletes it and clears Current_user.
        /// </summary>
        public MessageWindow(string message, int mode) : this(message)
        {
            if (mode == 1)
            {
                Ok_button.Visibility = Visibility.Collapsed;
                Yes_button.Visibility = Visibility.Visible;
                No_button.Visibility = Visibility.Visible;
            }
        }

        private void Yes_button_Click(object sender, RoutedEventArgs e)
        {
            new DatabaseManager().DeleteUser();
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
