/*
 * Key-not-found exception whose message names the missing item and which keeps the inner
 * exception.
 */
using System;
using System.Collections.Generic;

namespace BelviLia
{
    public class ItemNotFoundException : KeyNotFoundException
    {
        public ItemNotFoundException(string name, Exception InnerException) : base(string.Format("Item not found: {0}",
            name), InnerException) { }
    }
}
