/*
 * Declares an internal class with no members, state or behavior.
 */
using System.IO.Ports;

namespace DalsaNex
{
    class WizardDorothy
    {
    }
}
