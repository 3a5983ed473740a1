using System.Windows;

using BelviLia;

namespace DalsaNex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // Window constructor, pass setup instance to owner parameter and select to sit on top of setup
        public MainWindow()
        {
            // Owner must be set before the window is shown for CenterOwner to place it over the
            // setup window.
            basic_settup bs = basic_settup.Instance;
            Owner = bs;
            // Centres this window over its owner and keeps it above the owner.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
        }
    }
}
