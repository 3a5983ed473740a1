/*
 * Holds a named parameter value with an accompanying comment, all set by the constructor and
 * freely changeable afterward.
 */
namespace DalsaNex
{
    public class ParamFlag
    {
        public string value
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string comment
        {
            get;
            set;
        }

        public ParamFlag(string nm, string val, string comm)
        {
            Name = nm;
            value = val;
            comment = comm;
        }
    }
}
