using System.Windows;
using System.Windows.Controls;

namespace BelviLia
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// Builds the progress bar and label declared in the XAML; callers set their values after
        /// construction.
        /// </summary>
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
