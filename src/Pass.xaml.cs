/*
 * Modal dialog that asks for an archive password. OK stores a non-empty textBox2 value in password
 * and closes; an empty box shows an error and keeps the dialog open. Cancel closes and leaves
 * password null.
 */
using System.Windows;
using System.Windows.Controls;

namespace WFS_Commander
{
    /// <summary>
    /// Interaction logic for Pass.xaml
    /// </summary>
    public partial class Pass : Window
    {
        public string password;
        public Pass()
        {
            InitializeComponent();
        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (textBox2.Text != "")
            {
                password = textBox2.Text;
                Close();
            }
            else MessageBox.Show(this, "Введите пароль", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    
                
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
