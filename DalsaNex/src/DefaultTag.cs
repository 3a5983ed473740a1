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
        /// Returns the entry of Values paired with the "Value" category without its "[MIRINIA."
        /// prefix and closing "]": "[MIRINIA.409852]" gives "409852".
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

            // The entry must be at least 10 characters long. Otherwise Substring throws.
            tosplit = tosplit.Substring(9, tosplit.Length - 10);

            return tosplit;

        }
    }
}
