/*
 * A dialog that edits a parameter-flag block's name, value and comment. Confirm replaces the
 * block's ParamFlag with a new one. If the name changed, the "P: name" label is rewritten through
 * a XAML save-and-load round trip. The flag's value is then pushed into every input wired to the
 * block's connectors.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml;
using System.IO;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for ParamFlagWindow.xaml
    /// </summary>
    public partial class ParamFlagWindow : Window
    {
        DesignerItem ParamBlock;
        string previousName;
        Connection thisConnection;
        List<DesignerItem> targetItem;
        List<BelviLia.Input> targetInput;
        public ParamFlagWindow(DesignerItem PBlock)
        {
            basic_settup b = basic_settup.Instance;
            this.Owner = b;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ParamBlock = PBlock;
            InitializeComponent();
            // A new block has no flag yet, so the fields start blank and previousName stays null.
            if (PBlock.pF != null)
            {
                textName.Text = PBlock.pF.Name;
                previousName = PBlock.pF.Name;
                textVal.Text = PBlock.pF.value;
                textComm.Text = PBlock.pF.comment;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ParamFlag pf = new ParamFlag(textName.Text, textVal.Text, textComm.Text);
            ParamBlock.pF = pf;
            if (ParamBlock.pF.Name != previousName)
            {
                string reinstantiate = XamlWriter.Save(ParamBlock.Content);
                // The label text has the form "P: " + name, so the old and new strings are built
                // the same way before replacing.
                string newstring = reinstantiate.Replace("Text=\"" + DesignerItem.XamlLabelText("P: " + previousName) + "\"", "Text=\"" + DesignerItem.XamlLabelText("P: " + textName.Text) + "\"");
                object newobject = XamlReader.Load(XmlReader.Create(new StringReader(newstring)));
                ParamBlock.Content = newobject;
            }

            // Collect every connector of this block from its canvas, then walk each connection
            // leaving it.
            List<Connector> thisBlockConnectors = new List<Connector>();
            DesignerCanvas canvas3 = (DesignerCanvas)ParamBlock.Parent;
            canvas3.GetConnectors(ParamBlock, thisBlockConnectors);
            targetItem = new List<DesignerItem>();
            targetInput =  new List<BelviLia.Input>();
            foreach (Connector c2 in thisBlockConnectors)
            {
                foreach (Connection tempcon in c2.Connections)
                {
                    // The sink item and its input are recorded for each connection.
                    targetItem.Add(tempcon.Sink.ParentDesignerItem);
                    targetInput.Add(tempcon.Input);
                    VisualBlock current7 = (VisualBlock)tempcon.Sink.ParentDesignerItem.Content;
                    foreach (BelviLia.Input thisInput in current7.Inputs)
                    {
                        // Inputs are matched by name, so both the sink block's own input and the
                        // connection's input object receive the value.
                        if (thisInput.Name == tempcon.Input.Name)
                        {
                            thisInput.Value = ParamBlock.pF.value;
                            tempcon.Input.Value = ParamBlock.pF.value;
                        }
                    }
                }
            }

            this.DialogResult = true;
            this.Close();
        }
    }
}
