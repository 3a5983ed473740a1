/*
 * Tracks which channel numbers on a node are already claimed by blocks, in four separate maps for
 * analog inputs, discrete inputs, analog 4-20 outputs and relay outputs. checkInput registers a
 * block's channel input and, on a clash, moves it to the lowest free number; removeInput frees the
 * number again. The input's Name picks the map, and names outside the four channel kinds are
 * ignored by both. The fixed counts bound only the search for a free number, which starts at 1 and
 * yields -1 when every number is taken.
 */
using BelviLia;
using System;
using System.Collections.Generic;
using System.Windows;

namespace DalsaNex.Resources
{
    /// <summary>
    /// This is a simple class that will act as a list.  We will place
    /// all the assigned numbers that are contained in analog or digital
    /// input blocks in here so if another one gets placed we can ensure
    /// it cannot be placed with the same value as another.  In the 
    /// vb code we dealt with this by on save/rebuild telling the compiler
    /// where to place an input in the package.  We can avoid that here
    /// by preventing it from being placed in the first place.
    /// </summary>
    public class ChannelList
    {
        /// <summary>
        /// Each map is keyed by channel number and holds the DesignerItem that owns it; a number
        /// appears at most once per map, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        public Dictionary<int, DesignerItem> numberedAnalogInputs;
        public Dictionary<int, DesignerItem> numberedDiscreteInputs;
        public Dictionary<int, DesignerItem> numberedRelayOutputs;
        public Dictionary<int, DesignerItem> numberedAnalog420s;

        /// <summary>
        /// Highest channel number searched for each kind: 24 discrete inputs, 10 relay outputs, 8
        /// analog inputs and 3 analog 4-20 outputs.
        /// </summary>
        private int totaldin = 24;
        private int totalrelayout = 10;
        private int totalain = 8;
        private int totalaOut420 = 3;

        public ChannelList()
        {
            numberedAnalogInputs = new Dictionary<int, DesignerItem>();
            numberedDiscreteInputs = new Dictionary<int, DesignerItem>();
            numberedRelayOutputs = new Dictionary<int, DesignerItem>();
            numberedAnalog420s = new Dictionary<int, DesignerItem>();
        }

        /// <summary>
        /// Frees the channel named by the input's value; a number that is not in the map is left
        /// alone, and a value that does not convert to a 16-bit integer makes Convert.ToInt16
        /// throw.
        /// </summary>
        public void removeInput(Input i)
        {
            switch (i.Name)
            {
                case "bInChannelAI":
                    numberedAnalogInputs.Remove(Convert.ToInt16(i.Value));
                    break;
                case "bInChannelDI":
                    numberedDiscreteInputs.Remove(Convert.ToInt16(i.Value));
                    break;
                case "bInChannelAO":
                    numberedAnalog420s.Remove(Convert.ToInt16(i.Value));
                    break;
                case "bInChannelDO":
                    numberedRelayOutputs.Remove(Convert.ToInt16(i.Value));
                    break;
            }
        }

        /// <summary>
        /// A number not yet in the map is stored as given, and the 1-to-N bounds apply only when a
        /// clash forces a search; for example with analog inputs 1, 2 and 4 taken, a block asking
        /// for 2 gets its value rewritten to "3" and is stored under 3.
        /// </summary>
        public void checkInput(Input i, DesignerItem newItem)
        {
            switch (i.Name)
            {
                case "bInChannelAI":
                    if (numberedAnalogInputs.ContainsKey(Convert.ToInt16(i.Value)))
                    {
                        i.Value = findnextavailableAin().ToString();
                        // Only the search's -1 result fails this test; the value then stays "-1",
                        // nothing is stored and the user is told every channel is used.
                        if (Convert.ToInt16(i.Value) > 0)
                        {
                            numberedAnalogInputs.Add(Convert.ToInt16(i.Value), newItem);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("You have already assigned all the AIN channels for this Node.  The Channel for this block will be set to -1.  Please make sure to free up a channel for this block or delete it.", "All Channels used", MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        numberedAnalogInputs.Add(Convert.ToInt16(i.Value), newItem);
                    }
                    break;
                case "bInChannelDI":
                    if (numberedDiscreteInputs.ContainsKey(Convert.ToInt16(i.Value)))
                    {
                        //If it is already taken use the next avail
                        i.Value = findnextavailableDin().ToString();
                        if (Convert.ToInt16(i.Value) > 0)
                        {
                            numberedDiscreteInputs.Add(Convert.ToInt16(i.Value), newItem);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("You have already assigned all the DIN channels for this Node.  The Channel for this block will be set to -1.  Please make sure to free up a channel for this block or delete it.", "All Channels used", MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        numberedDiscreteInputs.Add(Convert.ToInt16(i.Value), newItem);
                    }
                    break;
                case "bInChannelAO":
                    if (numberedAnalog420s.ContainsKey(Convert.ToInt16(i.Value)))
                    {
                        i.Value = findnextavailableAout().ToString();
                        if (Convert.ToInt16(i.Value) > 0)
                        {
                            numberedAnalog420s.Add(Convert.ToInt16(i.Value), newItem);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("You have already assigned used all the AOut channels for his Node.  The Channel for this block will be set to -1.  Please make sure to free up a channel for this block or delete it.", "All Channels used", MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        numberedAnalog420s.Add(Convert.ToInt16(i.Value), newItem);
                    }
                    break;
                case "bInChannelDO":
                    if (numberedRelayOutputs.ContainsKey(Convert.ToInt16(i.Value)))
                    {
                        i.Value = findnextavailableDout().ToString();
                        if (Convert.ToInt16(i.Value) > 0)
                        {
                            numberedRelayOutputs.Add(Convert.ToInt16(i.Value), newItem);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("You have already assigned used all the DOut channels for his Node.  The Channel for this block will be set to -1.  Please make sure to free up a channel for this block or delete it.", "All Channels used", MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        numberedRelayOutputs.Add(Convert.ToInt16(i.Value), newItem);
                    }
                    break;
            }
        }

        /// <summary>
        /// Scans 1 to 8 upward and returns the first number not in the map, so with 1, 2 and 3
        /// taken it returns 4 and with all eight taken it returns -1.
        /// </summary>
        public int findnextavailableAin()
        {
            int ret = -1;
            for (int i = 1; i <= totalain; i++)
            {
                if (!numberedAnalogInputs.ContainsKey(i))
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Same scan over discrete inputs 1 to 24.
        /// </summary>
        public int findnextavailableDin()
        {
            int ret = -1;
            for (int i = 1; i <= totaldin; i++)
            {
                if (!numberedDiscreteInputs.ContainsKey(i))
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Same scan over analog 4-20 outputs 1 to 3.
        /// </summary>
        public int findnextavailableAout()
        {
            int ret = -1;
            for (int i = 1; i <= totalaOut420; i++)
            {
                if (!numberedAnalog420s.ContainsKey(i))
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Same scan over relay outputs 1 to 10.
        /// </summary>
        public int findnextavailableDout()
        {
            int ret = -1;
            for (int i = 1; i <= totalrelayout; i++)
            {
                if (!numberedRelayOutputs.ContainsKey(i))
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }
    }
}
