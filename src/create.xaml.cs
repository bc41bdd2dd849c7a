/*
 * Dialog for a new archive. Both boxes must be filled; then name becomes textBox1 plus the .wfs
 * extension, and password takes the second box's text. Cancel closes with both fields null, and
 * MainWindow copies them as they are.
 */
using System.Windows;
using System.Windows.Controls;

namespace WFS_Commander
{
    /// <summary>
    /// Interaction logic for Create.xaml
    /// </summary>
    public partial class Create : Window
    {
        public string name;
        public string password;
        public Create()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (textBox1.Text != "" && textBox2.Text != "")
            {
                name = textBox1.Text + ".wfs";
                password = textBox2.Text;
                Close();
            }
            else
                MessageBox.Show(this, "Поля имени и пароля должны быть заполнены.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    
                
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
