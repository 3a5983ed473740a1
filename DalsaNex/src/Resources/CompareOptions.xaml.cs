/*
 * Asks which kind of comparison to run: the button records the chosen radio button in a public
 * flag, sets DialogResult to true and closes, and does nothing while neither button is checked.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for CompareOptions.xaml
    /// </summary>
    public partial class CompareOptions : Window
    {
        /// <summary>
        /// Read by the caller after the dialog returns true; at most one is set, with allRB winning
        /// if both were checked.
        /// </summary>
        public bool all;
        public bool typeandInput;
        public CompareOptions()
        {
            basic_settup MainWindowInstance = basic_settup.Instance;
            this.Owner = MainWindowInstance;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (allRB.IsChecked == true || typeandInputRB.IsChecked == true)
            {
                if (allRB.IsChecked == true)
                {
                    this.all = true;
                    this.DialogResult = true;
                }else if (typeandInputRB.IsChecked == true)
                {
                    this.typeandInput = true;
                    this.DialogResult = true;
                }
                this.Close();
            }
            
        }
    }
}
