/*
 * About dialog, centred over the shared basic_settup window, that shows the running assembly's
 * version number.
 */
using System;
using System.Reflection;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using System.Windows.Media.Animation;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for DrawAboutPage.xaml
    /// </summary>
    /// 
    public partial class DrawAboutPage : Window
    {
        public DrawAboutPage()
        {
            basic_settup bas = basic_settup.Instance;

            // Owner is set before the window is shown, because CenterOwner positions the window
            // relative to it.
            Owner = bas;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            InitializeComponent();

            verlab.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString(); 
            
        }

   }
}
