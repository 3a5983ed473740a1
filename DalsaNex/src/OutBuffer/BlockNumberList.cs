/*
 * Hands out block numbers as blocks are placed, and builds number-indexed tables of a node's
 * blocks. addBlock reads the next number and the step from the page's text boxes, gives that
 * number to the new block, and advances both the box and the node. makenumberedBlockLists fills
 * two dictionaries keyed from 0 up to the highest number: four fixed blocks at 0 to 3, the node's
 * page blocks at their own numbers, and NOP blocks in any gap. It stops with a message on a
 * repeated number. A list read from the controller is copied in as it stands instead, and
 * findBlockNumber looks entries up by number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Documents;
using BelviLia;
using Block = BelviLia.Block;

namespace DalsaNex.OutBuffer
{
    public class BlockNumberList
    {
        /// <summary>
        /// Blocks supplied by the second constructor; they are used only when ReadFromController is
        /// true.
        /// </summary>
        private List<VisualBlock> readBlockList;
        public List<VisualBlock> backblocklist = new List<VisualBlock>();
        /// <summary>
        /// Gives nI the next block number and advances the counter. totalBlocks counts additions
        /// for addNum: a count of 0 or 4 restarts at 5, and any other count rises by one. Example:
        /// with the next box at 10, increment 2 and totalBlocks 0, nI gets number 10 and addNum 5,
        /// the box shows 12, and the node's nextBlocknum becomes 12; the next call gives 12 and
        /// addNum 6. The blocks list is not read.
        /// </summary>
        public bool addBlock(List<VisualBlock> blocks, VisualBlock nI, DesignerCanvas dc)
        {
            bool error = true;
            basic_settup page = basic_settup.Instance;
            Node dcNode = page.thisNodeManager.Nodes[dc.Node];
            // The increment and the next number are read from the page text boxes on every call.
            // Text that is not numeric, or that falls outside the Int16 range, gives way to the
            // node's own value, which the boxes' handlers keep at their last valid number.
            short increment, next;
            this.Incrementer = Int16.TryParse(page.blockIncrement.Text, out increment) ? increment : dcNode.nextBlockincrement;
            int nextNum = Int16.TryParse(page.nextBlockNumber.Text, out next) ? next : dcNode.nextBlocknum;

            if (this.totalBlocks == 0 || this.totalBlocks == 4)
            {
                this.totalBlocks = 5;
                nI.addNum = 5;

                nI.blockNumber = nextNum;
                string txt;
                int newnum = (nextNum + Incrementer);
                txt = newnum.ToString();
                page.nextBlockNumber.Text = txt;
                // The node keeps the same next number as the box, so the fallback used when
                // parsing fails stays in step.
                dcNode.nextBlocknum = nextNum + this.Incrementer;

            }
            else
            {
                this.totalBlocks = this.totalBlocks + 1;
                nI.addNum = this.totalBlocks;


                nI.blockNumber = nextNum;
                page.nextBlockNumber.Text = (nextNum + this.Incrementer).ToString();
                dcNode.nextBlocknum = nextNum + this.Incrementer;
            }

            return error;
        }

        /// <summary>
        /// Addition count read by addBlock for addNum; the controller constructor leaves it at 0.
        /// </summary>
        public int totalBlocks { get; set; }
        public int Incrementer { get; set; }
        public int Highest { get; set; }
        /// <summary>
        /// Returns the block with the largest number, the first of any equals, or null for an empty
        /// list. Highest is updated only when a block is found. The outer loop repeats the same
        /// scan, so the result is that of a single pass.
        /// </summary>
        public VisualBlock findHighest(List<VisualBlock> blocks)
        {
            VisualBlock highest = null;
            for (int i = 0; i < blocks.Count; i++)
            {
                foreach (VisualBlock item in blocks)
                {
                    if (highest == null)
                    {
                        highest = item;

                    }
                    else
                    {
                        if (item.blockNumber > highest.blockNumber)
                        {
                            highest = item;
                        }
                    }
                }
            }
            if (highest != null)
            {
                Highest = highest.blockNumber;
            }
            return highest;
        }

        /// <summary>
        /// Chooses whether makenumberedBlockLists rebuilds the tables from the node's pages or
        /// copies readBlockList.
        /// </summary>
        public bool ReadFromController { get; set; }

        public BlockNumberList()
        {

            ReadFromController = false;
            this.totalBlocks = 0;
            Incrementer = 1;
        }
        /// <summary>
        /// Controller constructor; totalBlocks and Incrementer stay at 0.
        /// </summary>
        public BlockNumberList(List<VisualBlock> readBlockList)
        {
            ReadFromController = true;
            this.readBlockList = readBlockList;
        }

        /// <summary>
        /// Number-to-block tables filled by makenumberedBlockLists; both are set to null once a
        /// repeated number is found.
        /// </summary>
        public Dictionary<int, VisualBlock> numberedVisualBlockList = new Dictionary<int, VisualBlock>();
        public Dictionary<int, DesignerItem> numberedDesignerItemList = new Dictionary<int, DesignerItem>();
        /// <summary>
        /// Numbers held by the fixed blocks and by real page blocks. deletenumberedBlockLists does
        /// not clear this list.
        /// </summary>
        public List<int> OccupiedBlocks = new List<int>();

        public void deletenumberedBlockLists()
        {
            numberedVisualBlockList = new Dictionary<int, VisualBlock>();
            numberedDesignerItemList = new Dictionary<int, DesignerItem>();
        }

        /// <summary>
        /// Rebuilds the tables and returns true only when two page blocks share a number, after
        /// telling the user; in that case both dictionaries are null.
        /// </summary>
        public bool makenumberedBlockLists(Node dcs, MIRINIAItemSet set)
        {
            bool error = false;

            if (!ReadFromController)
            {
                // Numbers 0 to 3 are kept for four fixed blocks fetched from set. Each gets a
                // plain DesignerItem wrapper so that both tables have an entry there.
                deletenumberedBlockLists();
                Block aOut = set.GetBlockItem("blckA0");
                Block a100Out = set.GetBlockItem("blckA100");
                Block dOut = set.GetBlockItem("blckD0");
                Block d1Out = set.GetBlockItem("blckD1");

                VisualBlock aOutv = new VisualBlock(aOut);
                VisualBlock a100Outv = new VisualBlock(a100Out);
                VisualBlock dOutv = new VisualBlock(dOut);
                VisualBlock d1Outv = new VisualBlock(d1Out);

                aOutv.blockNumber = 0;
                a100Outv.blockNumber = 1;
                dOutv.blockNumber = 2;
                d1Outv.blockNumber = 3;

                numberedVisualBlockList.Add(0, aOutv);
                numberedVisualBlockList.Add(1, a100Outv);
                numberedVisualBlockList.Add(2, dOutv);
                numberedVisualBlockList.Add(3, d1Outv);

                DesignerItem aOutd = new DesignerItem();
                DesignerItem a100Outd = new DesignerItem();
                DesignerItem dOutd = new DesignerItem();
                DesignerItem d1Outd = new DesignerItem();

                aOutd.Content = aOutv;
                a100Outd.Content = a100Outv;
                dOutd.Content = dOutv;
                d1Outd.Content = d1Outv;

                numberedDesignerItemList.Add(0, aOutd);
                numberedDesignerItemList.Add(1, a100Outd);
                numberedDesignerItemList.Add(2, dOutd);
                numberedDesignerItemList.Add(3, d1Outd);

                OccupiedBlocks.Add(0);
                OccupiedBlocks.Add(1);
                OccupiedBlocks.Add(2);
                OccupiedBlocks.Add(3);

                List<VisualBlock> blocks = new List<VisualBlock>();
                List<DesignerItem> blocksdi = new List<DesignerItem>();

                // Every page of the node is scanned; only items of type "Block" count, and their
                // content is cast to VisualBlock.
                foreach (int d in dcs.NodePages.Keys)
                {
                    foreach (DesignerItem ds1 in dcs.NodePages[d].Children.OfType<DesignerItem>())
                    {
                        if (ds1.itemType == "Block")
                        {
                            VisualBlock vb1 = (VisualBlock)ds1.Content;
                            blocksdi.Add(ds1);
                            blocks.Add(vb1);
                        }
                    }
                }

                VisualBlock blockhigh = findHighest(blocks);

                if (!(blockhigh == null))
                {
                    // Slots 4 up to the highest number are filled in order, and page blocks
                    // numbered below 4 are never looked at here. Example: page blocks 4 and 6
                    // leave slot 5 to a NOP, and the table holds 0 to 6.
                    for (int j = 4; j <= blockhigh.blockNumber; j++)
                    {
                        bool found = false;

                        if (!error)
                        {
                            foreach (int d in dcs.NodePages.Keys)
                            {
                                if (error)
                                {
                                    break;
                                }
                                foreach (DesignerItem ds1 in dcs.NodePages[d].Children.OfType<DesignerItem>())
                                {
                                    if (ds1.itemType == "Block")
                                    {
                                        VisualBlock vb1 = (VisualBlock)ds1.Content;
                                        if (vb1.blockNumber == j)
                                        {
                                            if (!numberedVisualBlockList.ContainsKey(j))
                                            {

                                                numberedVisualBlockList.Add(j, vb1);

                                                found = true;
                                            }
                                            else
                                            {
                                                // A second block with number j: both tables are
                                                // dropped and error is set. The break leaves only
                                                // the inner loop; the outer loop checks error and
                                                // leaves too, and later values of j skip the search
                                                // and add no NOP.
                                                MessageBox.Show("You have more than one block with block number " + j + ".  Reassign any repeat block numbers.", "Repeat Block Number", MessageBoxButton.OK);

                                                numberedVisualBlockList = null;

                                                numberedDesignerItemList = null;

                                                error = true;
                                                break;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                        // No page block has number j, so a NOP block keeps the numbering free of
                        // gaps.
                        if ((!found) && !error)
                        {
                            Block nop = set.GetBlockItem("blckNOP");
                            VisualBlock nopv = new VisualBlock(nop);

                            nopv.blockNumber = j;

                            numberedVisualBlockList.Add(j, nopv);
                        }

                    }
                }

                // The designer-item table is built only when no repeat was found. After an error
                // that table is null, and a repeated number would make Dictionary.Add throw.
                if (!error)
                {
                    // Picks the item with the highest number in the same way as findHighest, to
                    // bound the designer-item table.
                    DesignerItem highdi = null;
                    for (int i = 0; i < blocksdi.Count; i++)
                    {
                        foreach (DesignerItem item in blocksdi)
                        {
                            VisualBlock x = (VisualBlock)item.Content;
                            if (highdi == null)
                            {
                                highdi = item;
                            }
                            else
                            {
                                if (x.blockNumber > ((VisualBlock)highdi.Content).blockNumber)
                                {
                                    highdi = item;
                                }
                            }
                        }
                    }

                    if (!(highdi == null))
                    {
                        for (int j = 4; j <= ((VisualBlock)highdi.Content).blockNumber; j++)
                        {
                            bool found = false;
                            foreach (int d in dcs.NodePages.Keys)
                            {
                                foreach (DesignerItem ds1 in dcs.NodePages[d].Children.OfType<DesignerItem>())
                                {
                                    if (ds1.itemType == "Block")
                                    {
                                        VisualBlock vb1 = (VisualBlock)ds1.Content;
                                        if (vb1.blockNumber == j)
                                        {
                                            // Each real block also joins OccupiedBlocks; NOP slots
                                            // do not.
                                            numberedDesignerItemList.Add(j, ds1);
                                            OccupiedBlocks.Add(j);

                                            found = true;
                                        }
                                    }

                                }
                            }

                            if (!found)
                            {

                                // Gaps get a NOP block wrapped in a new DesignerItem, matching the
                                // visual table.
                                Block nop = set.GetBlockItem("blckNOP");
                                VisualBlock nopv = new VisualBlock(nop);
                                nopv.blockNumber = j;
                                DesignerItem nopd = new DesignerItem();
                                nopd.Content = nopv;
                                numberedDesignerItemList.Add(j, nopd);
                            }


                        }
                    }
                }
            }
            else
            {
                // Controller path: each read block is stored under its own number with a new
                // wrapper item, and a number read twice makes Dictionary.Add throw. Gaps are not
                // filled, and the fixed blocks 0 to 3 are not added.
                deletenumberedBlockLists();

                foreach (VisualBlock b in readBlockList)
                {

                    numberedVisualBlockList.Add(b.blockNumber, b);

                    DesignerItem nopd = new DesignerItem();
                    nopd.Content = b;
                    numberedDesignerItemList.Add(b.blockNumber, nopd);
                }

            }
            return error;
        }

        /// <summary>
        /// Returns the block stored under blocknum, or null when that number has no entry.
        /// </summary>
        public VisualBlock findBlockNumber(int blocknum)
        {
            VisualBlock vb1 = null;

            if (this.numberedVisualBlockList.ContainsKey(blocknum))
            {
                vb1 = this.numberedVisualBlockList[blocknum];
            }
            return vb1;
        }
    }
}
