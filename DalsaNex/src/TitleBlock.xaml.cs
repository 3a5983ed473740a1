/*
 * Fills a drawing's title block with its node and page numbers, the page description, file name
 * and folder, a version line and job details from GlobalVariables. The node-and-page constructor
 * fills everything from the shared node manager. redrawTitleBlock refreshes from the stored node
 * and page, using today's date as the revision date and the assembly version. restoreNodePage
 * reads the node and page back from the canvas hosting the block, then refreshes them and the
 * description.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.ComponentModel;
using DalsaNex.Resources;
using BelviLia;
namespace DalsaNex
{
	public partial class TitleBlock : UserControl
    {
        /// <summary>
        /// Zero unless set by the node-and-page constructor or by restoreNodePage; redrawTitleBlock
        /// shows these.
        /// </summary>
        int Nodenumber;
        int Pagenumber;
		
		public TitleBlock()
        {
			// Required to initialize variables
			InitializeComponent();
            // Not hit-test visible, so mouse input passes through the title block to what lies
            // beneath.
            this.IsHitTestVisible = false;
        }
        public TitleBlock(int node, int page)
        {
            // Required to initialize variables
            InitializeComponent();
            this.IsHitTestVisible = false;

            Nodenumber = node;
            Pagenumber = page;

            nodetxt.Text = node.ToString();
            pagetxt.Text = page.ToString();
            basic_settup bas = basic_settup.Instance;
            // The node and page must already be registered in the node manager before the block is
            // built.
            Node nd = bas.thisNodeManager.Nodes[node];
            DesignerCanvas _dc = nd.NodePages[page];

            //Gets Mirinia Draw version number from program number for use in title block label
            int FirmVersion = GlobalVariables.FIRMWARE_MAJOR_VERSION;
            int FirmRevision = GlobalVariables.FIRMWARE_MINOR_VERSION;
            // The version shown here comes from GlobalVariables, whereas redrawTitleBlock uses the
            // running assembly's version.
            string app_version = GlobalVariables.MadeWithDalsaNexVersion;

                descriptionlabel.Text = _dc.Description;
				
                // With no file name, the file and folder fields keep whatever they held.
                if (GlobalVariables.FileName != null)
                {
                    // The path is split on backslashes. "C:\Jobs\A\x.pfsc" gives the file "x.pfsc"
                    // and the folder "C:\Jobs\A". A path with no backslash leaves the folder
                    // empty.
                    string[] SplitFilePath = GlobalVariables.FileName.Split(new Char[] { '\\' });
                    fileNametxt.Text = SplitFilePath[SplitFilePath.Length - 1];
                    string[] a = new string[SplitFilePath.Length - 1];
                    for (int i = 0; i < a.Length; i++)
                    {
                        a[i] = SplitFilePath[i];
                    }
                    folderNametxt.Text = string.Join("\\", a);
                }

                versionInfo.Content = "Made with MIRINIA Draw Ver: " + app_version + " for MIRINIA Firmware Ver : " + FirmVersion + "." + FirmRevision;

                dateTxt.Text = GlobalVariables.RevisedOnDate;
                drawndatetxt.Text = GlobalVariables.MadeOnDate;
                jobNametxt.Text = GlobalVariables.JobName;
                jobNumbertxt.Text = GlobalVariables.JobNumber;
                customerNametxt.Text = GlobalVariables.CustomerName;
                byTxt.Text = GlobalVariables.RevAuthor;
                revTxt.Text = GlobalVariables.BlockwareVer;
                drawntxt.Text = GlobalVariables.OrigAuthor;
           

        }
        /// <summary>
        /// Unlike the constructor, this leaves the description and drawn date untouched and writes
        /// today's date as the revision date, in the current culture's short format.
        /// </summary>
        public void redrawTitleBlock()
        {
            
            nodetxt.Text = Nodenumber.ToString();
            pagetxt.Text = Pagenumber.ToString();

            basic_settup bas = basic_settup.Instance;

            //Gets Mirinia Draw version number from program number for use in title block label
            int FirmVersion = GlobalVariables.FIRMWARE_MAJOR_VERSION;
            int FirmRevision = GlobalVariables.FIRMWARE_MINOR_VERSION;
            string app_version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            if (GlobalVariables.FileName != null)
            {
                string[] SplitFilePath = GlobalVariables.FileName.Split(new Char[] { '\\' });
                fileNametxt.Text = SplitFilePath[SplitFilePath.Length - 1];
                // Only the immediate parent folder is shown here, so "C:\Jobs\A\x.pfsc" gives "A".
                // The path needs at least one backslash.
                folderNametxt.Text = SplitFilePath[SplitFilePath.Length - 2];
            }

            versionInfo.Content = "Made with MIRINIA Draw Ver: " + app_version + " for MIRINIA Firmware Ver : " + FirmVersion + "." + FirmRevision;

            string reviseDate = System.DateTime.Now.Date.ToShortDateString();

            dateTxt.Text = reviseDate;
            jobNametxt.Text = GlobalVariables.JobName;
            jobNumbertxt.Text = GlobalVariables.JobNumber;
            customerNametxt.Text = GlobalVariables.CustomerName;
            byTxt.Text = GlobalVariables.RevAuthor;
            revTxt.Text = GlobalVariables.BlockwareVer;
            drawntxt.Text = GlobalVariables.OrigAuthor;



        }
        /// <summary>
        /// Must run once the block sits inside a DesignerItem on a DesignerCanvas, since both
        /// parents are cast; the node and page come from that canvas.
        /// </summary>
        public void restoreNodePage()
        {
            //get nodenumber and the page number of this title block
            DesignerItem itm = (DesignerItem)this.Parent;
            DesignerCanvas itmCanvas = (DesignerCanvas)itm.Parent;

            //set the node and page
            Nodenumber = itmCanvas.Node;
            Pagenumber = itmCanvas.Page; 

            nodetxt.Text = Nodenumber.ToString();
            pagetxt.Text = Pagenumber.ToString();
            basic_settup bas = basic_settup.Instance;
            MIRINIAEditPage fe = MIRINIAEditPage.Instance;
            NodeManager nm;
            // The node manager comes from basic_settup when its instance exists, otherwise from
            // MIRINIAEditPage's NMtoUse, so the block resolves in either host.
            if (bas != null)
            {
                nm = bas.thisNodeManager;
            }
            else
            {
                nm = fe.NMtoUse;
            }
            Node nd = nm.Nodes[Nodenumber];
            DesignerCanvas _dc = nd.NodePages[Pagenumber];
            descriptionlabel.Text = _dc.Description;
            
        }
	}

}
