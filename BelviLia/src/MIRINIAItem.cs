using System;
using System.Diagnostics; //Debug.Print
using System.Collections.Generic;
using System.ComponentModel;

namespace BelviLia
{
	/// <summary>
	/// An abstract base MIRINIAItem
	/// </summary>
	[Serializable]
    public abstract class MIRINIAItem : ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// MIRINIAItemEnvironment assigns this when the item is put through PutItem or PutBlockItem.
        /// </summary>
        public MIRINIAItemSource Environment = null;
        
        public int MBAddress = 0;   //<optional> Modbus Address
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }

        public int SecurityLevel;  //<required> Security Level
        public List<string> EnumGroupName = new List<string>();
        
        public List<MIRINIAItemGroup> Groups = new List<MIRINIAItemGroup>();
        public List<MIRINIAItemGroup> hisGroups = new List<MIRINIAItemGroup>();
        public List<string> DocNum = new List<string>();

        public bool Volatile = false;       //Plese refer to wiki page for more info on Persistence
        public bool SafeStart = false;      //Plese refer to wiki page for more info on Persistence
        public bool Switched = false;       //Plese refer to wiki page for more info on Persistence
        public int SwitchSetting = 0;       //Plese refer to wiki page for more info on Persistence & memory mapping
        /// <summary>
        /// This is written verbatim as DecPt in the C initializers.
        /// </summary>
        public string decptpos { get; set; }
        /// <summary>
        /// The exact string "Bit" selects the discrete entry types in the C file; any other value
        /// selects analog.
        /// </summary>
        public string valType { get; set; }
        
        public string StatusItemName;
        /// <summary>
        /// Whether this is set decides if an input is listed as a parameter or as an input in the
        /// manual.
        /// </summary>
        public bool Persistent { get; set; }

        public Rule Rule = null;

        public int enumId = 0;

        public List<string> dependency = new List<string>();
		public int IndexOffset = 0;

		public bool NoDisplay = false;
        public bool NoWrite = false;

        /// <summary>
        /// How deep the copy goes depends on the subclass's Clone.
        /// </summary>
        public MIRINIAItem Copy()
        {
            return (MIRINIAItem)this.Clone();
        }
        public abstract object Clone();
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// PropertyChanged is raised only when a handler is attached. Input and Output raise it
        /// only for readValue.
        /// </summary>
        public void OnPropertyChange(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        public virtual void ForceParse()
        {
        }
        
        public virtual IEnumerable<string> ParseDependencyList
        {
            get 
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Entries are joined with ", ", and an empty list gives an empty string.
        /// </summary>
        public virtual string GetDocNumString()
        {
            string [] tempstr = new string[this.DocNum.Count];
            for (int i = 0; i < tempstr.Length; i++)
            {
                tempstr[i] = DocNum[i].ToString();
            }
            return string.Join(", ", tempstr);
        }
        
        
        /// <summary>
        /// Constructor.
        /// </summary>
        protected MIRINIAItem()
        {
        }
    }
}
