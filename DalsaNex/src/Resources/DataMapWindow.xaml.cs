/*
 * Shows a data map text file from a fixed subfolder of the user's roaming application data folder
 * and lets the user save a copy of it elsewhere; isShort picks the short file instead of the full
 * one.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DalsaNex.Resources
{
    public partial class DataMapWindow : Window
    {
        public DataMapWindow(bool isShort)
        {
            basic_settup MainWindowInstance = basic_settup.Instance;
            this.Owner = MainWindowInstance;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            string StartupPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string outputFolder = String.Format("{0}\\{1}", StartupPath, "Northwind Controls");
            // The folder is created when missing so the path is valid, though the file itself may
            // still be absent.
            if (!System.IO.Directory.Exists(outputFolder))
            {
                System.IO.Directory.CreateDirectory(outputFolder);
            }
            string filepath;
            if (!isShort)
            {
                filepath = outputFolder + "\\datamap.txt";
            }
            else
            {
                filepath = outputFolder + "\\datamapshort.txt";
            }
            InitializeComponent();
            string datamaptext = BelviLia.FileIO.ReadFromTextFile(filepath);
            this.dmTextblock.Text = datamaptext;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "Files (*.txt)|*.txt|" + "All Files (*.*)|*.*";
            bool? save = sfd.ShowDialog();
            // ShowDialog returns true only when the user confirms a file name; on cancel nothing
            // is written.
            if (save == true)
            {
                BelviLia.FileIO.WriteToTextFile(sfd.FileName, this.dmTextblock.Text);
            }
        }
    }
}
