/*
 * Exposes a selection flag for an item that callers can read and set.
 */
namespace DalsaNex
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
