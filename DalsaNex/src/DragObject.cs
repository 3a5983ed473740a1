using System.Collections.Generic;
using System.Windows;
using BelviLia;

namespace DalsaNex
{
    /// <summary>
    /// Класс для серилизации данных о блоке в XAML
    /// </summary>
    public class DragObject
    {
        public string Xaml { get; set; }

        /// <summary>
        /// Left null when the dragged item's parent is not a WrapPanel.
        /// </summary>
        public Size? DesiredSize { get; set; }

        /// <summary>
        /// Null unless the dragged content was a VisualBlock.
        /// </summary>
        public List<Input> Inputs { get; set; }

        public List<Output> Outputs { get; set; }

        public string[] InputNames { get; set; }

        public string[] OutputNames { get; set; }
    }
}
