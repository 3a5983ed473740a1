/*
 * Window that shows an error report text and offers saving it to a file or closing it.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using BelviLia;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for errorScreen.xaml
    /// </summary>
    public partial class errorScreen : Window
    {
        string Report;

        /// <summary>
        /// InitializeComponent must run first, since reportBlock exists only after the XAML loads;
        /// the text is also kept for saving.
        /// </summary>
        public errorScreen(string report)
        {
            Report = report;
            InitializeComponent();
            reportBlock.Text = report;
        }

        /// <summary>
        /// Saving leaves the window open; a cancelled dialog writes nothing.
        /// </summary>
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveDlg = new SaveFileDialog();
            saveDlg.Filter = "Files (*.txt)|*.txt|All Files (*.*)|*.*";
            bool? fileDlgResult = saveDlg.ShowDialog();
            if (fileDlgResult == true && fileDlgResult.HasValue)
            {
                FileIO.WriteToTextFile(saveDlg.FileName, Report);
            }
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
