/*
 * Holds an item group whose name is fixed when it is constructed, along with a description and a
 * parent-group name that start empty and can be changed at any time.
 */
namespace BelviLia
{
public class MIRINIAItemGroup
    {
        string m_sName = "";
        string m_sDescription = "";
        string m_sParent = "";

        public MIRINIAItemGroup(string sName)
        {
            m_sName = sName;
        }
        public string Name
        {
            get { return m_sName; }
        }

        public string Description    
        {
            get { return m_sDescription; }
            set { m_sDescription = value; }
        }

        public string Parent
        {
            get { return m_sParent; }
            set { m_sParent = value; }
        }
    }
}
