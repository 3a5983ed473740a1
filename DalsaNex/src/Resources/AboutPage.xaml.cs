/*
 * Shows and edits project metadata in a dialog centred on the main window. The constructor copies
 * values from GlobalVariables and the currently viewed page into the controls, and the button
 * handler writes them back. It also shows a tag CRC. A DataTagList over the node manager builds
 * that CRC, and it is recomputed whenever the alarm-style combo box changes. The style choice is
 * kept in GlobalVariables.IsNewStyleAlarmTags as 0 or 1, with 2 meaning the user has not been
 * asked yet.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelviLia;
using DalsaNex.OutBuffer;


namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for AboutPage.xaml
    /// </summary>
    /// 
    public partial class AboutPage : Window
    {
        /// <summary>
        /// Built once in the constructor and reused by almCB_SelectionChanged, so the CRC can be
        /// recomputed without building the list again.
        /// </summary>
        public DataTagList dtList;

        public AboutPage()
        {
            basic_settup bas = basic_settup.Instance;
            // Owner has to be set before the window is shown for CenterOwner to place it over the
            // main window.
            Owner = bas;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();

            verlab.Content = GlobalVariables.MadeWithDalsaNexVersion;  
            firmVerLabel.Content = GlobalVariables.FIRMWARE_MAJOR_VERSION;
            blockwareID.Text = GlobalVariables.BlockwareID;
            blockwareVersion.Text = GlobalVariables.BlockwareVer;
            blockwareDesc.Text = GlobalVariables.BlockwareDes;
            jobNametxt.Text = GlobalVariables.JobName;
            jobNumtxt.Text = GlobalVariables.JobNumber;
            customerNametxt.Text = GlobalVariables.CustomerName;
            origauthortxt.Text = GlobalVariables.OrigAuthor;
            revauthortxt.Text = GlobalVariables.RevAuthor;
            OrigDate.Content = GlobalVariables.MadeOnDate;
            RevDate.Content = GlobalVariables.RevisedOnDate;


            VersionHistory.Text = GlobalVariables.DrawingNotes;

            DesignerCanvas dCanvas = bas.thisNodeManager.CurrentlyViewedPage;
            // The page description is loaded only when a page is being viewed; otherwise the text
            // box keeps whatever the XAML gives it.
            if (dCanvas != null)
            {
                this.pageDescTxt.Text = dCanvas.Description;
            }


            // Created before almCB.SelectedIndex is set below, because changing that selection can
            // run almCB_SelectionChanged, which calls dtList.
            dtList = new DataTagList(bas.thisNodeManager);
            // check is true for old-style alarm tags and false for new-style ones, and it is the
            // only input to constructTagCRC here. A stored 2 means the style is unknown, so the
            // user is asked and the answer is kept as 1 (Yes) or 0 (No). Later openings then skip
            // the prompt, and any value other than 1 or 2 counts as old style.
            bool check = true;
            if (GlobalVariables.IsNewStyleAlarmTags == 2)
            {
                MessageBoxResult result = MessageBox.Show("Are you using the new style Alarm Tags (Alarm scripts)?","More Info Needed", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    check = false;
                    GlobalVariables.IsNewStyleAlarmTags = 1;
                    almCB.SelectedIndex = 1;
                }
                else
                {
                    check = true;
                    GlobalVariables.IsNewStyleAlarmTags = 0;
                    almCB.SelectedIndex = 0;
                }
            }
            else if (GlobalVariables.IsNewStyleAlarmTags == 1)
            {
                check = false;
                almCB.SelectedIndex = 1;
            }
            else
            {
                check = true;
                almCB.SelectedIndex = 0;
            }
            ushort tagcrc = dtList.constructTagCRC(check);
            // ToString("X") gives uppercase hex without zero padding, so a CRC of 0x00AB shows as
            // 0xAB and a CRC of zero shows as 0x0.
            string tagCRCText = "0x" + tagcrc.ToString("X");
            calcTagCrc.Content = tagCRCText;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            basic_settup bas = basic_settup.Instance;
            DesignerCanvas dCanvas = bas.thisNodeManager.CurrentlyViewedPage;
            // When no page is being viewed, nothing is saved and the window stays open.
            if (dCanvas != null)
            {

                bool problemswithEntries = false;
                // The change flag and the free-text fields are saved before the length checks, so
                // they are kept even if a blockware field is rejected below.
                GlobalVariables.ChangesMade = true;
                GlobalVariables.JobNumber = jobNumtxt.Text;
                GlobalVariables.JobName = jobNametxt.Text;
                GlobalVariables.CustomerName = customerNametxt.Text;
                GlobalVariables.OrigAuthor = origauthortxt.Text;
                GlobalVariables.RevAuthor = revauthortxt.Text;
                GlobalVariables.DrawingNotes = VersionHistory.Text;
                dCanvas.Description = this.pageDescTxt.Text;

                // Each limit is checked on its own: ID and version may be up to 16 characters,
                // description up to 32. A field that is too long keeps its previous global value
                // and shows its own message, while valid fields are still saved. The window closes
                // only when all three pass.
                if (this.blockwareID.Text.Length <= 16)
                {
                    GlobalVariables.BlockwareID = this.blockwareID.Text;
                }
                else
                {
                    MessageBox.Show("Blockware ID can not be longer than 16 characters.", "Blockware ID too long", MessageBoxButton.OK);
                    problemswithEntries = true;
                }
                if (this.blockwareVersion.Text.Length <= 16)
                {
                    GlobalVariables.BlockwareVer = this.blockwareVersion.Text;
                }
                else
                {
                    MessageBox.Show("Blockware Version can not be longer than 16 characters.", "Blockware Version too long", MessageBoxButton.OK);
                    problemswithEntries = true;
                }
                if (this.blockwareDesc.Text.Length <= 32)
                {
                    GlobalVariables.BlockwareDes = this.blockwareDesc.Text;
                }
                else
                {
                    MessageBox.Show("Blockware Description can not be longer than 32 character.", "Blockware Description too long", MessageBoxButton.OK);
                    problemswithEntries = true;
                }
                if (!problemswithEntries)
                {
                    this.Close();
                }
            }
        }

        private void almCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool check = false;
            // Index 1 means new style. Any other index, including -1 when nothing is selected,
            // counts as old style and stores 0.
            if (almCB.SelectedIndex == 1)
            {
                check = false;
                GlobalVariables.IsNewStyleAlarmTags = 1;
            }
            else
            {
                check = true;
                GlobalVariables.IsNewStyleAlarmTags = 0;
            }
            ushort tagcrc = dtList.constructTagCRC(check);
            string tagCRCText = "0x" + tagcrc.ToString("X");
            calcTagCrc.Content = tagCRCText;
        }
    }
}
