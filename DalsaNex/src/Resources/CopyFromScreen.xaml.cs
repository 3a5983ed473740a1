/*
 * Chooses which of four fields, dataTo, dataFrom, displayTo and displayFrom, the register data
 * tags in a list take over from a source item's tag. The constructor sets each check box from what
 * the other tags already record in their thingsToInherit maps. Button_Click writes each ticked
 * field into every descendant with the ancestor's name, drops unticked fields that still name this
 * ancestor, then passes the ancestor and descendants to the node manager's inheritance manager.
 * Ancestor and Descendants are filled in the constructor and used by the button handler.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for CopyFromScreen.xaml
    /// </summary>
    public partial class CopyFromScreen : Window
    {

        /// <summary>
        /// The source item's tag; stays null when the source is not a DesignerItem or has no tag.
        /// </summary>
        private DataTag Ancestor;
        /// <summary>
        /// Tags of every other item in the list whose itemType is "DataTagFlag" and valType is
        /// "register".
        /// </summary>
        private List<DataTag> Descendants;

        public CopyFromScreen(object source, List<DesignerItem> dIList)
        {
            
            
            InitializeComponent();
            
            Descendants = new List<DataTag>();
            // Only a source whose type is exactly DesignerItem, not a subclass, fills the dialog;
            // otherwise Descendants stays empty and the boxes are left as they are.
            if (source.GetType() == typeof(DesignerItem))
            {
                // Removes the source from the caller's own list so it is not counted as its own
                // descendant.
                dIList.Remove((DesignerItem)source);
                if(((DesignerItem)source).dt != null)
                {
                    Ancestor = ((DesignerItem)source).dt;
                }
                
                // This first loop also collects Descendants, so it cannot break early and uses a
                // flag instead; reading Ancestor.Name in it needs the source to have had a tag.
                bool dataToSettled = false;
                foreach (DesignerItem d in dIList)
                {
                    if ((d.itemType == "DataTagFlag") && (d.valType == "register"))
                    {
                        Descendants.Add(d.dt);
                        // Tags with a null thingsToInherit are still collected but leave the box
                        // as it is.
                        if(!dataToSettled && d.dt.thingsToInherit != null)
                        {
                            if (d.dt.thingsToInherit.ContainsKey("dataTo"))
                            {
                                if(d.dt.thingsToInherit["dataTo"] == Ancestor.Name)
                                {
                                    this.dataToCB.IsChecked = true;
                                }
                                else
                                {
                                    this.dataToCB.IsChecked = false;
                                    // The first tag that lacks this field, or inherits it from
                                    // another tag, unticks the box, and later tags no longer change it.
                                    dataToSettled = true;
                                }
                            }
                            else
                            {
                                this.dataToCB.IsChecked = false;
                                dataToSettled = true;
                            }                            
                        }
                    }
                }
                // The box ends ticked only if every register tag with a map has dataFrom equal to
                // the ancestor's name; for tags naming A, B, A with ancestor A it is ticked by the
                // first, unticked by the second, and the loop stops there.
                foreach (DesignerItem d in dIList)
                {
                    if ((d.itemType == "DataTagFlag") && (d.valType == "register"))
                    {
                        if (d.dt.thingsToInherit != null)
                        {
                            if (d.dt.thingsToInherit.ContainsKey("dataFrom"))
                            {
                                if (d.dt.thingsToInherit["dataFrom"] == Ancestor.Name)
                                {
                                    this.dataFroCB.IsChecked = true;
                                }
                                else
                                {
                                    this.dataFroCB.IsChecked = false;
                                    break;
                                }
                            }
                            else
                            {
                                this.dataFroCB.IsChecked = false;
                                break;
                            }
                        }
                    }
                }

                // Same rule for displayTo.
                foreach (DesignerItem d in dIList)
                {
                    if ((d.itemType == "DataTagFlag") && (d.valType == "register"))
                    {
                        if (d.dt.thingsToInherit != null)
                        {
                            if (d.dt.thingsToInherit.ContainsKey("displayTo"))
                            {
                                if (d.dt.thingsToInherit["displayTo"] == Ancestor.Name)
                                {
                                    this.dispToCB.IsChecked = true;
                                }
                                else
                                {
                                    this.dispToCB.IsChecked = false;
                                    break;
                                }
                            }
                            else
                            {
                                this.dispToCB.IsChecked = false;
                                break;
                            }
                        }
                    }
                }

                // Same rule for displayFrom.
                foreach (DesignerItem d in dIList)
                {
                    if ((d.itemType == "DataTagFlag") && (d.valType == "register"))
                    {
                        if (d.dt.thingsToInherit != null)
                        {
                            if (d.dt.thingsToInherit.ContainsKey("displayFrom"))
                            {
                                if (d.dt.thingsToInherit["displayFrom"] == Ancestor.Name)
                                {
                                    this.dispFroCB.IsChecked = true;
                                }
                                else
                                {
                                    this.dispFroCB.IsChecked = false;
                                    break;
                                }
                            }
                            else
                            {
                                this.dispFroCB.IsChecked = false;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies each ticked field to every descendant and removes each unticked one, then hands
        /// the set to the inheritance manager, which copies the ticked ranges now; then closes.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            basic_settup MainWindowInstance = basic_settup.Instance;

            foreach (DataTag d in this.Descendants)
            {
                // A ticked field is added only when the key is absent, so an entry already naming
                // another ancestor is kept; a missing map is created first.
                if (dataToCB.IsChecked == true)
                {
                    if(d.thingsToInherit != null)
                    {
                        if (d.thingsToInherit.ContainsKey("dataTo") == false)
                        {
                            d.thingsToInherit.Add("dataTo", this.Ancestor.Name);
                        }
                    }
                    else
                    {
                        d.thingsToInherit = new Dictionary<string, string>();
                        d.thingsToInherit.Add("dataTo", this.Ancestor.Name);
                    }
                }
                else if (d.thingsToInherit != null)
                {
                    // An unticked field is removed only when it names this ancestor, leaving links
                    // to other tags intact.
                    if (d.thingsToInherit.ContainsKey("dataTo") && d.thingsToInherit["dataTo"] == Ancestor.Name)
                    {
                        d.thingsToInherit.Remove("dataTo");
                    }
                    
                }
                if (dataFroCB.IsChecked == true)
                {
                    if (d.thingsToInherit != null)
                    {
                        if (d.thingsToInherit.ContainsKey("dataFrom") == false)
                        {
                            d.thingsToInherit.Add("dataFrom", this.Ancestor.Name);
                        }
                    }
                    else
                    {
                        d.thingsToInherit = new Dictionary<string, string>();
                        d.thingsToInherit.Add("dataFrom", this.Ancestor.Name);
                    }
                }
                else if (d.thingsToInherit != null)
                {
                    if (d.thingsToInherit.ContainsKey("dataFrom")  && d.thingsToInherit["dataFrom"] == Ancestor.Name)
                    {
                        d.thingsToInherit.Remove("dataFrom");
                    }                    
                }

                if (dispToCB.IsChecked == true)
                {
                    if (d.thingsToInherit != null)
                    {
                        if (d.thingsToInherit.ContainsKey("displayTo") == false)
                        {
                            d.thingsToInherit.Add("displayTo", this.Ancestor.Name);
                        }
                    }
                    else
                    {
                        d.thingsToInherit = new Dictionary<string, string>();
                        d.thingsToInherit.Add("displayTo", this.Ancestor.Name);
                    }
                }
                else if (d.thingsToInherit != null)
                {
                    if (d.thingsToInherit.ContainsKey("displayTo") && d.thingsToInherit["displayTo"] == Ancestor.Name)
                    {
                        d.thingsToInherit.Remove("displayTo");
                    }
                   
                }
                if (dispFroCB.IsChecked == true)
                {
                    if (d.thingsToInherit != null)
                    {
                        if (!d.thingsToInherit.ContainsKey("displayFrom"))
                        {
                            d.thingsToInherit.Add("displayFrom", this.Ancestor.Name);
                        }
                    }
                    else
                    {
                        d.thingsToInherit = new Dictionary<string, string>();
                        d.thingsToInherit.Add("displayFrom", this.Ancestor.Name);
                    }
                }
                else if (d.thingsToInherit != null && d.thingsToInherit.ContainsKey("displayFrom") && d.thingsToInherit["displayFrom"] == Ancestor.Name)
                {
                    d.thingsToInherit.Remove("displayFrom");
                }
            }

            // Descendants is passed as built by the constructor, including tags whose four fields
            // are now all unticked.
            MainWindowInstance.thisNodeManager.inheritanceManager.addinheritance(Ancestor, Descendants);
            MainWindowInstance.thisNodeManager.inheritanceManager.applyInheritance(Ancestor);
            // Closes without setting DialogResult, so if the window was shown with ShowDialog it
            // returns false even after the changes are applied.
            this.Close();
        }
    }
}
