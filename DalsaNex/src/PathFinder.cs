using System;
using System.Collections.Generic;
using System.Windows;

namespace DalsaNex
{
    /// <summary>
    /// Routes a connection with A_star_search: out of the source side, around the items' margin, into
    /// the sink side, keeping only the corners.
    /// </summary>
    public static class PathFinder
    {
        /// <summary>
        /// The search steps one unit at a time and stays at positive coordinates, so it runs on
        /// whole units, shifted this far from the canvas origin.
        /// </summary>
        const double shift = 100;

        /// <summary>
        /// Without showLastLine the line stops on the sink's margin instead of at the sink.
        /// </summary>
        public static List<Point> GetConnectionLine(ConnectorInfo source, ConnectorInfo sink, bool showLastLine)
        {
            ConnectorInfo from = onGrid(source);
            ConnectorInfo to = onGrid(sink);
            List<Point> route = A_star_search.BestPathSearch(from, to, null);
            if (route.Count == 0)
            {
                return new List<Point> { source.Position, sink.Position };
            }
            route.Reverse();
            route.Insert(0, from.Position);
            if (showLastLine)
            {
                route.Add(to.Position);
            }

            List<Point> line = new List<Point>();
            foreach (Point p in route)
            {
                Point point = new Point(p.X - shift, p.Y - shift);
                int n = line.Count;
                // A point in line with the last two moves the last one, so only corners stay.
                if (n > 1 && ((line[n - 2].X == point.X && line[n - 1].X == point.X) || (line[n - 2].Y == point.Y && line[n - 1].Y == point.Y)))
                {
                    line[n - 1] = point;
                }
                else
                {
                    line.Add(point);
                }
            }
            return line;
        }

        private static ConnectorInfo onGrid(ConnectorInfo info)
        {
            info.DesignerItemLeft = Math.Round(info.DesignerItemLeft) + shift;
            info.DesignerItemTop = Math.Round(info.DesignerItemTop) + shift;
            info.DesignerItemSize = new Size(Math.Round(info.DesignerItemSize.Width), Math.Round(info.DesignerItemSize.Height));
            info.Position = new Point(Math.Round(info.Position.X) + shift, Math.Round(info.Position.Y) + shift);
            return info;
        }
    }
}
