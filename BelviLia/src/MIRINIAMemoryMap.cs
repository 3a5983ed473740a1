/*
 * Reads one memory-map XML file and exposes its release name, global limits and buffer format
 * lists as properties. The constructor builds the path ItemDefs\fscdef<version> next to the
 * application. LoadMemoryMapFile then appends M, loads the file with XPathDocument and steps onto
 * the document's first child. IterateM walks that node's children and passes a cloned navigator
 * for each known element name to a Process method, so each handler can move freely without
 * disturbing the outer walk. Unknown elements are ignored, and any value missing from the file
 * keeps its default: zero for numbers, null for the string and array members.
 */
using System;


using System.Xml.XPath;
using System.Windows.Controls;

using System.IO;

namespace BelviLia
{
    public class MIRINIAMemoryMap
    {

        //----------------------
        const String _sItemDefPrefix = "fscdef";
        const string _sItemDefFolder = "ItemDefs";
        private XPathDocument m_xmlDocM;
        private XPathNavigator m_navM;
        /// <summary>
        /// Supplies the whiteSpace characters used to trim text values.
        /// </summary>
        private Common m_common;
        /// <summary>
        /// Set from the constructor argument and returned by Version; GetMemMap matches requested
        /// versions against it.
        /// </summary>
        int MapVersion = 0;
        /// <summary>
        /// Trimmed text of the ReleaseName element, or null until that element is read.
        /// </summary>
        string VersionString;
        MIRINIAItemDef toModify;

        public string ReleaseName
        {
            get { return VersionString; }
        }

        public int Version
        {
            get { return MapVersion; }
        }
    /// <summary>
    /// ProcessGlobalLimit fills the limits below from GlobalLimits elements whose id attribute
    /// matches the property name exactly; a limit absent from the file stays 0.
    /// </summary>
    public int MAX_CHARS_BLOCKWARE_NAME
{
    get;
    set;
}
public int MAX_NUM_BLOCKS
{
    get;
    set;
}
public int MAX_ANALOG_OUTPUTS
{
    get;
    set;
}
public int MAX_ANALOG_RETENTIVE
{
    get;
    set;
}
public int MAX_ANALOG_RETENTIVE_VOLATILE
{
    get;
    set;
}
public int MAX_DISCRETE_OUTPUTS
{
    get;
    set;
}
public int MAX_DISCRETE_RETENTIVE
{
    get;
    set;
}
public int MAX_DISCRETE_RETENTIVE_VOLATILE
{
    get;
    set;
}
public int MAX_BLOCK_INPUTS
{
    get;
    set;
}
public int MAX_BLOCK_STORAGE
{
    get;
    set;
}
public int MAX_BLOCK_RETENTIVE_STORAGE
{
    get;
    set;
}
public int MAX_MODBUS_REGISTERS
{
    get;
    set;
}
public int MAX_MODBUS_COILS
{
    get;
    set;
}

public int MAX_ANALOG_BROADCAST_ITEMS_PER_NODE
{
    get;
    set;
}
public int MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE
{
    get;
    set;
}
public int MAX_NUM_NODES
{
    get;
    set;
}

public int RETENTIVE_ANALOG_BYTES
{
    get;
    set;
}

public double RETENTIVE_DISCRETE_BYTES
{
    get;
    set;
}

public int VOLATILE_ANALOG_BYTES
{
    get;
    set;
}
public double VOLATILE_DISCRETE_BYTES
{
    get;
    set;
}
public int INPUT_BYTES
{
    get;
    set;
}

public int BROADCAST_ITEM_BYTES
{
    get;
    set;
}

/// <summary>
/// Filled from the SystemParameters Value text. Only the ends of the whole string are trimmed
/// before splitting on commas, so "a, b" gives "a" and " b".
/// </summary>
public string[] SYSTEM_PARAMETER_FORMAT;

/// <summary>
/// Filled from the ConfigInfoBuff Value text using the same trim-then-split rule as
/// SYSTEM_PARAMETER_FORMAT.
/// </summary>
public string[] CONFIG_INFO_FORMAT;

/// <summary>
/// Raw, untrimmed text of the tError Value element.
/// </summary>
public string tERROR {
    get;
    set;
}

        //--------------------------


        string m_sFileM = "";
        //----------------- constructor---------------
        public MIRINIAMemoryMap(int Version, MIRINIAItemDef SelectedItemDef)
        {
            toModify = SelectedItemDef;
            m_common = new Common();
            // BaseDirectory ends with a separator, so GetDirectoryName removes only that separator
            // and returns the application folder itself.
            string baseDir = System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);

