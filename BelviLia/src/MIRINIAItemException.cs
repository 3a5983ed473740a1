/*
 * Exception whose Message returns the string passed to its constructor rather than the base
 * message.
 */
using System;

namespace BelviLia
{
    public class MIRINIAItemException : Exception
    {
        public string NewMessage;
        public override string Message
        {
            get
            {
                return NewMessage;
            }
        }
        public MIRINIAItemException(string NewMes)
        {
            NewMessage = NewMes;
        }
    }
}
