/*
 * Turns a sequence of block function numbers into a numbered list of visual blocks, then names
 * every block output as "B<blockNumber>.O<outputNumber>". Output names go to a discrete list when
 * the output's value type is "Bit" and to an analog list otherwise. BlocklistIn.makeblocklist
 * fills finalBlockList, which generateOutputs and the Outputlist constructor both read, so it has
 * to run before either of them. Arrays.buildOutputArrays applies the same naming to any block list
 * it is given.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace DalsaNex.InBuffer
{
    static class Arrays
    {
        /// <summary>
        /// Both out lists are created fresh on each call, so an empty blockList gives two empty
        /// lists. Blocks and their outputs keep their list order; for example, output 1 of block 2
        /// becomes "B2.O1".
        /// </summary>
        public static void buildOutputArrays(List<VisualBlock> blockList, out List<string> discreteOutputs, out List<string> analogOutputs)
        {
            analogOutputs = new List<string>();
            discreteOutputs = new List<string>();

            foreach (VisualBlock block in blockList)
            {
                foreach (BelviLia.Output otmp in block.Outputs)
                {
                    if (otmp.valType == "Bit")
                    {
                        discreteOutputs.Add("B"+block.blockNumber+".O"+otmp.outputNumber);
                    }
                    else
                    {
                        analogOutputs.Add("B" + block.blockNumber + ".O" + otmp.outputNumber);
                    }
                }
            }
        }
    }
    class BlocklistIn
    {
        /// <summary>
        /// Collects the clones in the order their function numbers appear in the sequence. The
        /// numbering pass walks this list.
        /// </summary>
        private List<BelviLia.Block> tempblockList = new List<BelviLia.Block>();
        public List<VisualBlock> finalBlockList = new List<VisualBlock>();
        private string blocklist;
        private bool Cancel;
        public BlocklistIn()
        {

        }
        /// <summary>
        /// Returns false, after showing a message, as soon as a byte has no matching block in the
        /// set. Otherwise it wraps each clone in a VisualBlock, appends it to finalBlockList and
        /// returns true.
        /// </summary>
        public bool makeblocklist(byte[] blocksequence, BelviLia.MIRINIAItemSet thisSet)
        {
            bool present;
            foreach (byte i in blocksequence)
            {
                present = false;
                foreach (BelviLia.Block block in thisSet.GetAllBlocks())
                {
                    // The inner loop does not stop at the first match, so every block in the set
                    // with this FunctionNum is cloned and added. Clones are taken so that
                    // numbering and editing never touch the set's own blocks.
                    if (Convert.ToInt16(i) == block.FunctionNum)
                    {
                        tempblockList.Add((BelviLia.Block)(block.Clone()));
                        present=true;
                    }
                }
                // The first byte with no match ends the scan; later bytes are not checked.
                if (!present)
                {
                    System.Windows.MessageBox.Show("This MIRINIA contains Blocks that do not exist in the loaded DalsaNex Block Set.","Missing Items",System.Windows.MessageBoxButton.OK);
                    Cancel = true;
                    break;
                }
            }
            if (!Cancel)
            {
                // Block numbers follow list position, starting at 0. Sequence {5, 3}, each with
                // one match, gives block 0 for function 5 and block 1 for function 3.
                int cnt=0;
                foreach (BelviLia.Block i in tempblockList)
                {
                    VisualBlock tempb = new VisualBlock(i);
                    tempb.blockNumber = cnt;
                    finalBlockList.Add(tempb);
                    cnt++;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public void generateOutputs(out List<string> AnalogOutputs, out List<string> DiscreteOutputs)
        {
            AnalogOutputs = new List<string>();
            DiscreteOutputs = new List<string>();
            // Produces the same names as buildOutputArrays but skips null blocks and blocks whose
            // Outputs list is null.
            for (int z = 0; z < finalBlockList.Count; z++)
            {
                VisualBlock thisBlock = finalBlockList[z];
                if ((thisBlock != null) && (thisBlock.Outputs != null))
                {
                    for (int t = 0; t < thisBlock.Outputs.Count; t++)
                    {
                        if (thisBlock.Outputs[t].valType != "Bit")
                        {
                            AnalogOutputs.Add("B" + thisBlock.blockNumber + ".O" + thisBlock.Outputs[t].outputNumber);
                        }
                        else
                        {
                            DiscreteOutputs.Add("B" + thisBlock.blockNumber + ".O" + thisBlock.Outputs[t].outputNumber);
                        }
                    }
                }
            }
        }
    }

    class Outputlist
    {

        public List<string> DiscreteOutputs = new List<string>();
        public List<string> AnalogOutputs = new List<string>();

        /// <summary>
        /// Splits the outputs of the blocks already built by makeblocklist into the two public
        /// lists, using the same "B.O" naming.
        /// </summary>
        public Outputlist(BlocklistIn blocklistin)
        {
            foreach (VisualBlock block in blocklistin.finalBlockList)
            {
                foreach (BelviLia.Output otmp in block.Outputs)
                {
                    if (otmp.ValueType == "Bit")
                    {
                        DiscreteOutputs.Add("B" + block.blockNumber + ".O" + otmp.outputNumber);
                    }
                    else
                    {
                        AnalogOutputs.Add("B" + block.blockNumber + ".O" + otmp.outputNumber);
                    }
                }
            }
        }
    }
}
