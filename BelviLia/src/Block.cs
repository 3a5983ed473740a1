using System;
using BelviLia;
using System.Collections.Generic;


namespace BelviLia
{
    /// <summary>
    /// An MIRINIAItem describing the properties of a block
    /// </summary>
    public class Block : MIRINIAItem
    {
        #region Fields
        public int NumberAouts = 0;
        public int NumberDouts = 0;
        public int NumStorage;

        public int FunctionNum { get; set; }
        public int blockNumber { get; set; }
        /// <summary>
        /// This hides MIRINIAItem.Name, so which Name is read depends on the static type used.
        /// </summary>
        public string Name { get; set; }
        public int BlockStorage { get; set; }
        public int BlockRetStorage { get; set; }

		private List<Input> Inputs = new List<Input>();
		private List<Output> Outputs = new List<Output>();
		public List<string> InputNames = new List<string>();
		public List<string> OutputNames = new List<string>();

        #endregion

		public Block()
		{
		}

		public MIRINIAItem GetMin()
		{
            Block result = (Block)this.Copy();
            return result;
		}

		public MIRINIAItem GetMax()
		{
            Block result = (Block)this.Copy();
            return result;
		}

		//Default for conversions
		public virtual UInt16 ToUInt16(string val)
		{
			return Convert.ToUInt16(val);
		}

        /// <summary>
        /// MemberwiseClone shares every reference field. Inputs is rebuilt with cloned inputs,
        /// and Outputs, InputNames and OutputNames get new lists holding the same items.
        /// </summary>
        public override object Clone()
        {
            //shallow copy unless no other fiddling is done in between declaration and copying
            Block other = (Block)this.MemberwiseClone();

            //clone the array list in a more confusing manner
            other.Inputs = new List<Input>(this.Inputs.Count);
            foreach (MIRINIAItem item in this.Inputs)
            {
                other.Inputs.Add((Input)item.Clone());
            }
            other.Outputs = new List<Output>(this.Outputs);
            other.InputNames = new List<string>(this.InputNames);
            other.OutputNames = new List<string>(this.OutputNames);
            return other;
        }

        public Block Copy()
        {
            return (Block)this.Clone();
        }



		public List<Input> InputList
		{
			get { return this.Inputs; }
		}
		public List<Output> OutputList
		{
			get { return this.Outputs; }
		}
		/// <summary>
		/// This keeps Inputs and InputNames in step. Adding through InputList directly skips
		/// InputNames.
		/// </summary>
		public void addInput(Input input)
		{
			Inputs.Add(input);
			InputNames.Add(input.Name);
		}
		public void addOutput(Output output)
		{
			Outputs.Add(output);
			OutputNames.Add(output.Name);
		}

    }
}
