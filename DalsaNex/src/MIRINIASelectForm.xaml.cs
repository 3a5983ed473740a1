/*
 * A dialog for choosing an attached device, found by USB serial number and opened through a Modbus
 * ASCII connection. The ShowDialogIfNeeded variants count the attached devices first. With none
 * they show a message, with exactly one they open it directly and check its firmware, memory map
 * and product code, and with more they show this window. When the window loads, it opens a
 * connection to each matching device and keeps it in that row's Tag. OK keeps one selected
 * connection and closes the rest, and Cancel closes them all. The result is handed back through
 * the shared SelectedConnection field.
 */
using System;
using System.Windows.Forms;
using BelviLia;
using System.Xml.Serialization;
using System.Drawing.Printing;
using System.Windows.Controls;
using System.Windows;
using DalsaNex;
using DalsaNex.Resources.Exceptions;
namespace DalsaNex
{
    public partial class MIRINIASelectForm : Window
    {
        /// <summary>
        /// Holds the chosen open connection when a method returns true. It is set to null where a
        /// checked device is rejected.
        /// </summary>
        public MIRINIAConnection SelectedConnection;
        public MIRINIASelectForm()
        {


            // The window is owned by the basic_settup singleton and centred on it.
            basic_settup obj = basic_settup.Instance;
            this.Owner = (Window)obj;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
        }

        /// <summary>
        /// Checks only that the single device's firmware version is at least 2; readorWrite plays
        /// no part here.
        /// </summary>
        public bool? ShowDialogIfNeededEdit(bool readorWrite)
        {
            string[] fscs = UsbCsWrapper.ListAttachedFSCsByUSBSN();
            // With two or more devices the user picks one in the window, and the window's
            // DialogResult becomes the return value.
            switch (fscs.Length)
            {
                default:
                    return ShowDialog();
                case 0:
                    System.Windows.MessageBox.Show("Please connect a MIRINIA and try again", "No MIRINIA Available", System.Windows.MessageBoxButton.OK);
                    return false;
                case 1:
                    try
                    {
                        SelectedConnection = new MIRINIAConnection(new ModbusAscii(new UsbCsWrapper(fscs[0])));
                        // Any version below 2 is refused as pre-release firmware.
                        if (SelectedConnection.FirmVer >= 2)
                        {
                            return true;
                        }
                        else
                        {
                    System.Windows.MessageBox.Show("This MIRINIA is using pre-release firmware.  This is a big problem, call for support.", "Bad Firmware", System.Windows.MessageBoxButton.OK);
                            return false;
                        }
                    }
                    catch (Exception f)
                    {
                        System.Windows.MessageBox.Show(f.Message, "No MIRINIA Available", System.Windows.MessageBoxButton.OK);
                        return false;
                    }
            }
        }

