using System;
using System.Xml.Serialization;
using System.Xml.Resolvers;
using System.Windows.Forms;

namespace DalsaNex
{
    /// <summary>
    /// Holds one tag's name and type, plus parallel Categories and Values arrays that must be
    /// filled in before findAddress is called.
    /// </summary>
    public class DefaultTag
    {
        public string[] Categories;
        public string[] Values;
        public string Type;
        public string Name { get; set; }
        public string readValue { get; set; }
        public string sourceAddress { get; set; }
        public string valueType { get; set; }
        public DefaultTag(string name, string type)
        {
            Name = name;
            Categories = null;
            Values = null;
            Type = type;
        }

        /// <summary>
        /// Returns the entry of Values paired with the "Value" category, with its first 5
        /// characters and its last character removed. For example, a 10-character entry gives the 4
        /// characters at positions 5 to 8.
        /// </summary>
        public string findAddress()
        {
            //find the value
            int val = 1;
            for (int x = 0; x < Categories.Length; x++)
            {
                if (Categories[x] == "Value")
                { val = x; break;}
            }

            string tosplit = Values[val];

            // The entry must be at least 6 characters long. Otherwise Substring throws.
            tosplit = tosplit.Substring(5, tosplit.Length - 6);

            return tosplit;

        }
    }
}
