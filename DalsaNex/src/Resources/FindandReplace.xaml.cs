/*
 * Searches the designer pages held by a NodeManager for blocks, data tags, alarm tags and off-page
 * connectors whose text matches a user pattern. It lists the matches in four result grids and can
 * rewrite the matched text. Each Find, Replace or Replace All click first copies every checkbox
 * and radio-button state into fields. The search and replace methods then read those fields, with
 * GetSearchText and GetRegExOptions turning them into one regex pattern and option set. Replace
 * and Replace All act on rows already shown in the grids, so a Find must run first. Selecting a
 * row highlights the item on its page, opening its tab and zooming to it, and closing the dialog
 * clears every highlight.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input; 
using System.Windows.Media;
using BelviLia;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using ZoomAndPan;

using System.Xml;
using System.IO;
using System.Windows.Markup;

namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for FindandReplace.xaml
    /// </summary>
    public partial class FindandReplace : Window
    {
        /// <summary>
        /// Matched items for the block grid. Find replaces this list with a new one and DoFind
        /// binds it to blReGrid as ItemsSource. An item appears at most once however many of its
        /// fields match.
        /// </summary>
        private List<DesignerItem> blockResults;
        /// <summary>
        /// Data tag matches, bound to daTaGrid. Replace removes an entry from here once it has been
        /// rewritten.
        /// </summary>
        private List<DesignerItem> datatagResults;
        /// <summary>
        /// Alarm tag matches, bound to alTaGrid.
        /// </summary>
        private List<DesignerItem> alarmtagResults;
        /// <summary>
        /// Off-page matches, bound to offGrid. This list can hold tags as well as connectors,
        /// because tags that carry an off-page link are searched by that link's name.
        /// </summary>
        private List<DesignerItem> OffpageResults;

        /// <summary>
        /// Source of every searched page, through Nodes and NodePages. It also holds the registry
        /// of off-page connector names that a rename joins or adds to.
        /// </summary>
        private NodeManager NodestoSearch;

        /// <summary>
        /// Raw text from the find box. It is escaped and turned into a pattern by GetSearchText
        /// before any match is made.
        /// </summary>
        private string findstring;
        private string replacestring;

        /// <summary>
        /// Search options copied from the checkboxes' IsChecked. Each test is written as "== true"
        /// or "== false", so an indeterminate (null) box counts as neither.
        /// </summary>
        private bool? isMatchWholeWord;
        private bool? isMatchCase;
        private bool? isWildcard;

        /// <summary>
        /// Set at the start of each operation to record whether the last run was a plain search, a
        /// single replace or a replace-all.
        /// </summary>
        private bool justSearch;
        private bool replaceAll;

        /// <summary>
        /// Scope radio buttons. DoFind tests them in the order page, node, all nodes, selection, so
        /// the first one that is true decides the scope.
        /// </summary>
        private bool? thisPage;
        private bool? thisNode;
        private bool? allNodes;
        private bool? selection;

        /// <summary>
        /// searchDT matches a data tag on name, label or description. dtNames and dtLabels each
        /// match one field alone and still apply when searchDT is off.
        /// </summary>
        private bool? searchDT;
        private bool? dtNames;
        private bool? dtLabels;

        /// <summary>
        /// Alarm tags have no general option; only the name and label boxes select them.
        /// </summary>
        private bool? atNames;
        private bool? atLabels;

        private bool? searchBl;
        private bool? searchOP;

        /// <summary>
        /// Captured once in the constructor. The page scope therefore searches the page that was on
        /// view when the dialog opened, even if the user has since switched tabs.
        /// </summary>
        DesignerCanvas currentPage;

        /// <summary>
        /// Snapshot of the current page's designer items, taken by DoFind before it scans them.
        /// </summary>
        List<DesignerItem> currentpagelist;

        /// <summary>
        /// Find, Replace and ReplaceAll all assign this from the find box. An empty box therefore
        /// shows the warning on every click, and the callers then skip the search.
        /// </summary>
        public string findWhatString
        {
            get { return findstring; }
            set
            {
                findstring = value;
                if (string.IsNullOrEmpty(value))
                    MessageBox.Show("Search string is mandatory.", "No Search String", System.Windows.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Assigned by Replace and ReplaceAll. ReplaceAll has no empty test of its own, and
        /// findAndReplace guards against an empty value instead.
        /// </summary>
        public string replaceWithText
        {
            get { return replacestring; }
            set
            {
                // An empty value is still stored after the message box. Replace then skips the
                // replacement because the string is empty.
                replacestring = value;
                if (string.IsNullOrEmpty(value))
                    MessageBox.Show("Replace string is mandatory.", "No Replace String", System.Windows.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Builds the dialog over the given node manager. It is owned by the main window so that it
        /// centres on it. The page scope is preselected and the four grids' selection events are
        /// wired to the highlight handlers.
        /// </summary>
        public FindandReplace(NodeManager thisnodemanager)
        {
            basic_settup bs = basic_settup.Instance;
            Owner = bs;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.InitializeComponent();
            NodestoSearch = thisnodemanager;
            // Gives DoFind a default scope: if no radio button were checked, none of its four
            // branches would run.
            pageRB.IsChecked = true;

            currentPage = NodestoSearch.CurrentlyViewedPage;

            blReGrid.SelectedCellsChanged += new SelectedCellsChangedEventHandler(selectedChangeBL);
            daTaGrid.SelectedCellsChanged += new SelectedCellsChangedEventHandler(selectedChangeDT);
            alTaGrid.SelectedCellsChanged += new SelectedCellsChangedEventHandler(selectedChangeAT);
            offGrid.SelectedCellsChanged += new SelectedCellsChangedEventHandler(selectedChangeOFF);
        }

        /// <summary>
        /// Turns the typed text into a regex pattern. It escapes every metacharacter, optionally
        /// wraps the text in word boundaries, then restores * and ? as wildcards. For example,
        /// "ab*" escapes to ab\*; whole word gives \bab\*\b; wildcard then gives \bab.*\b.
        /// </summary>
        private string GetSearchText(string textToFind)
        {
            //escape the regex characters - so any actual items in our search string are not interpretted by the regex
            string strToFind = Regex.Escape(textToFind);
            //if the match whole word is enabled add the option characters "\b" = word boundary
            if ((isMatchWholeWord == true) && (isMatchWholeWord != null))
            {
                // For example, "tag" becomes \btag\b, which matches "tag 1" but not "tags". The
                // boundaries are added before the wildcard step, whose Replace calls look only for
                // \* and \? and so leave \b alone.
                strToFind = string.Format(@"{0}{1}{0}", "\\b", strToFind); //\btextToFind\b
            }

            //if we search with wildcards then we need to replace the normal "*" and "?" wildcards with the regex equivalent wildcards ".*" and "." 
            if ((isWildcard == true) && (isWildcard != null))
            {
                // Only these two wildcards are restored. Any other metacharacter the user typed,
                // such as a dot or bracket, stays escaped and is matched literally.
                strToFind = strToFind.Replace(@"\*", ".*").Replace(@"\?", "."); //this will turn a search for apple*a??d into apple.*a..d which will match applesnausageandham
            }
            return strToFind; // now the search string is prepared
        }

        /// <summary>
        /// Ignore-case is added only when the match-case box is explicitly unchecked. A null
        /// (indeterminate) box leaves matching case-sensitive.
        /// </summary>
        private RegexOptions GetRegExOptions() // set the regExOptions - escape characters is the only one not really related to search behaviour
        {
            RegexOptions options = RegexOptions.None;
            if ((isMatchCase == false) && (isMatchCase != null))
                options |= RegexOptions.IgnoreCase;
            return options;
        }

        /// <summary>
        /// Handler for the Find button. It only forwards to Find.
        /// </summary>
        private void FindClicked(object sender, EventArgs e)
        {
            Find();
        }

        /// <summary>
        /// Reads every option from the dialog into the fields and starts each result list afresh,
        /// so results from an earlier Find are dropped. It then runs DoFind only when the find box
        /// is non-empty.
        /// </summary>
        private void Find()
        {
            justSearch = true;
            replaceAll = false;
            findWhatString = findTeBo.Text; //set what we are searching for
            isWildcard = wildcardCheck.IsChecked;
            isMatchCase = matchcaseCheck.IsChecked;
            isMatchWholeWord = wholewordCheck.IsChecked;

            thisPage = pageRB.IsChecked;
            thisNode = nodeRB.IsChecked;
            allNodes = allRB.IsChecked;
            selection = selecRB.IsChecked;

            searchBl = blockCheck.IsChecked;
            searchDT = dataTagcheck.IsChecked;
            dtLabels = dTLabelscheck.IsChecked;
            dtNames = dTNamescheck.IsChecked;
            atLabels = aTLabelscheck.IsChecked;
            atNames = aTNamescheck.IsChecked;
            searchOP = offpageCheck.IsChecked;



            // These fresh lists are what DoFind fills and binds. ReplaceAll later walks the grids
            // built from them.
            blockResults = new List<DesignerItem>();
            datatagResults = new List<DesignerItem>();
            alarmtagResults = new List<DesignerItem>();
            OffpageResults = new List<DesignerItem>();

            if (!string.IsNullOrEmpty(findWhatString))  //if there is something to search for, find it
                DoFind();
        }

        /// <summary>
        /// Builds the pattern once and scans the items in the chosen scope. Each item is checked
        /// against every enabled category, and it joins a category's list the first time any of its
        /// fields matches. The lists are then bound to the four grids, and each grid that got
        /// results has its expander opened. Off-pages are resolved on the main window's node
        /// manager before the scan starts.
        /// </summary>
        private int DoFind()
        {
            string strToFind = GetSearchText(findWhatString);
            int totalFound = 0;
            basic_settup bs = basic_settup.Instance;
            bs.thisNodeManager.resolveOffpages();

            // The scopes form an else-if chain, so exactly one scope at most is searched, in the
            // order page, node, all nodes, selection.
            if (thisPage == true)
            {
                if (currentPage != null)
                {
                    //copy what's currently in the canvas
                    currentpagelist = new List<DesignerItem>();
                    // Copies the canvas children into a list first. The loop below then works over
                    // a fixed set of items instead of walking the live Children collection.
                    foreach (DesignerItem di in currentPage.Children.OfType<DesignerItem>())
                    {
                        currentpagelist.Add(di);
                    }

                    foreach (DesignerItem d in currentpagelist)
                    {
                        // Each field is tested in turn. The Contains check keeps a tag whose name
                        // and label both match from being listed twice. Contains is a linear scan,
                        // so the cost grows with the size of the result list.
                        if ((searchDT == true) && (d.itemType == "DataTagFlag") && (d.dt != null))
                        {
                            if (Regex.IsMatch(d.dt.Name, strToFind, GetRegExOptions()) && (!datatagResults.Contains(d)))
                                datatagResults.Add(d);
                            if (Regex.IsMatch(d.dt.dataLabel, strToFind, GetRegExOptions()) && (!datatagResults.Contains(d)))
                                datatagResults.Add(d);
                            if (Regex.IsMatch(d.dt.dataDescription, strToFind, GetRegExOptions()) && (!datatagResults.Contains(d)))
                                datatagResults.Add(d);
                        }

                        // Name-only and label-only matching runs even when searchDT is on. The
                        // result is then the same, because the Contains check drops the repeat.
                        if ((dtNames == true) && (d.itemType == "DataTagFlag") && (d.dt != null) && (Regex.IsMatch(d.dt.Name, strToFind, GetRegExOptions())) && (!datatagResults.Contains(d)))
                            datatagResults.Add(d);

                        if ((dtLabels == true) && (d.itemType == "DataTagFlag") && (d.dt != null) && (Regex.IsMatch(d.dt.dataLabel, strToFind, GetRegExOptions())) && (!datatagResults.Contains(d)))
                            datatagResults.Add(d);

                        // An alarm tag is tested only when at least one of its two boxes is on and
                        // the flag has an alarm tag attached.
                        if (((atNames == true) || (atLabels == true)) && (d.itemType == "AlarmTagFlag") && (d.at != null))
                        {
                            if ((atNames == true) && (Regex.IsMatch(d.at.Name, strToFind, GetRegExOptions())) && (!alarmtagResults.Contains(d)))
                                alarmtagResults.Add(d);
                            if ((atLabels == true) && (Regex.IsMatch(d.at.dataLabel, strToFind, GetRegExOptions())) && (!alarmtagResults.Contains(d)))
                                alarmtagResults.Add(d);
                        }

                        // A block item's Content is cast to VisualBlock. Its number, display name,
                        // description and qName are each tried.
                        if ((searchBl == true) && (d.itemType == "Block"))
                        {
                            VisualBlock vbToSearch = (VisualBlock)d.Content;
                            int blocknumber = vbToSearch.blockNumber;
                            // The number is matched as decimal text. Without whole word, a pattern
                            // "1" therefore matches blocks 1, 10 and 21.
                            if (Regex.IsMatch(blocknumber.ToString(), strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                blockResults.Add(d);
                            if (Regex.IsMatch(vbToSearch.DisplayName, strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                blockResults.Add(d);
                            if (Regex.IsMatch(vbToSearch.Description, strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                blockResults.Add(d);
                             if (Regex.IsMatch(vbToSearch.qName, strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                blockResults.Add(d);
                        }

                        // Tags and connectors that have an off-page link are matched by that
                        // link's Name, not by their own text. This is why a tag can appear both
                        // here and in its own grid.
                        if (searchOP == true)
                        {
                            if ((d.itemType == "OffpageConnector") || (d.itemType == "DataTagFlag") || (d.itemType == "AlarmTagFlag"))
                            {
                                if ((d.offscreenBlock != null) && (Regex.IsMatch(d.offscreenBlock.Name, strToFind, GetRegExOptions()) && (!OffpageResults.Contains(d))))
                                    OffpageResults.Add(d);
                            }
                        }
                    }
                }
            }
            else
            if (thisNode == true)
            {
                // This local Node shadows the bool? field of the same name for the rest of this
                // block, so thisNode below means the viewed node.
                Node thisNode = NodestoSearch.CurrentlyviewedNode;
                if (thisNode != null)
                {
                    // Walks every page of the currently viewed node. The per-item tests are the
                    // same as in the page scope.
                    foreach (int pagenumber in thisNode.NodePages.Keys)
                    {
                        foreach (DesignerItem d in thisNode.NodePages[pagenumber].Children.OfType<DesignerItem>())
                        {
                            if ((searchDT == true) && (d.itemType == "DataTagFlag") && (d.dt != null))
                            {
                                if (Regex.IsMatch(d.dt.Name, strToFind, GetRegExOptions()) && (!datatagResults.Contains(d)))
                                    datatagResults.Add(d);
                                if (Regex.IsMatch(d.dt.dataLabel, strToFind, GetRegExOptions()) && (!datatagResults.Contains(d)))
                                    datatagResults.Add(d);
                                if (Regex.IsMatch(d.dt.dataDescription, strToFind, GetRegExOptions()) && (!datatagResults.Contains(d)))
                                    datatagResults.Add(d);
                            }

                            if ((dtNames == true) && (d.itemType == "DataTagFlag") && (d.dt != null) && (Regex.IsMatch(d.dt.Name, strToFind, GetRegExOptions())) && (!datatagResults.Contains(d)))
                                datatagResults.Add(d);

                            if ((dtLabels == true) && (d.itemType == "DataTagFlag") && (d.dt != null) && (Regex.IsMatch(d.dt.dataLabel, strToFind, GetRegExOptions())) && (!datatagResults.Contains(d)))
                                datatagResults.Add(d);

                            if (((atNames == true) || (atLabels == true)) && (d.itemType == "AlarmTagFlag") && (d.at != null))
                            {
                                if ((atNames == true) && (Regex.IsMatch(d.at.Name, strToFind, GetRegExOptions())) && (!alarmtagResults.Contains(d)))
                                    alarmtagResults.Add(d);
                                if ((atLabels == true) && (Regex.IsMatch(d.at.dataLabel, strToFind, GetRegExOptions())) && (!alarmtagResults.Contains(d)))
                                    alarmtagResults.Add(d);
                            }

                            if ((searchBl == true) && (d.itemType == "Block"))
                            {
                                VisualBlock vbToSearch = (VisualBlock)d.Content;
                                int blocknumber = vbToSearch.blockNumber;
                                if (Regex.IsMatch(blocknumber.ToString(), strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                    blockResults.Add(d);
                                if (Regex.IsMatch(vbToSearch.DisplayName, strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                    blockResults.Add(d);
                                if (Regex.IsMatch(vbToSearch.Description, strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                    blockResults.Add(d);
                                if (Regex.IsMatch(vbToSearch.qName, strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                    blockResults.Add(d);
                            }

                            if (searchOP == true)
                            {
                                if ((d.itemType == "OffpageConnector") || (d.itemType == "DataTagFlag") || (d.itemType == "AlarmTagFlag"))
                                {
                                    if ((d.offscreenBlock != null) && (Regex.IsMatch(d.offscreenBlock.Name, strToFind, GetRegExOptions()) && (!OffpageResults.Contains(d))))
                                        OffpageResults.Add(d);
                                }
                            }

                        }
                    }
                }
            }
            else
            if (allNodes == true)
            {
                // Walks every page of every node, with the same per-item tests.
                foreach (int nodenumber in NodestoSearch.Nodes.Keys)
                {
                    foreach (int pagenumber in NodestoSearch.Nodes[nodenumber].NodePages.Keys)
                    {
                        foreach (DesignerItem d in NodestoSearch.Nodes[nodenumber].NodePages[pagenumber].Children.OfType<DesignerItem>())
                        {
                            if ((searchDT == true) && (d.itemType == "DataTagFlag") && (d.dt != null))
                            {
                                if (Regex.IsMatch(d.dt.Name, strToFind, GetRegExOptions()) && (!datatagResults.Contains(d)))
                                    datatagResults.Add(d);
                                if (Regex.IsMatch(d.dt.dataLabel, strToFind, GetRegExOptions()) && (!datatagResults.Contains(d)))
                                    datatagResults.Add(d);
                                if (Regex.IsMatch(d.dt.dataDescription, strToFind, GetRegExOptions()) && (!datatagResults.Contains(d)))
                                    datatagResults.Add(d);
                            }

                            if ((dtNames == true) && (d.itemType == "DataTagFlag") && (d.dt != null) && (Regex.IsMatch(d.dt.Name, strToFind, GetRegExOptions())) && (!datatagResults.Contains(d)))
                                datatagResults.Add(d);

                            if ((dtLabels == true) && (d.itemType == "DataTagFlag") && (d.dt != null) && (Regex.IsMatch(d.dt.dataLabel, strToFind, GetRegExOptions())) && (!datatagResults.Contains(d)))
                                datatagResults.Add(d);

                            if (((atNames == true) || (atLabels == true)) && (d.itemType == "AlarmTagFlag") && (d.at != null))
                            {
                                if ((atNames == true) && (Regex.IsMatch(d.at.Name, strToFind, GetRegExOptions())) && (!alarmtagResults.Contains(d)))
                                    alarmtagResults.Add(d);
                                if ((atLabels == true) && (Regex.IsMatch(d.at.dataLabel, strToFind, GetRegExOptions())) && (!alarmtagResults.Contains(d)))
                                    alarmtagResults.Add(d);
                            }

                            if ((searchBl == true) && (d.itemType == "Block"))
                            {
                                VisualBlock vbToSearch = (VisualBlock)d.Content;
                                if (Regex.IsMatch(vbToSearch.blockNumber.ToString(), strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                    blockResults.Add(d);
                                if (Regex.IsMatch(vbToSearch.DisplayName, strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                    blockResults.Add(d);
                                if (Regex.IsMatch(vbToSearch.Description, strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                    blockResults.Add(d);
                                if (Regex.IsMatch(vbToSearch.qName, strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                    blockResults.Add(d);
                            }

                            if (searchOP == true)
                            {
                                if ((d.itemType == "OffpageConnector") || (d.itemType == "DataTagFlag") || (d.itemType == "AlarmTagFlag"))
                                {
                                    if ((d.offscreenBlock != null) && (Regex.IsMatch(d.offscreenBlock.Name, strToFind, GetRegExOptions()) && (!OffpageResults.Contains(d))))
                                        OffpageResults.Add(d);
                                }
                            }

                        }
                    }
                }
            }
            else
            if (selection == true)
            {
                // Selection scope still visits every page of every node. It keeps only items whose
                // IsSelected is set, so items selected on several pages are all searched.
                foreach (int nodenumber in NodestoSearch.Nodes.Keys)
                {
                    foreach (int pagenumber in NodestoSearch.Nodes[nodenumber].NodePages.Keys)
                    {

                        foreach (DesignerItem d in NodestoSearch.Nodes[nodenumber].NodePages[pagenumber].Children.OfType<DesignerItem>())
                        {
                            if (d.IsSelected)
                            {
                                if ((searchDT == true) && (d.itemType == "DataTagFlag") && (d.dt != null))
                                {
                                    if (Regex.IsMatch(d.dt.Name, strToFind, GetRegExOptions()) && (!datatagResults.Contains(d)))
                                        datatagResults.Add(d);
                                    if (Regex.IsMatch(d.dt.dataLabel, strToFind, GetRegExOptions()) && (!datatagResults.Contains(d)))
                                        datatagResults.Add(d);
                                    if (Regex.IsMatch(d.dt.dataDescription, strToFind, GetRegExOptions()) && (!datatagResults.Contains(d)))
                                        datatagResults.Add(d);
                                }

                                if ((dtNames == true) && (d.itemType == "DataTagFlag") && (d.dt != null) && (Regex.IsMatch(d.dt.Name, strToFind, GetRegExOptions())) && (!datatagResults.Contains(d)))
                                    datatagResults.Add(d);

                                if ((dtLabels == true) && (d.itemType == "DataTagFlag") && (d.dt != null) && (Regex.IsMatch(d.dt.dataLabel, strToFind, GetRegExOptions())) && (!datatagResults.Contains(d)))
                                    datatagResults.Add(d);

                                if (((atNames == true) || (atLabels == true)) && (d.itemType == "AlarmTagFlag") && (d.at != null))
                                {
                                    if ((atNames == true) && (Regex.IsMatch(d.at.Name, strToFind, GetRegExOptions())) && (!alarmtagResults.Contains(d)))
                                        alarmtagResults.Add(d);
                                    if ((atLabels == true) && (Regex.IsMatch(d.at.dataLabel, strToFind, GetRegExOptions())) && (!alarmtagResults.Contains(d)))
                                        alarmtagResults.Add(d);
                                }

                                if ((searchBl == true) && (d.itemType == "Block"))
                                {
                                    VisualBlock vbToSearch = (VisualBlock)d.Content;
                                    int blocknumber = vbToSearch.blockNumber;
                                    if (Regex.IsMatch(blocknumber.ToString(), strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                        blockResults.Add(d);
                                    if (Regex.IsMatch(vbToSearch.DisplayName, strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                        blockResults.Add(d);
                                    if (Regex.IsMatch(vbToSearch.Description, strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                        blockResults.Add(d);
                                    if (Regex.IsMatch(vbToSearch.qName, strToFind, GetRegExOptions()) && (!blockResults.Contains(d)))
                                        blockResults.Add(d);
                                }

                                if (searchOP == true)
                                {
                                    if ((d.itemType == "OffpageConnector") || (d.itemType == "DataTagFlag") || (d.itemType == "AlarmTagFlag"))
                                    {
                                        if ((d.offscreenBlock != null) && (Regex.IsMatch(d.offscreenBlock.Name, strToFind, GetRegExOptions()) && (!OffpageResults.Contains(d))))
                                            OffpageResults.Add(d);
                                    }
                                }

                            }
                        }
                    }
                }
            }

            // The cast below assumes each grid sits directly inside an Expander. An empty result
            // leaves that expander as it was, neither opened nor closed.
            blReGrid.ItemsSource = blockResults;
            if (blockResults.Count > 0)
            {
                Expander ex = (Expander)blReGrid.Parent;
                ex.IsExpanded = true;
            }

            daTaGrid.ItemsSource = datatagResults;
            if (datatagResults.Count > 0)
            {
                Expander ex = (Expander)daTaGrid.Parent;
                ex.IsExpanded = true;
            }

            alTaGrid.ItemsSource = alarmtagResults;
            if (alarmtagResults.Count > 0)
            {
                Expander ex = (Expander)alTaGrid.Parent;
                ex.IsExpanded = true;
            }

            offGrid.ItemsSource = OffpageResults;
            if (OffpageResults.Count > 0)
            {
                Expander ex = (Expander)offGrid.Parent;
                ex.IsExpanded = true;
            }

            // Find discards this return value.
            return totalFound;
        }

        /// <summary>
        /// Handler for the Replace button. It only forwards to Replace.
        /// </summary>
        private void btnReplace_Click(object sender, EventArgs e)
        {
            Replace();
        }

        /// <summary>
        /// Reads the same options as Find plus the replacement text. It rewrites the selected rows
        /// only when both strings are non-empty.
        /// </summary>
        private void Replace()
        {
            justSearch = false;
            replaceAll = false;
            findWhatString = findTeBo.Text; //set what we are searching for
            replaceWithText = replaceTeBo.Text;
            isWildcard = wildcardCheck.IsChecked;
            isMatchCase = matchcaseCheck.IsChecked;
            isMatchWholeWord = wholewordCheck.IsChecked;

            thisPage = pageRB.IsChecked;
            thisNode = nodeRB.IsChecked;
            allNodes = allRB.IsChecked;
            selection = selecRB.IsChecked;

            searchBl = blockCheck.IsChecked;
            searchDT = dataTagcheck.IsChecked;
            dtLabels = dTLabelscheck.IsChecked;
            dtNames = dTNamescheck.IsChecked;
            atLabels = aTLabelscheck.IsChecked;
            atNames = aTNamescheck.IsChecked;
            searchOP = offpageCheck.IsChecked;

            if (!string.IsNullOrEmpty(findWhatString) && !string.IsNullOrEmpty(replaceWithText))  //if there is something to search for and something to replace with, replace it
                DoFindReplace();
        }

        /// <summary>
        /// Rewrites the item selected in the data tag, alarm tag and off-page grids, then drops it
        /// from its result list. The block grid is not consulted, so blocks are never rewritten.
        /// The selection handlers clear the other grids whenever one is picked, so normally only
        /// one of these branches runs.
        /// </summary>
        private void DoFindReplace()
        {
            if (daTaGrid.SelectedItem != null)
            {
                DesignerItem thisitem = (DesignerItem)daTaGrid.SelectedItem;

                findAndReplace(thisitem);
                datatagResults.Remove(thisitem);
            }


            if (alTaGrid.SelectedItem != null)
            {
                DesignerItem thisitem = (DesignerItem)alTaGrid.SelectedItem;

                findAndReplace(thisitem);
                alarmtagResults.Remove(thisitem);
            }

            if (offGrid.SelectedItem != null)
            {
                DesignerItem thisitem = (DesignerItem)offGrid.SelectedItem;

                findAndReplace(thisitem);
                OffpageResults.Remove(thisitem);
            }
        }

        /// <summary>
        /// Applies the pattern to every enabled field of one item and writes the result back. The
        /// changes flag is set as soon as the method is entered, before it checks whether anything
        /// matches. Regex.Replace treats "$" in the replacement text as substitution syntax, so
        /// "$1" or "$$" are not inserted literally.
        /// </summary>
        private void findAndReplace(DesignerItem item)
        {
            GlobalVariables.ChangesMade = true;

            string strToFind = GetSearchText(findWhatString);

            if (!string.IsNullOrEmpty(strToFind) && !string.IsNullOrEmpty(replaceWithText)) //if there is something to search for and something to replace with, replace it
            {
                // With searchDT on, the name, label and description are each rewritten wherever
                // they match.
                if ((searchDT == true) && (item.itemType == "DataTagFlag") && (item.dt != null))
                {
                    if (Regex.IsMatch(item.dt.Name, strToFind, GetRegExOptions()))
                    {
                        string outstring = Regex.Replace(item.dt.Name, strToFind, replaceWithText, GetRegExOptions());
                        item.dt.Name = outstring;
                    }
                    if (Regex.IsMatch(item.dt.dataLabel, strToFind, GetRegExOptions()))
                    {
                        string outstring = Regex.Replace(item.dt.dataLabel, strToFind, replaceWithText, GetRegExOptions());
                        item.dt.dataLabel = outstring;
                    }
                    if (Regex.IsMatch(item.dt.dataDescription, strToFind, GetRegExOptions()))
                    {
                        string outstring = Regex.Replace(item.dt.dataDescription, strToFind, replaceWithText, GetRegExOptions());
                        item.dt.dataDescription = outstring;
                    }
                }

                // Runs only when searchDT is explicitly false. With searchDT on, the name has
                // already been rewritten above, and a second pass over the new text would apply
                // the pattern again; replacing "a" with "aa" would grow twice. A null searchDT
                // also skips this step.
                if ((dtNames == true) && (searchDT == false) && (item.itemType == "DataTagFlag") && (item.dt != null) && (dtNames == true) && (Regex.IsMatch(item.dt.Name, strToFind, GetRegExOptions())))
                {
                    string outstring = Regex.Replace(item.dt.Name, strToFind, replaceWithText, GetRegExOptions());
                    item.dt.Name = outstring;
                }

                if ((dtLabels == true) && (searchDT == false) && (item.itemType == "DataTagFlag") && (item.dt != null) && (dtLabels == true) && (Regex.IsMatch(item.dt.dataLabel, strToFind, GetRegExOptions())))
                {
                    string outstring = Regex.Replace(item.dt.dataLabel, strToFind, replaceWithText, GetRegExOptions());
                    item.dt.dataLabel = outstring;
                }

                // After each changed alarm field, CompileTag is called on the alarm tag.
                if (((atNames == true) || (atLabels == true)) && (item.itemType == "AlarmTagFlag") && (item.at != null))
                {
                    if ((atNames == true) && (Regex.IsMatch(item.at.Name, strToFind, GetRegExOptions())))
                    {
                        string outstring = Regex.Replace(item.at.Name, strToFind, replaceWithText, GetRegExOptions());
                        item.at.Name = outstring;
                        item.at.CompileTag();
                    }
                    if ((atLabels == true) && (Regex.IsMatch(item.at.dataLabel, strToFind, GetRegExOptions())))
                    {
                        string outstring = Regex.Replace(item.at.dataLabel, strToFind, replaceWithText, GetRegExOptions());
                        item.at.dataLabel = outstring;
                        item.at.CompileTag();
                    }
                }

                // Only real off-page connectors are renamed. Tags listed in the off-page grid are
                // left alone here, even though they matched by their link name.
                if ((searchOP == true) && (item.itemType == "OffpageConnector") && (Regex.IsMatch(item.offscreenBlock.Name, strToFind, GetRegExOptions())))
                {
                    string oldvalue = item.offscreenBlock.Name;
                    string outstring = Regex.Replace(item.offscreenBlock.Name, strToFind, replaceWithText, GetRegExOptions());

                    // The item leaves its old connector before it is attached under the new name,
                    // so it is never a member of two connectors.
                    item.offscreenBlock.removeItem(item);

                    // If the new name is already registered, the item joins that existing
                    // connector. Otherwise a new OffPageConnector is built with the item, the new
                    // name and the registry.
                    if (NodestoSearch.offpageconnectors.offpageconnectorNames.Contains(outstring))
                    {
                        item.offscreenBlock = NodestoSearch.offpageconnectors.getOFFpageConnector(outstring);
                        item.offscreenBlock.addItem(item);
                        item.OffPageName = outstring;

                        // The visible label is updated by round-tripping the content through XAML.
                        // It is saved to text, the Text attribute holding the old label is
                        // swapped, and the text is loaded back as new content.
                        string XamlBlock = XamlWriter.Save(item.Content);

                        string output;
                        // The old label is found through XamlLabelText(oldvalue). When there was
                        // no old name, or it did not change, the placeholder text "Offpage" is
                        // replaced instead.
                        if ((oldvalue != null) && (oldvalue != item.OffPageName))
                            output = XamlBlock.Replace("Text=\"" + DesignerItem.XamlLabelText(oldvalue) + "\"", "Text=\"" + DesignerItem.XamlLabelText(item.OffPageName) + "\"");
                        else
                            output = XamlBlock.Replace("Text=\"Offpage\"", "Text=\"" + DesignerItem.XamlLabelText(item.OffPageName) + "\"");

                        // XamlReader builds a new object tree, and assigning it replaces the
                        // item's previous content.
                        object newContent = XamlReader.Load(XmlReader.Create(new StringReader(output)));
                        item.Content = newContent;
                    }
                    else
                    {
                        // A new connector is created under the new name; the label update that
                        // follows is the same as in the branch above.
                        item.offscreenBlock = new OffPageConnector(item, outstring, NodestoSearch.offpageconnectors);
                        item.OffPageName = outstring;
                        string XamlBlock = XamlWriter.Save(item.Content);
                        string output;

                        if ((oldvalue != null) && (oldvalue != item.OffPageName))
                            output = XamlBlock.Replace("Text=\"" + DesignerItem.XamlLabelText(oldvalue) + "\"", "Text=\"" + DesignerItem.XamlLabelText(item.OffPageName) + "\"");
                        else
                            output = XamlBlock.Replace("Text=\"Offpage\"", "Text=\"" + DesignerItem.XamlLabelText(item.OffPageName) + "\"");

                        object newContent = XamlReader.Load(XmlReader.Create(new StringReader(output)));
                        item.Content = newContent;
                    }

                    //recalculate the size
                    Border b = (Border)item.Content;
                    // Assumes the reloaded content is a Border whose child is a TextBlock. The
                    // measured text size drives the box size below.
                    TextBlock tb = (TextBlock)b.Child;
                    tb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    FormattedText formattedText = new FormattedText(
                                                            tb.Text,
                                                            System.Globalization.CultureInfo.CurrentCulture,
                                                            System.Windows.FlowDirection.LeftToRight,
                                                            new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch),
                                                            tb.FontSize,
                                                            Brushes.Black);
                    System.Windows.Size size = new System.Windows.Size(formattedText.Width, formattedText.Height);
                    // The width is sized in steps of 20 plus two spare steps and a 5-unit margin.
                    // For example, text 47.3 wide rounds to 47, 47/20 = 2, plus 2 gives 4, so the
                    // border is 20*4+5 = 85 wide and 25 high.
                    int storageNum = Convert.ToInt32(size.Width) / 20;
                    storageNum = storageNum + 1;
                    storageNum = storageNum + 1;
                    tb.Width = size.Width;
                    tb.Height = size.Height;

                    b.Width = (20 * storageNum) + 5;
                    b.Height = 25;

                    // The designer item takes the border's size so that its bounds match the
                    // resized label.
                    item.Width = b.Width;
                    item.Height = b.Height;

                }
            }
        }

        /// <summary>
        /// Handler for the Replace All button. It only forwards to ReplaceAll.
        /// </summary>
        private void btnReplaceAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ReplaceAll();
        }

        /// <summary>
        /// Reads the same options as Replace and starts DoFindReplaceAll without testing the
        /// strings. findAndReplace then skips every item if either string is empty, and the setters
        /// still show their warnings.
        /// </summary>
        private void ReplaceAll()
        {
            justSearch = false;
            replaceAll = true;
            findWhatString = findTeBo.Text; //set what we are searching for
            replaceWithText = replaceTeBo.Text;
            isWildcard = wildcardCheck.IsChecked;
            isMatchCase = matchcaseCheck.IsChecked;
            isMatchWholeWord = wholewordCheck.IsChecked;

            thisPage = pageRB.IsChecked;
            thisNode = nodeRB.IsChecked;
            allNodes = allRB.IsChecked;
            selection = selecRB.IsChecked;

            searchBl = blockCheck.IsChecked;
            searchDT = dataTagcheck.IsChecked;
            dtLabels = dTLabelscheck.IsChecked;
            dtNames = dTNamescheck.IsChecked;
            atLabels = aTLabelscheck.IsChecked;
            atNames = aTNamescheck.IsChecked;
            searchOP = offpageCheck.IsChecked;

            DoFindReplaceAll();
        }

        /// <summary>
        /// Rewrites every row currently shown in the data tag, alarm tag and off-page grids, which
        /// are the results of the last Find. Blocks are not rewritten. Afterwards the three result
        /// fields point to new empty lists, but the grids are not rebound here and keep their
        /// previous ItemsSource until the next Find.
        /// </summary>
        private void DoFindReplaceAll()
        {
            foreach (Object o in daTaGrid.Items)
            {
                DesignerItem thisitem = (DesignerItem)o;
                findAndReplace(thisitem);
            }

            foreach (Object o in alTaGrid.Items)
            {
                DesignerItem thisitem = (DesignerItem)o;
                findAndReplace(thisitem);
            }

            // A tag is listed here too by its off-page name, and was replaced from its own grid;
            // only real off-page connectors are renamed from this one, so each item is replaced
            // once.
            foreach (Object o in offGrid.Items)
            {
                DesignerItem thisitem = (DesignerItem)o;
                if (thisitem.itemType == "OffpageConnector")
                {
                    findAndReplace(thisitem);
                }
            }
            datatagResults = new List<DesignerItem>();
            alarmtagResults = new List<DesignerItem>();
            OffpageResults = new List<DesignerItem>();

        }

        /// <summary>
        /// Opens a tab for the given node and page unless one already shows them. Both are parsed
        /// with Convert.ToInt16, so values outside the short range or non-numeric text throw. A new
        /// tab is added last and selected, after the main window recolours its off-pages. If the
        /// tab already exists, nothing is selected here.
        /// </summary>
        public void openTab(string node, string page)
        {
            basic_settup bs = basic_settup.Instance;
            int nodeno = Convert.ToInt16(node);
            int pageno = Convert.ToInt16(page);
            bool opentab = true;

            //does tab already exist
            foreach (Wpf.Controls.TabItem tabc in bs.tabControl1.Items)
            {
                if ((tabc.nodeNumber == nodeno) && (tabc.pageNumber == pageno))
                    opentab = false;
            }

            if (opentab)
            {
                // The node and page must be keys in the dictionaries, or this lookup throws.
                DesignerCanvas dc = NodestoSearch.Nodes[nodeno].NodePages[pageno];
                bs.addTab(dc);
                bs.thisNodeManager.colorOffpages();
                bs.tabControl1.SelectedIndex = bs.tabControl1.Items.Count - 1;
            }
        }


        /// <summary>
        /// Clears all highlights, then finds the page that holds this exact item by reference. It
        /// opens that page's tab, gives the item a RosyBrown border, selects the tab and zooms to
        /// the item with a 200-unit margin, then focuses the item.
        /// </summary>
        public bool highlight(DesignerItem itemtoFind)
        {
            bool foundit = false;

            clearselectedHighlight();

            foreach (int nodenumber in NodestoSearch.Nodes.Keys)
            {
                foreach (int pagenumber in NodestoSearch.Nodes[nodenumber].NodePages.Keys)
                {
                    DesignerCanvas validationPage = NodestoSearch.Nodes[nodenumber].NodePages[pagenumber];


                    foreach (DesignerItem d in validationPage.Children.OfType<DesignerItem>())
                    {
                        if (d == itemtoFind)
                        {
                            //open the page tab that has the item thats being searched - just in case after using find all has occured
                            openTab(nodenumber.ToString(), pagenumber.ToString());


                            // need to know what the current zoom is so we can zoom fit and not get buggy effects
                            Border vbbord = (Border)validationPage.Parent;
                            // Assumes the page's parent is a Border inside a ZoomAndPanControl.
                            // The zoom below is applied to that control.
                            ZoomAndPanControl ZPC = (ZoomAndPanControl)vbbord.Parent;

                            // Blocks take the brush on their VisualBlock. Tags and connectors take
                            // it on their Border content. clearselectedHighlight restores these
                            // same brushes.
                            if (d.itemType == "Block")
                            {
                                VisualBlock targblock = (VisualBlock)d.Content;
                                targblock.BorderBrush = System.Windows.Media.Brushes.RosyBrown;
                                d.Content = targblock;
                            }
                            if (d.itemType == "DataTagFlag")
                            {
                                Border targdt = (Border)d.Content;
                                targdt.BorderBrush = System.Windows.Media.Brushes.RosyBrown;
                                d.Content = targdt;
                            }
                            if (d.itemType == "AlarmTagFlag")
                            {
                                Border targat = (Border)d.Content;
                                targat.BorderBrush = System.Windows.Media.Brushes.RosyBrown;
                                d.Content = targat;
                            }
                            if (d.itemType == "OffpageConnector")
                            {
                                Border targop = (Border)d.Content;
                                targop.BorderBrush = System.Windows.Media.Brushes.RosyBrown;
                                d.Content = targop;
                            }

                            // open proper tab
                            basic_settup bs = basic_settup.Instance;

                            foreach (Wpf.Controls.TabItem tab in bs.tabControl1.Items)
                            {
                                // The tab is matched on the page's own Node and Page numbers,
                                // which may include one openTab has just added.
                                if ((tab.nodeNumber == validationPage.Node) && (tab.pageNumber == validationPage.Page))
                                {
                                    bs.tabControl1.SelectedItem = tab;

                                    // Each edge is clamped so the view never starts below 0 and
                                    // never ends before 300. For example, an item at left 50, top
                                    // 400, 100 wide and 25 high gives left 0, right 350, top 200,
                                    // bottom 625.
                                    double positionLeft = Math.Max(Canvas.GetLeft(d) - 200, 0);
                                    double positionRight = Math.Max(Canvas.GetLeft(d) + d.Width + 200, 300);
                                    double positionTop = Math.Max(Canvas.GetTop(d) - 200, 0);
                                    double positionBottom = Math.Max(Canvas.GetTop(d) + d.Height + 200, 300);

                                    ZPC.AnimatedZoomTo(new Rect(new Point(positionLeft, positionTop), new Point(positionRight, positionBottom)));
                                }
                            }

                            d.Focus();
                        }
                    }
                }
            }
            return foundit;
        }

        /// <summary>
        /// Restores the normal border on every designer item on every page. Blocks go back to
        /// black, and tags and connectors go back to the default brush of their tag or connector.
        /// Null content, or a missing tag or connector, is skipped.
        /// </summary>
        public void clearselectedHighlight()
        {
            foreach (int nodenumber in NodestoSearch.Nodes.Keys)
            {
                foreach (int pagenumber in NodestoSearch.Nodes[nodenumber].NodePages.Keys)
                {
                    DesignerCanvas resetPage = NodestoSearch.Nodes[nodenumber].NodePages[pagenumber];
                    if (resetPage != null)
                    {
                        foreach (DesignerItem d in resetPage.Children.OfType<DesignerItem>())
                        {
                            if (d != null)
                            {
                                if (d.itemType == "Block")
                                {
                                    VisualBlock targblock = (VisualBlock)d.Content;
                                    if (targblock != null)
                                    {
                                        targblock.BorderBrush = System.Windows.Media.Brushes.Black;
                                        d.Content = targblock;
                                    }
                                }
                                if (d.itemType == "DataTagFlag")
                                {
                                    Border targdt = (Border)d.Content;
                                    if ((targdt != null) && (d.dt != null))
                                    {
                                        targdt.BorderBrush = d.dt.defaultBrush;
                                        d.Content = targdt;
                                    }
                                }
                                if (d.itemType == "AlarmTagFlag")
                                {
                                    Border targat = (Border)d.Content;
                                    if ((targat != null) && (d.at != null))
                                    {
                                        targat.BorderBrush = d.at.defaultBrush;
                                        d.Content = targat;
                                    }
                                }
                                if (d.itemType == "OffpageConnector")
                                {
                                    Border targop = (Border)d.Content;
                                    if ((targop != null) && (d.offscreenBlock != null))
                                    {
                                        targop.BorderBrush = d.offscreenBlock.defaultBrush;
                                        d.Content = targop;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clearing another grid's selection fires that grid's own handler, which returns at once
        /// because its index is then -1. So only the row the user picked is highlighted.
        /// </summary>
        public void selectedChangeBL(object sender, SelectedCellsChangedEventArgs e)
        {
            if (blReGrid.SelectedIndex != -1)
            {
                daTaGrid.SelectedIndex = -1;
                alTaGrid.SelectedIndex = -1;
                offGrid.SelectedIndex = -1;

                DesignerItem itemtoFind = (DesignerItem)blReGrid.SelectedItem;
                highlight(itemtoFind);
            }
        }

        /// <summary>
        /// Same pattern for the data tag grid: the other grids are cleared, then the picked tag is
        /// highlighted.
        /// </summary>
        public void selectedChangeDT(object sender, SelectedCellsChangedEventArgs e)
        {
            if (daTaGrid.SelectedIndex != -1)
            {
                alTaGrid.SelectedIndex = -1;
                offGrid.SelectedIndex = -1;
                blReGrid.SelectedIndex = -1;

                DesignerItem itemtoFind = (DesignerItem)daTaGrid.SelectedItem;
                highlight(itemtoFind);
            }
        }

        /// <summary>
        /// Same pattern for the alarm tag grid.
        /// </summary>
        public void selectedChangeAT(object sender, SelectedCellsChangedEventArgs e)
        {
            if (alTaGrid.SelectedIndex != -1)
            {
                daTaGrid.SelectedIndex = -1;
                offGrid.SelectedIndex = -1;
                blReGrid.SelectedIndex = -1;

                DesignerItem itemtoFind = (DesignerItem)alTaGrid.SelectedItem;
                highlight(itemtoFind);
            }
        }

        /// <summary>
        /// Same pattern for the off-page grid.
        /// </summary>
        public void selectedChangeOFF(object sender, SelectedCellsChangedEventArgs e)
        {
            if (offGrid.SelectedIndex != -1)
            {
                daTaGrid.SelectedIndex = -1;
                alTaGrid.SelectedIndex = -1;
                blReGrid.SelectedIndex = -1;

                DesignerItem itemtoFind = (DesignerItem)offGrid.SelectedItem;
                highlight(itemtoFind);
            }
        }

        /// <summary>
        /// Clearing runs before the base handler, so no item keeps the search border once the
        /// dialog is gone.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) // these two line needed to clear highlighting when closing Find box before highlighting selction
        {
            clearselectedHighlight();
            base.OnClosing(e);
        }


        /// <summary>
        /// A double-click that lands on a row opens the block parameter screen as a modal dialog
        /// for that row's item. Clicks elsewhere in the grid, such as headers, find no row and are
        /// ignored.
        /// </summary>
        private void blReGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            DataGridRow row = GetDataGridRowObject(dep);

            if (row == null) // doesn't belong to DataGridRow, do handle here
                return;

            DesignerItem thisitem = (DesignerItem)row.Item;
            ParamsScreen dia = new ParamsScreen(thisitem);
            dia.ShowDialog();
            e.Handled = true;
        }

        /// <summary>
        /// Opens the data tag editor for the clicked row, first working out whether the tag feeds a
        /// block.
        /// </summary>
        private void daTaGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            DataGridRow row = GetDataGridRowObject(dep);

            if (row == null) // doesn't belong to DataGridRow, do handle here
                return;

            DesignerItem thisitem = (DesignerItem)row.Item;

            // Flags with no data tag attached open nothing, but the click is still marked handled.
            if (thisitem.dt != null)
            {
                // Assumes the item sits directly on a DesignerCanvas, whose GetConnectors collects
                // the item's connectors.
                DesignerCanvas thisPage = (DesignerCanvas)thisitem.Parent;

                //see if this item is the input to a block
                List<Connector> connectors = new List<Connector>();
                thisPage.GetConnectors(thisitem, connectors);
                // Marks the tag as a block input when any connection's source belongs to this
                // item. This code only ever sets the flag to true, so an earlier true stays.
                foreach (Connector c in connectors)
                    foreach (Connection cs in c.Connections)
                        if (cs.Source.ParentDesignerItem == thisitem)
                            thisitem.dt.blockInput = true;

                bool inuse = thisitem.dt.blockInput;
                DataTagPage dia = new DataTagPage(thisitem.dt, inuse);
                dia.ShowDialog();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Opens the alarm tag editor for the clicked row, passing the tag's stored block-input
        /// flag unchanged.
        /// </summary>
        private void alTaGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            DataGridRow row = GetDataGridRowObject(dep);

            if (row == null) // doesn't belong to DataGridRow, do handle here
                return;

            DesignerItem thisitem = (DesignerItem)row.Item;
            if (thisitem.at != null)
            {
                bool inuse = thisitem.at.blockInput;
                AlarmTagPage dia = new AlarmTagPage(thisitem.at, inuse);
                dia.ShowDialog();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Opens the off-page screen as a modal dialog for the clicked row's item.
        /// </summary>
        private void offGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            DataGridRow row = GetDataGridRowObject(dep);

            if (row == null) // doesn't belong to DataGridRow, do handle here
                return;

            DesignerItem thisitem = (DesignerItem)row.Item;
            OffpageScreen dia = new OffpageScreen(thisitem);
            dia.ShowDialog();
            e.Handled = true;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element until it reaches a DataGridRow. It
        /// returns null once VisualTreeHelper.GetParent runs out of parents. Recursion depth equals
        /// the number of levels between the click target and the row.
        /// </summary>
        private DataGridRow GetDataGridRowObject(DependencyObject source)
        {
            if (source == null)
                return null;

            DataGridRow row = new DataGridRow();
            if (source is DataGridRow)
                row = source as DataGridRow;
            else
            {
                DependencyObject parent = VisualTreeHelper.GetParent(source);
                row = GetDataGridRowObject(parent);
            }

            return row;
        }
    }
}