        //Flavor of ShowDialogIfNeeded that can be run if there a many attached FSCs
        public bool? ShowDialogIfNeeded(bool readorWrite, bool comp)
        {
            // When comp is true, the memory map and product code are compared against
            // CompareVariables; otherwise they are compared against GlobalVariables.
            string[] fscs = UsbCsWrapper.ListAttachedFSCsByUSBSN();
            switch (fscs.Length)
            {
                default:
                    return ShowDialog();
                case 0:
                    System.Windows.MessageBox.Show("Please connect a MIRINIA and try again", "No MIRINIA Available", System.Windows.MessageBoxButton.OK);
                    return false;
                case 1:
                    try
                    {
                        SelectedConnection = new MIRINIAConnection(new ModbusAscii(new UsbCsWrapper(fscs[0])));
                        if (SelectedConnection.FirmVer >= 2)
                        {
                            if (comp)
                            {
                                // With readorWrite false this check is skipped, and so is the
                                // product code check below, because the "|| readorWrite == false"
                                // branch then returns true.
                                if ((SelectedConnection.MemMap != CompareVariables.MEMORY_MAP_VERSION) && (readorWrite != false))
                                {
                                    System.Windows.MessageBox.Show("The MIRINIA's Firmware version (" + SelectedConnection.FirmVer +
                                            ") is not the same as this configurations Firmware Version (" + CompareVariables.FIRMWARE_MAJOR_VERSION +
                                            ").  Please Convert your config to the appropriate version or update the firmware on the MIRINIA",
                                            "Incompatible MIRINIA", System.Windows.MessageBoxButton.OK);

                                    // The connection is closed before the field is cleared, so the
                                    // port is released.
                                    SelectedConnection.Close();
                                    SelectedConnection = null;
                                    return false;
                                }

                                else if ((SelectedConnection.productID == CompareVariables.PRODUCT_CODE) || (readorWrite == false))
                                {
                                    return true;
                                }
                                else
                                {
                                    // This throw sits inside the try block, so the catch below
                                    // handles it: its message is shown and the method returns
                                    // false.
                                    throw new NotMIRINIAError("You are not connected to an MIRINIA, or your MIRINIA needs a firmware update.");
                                }
                            }
                            else if ((SelectedConnection.MemMap != GlobalVariables.MEMORY_MAP_VERSION) && (readorWrite != false))
                            {
                                System.Windows.MessageBox.Show("The MIRINIA's Firmware version (" + SelectedConnection.FirmVer +
                                        ") is not the same as this configurations Firmware Version (" + GlobalVariables.FIRMWARE_MAJOR_VERSION +
                                        ").  Please Convert your config to the appropriate version or update the firmware on the MIRINIA",
                                        "Incompatible MIRINIA", System.Windows.MessageBoxButton.OK);

                                SelectedConnection.Close();
                                SelectedConnection = null;
                                return false;
                            }
                            else if ((SelectedConnection.productID == GlobalVariables.PRODUCT_CODE) || (readorWrite == false))
                            {
                                return true;
                            }
                            else
                            {
                                throw new NotMIRINIAError("You are not connected to an MIRINIA, or your MIRINIA needs a firmware update.");
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("This MIRINIA is using pre-release firmware.  This is a big problem, call for support.", "Bad Firmware", System.Windows.MessageBoxButton.OK);
                            return false;
                        }
                    }
                    catch (Exception f)
                    {
                        System.Windows.MessageBox.Show(f.Message, "No MIRINIA Available", System.Windows.MessageBoxButton.OK);
                        return false;
                    }
            }
        }

        /// <summary>
        /// Adds one row for each attached device that opens and reports its serial number and
        /// release name. Each row shows the serial number and version.
        /// </summary>
        private void MIRINIASelectForm_Load(object sender, EventArgs e)
        {
            string[] FSCs = UsbCsWrapper.ListAttachedFSCsByUSBSN();

            foreach (string sn in FSCs)
            {
                string serialnumber, version;
                MIRINIAConnection connection;
                try
                {
                    connection = new MIRINIAConnection(new ModbusAscii(new UsbCsWrapper(sn)));
                    serialnumber = MIRINIAOp.GetSerialNumber(connection);
                    version = connection.ItemDef.ReleaseName;
                }
                catch (Exception)
                {
                    // A device whose connection or serial number read fails is left out of the
                    // list without a message.
                    continue;
                }
                // Only devices whose product code matches GlobalVariables get a row.
                if (connection.productID == GlobalVariables.PRODUCT_CODE)
                {
                    System.Windows.Controls.ListViewItem item = new System.Windows.Controls.ListViewItem() { Content = new string[] { serialnumber, version } };
                    // The row owns this open connection; OK, Cancel and the selection handler
                    // close it through Tag.
                    item.Tag = connection;
                    listViewFSCs.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Keeps the first selected row's connection open and closes the connection of every other
        /// row, including any further selected rows.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            bool isSelectionMade = false;
            foreach (System.Windows.Controls.ListViewItem item in listViewFSCs.Items)
            {
                // isSelectionMade lets only the first selected row through; for example, with rows
                // A and B both selected, A is kept and B is closed.
                if (item.IsSelected && (!isSelectionMade))
                {
                    isSelectionMade = true;
                }
                else
                {
                    ((MIRINIAConnection)item.Tag).Close();
                }
            }
            // Setting DialogResult closes the dialog, so it is set once, after the rows are
            // walked. OK with no row selected closes the dialog with false.
            DialogResult = isSelectionMade;
        }

        /// <summary>
        /// Closes every row's connection without setting DialogResult.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            foreach (System.Windows.Controls.ListViewItem item in listViewFSCs.Items)
            {
                ((MIRINIAConnection)item.Tag).Close();
            }
        }

        /// <summary>
        /// Sets SelectedConnection to the first selected row's connection. If that device's memory
        /// map differs from GlobalVariables, it closes the connection, clears the field and
        /// deselects the row.
        /// </summary>
        private void listViewFSCs_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listViewFSCs.SelectedItems.Count > 0)
            {
                System.Windows.Controls.ListViewItem thisitem = (System.Windows.Controls.ListViewItem)listViewFSCs.SelectedItems[0];
                SelectedConnection = (MIRINIAConnection)thisitem.Tag;
                if ((SelectedConnection.MemMap != GlobalVariables.MEMORY_MAP_VERSION))
                {
                    System.Windows.MessageBox.Show("The MIRINIA's Firmware version (" + SelectedConnection.FirmVer +
                            ") is not the same as this configurations Firmware Version (" + GlobalVariables.FIRMWARE_MAJOR_VERSION +
                            ").  Please Convert your config to the appropriate version or update the firmware on the MIRINIA",
                            "Incompatible MIRINIA", System.Windows.MessageBoxButton.OK);
                    SelectedConnection.Close();
                    SelectedConnection = null;
                    // Deselecting the row raises another selection change, and with nothing
                    // selected that call sets SelectedConnection to null.
                    thisitem.IsSelected = false;
                    return;
                }
            }
            else
            {
                SelectedConnection = null;
            }
        }

        private void MIRINIASelectForm_Shown(object sender, EventArgs e)
        {
            // Keyboard focus starts on the device list.
            listViewFSCs.Focus();

        }
    }
}
