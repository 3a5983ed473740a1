/*
 * A progress bar window owned by, and centred on, the basic_settup instance, with its maximum
 * fixed at construction and its value set through update.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using BelviLia;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for ProgressBarWin.xaml
    /// </summary>
    public partial class ProgressBarWin : Window
    {
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);

        private UpdateProgressBarDelegate updatePbDelegate;
        public ProgressBarWin(double max)
        {
            basic_settup bas = basic_settup.Instance;
            this.Owner = bas;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            pbStatus.Maximum = max;

            updatePbDelegate = new UpdateProgressBarDelegate(pbStatus.SetValue);
        }

        /// <summary>
        /// Runs synchronously on the window's dispatcher at Background priority, so it can be
        /// called from another thread and returns once the value is set; values past the maximum
        /// are clamped by the bar.
        /// </summary>
        public void update(double val)
        {
            Dispatcher.Invoke(updatePbDelegate,
                                   DispatcherPriority.Background,
                                   new object[] { RangeBase.ValueProperty, val });
        }
    }
}