            // For version 12 this gives <appdir>\ItemDefs\fscdef12; LoadMemoryMapFile adds the
            // trailing M.
            string sFilePath = baseDir + string.Format("\\{0}\\{1}{2}", _sItemDefFolder, _sItemDefPrefix, Version);
            MapVersion = Version;
            // Loading runs inside the constructor, so a missing or malformed file throws from new
            // MIRINIAMemoryMap and no map object is created.
            LoadMemoryMapFile(sFilePath);
        }
        //--------------------------------------------

        //------------------------------------------------------
        //tag of the m file
        private void LoadMemoryMapFile(string MemMapFileName)
        {

            m_sFileM = MemMapFileName + "M";
            m_xmlDocM = new XPathDocument(m_sFileM);
            m_navM = m_xmlDocM.CreateNavigator();
            // Moves from the document root to its first child, normally the root element; IterateM
            // then reads that element's children.
            m_navM.MoveToFirstChild();
            IterateM();
        }


        private void IterateM()
        {
            // The do-while handles the current node before calling MoveToNext, so the first child
            // is not skipped; the loop ends when no sibling is left.
            m_navM.MoveToFirstChild();
            do
            {
                if (m_navM.NodeType == XPathNodeType.Element)
                {
                    switch (m_navM.LocalName)
                    {
                        case "ReleaseName":
                            // Clone gives each handler its own cursor, so the handler's moves
                            // leave m_navM on this element for the next MoveToNext.
                            ProcessReleaseName(m_navM.Clone());
                            break;
                        case "GlobalLimits":
                            ProcessGlobalLimit(m_navM.Clone());
                            break;
                        case "SystemParameters":
                            ProcessSystemParameters(m_navM.Clone());
                            break;

                        case "ConfigInfoBuff":
                            ProcessConfigInfoBuff(m_navM.Clone());
                            break;

                        case "tError":
                            Process_tError(m_navM.Clone());
                            break;


                        default:
                            break;
                    }
                }
            } while (m_navM.MoveToNext());

        }

