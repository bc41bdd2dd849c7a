/*
 * Progress window that MainWindow.prog drives on the UI thread. progressBar1 shows the value from
 * wfs.GetProgress, while progressBar2 counts files against the maximum set by SetPrTotalMax.
 * SetCurFile shows the file number as text and moves progressBar2 to it; the two labels show the
 * source and destination paths.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WFS_Commander
{
    /// <summary>
    /// Interaction logic for Progress.xaml
    /// </summary>
    public partial class Progress : Window
    {
        int old = 0;
        bool pak = false;
        public Progress()
        {
            InitializeComponent();
            progressBar1.Value = 0;
        }
        public void SetPak()
        {
            pak = true;
        }
        public void SetPr(int pr)
        {
            
            progressBar1.Value = pr;
        }

        public void SetPrTotal(int pr)
        {
            progressBar2.Value = pr;
        }

        public void SetPrTotalMax(int pr)
        {
            progressBar2.Maximum = pr;
        }

        public void SetSrc(string path)
        {
            label3.Content = path;
        }

        public void SetDest(string path)
        {
            label4.Content = path;
        }
        public void SetCurFile(int num)
        {
            files.Content = num.ToString();
            SetPrTotal(num);
        }
    }
}
