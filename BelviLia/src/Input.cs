using System;
using BelviLia;
using System.Diagnostics; //Trace &/o Debug.Print


namespace BelviLia
{
	/// <summary>
	/// An MIRINIAItem describing the properties of a single input to a block
	/// </summary>
	public class Input : MIRINIAItem
	{
		#region Fields
		private Block myBlock;
		private string valueloc;

		private string _readValue;
		private int valueCount;
		// Used to store type of input information
		public int inputNumber;
		public int parameterNumber;
		public int volatileNumber;
		public string source;
		public Block newOwner
        {
            get { return this.myBlock; }
            set { this.myBlock = value; }
        }

        public string Value
        {
            get { return this.valueloc; }
            // Unlike readValue, changing Value raises no PropertyChanged.
            set
            {
                if(this.valueloc != value)
                {
                    this.valueloc = value;

                }
            }
        }
        public string readValue
        {
            get { return this._readValue; }
            set
            {
                if (this._readValue != value)
                {
                    this._readValue = value;
                    OnPropertyChange("readValue");
                }
            }
        }

        public string Min1 { get; set; }
        public string Max1 { get; set; }
            // Used to store input value type


        public string ValueType { get; set; }
       

        
        

		/// <summary>
		/// This hides MIRINIAItem.Name, and the constructor sets neither Name.
		/// </summary>
		public string Name { get; set; }

		// Shortened name used to  create enum and access values on FW
		public string shortName { get; set; }
        

		public bool displayInBlock { get; set; }

		#endregion


		/// <summary>
		/// Only ValueType is set here, not the base valType that the C generator reads.
		/// </summary>
		public Input(string init, string min, string max, string valt)
		{
		
			ValueType = valt;
			Min1 = min;
			Max1 = max;
			Value = init;
			
		}

		public override object Clone()
		{
			//shallow copy unless no other fiddling is done in between declaration and copying
			Input other = (Input)this.MemberwiseClone();
			// A null Value throws NullReferenceException here.
			other.Value = (string)this.Value.Clone();
			return other;
		}

		// Parse Min
		public void ParseMin(string s)
		{
			// A null or empty string leaves Min1 unchanged; ParseMax follows the same rule.
			if ((s != null) && (s != ""))
			{
				this.Min1 = (string)Convert.ChangeType(s, typeof(string));
			}
		}
		// Parse max
		public void ParseMax(string s)
		{
			if ((s != null) && (s != ""))
			{
				this.Max1 = (string)Convert.ChangeType(s, typeof(string));
			}
		}
		/// <summary>
		/// A null value gives 0. Text outside 0 to 65535 throws OverflowException, and non-numeric
		/// text throws FormatException.
		/// </summary>
		public ushort ToUInt16(string val)
		{
			return Convert.ToUInt16(val);
		}



	}
}
