/*
 * Declares shared enums for mouse-handling modes, the symbols drawn at connector ends, and the
 * side a connector faces.
 */
using System.Windows;
using System.Windows.Controls;
using ZoomAndPan;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using System.Printing;
using System.Windows.Controls.Primitives;
using BelviLia;

namespace DalsaNex
{
    public enum MouseHandlingMode
    {
        None,
        DraggingRectangles,
        Panning,
        Zooming,
    }

    public enum ArrowSymbol
    {
        None,
        Arrow,
        Diamond,
        CircleIndicator
    }

    /// <summary>
    /// The path search starts on this side of the item's margin rectangle; None leaves the start
    /// point at the origin.
    /// </summary>
    public enum ConnectorOrientation
    {
        None,
        Left,
        Top,
        Right,
        Bottom
    }
}
