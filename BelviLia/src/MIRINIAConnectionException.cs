/*
 * An exception that carries only a message, which it passes to Exception.
 */
namespace BelviLia
{
    using System;

    public class MIRINIAConnectionException : Exception
    {
        public MIRINIAConnectionException(string message)
            : base(message)
        {
        }
    }
}
