/*
 * Displays a block as a bordered white box whose centred text is built from the block's name,
 * number and chosen input values. The Block constructor copies identity, storage and function data
 * and the input and output lists, and sizes the occupiedInp and occupiedOut arrays to match.
 * changeTextBlock regenerates that text after input values change, adding a readable logic
 * expression for blckLOGIC blocks. CloneInputs returns copies made through each Input's Clone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelviLia;
using System.ComponentModel;

namespace DalsaNex
{
    public class VisualBlock: Border
    {
        public List<Input> Inputs = new List<Input>();
        public List<Output> Outputs = new List<Output>();
        
        public string[] InputNames;
        public string[] OutputNames;

        /// <summary>
        /// One slot per input or output, created zero-filled by the Block constructor; the
        /// parameterless constructor leaves both arrays null.
        /// </summary>
        public int[] occupiedInp;
        public int[] occupiedOut;

        public string qName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
        public int FunctionNum { get; set; }

        public int blockNumber { get; set; }

        public int blockStorage { get; set; }
        public int blockRetStorage { get; set; }

        public int addNum { get; set; }

        public VisualBlock(Block item)
        {         
            // With hit testing off, mouse input passes through this box to whatever hosts it.
            IsHitTestVisible = false;

            qName = item.Name;
            DisplayName = item.DisplayName;
            Description = item.Description;
            FunctionNum = item.FunctionNum;
            blockNumber = item.blockNumber;
            blockStorage = item.BlockStorage;
            blockRetStorage = item.BlockRetStorage;
                

            Inputs = item.InputList;
            Outputs = item.OutputList;
            // ToArray gives arrays owned by this block, separate from the Block's name
            // collections.
            InputNames = item.InputNames.ToArray();
            OutputNames = item.OutputNames.ToArray();

            occupiedInp = new int[Inputs.Count];
            occupiedOut = new int[Outputs.Count];

            Background = Brushes.White;
            // Default size is 80 by 20; ResizeThumb later overwrites Width or Height to match the
            // hosting item.
            Width = 80;
            Height = 20;
            BorderBrush = Brushes.Black;
            BorderThickness = new Thickness(1);
            Child = new TextBlock { Text = this.DisplayName, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };                
        }

        /// <summary>
        /// Leaves Inputs and Outputs as empty lists, the name and occupied arrays null, and the
        /// other properties at their defaults.
        /// </summary>
        public VisualBlock()
        {
        }

        /// <summary>
        /// Returns a new list holding each input's Clone result in order, so adding to or removing
        /// from it leaves Inputs unchanged.
        /// </summary>
        public List<Input> CloneInputs()
        {
            List<Input> inputClone = new List<Input>();
            Input clone;
            foreach (Input inp in Inputs)
            {
                clone = (Input)inp.Clone();
                inputClone.Add(clone);
            }

            return inputClone;
        }

        /// <summary>
        /// Rebuilds the Child text: display name, then block number, then a two-line logic
        /// expression for blckLOGIC, then one "shortName : Value" line for each input flagged
        /// displayInBlock.
        /// </summary>
        public void changeTextBlock()
        {
            List<Input> inputList = new List<Input>();
            List<Input> inBlockDis = new List<Input>();
            foreach (Input inp in this.Inputs)
            {
                // An input named bInNONC is shown only when its Value is exactly "1"; any other
                // value hides it, overriding any earlier flag.
                if (inp.Name == "bInNONC")
                {
                    if (inp.Value == "1")
                    {
                        inp.displayInBlock = true;
                    }
                    else
                    {
                        inp.displayInBlock = false;
                    }
                }

                if (inp.displayInBlock == true)
                { inBlockDis.Add(inp); }
            }

            string disName = this.DisplayName + "\n" + this.blockNumber;
            if (this.qName == "blckLOGIC")
            {
                // blckLOGIC relies on fixed positions: Inputs[3] and [4] hold the operator codes,
                // and [5] to [7] the negation flags for A, B and C. Fewer than eight inputs throws
                // ArgumentOutOfRangeException.
                Input l1 = Inputs[3];
                Input l2 = Inputs[4];
                Input a1 = Inputs[5];
                Input a2 = Inputs[6];
                Input a3 = Inputs[7];

                string var1 = "";
                string op1 = "";
                string var2 = "";
                string op2 = "";
                string var3 = "";


                // Any value other than "0" gives the primed form.
                if (a1.Value == "0")
                {
                    op1 = "A";
                }
                else
                {
                    op1 = "A'";
                }

                if (a2.Value == "0")
                {
                    op2 = "B";
                }
                else
                {
                    op2 = "B'";
                }

                if (a3.Value == "0")
                {
                    var3 = "C";
                }
                else
                {
                    var3 = "C'";
                }

                // Codes 0 to 3 map to AND, OR, NAND and NOR, and any other code leaves var1 empty;
                // the second operator accepts only 0 and 1.
                switch (l1.Value)
                {
                    case "0":
                        var1 = "AND";
                        break;
                    case "1":
                        var1 = "OR";
                        break;
                    case "2":
                        var1 = "NAND";
                        break;
                    case "3":
                        var1 = "NOR";
                        break;
                }

                switch (l2.Value)
                {
                    case "0":
                        var2 = "AND";
                        break;
                    case "1":
                        var2 = "OR";
                        break;
                }

                // Example: l1 "1", l2 "0", a1 "0", a2 "1", a3 "0" gives "(A OR B')" on one line
                // and "AND C" on the next.
                string logicString = "(" + op1 + " " + var1 + " " + op2 + ")" + "\n" +
                                     var2 + " " + var3;

                disName = disName + "\n" + logicString;
            }

            foreach (Input inp in inBlockDis)
            {
                disName = disName + "\n" + inp.shortName + " : " + inp.Value;
            }

            // A new TextBlock replaces the Child each time, so nothing set on the previous one
            // carries over.
            this.Child = new TextBlock
            { Text = disName, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };   
        }
    }
}
