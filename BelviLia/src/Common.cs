namespace BelviLia
{
    public class Common
    {
        // the characters trimmed from XML text
        public char[] whiteSpace = new char[] { ' ', '\t', '\r', '\n' };

        public enum eD4AHistorySel
        {
            eFixed,
            eVariable
        }
    }
}
