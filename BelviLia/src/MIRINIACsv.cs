/*
 * Declares an empty MIRINIACsv class with only a parameterless constructor.
 */
namespace BelviLia
{
    public class MIRINIACsv
    {
        public MIRINIACsv()
        {

        }
    }
}