        private void ProcessSystemParameters(XPathNavigator ParamNav)
        {
            // Only the first child is examined. If it is an element named Value, its text is used;
            // any other first child, including DisplayedUnit, leaves SYSTEM_PARAMETER_FORMAT
            // unchanged.
            ParamNav.MoveToFirstChild();
            if (ParamNav.NodeType == XPathNodeType.Element)
            {
                switch (ParamNav.LocalName)
                {
                    case "Value":

                        // SelectSingleNode returns null when Value has no text child, so an empty
                        // Value element throws a NullReferenceException at .Value.
                        string[] retVals = ParamNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace).Split(',');
                        SYSTEM_PARAMETER_FORMAT = retVals;

                        break;

                    case "DisplayedUnit":
                        break;

                    default:
                        break;
                }
            }
        }

        private void Process_tError(XPathNavigator ernav)
        {
            // Same first-child rule as the SystemParameters handler: only a leading Value element
            // sets tERROR.
            ernav.MoveToFirstChild();
            if (ernav.NodeType == XPathNodeType.Element)
            {

                switch (ernav.LocalName)
                {
                    case "Value":
                        // Unlike the other handlers, this text is stored without trimming.
                        string retVal = ernav.SelectSingleNode("./text()").Value;
                        tERROR = retVal;

                        break;


                    default:
                        break;
                }
            }
        }


        private void ProcessConfigInfoBuff(XPathNavigator ConfNav)
        {
            ConfNav.MoveToFirstChild();
            if (ConfNav.NodeType == XPathNodeType.Element)
            {
                switch (ConfNav.LocalName)
                {
                    case "Value":

                        string[] retVals = ConfNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace).Split(',');
                        CONFIG_INFO_FORMAT = retVals;

                        break;

                    default:
                        break;
                }
            }
        }

        private void ProcessReleaseName(XPathNavigator InfoNav)
        {
            // Reads the element's own text node and trims it; an empty ReleaseName element has no
            // text node, and the .Value access then throws.
            VersionString = InfoNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
        }
        /// <summary>
        /// Handles one GlobalLimits element. It reads the id attribute, scans every child for
        /// Value, and stores the trimmed text in the property named by the id.
        /// </summary>
        public void ProcessGlobalLimit(XPathNavigator ItemNav)
        {
            string attribName;
            string value = null;
            // Read before MoveToFirstChild because the attribute belongs to the GlobalLimits
            // element itself; a missing id gives an empty string, which matches no property.
            attribName = ItemNav.GetAttribute("id", "");
            ItemNav.MoveToFirstChild();

            // Unlike the other handlers, this walks every sibling, so when several Value elements
            // appear the last one wins.
            do
            {
                if (ItemNav.NodeType == XPathNodeType.Element)
                {


                    switch (ItemNav.LocalName)
                    {

                        case "Value":
                            value = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;



                    }

                }
            } while (ItemNav.MoveToNext());

            // Each id is checked separately against a fixed name, and an unmatched id is ignored.
            // If no Value was found, value stays null, and Convert.ToInt16(null) returns 0.
            if (attribName == "MAX_CHARS_BLOCKWARE_NAME")
            {
                // Convert.ToInt16 only accepts -32768 to 32767, so "40000" throws
                // OverflowException even though the property is an int.
                MAX_CHARS_BLOCKWARE_NAME = Convert.ToInt16(value);

            }
            if (attribName == "MAX_NUM_BLOCKS")
            {
                MAX_NUM_BLOCKS = Convert.ToInt16(value);

            }
            if (attribName == "MAX_ANALOG_OUTPUTS")
            {
                MAX_ANALOG_OUTPUTS = Convert.ToInt16(value);

            }
            if (attribName == "MAX_ANALOG_RETENTIVE")
            {
                MAX_ANALOG_RETENTIVE = Convert.ToInt16(value);

            }
            if (attribName == "MAX_DISCRETE_OUTPUTS")
            {
                MAX_DISCRETE_OUTPUTS = Convert.ToInt16(value);

            }
            if (attribName == "MAX_DISCRETE_RETENTIVE")
            {
                MAX_DISCRETE_RETENTIVE = Convert.ToInt16(value);

            }
            if (attribName == "MAX_BLOCK_INPUTS")
            {
                MAX_BLOCK_INPUTS = Convert.ToInt16(value);

            }
            if (attribName == "MAX_BLOCK_STORAGE")
            {
                MAX_BLOCK_STORAGE = Convert.ToInt16(value);

            }
            if (attribName == "MAX_BLOCK_RETENTIVE_STORAGE")
            {
                MAX_BLOCK_RETENTIVE_STORAGE = Convert.ToInt16(value);

            }
            if (attribName == "MAX_MODBUS_REGISTERS")
            {
                MAX_MODBUS_REGISTERS = Convert.ToInt16(value);

            }
            if (attribName == "MAX_MODBUS_COILS")
            {
                MAX_MODBUS_COILS = Convert.ToInt16(value);

            }
            if (attribName == "MAX_ANALOG_RETENTIVE_VOLATILE")
            {
                MAX_ANALOG_RETENTIVE_VOLATILE = Convert.ToInt16(value);
            }
            if (attribName == "MAX_DISCRETE_RETENTIVE_VOLATILE")
            {
                MAX_DISCRETE_RETENTIVE_VOLATILE = Convert.ToInt16(value);
            }

            if (attribName == "RETENTIVE_ANALOG_BYTES")
            {
                RETENTIVE_ANALOG_BYTES = Convert.ToInt16(value);
            }
            if (attribName == "RETENTIVE_DISCRETE_BYTES")
            {
                // The invariant culture makes "1.5" parse as one and a half under any machine
                // locale; a null value gives 0.
                RETENTIVE_DISCRETE_BYTES = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (attribName == "VOLATILE_ANALOG_BYTES")
            {
                VOLATILE_ANALOG_BYTES = Convert.ToInt16(value);
            }
            if (attribName == "VOLATILE_DISCRETE_BYTES")
            {
                VOLATILE_DISCRETE_BYTES = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (attribName == "INPUT_BYTES")
            {
                INPUT_BYTES = Convert.ToInt16(value);
            }

            if (attribName == "MAX_ANALOG_BROADCAST_ITEMS_PER_NODE")
            {
                MAX_ANALOG_BROADCAST_ITEMS_PER_NODE = Convert.ToInt16(value);
            }

            if (attribName == "MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE")
            {
                MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE = Convert.ToInt16(value);
            }
            if (attribName == "MAX_NUM_NODES")
            {
                MAX_NUM_NODES = Convert.ToInt16(value);
            }

            if (attribName == "BROADCAST_ITEM_BYTES")
            {
                BROADCAST_ITEM_BYTES = Convert.ToInt16(value);
            }

        }

    }
}
