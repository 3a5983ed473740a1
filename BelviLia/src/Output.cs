using System;
using BelviLia;

namespace BelviLia
{
		/// <summary>
		///
		/// Represents an output from a block.
		///
		/// </summary>
		public class Output : MIRINIAItem
    {
        #region Fields

        private string _readValue;
        private int valueCount;
        



        public string Value { get; set; }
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
		
		
		public string Min { get; set; }
		public string Max { get; set; }
	
		public string ValueType { get; set; }

		// Used to store output number
		public int outputNumber;
		public string sink;
		public string Name { get; set; }
		public string shortName { get; set; }
        #endregion



		/// <summary>
		/// ValueType is not set here, so the manual lists this output as analog until it is set.
		/// </summary>
		public Output(string init, string min, string max)
		{
		
			Min = min;
			Max = max;
			Value = init;
		}

		/// <summary>
		/// A null Value throws NullReferenceException here.
		/// </summary>
		public override object Clone()
		{
			//shallow copy unless no other fiddling is done in between declaration and copying
			Output other = (Output)this.MemberwiseClone();
			other.Value = (string)this.Value.Clone();
			return other;
		}

		// Parse min
		public void ParseMin(string s)
		{
			// A null or empty string leaves Min unchanged; ParseMax follows the same rule.
			if ((s != null) && (s != ""))
			{
				this.Min = (string)Convert.ChangeType(s, typeof(string));
			}
		}

		public void ParseMax(string s)
		{
			if ((s != null) && (s != ""))
			{
				this.Max = (string)Convert.ChangeType(s, typeof(string));
			}
		}

		/// <summary>
		/// A null value gives 0. Text outside 0 to 65535 or text that is not a number throws.
		/// </summary>
		public ushort ToUInt16(string val)
		{
			return Convert.ToUInt16(val);
		}



	}


    /// <summary>
    /// A list of outputs.
    /// </summary>
    public class OutputList 
    {
        public OutputList(int numOfoutputs)
        {
        }
    }
    
}
