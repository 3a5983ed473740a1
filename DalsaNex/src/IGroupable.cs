/*
 * Gives an item an ID, a settable parent ID and a group flag.
 */
using System;

namespace DalsaNex
{
    public interface IGroupable
    {
        Guid ID { get; }
        Guid ParentID { get; set; }
        bool IsGroup { get; set; }
    }
}
