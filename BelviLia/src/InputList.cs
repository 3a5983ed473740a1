using System.Collections.Generic; 
using System.Diagnostics; //Trace &/o Debug.Print

namespace BelviLia
{
    /// <summary>
    /// List of inputs.
    /// </summary>
    public class InputList
    {
        /// <summary>
        /// Blocks keep their inputs in Block.InputList, a List&lt;Input&gt;, not in this type.
        /// </summary>
        public InputList(int numOfInputs)
        {
        }
    }
}
