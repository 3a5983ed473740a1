/*
 * Creates or edits an AlarmTag tied to a sink block on a DesignerCanvas. One constructor starts a
 * new tag for a new connection and suggests the next free coil as its address; the other loads an
 * existing tag into the controls. The two event-mode combo boxes decide which trigger choices and
 * enable fields are offered. On OK, the controls are copied into the tag, the Modbus coil is
 * claimed in the node manager's usedCoils map, the tag is compiled and the sink block is resized
 * to fit its text. The dialog closes with DialogResult true only if the address was accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BelviLia;
using System.Windows.Threading;



namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for AlarmTagPage.xaml
    /// </summary>
    public partial class AlarmTagPage : Window
    {
        /// <summary>
        /// The tag being built or edited. In edit mode it is the same object passed to the
        /// constructor, so the changes made on OK land directly on it.
        /// </summary>
        public AlarmTag newAT;
        /// <summary>
        /// Holds the connection passed to the new-tag constructor.
        /// </summary>
        private List<Connection> thisConnections = new List<Connection>();
        /// <summary>
        /// Filled by GetConnectors in the edit constructor.
        /// </summary>
        private List<Connector> connectors = new List<Connector>();
        /// <summary>
        /// Set to newAT on OK so the caller can read the result once DialogResult is true.
        /// </summary>
        public AlarmTag thispageTag;
        /// <summary>
        /// The block that owns the tag. It is the value stored against the coil in usedCoils, and
        /// it is the block resized on OK.
        /// </summary>
        private DesignerItem sinkBlocktoTag;
        private DesignerCanvas dc;
        private basic_settup bas = basic_settup.Instance;
        private bool BlockInput;
        private string previousName;
        /// <summary>
        /// True only when the new-tag constructor was used. On OK it decides whether the tag and
        /// valueType are attached to the sink block.
        /// </summary>
        private bool newConnection;
        /// <summary>
        /// Set by the caller before OK, and applied to the sink block only for a new connection.
        /// </summary>
        public string valueType;


        public AlarmTagPage(DesignerItem sourceblock, MIRINIAItem inout, DesignerItem sinkblock, bool blockInput, Connection newConn)
        {
            basic_settup bas = basic_settup.Instance;
            Owner = bas;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            // Selecting index 0 first puts both alarms in the first mode, which disables the
            // trigger and enable controls when the mode handlers run.
            this.a1EM.SelectedIndex = 0;
            this.a2EM.SelectedIndex = 0;
            this.event1TriggerCB.SelectedIndex = 0;
            this.event2TriggerCB.SelectedIndex = 0;

            thisConnections.Add(newConn);
            // The source block's parent must be a DesignerCanvas, or this cast throws; the canvas
            // later supplies AlarmNode.
            this.dc = (DesignerCanvas)sourceblock.Parent;
            this.newAT = new AlarmTag();
            // This is only a suggestion. The coil is not reserved in usedCoils until OK succeeds.
            this.textmod.Text = bas.thisNodeManager.MDBList.findnextavailableCoil().ToString();
            this.onstatetb.Text = newAT.onState;
            this.offstatetb.Text = newAT.offState;
            this.BlockInput = blockInput;
            this.sinkBlocktoTag = sinkblock;
            this.newAT.TagBlock = sinkBlocktoTag;
            newAT.FieldEditable = false;
            newConnection = true;
        }

        public AlarmTagPage(AlarmTag at, bool blockInput)
        {
            basic_settup bas = basic_settup.Instance;
            Owner = bas;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            // In edit mode, both the block and the canvas come from the tag itself, so the tag
            // must already have a TagBlock placed on a DesignerCanvas.
            this.sinkBlocktoTag = at.TagBlock; ;
            this.dc = (DesignerCanvas)this.sinkBlocktoTag.Parent;
            this.sinkBlocktoTag.valType = at.valueType;
            this.newAT = at;

            this.BlockInput = blockInput;
            // previousName keeps the name the tag had when the dialog opened.
            this.previousName = this.newAT.Name;
            this.text1.Text = this.newAT.Name;
            this.onstatetb.Text = this.newAT.onState;
            this.offstatetb.Text = this.newAT.offState;
            this.labName.Text = this.newAT.dataLabel;
            this.commentTXT.Text = this.newAT.dataDescription;
            // The enable text is set before the modes are selected below. So when a stored mode is
            // index 0, the mode handler clears this text again.
            this.alarm1EnableTextbox.Text = this.newAT.Alarm1Enable;
            this.alarm2EnableTextbox.Text = this.newAT.Alarm2Enable;

            // Event modes are matched by their displayed text; if nothing matches, the selection
            // stays as it was. Selecting a mode runs the mode handler, which fills the trigger
            // list, so these loops must run before the trigger loops below.
            foreach (ComboBoxItem item in this.a1EM.Items)
            {
                if (item.Content.ToString() == this.newAT.Alarm1EventMode)
                {
                    this.a1EM.SelectedItem = item;
                }
            }
            foreach (ComboBoxItem item in this.a2EM.Items)
            {
                if (item.Content.ToString() == this.newAT.Alarm2EventMode)
                {
                    this.a2EM.SelectedItem = item;
                }
            }

            // Items are read as strings, which works because the mode handlers add only strings. A
            // stored trigger is found only if the chosen mode offers it; for example, Level
            // Triggered Alarm is not offered under mode index 3.
            foreach (string item in this.event1TriggerCB.Items)
            {
                if (item.ToString() == this.newAT.Alarm1Trigger)
                {
                    this.event1TriggerCB.SelectedItem = item;
                }
            }

            foreach (string item in this.event2TriggerCB.Items)
            {
                if (item.ToString() == this.newAT.Alarm2Trigger)
                {
                    this.event2TriggerCB.SelectedItem = item;
                }
            }
            if (newAT.FieldEditable)
            {
                this.fieldEdit.IsChecked = true;
            }
            else
            {
                this.fieldEdit.IsChecked = false;
            }

            this.textmod.Text = this.newAT.sourceAddress;
            ((DesignerCanvas)this.sinkBlocktoTag.Parent).GetConnectors(sinkBlocktoTag, connectors);
            newConnection = false;
        }

        /// <summary>
        /// Keeps event1TriggerCB in step with alarm 1's mode. Index 0 disables the trigger and
        /// enable controls, empties the trigger list and clears the enable text. Indexes 1 and 2
        /// offer all three triggers, and index 3 offers only the two edge triggers. Missing items
        /// are appended, so their order follows the user's choices: going from 3 back to 1 puts
        /// Level Triggered Alarm last. The Contains checks stop duplicates when a mode is chosen
        /// again.
        /// </summary>
        private void a1EM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (a1EM.SelectedIndex == 0)
            {
                if (event1TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    event1TriggerCB.Items.Remove("Level Triggered Alarm");
                }
                if (event1TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event1TriggerCB.Items.Remove("Edge Triggered Alarm");
                }
                if (event1TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event1TriggerCB.Items.Remove("Edge Triggered Event");
                }
                event1trigger.IsEnabled = false;
                event1TriggerCB.IsEnabled = false;
                this.alarm1EnableLabel.IsEnabled = false;
                this.alarm1EnableTextbox.IsEnabled = false;
                this.alarm1EnableTextbox.Text = "";
            }
            if (a1EM.SelectedIndex == 1)
            {
                event1trigger.IsEnabled = true;
                event1TriggerCB.IsEnabled = true;
                this.alarm1EnableLabel.IsEnabled = true;
                this.alarm1EnableTextbox.IsEnabled = true;
                if (!event1TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    event1TriggerCB.Items.Add("Level Triggered Alarm");
                }
                if (!event1TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event1TriggerCB.Items.Add("Edge Triggered Alarm");
                }
                if (!event1TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event1TriggerCB.Items.Add("Edge Triggered Event");
                }
            }
            if (a1EM.SelectedIndex == 2)
            {
                this.alarm1EnableLabel.IsEnabled = true;
                this.alarm1EnableTextbox.IsEnabled = true;
                event1trigger.IsEnabled = true;
                event1TriggerCB.IsEnabled = true;
                if (!event1TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    event1TriggerCB.Items.Add("Level Triggered Alarm");
                }
                if (!event1TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event1TriggerCB.Items.Add("Edge Triggered Alarm");
                }
                if (!event1TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event1TriggerCB.Items.Add("Edge Triggered Event");
                }
            }
            if (a1EM.SelectedIndex == 3)
            {
                event1trigger.IsEnabled = true;
                event1TriggerCB.IsEnabled = true;
                this.alarm1EnableLabel.IsEnabled = true;
                this.alarm1EnableTextbox.IsEnabled = true;
                if (event1TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    event1TriggerCB.Items.Remove("Level Triggered Alarm");
                }
                if (!event1TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event1TriggerCB.Items.Add("Edge Triggered Alarm");
                }
                if (!event1TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event1TriggerCB.Items.Add("Edge Triggered Event");
                }
            }


            
            
        }

        /// <summary>
        /// Applies the same rules as a1EM_SelectionChanged to alarm 2's controls.
        /// </summary>
        private void a2EM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (a2EM.SelectedIndex == 0)
            {
                if (event2TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    event2TriggerCB.Items.Remove("Level Triggered Alarm");
                }
                if (event2TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event2TriggerCB.Items.Remove("Edge Triggered Alarm");
                }
                if (event2TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event2TriggerCB.Items.Remove("Edge Triggered Event");
                }
                event2trigger.IsEnabled = false;
                event2TriggerCB.IsEnabled = false;
                this.alarm2EnableLabel.IsEnabled = false;
                this.alarm2EnableTextbox.IsEnabled = false;
                this.alarm2EnableTextbox.Text = "";
            }
            if (a2EM.SelectedIndex == 1)
            {
                event2trigger.IsEnabled = true;
                event2TriggerCB.IsEnabled = true;
                this.alarm2EnableLabel.IsEnabled = true;
                this.alarm2EnableTextbox.IsEnabled = true;
                if (!event2TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    event2TriggerCB.Items.Add("Level Triggered Alarm");
                }
                if (!event2TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event2TriggerCB.Items.Add("Edge Triggered Alarm");
                }
                if (!event2TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event2TriggerCB.Items.Add("Edge Triggered Event");
                }
            }
            if (a2EM.SelectedIndex == 2)
            {
                event2trigger.IsEnabled = true;
                event2TriggerCB.IsEnabled = true;
                this.alarm2EnableLabel.IsEnabled = true;
                this.alarm2EnableTextbox.IsEnabled = true;
                if (!event2TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    event2TriggerCB.Items.Add("Level Triggered Alarm");
                }
                if (!event2TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event2TriggerCB.Items.Add("Edge Triggered Alarm");
                }
                if (!event2TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event2TriggerCB.Items.Add("Edge Triggered Event");
                }
            }
            if (a2EM.SelectedIndex == 3)
            {
                event2trigger.IsEnabled = true;
                event2TriggerCB.IsEnabled = true;
                this.alarm2EnableLabel.IsEnabled = true;
                this.alarm2EnableTextbox.IsEnabled = true;
                if (event2TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    event2TriggerCB.Items.Remove("Level Triggered Alarm");
                }
                if (!event2TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event2TriggerCB.Items.Add("Edge Triggered Alarm");
                }
                if (!event2TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event2TriggerCB.Items.Add("Edge Triggered Event");
                }
            }

            
        }

        private void event1TriggerCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void event2TriggerCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void K_Button_Click(object sender, RoutedEventArgs e)
        {
            // getout stays true unless the chosen address belongs to another block; then the
            // dialog stays open instead of closing.
            bool getout = true;
            // Fields are copied onto the tag first, so they stay changed even when the address
            // check below returns early or rejects the address.
            this.newAT.Name = this.text1.Text;
            this.newAT.access = "Read Only";
            this.newAT.blockInput = BlockInput;
            this.newAT.onState = this.onstatetb.Text;
            this.newAT.offState = this.offstatetb.Text;
            this.newAT.dataLabel = this.labName.Text;
            this.newAT.dataDescription = this.commentTXT.Text;
            this.newAT.Alarm1EventMode = this.a1EM.Text;
            this.newAT.Alarm2EventMode = this.a2EM.Text;
            this.newAT.Alarm1Enable = this.alarm1EnableTextbox.Text;
            this.newAT.Alarm2Enable = this.alarm2EnableTextbox.Text;
            // Each trigger sets its own defaults. A level alarm gets automatic accept, a siren and
            // empty active and clear actions; an edge alarm gets a siren and an empty active
            // action; an edge event gets only an empty active action. Values that a trigger does
            // not touch keep their earlier contents, and with no trigger chosen none of them
            // change.
            if (this.event1TriggerCB.Text == "Level Triggered Alarm")
            {
                this.newAT.Alarm1Trigger = "Level Triggered Alarm";
                this.newAT.Alarm1Accept = "Automatic";
                this.newAT.Alarm1Siren = "Yes";
                this.newAT.Alarm1onActive = "";
                this.newAT.Alarm1onClear = "";
            }
            if (this.event1TriggerCB.Text == "Edge Triggered Alarm")
            {
                this.newAT.Alarm1Trigger = "Edge Triggered Alarm";
                this.newAT.Alarm1Siren = "Yes";
                this.newAT.Alarm1onActive = "";
            }
            if (this.event1TriggerCB.Text == "Edge Triggered Event")
            {
                this.newAT.Alarm1Trigger = "Edge Triggered Event";
                this.newAT.Alarm1onActive = "";
            }
            if (this.event2TriggerCB.Text == "Level Triggered Alarm")
            {
                this.newAT.Alarm2Trigger = "Level Triggered Alarm";
                this.newAT.Alarm2Accept = "Automatic";
                this.newAT.Alarm2Siren = "Yes";
                this.newAT.Alarm2onActive = "";
                this.newAT.Alarm2onClear = "";
            }
            if (this.event2TriggerCB.Text == "Edge Triggered Alarm")
            {
                this.newAT.Alarm2Trigger = "Edge Triggered Alarm";
                this.newAT.Alarm2Siren = "Yes";
                this.newAT.Alarm2onActive = "";
            }
            if (this.event2TriggerCB.Text == "Edge Triggered Event")
            {
                this.newAT.Alarm2Trigger = "Edge Triggered Event";
                this.newAT.Alarm2onActive = "";
            }
            short coil;
            // The address must parse as a 16-bit signed integer, so 40000 fails. On failure the
            // method returns with the dialog still open.
            if (!Int16.TryParse(this.textmod.Text, out coil))
            {
                MessageBox.Show("Modbus address must be a whole number", "Invalid Modbus address", MessageBoxButton.OK);
                return;
            }
            // A coil counts as taken only when it is in usedCoils and mapped to a different block;
            // a coil already mapped to this block is not taken.
            bool coilTaken = bas.thisNodeManager.MDBList.usedCoils.ContainsKey(coil) && bas.thisNodeManager.MDBList.usedCoils[coil] != this.sinkBlocktoTag;
            // When the new coil is usable, the tag's previous coil is released, but only if this
            // block owns it. For example, a tag at 5 moved to a free 7 drops 5 and claims 7; a tag
            // kept at 5 drops 5 and claims it again just below.
            if (this.newAT.sourceAddress != null && !coilTaken)
            {
                if (bas.thisNodeManager.MDBList.usedCoils.ContainsKey(Convert.ToInt16(newAT.sourceAddress)) && bas.thisNodeManager.MDBList.usedCoils[Convert.ToInt16(newAT.sourceAddress)] == this.sinkBlocktoTag)
                {
                    bas.thisNodeManager.MDBList.usedCoils.Remove(Convert.ToInt16(newAT.sourceAddress));
                }
            }
            // A coil held by another block is left alone and reported as an error. In every other
            // case the coil ends up mapped to this block.
            if (!bas.thisNodeManager.MDBList.usedCoils.ContainsKey(coil))
            {
                bas.thisNodeManager.MDBList.usedCoils.Add(coil, this.sinkBlocktoTag);
                this.newAT.sourceAddress = this.textmod.Text;
            }
            else
            {
                if (coilTaken)
                {
                    MessageBox.Show("Modbus address already in use, choose another","Repeat Modbus address",MessageBoxButton.OK);
                    getout = false;
                }
            }
            if (getout)
            {
                this.newAT.sourceAddress = this.textmod.Text;
            }
            this.newAT.AlarmNode = dc.Node;

            thispageTag = this.newAT;
            // The field-edit flag is set on thispageTag, which is the same object as newAT.
            if (this.fieldEdit.IsChecked == true)
            {
                thispageTag.FieldEditable = true;
            }
            else
            {
                thispageTag.FieldEditable = false;
            }
            // The tag is compiled after all fields, the address and the field-edit flag are set,
            // and this happens even when the address was rejected.
            this.thispageTag.CompileTag();
            if (newConnection)
            {
                sinkBlocktoTag.at = thispageTag;
                sinkBlocktoTag.valType = valueType;
            }
            #region resizing
            // Assumes the block's content is a Border wrapping a TextBlock; otherwise these casts
            // throw. The width snaps up to the next 20-pixel step plus 5. For example, text 47.3
            // wide rounds to 47, 47/20 is 2, plus one gives 3 blocks, so the width is 65. An exact
            // 60 gives 4 blocks and 85, so there is always spare space, and the height is fixed at
            // 25.
            Border b = (Border)sinkBlocktoTag.Content;
            TextBlock t = (TextBlock)b.Child;
            t.VerticalAlignment = VerticalAlignment.Center;
            FormattedText ft = new FormattedText(
                t.Text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(t.FontFamily, t.FontStyle, t.FontWeight, t.FontStretch),
                t.FontSize,
                Brushes.Black);
            Size s = new Size(ft.Width, ft.Height);
            int blocks = Convert.ToInt32(s.Width) / 20;
            blocks++;
            t.Width = s.Width;
            t.Height = s.Height;

            b.Width = 20 * blocks + 5;
            b.Height = 25;
            
            sinkBlocktoTag.Width = b.Width;
            sinkBlocktoTag.Height = b.Height;
            sinkBlocktoTag.updateToolTip(); 
            #endregion;
            // Tags on a block input are not off-pageable; all other tags are.
            if (!BlockInput)
            {
                newAT.Offpageable = true;
            }
            else
            {
                newAT.Offpageable = false;
            }
            if (getout)
            {
                // A true DialogResult tells the caller that thispageTag holds the finished tag.
                this.DialogResult = true;
                this.Close();
            }
            
            
        }
    }
}
