using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DalsaNex
{
    /// <summary>
    /// Grid route search between two connector thumbs, stepping one unit at a time in four
    /// directions so every path is made of right-angled segments.
    /// </summary>
    public class A_star_search
    {
        const int margin = 20;

        /// <summary>
        /// Returns the path from end back to start, so callers get it goal-first; an empty list
        /// means no route was found around the occupied points.
        /// </summary>
        internal static List<Point> BestPathSearch(ConnectorInfo source, ConnectorInfo sink, List<Point> occupied)
        {
            // Find the rectangle with margins surrounding the source and sink
            Rect rectSource = GetRectWithMargin(source, margin);
            Rect rectSink = GetRectWithMargin(sink, margin);

            // Set starting points at orientations of each block
            Point start = GetOffsetPoint(source, rectSource);
            // Start and end sit on the margin rectangle edge facing each connector's orientation;
            // with orientation None the point stays at (0,0).
            Point end = GetOffsetPoint(sink, rectSink);

            // Setup A* data
            HashSet<Point> closedset = new HashSet<Point>();
            List<Point> openSet = new List<Point>();
            openSet.Add(start);
            Dictionary<Point, Point> came_from = new Dictionary<Point, Point>();
            Dictionary<Point, double> g_score = new Dictionary<Point, double>();

            // This needs to just be G
            g_score.Add(start, 0);
            Dictionary<Point, double> f_score = new Dictionary<Point, double>();

            // This is G + H (Heuristic)
            f_score.Add(start, g_score[start] + heuristicCostEstimate(start, end));
            // (0,0) doubles as "nothing chosen yet", which works because neighbour generation
            // never yields points with X or Y at or below zero.
            Point current = new Point(0, 0);
            do
            {
                // Picks the open point with the lowest f score, ties going to the later point in
                // the list because the comparison is <=.
                foreach (Point x in openSet)
                {
                    if (f_score.ContainsKey(x).Equals(true))
                    {
                        if ((current.X == 0 && current.Y == 0) || closedset.Contains(current))
                        {
                            current = x;
                        }
                        else if (f_score[x] <= f_score[current] && !closedset.Contains(x))
                        {
                            current = x;
                        }
                    }
                }
                // Point equality is exact on doubles, so the end is only reached when it lies on
                // the same integer-step lattice as the start.
                if (current == end)
                {
                    return reconstruct_path(start, came_from, end);
                }
                openSet.Remove(current);
                closedset.Add(current);

                // Each step costs 1 regardless of direction, so g is the number of unit moves
                // taken.
                foreach (Point y in neighborNodes(current, came_from, occupied))
                {
                    double y1 = Convert.ToDouble(g_score[current] + 1);

                    // An already evaluated point is only evaluated again when this path to it is shorter
                    if (closedset.Contains(y))
                    {
                        // continue skips only this neighbour, so the remaining neighbours of
                        // this point are still examined on this pass.
                        if (!(y1 < g_score[y]))
                            continue;
                        closedset.Remove(y);
                    }
                    if (!openSet.Contains(y) || y1 < g_score[y])
                    {
                        // Entries are overwritten, so the parent, g and f for a point always
                        // reflect the shortest path found so far.
                        came_from[y] = current;
                        g_score[y] = y1;
                        f_score[y] = g_score[y] + heuristicCostEstimate(y, end);
                        if (!openSet.Contains(y))
                            openSet.Add(y);
                    }
                }
            } while (openSet.Count != 0);

            List<Point> noRoute = new List<Point>();
            return noRoute;
        }

        // Find starting point of orientation of connector thumb
        private static Point GetOffsetPoint(ConnectorInfo connector, Rect rect)
        {
            Point offset = new Point();

            switch (connector.Orientation)
            {
                case ConnectorOrientation.Left:
                    offset = new Point(rect.Left, connector.Position.Y);
                    break;
                case ConnectorOrientation.Right:
                    offset = new Point(rect.Right, connector.Position.Y);
                    break;
                case ConnectorOrientation.Top:
                    offset = new Point(connector.Position.X, rect.Top);
                    break;
                case ConnectorOrientation.Bottom:
                    offset = new Point(connector.Position.X, rect.Bottom);
                    break;
            }
            return offset;
        }

        // Generate a rectangle with margins around a connector thumb
        private static Rect GetRectWithMargin(ConnectorInfo connectorThumb, double margin)
        {
            // Rectangle of the whole designer item, not the thumb, so the route keeps the margin
            // clear of the block body.
            Rect rect = new Rect(connectorThumb.DesignerItemLeft, connectorThumb.DesignerItemTop, connectorThumb.DesignerItemSize.Width, connectorThumb.DesignerItemSize.Height);
            rect.Inflate(margin, margin);
            return rect;
        }

        // Trace the path back from the goal to the start
        private static List<Point> reconstruct_path(Point start, Dictionary<Point, Point> came_from, Point goal)
        {
            List<Point> total_path = new List<Point>();
            // The list is built goal-first; reversal is left to the caller.
            total_path.Add(goal);
            Point current = goal;
            do
            {
                // If a point has no recorded parent the loop repeats without progress, so start
                // must be reachable through came_from.
                if (came_from.ContainsKey(current))
                {
                    total_path.Add(came_from[current]);
                    current = came_from[current];
                }
            }
            while (!total_path.Contains(start));

            return total_path;
        }

        // The distance between start and goal counted along x plus along y, the exact cost
        // of a free route in four directions, with a modifier to make it slightly higher
        // than the dynamic cost of the path.
        // This heuristic function has the anchor block prioritize points near it in the
        // path that takes it closer to the goal
        private static double heuristicCostEstimate(Point neighbor, Point goal)
        {
            const double w = 0.001;
            double H = 0;
            // Convert.ToInt16 rounds and throws OverflowException if a coordinate difference
            // exceeds 32767.
            Int16 X = Convert.ToInt16(Math.Abs(neighbor.X - goal.X));
            Int16 Y = Convert.ToInt16(Math.Abs(neighbor.Y - goal.Y));
            H = X + Y;
            H *= 1 + w;
            return H;
        }

        // Generate 4 neighbor nodes for the anchor block. Nodes that are already
        // occupied, not in the positive range, or the node the path came from are
        // not added into the list.
        private static List<Point> neighborNodes(Point current, Dictionary<Point, Point> came_from, List<Point> occupied)
        {
            List<Point> nodes = new List<Point>();
            List<Point> neighbors = new List<Point>();
            Point left = new Point(current.X - 1, current.Y);
            Point down = new Point(current.X, current.Y + 1);
            Point right = new Point(current.X + 1, current.Y);
            Point up = new Point(current.X, current.Y - 1);
            nodes.Add(left);
            nodes.Add(down);
            nodes.Add(right);
            nodes.Add(up);
            foreach (Point node in nodes)
            {
                if (occupied != null)
                {
                    // Points with X or Y of zero or less are excluded, keeping the route in the
                    // positive quadrant and off the (0,0) sentinel.
                    if (!occupied.Contains(node) && node.X > 0 && node.Y > 0)
                    {
                        if (came_from.ContainsKey(current))
                        {
                            // Skipping the parent avoids stepping straight back along the path
                            // just taken.
                            if (came_from[current].X.Equals(node.X) && came_from[current].Y.Equals(node.Y))
                                continue;
                            neighbors.Add(node);
                        }
                        else
                            neighbors.Add(node);
                    }
                }
                else
                {
                    if (node.X > 0 && node.Y > 0)
                    {
                        if (came_from.ContainsKey(current))
                        {
                            if (came_from[current].X.Equals(node.X))
                                if (came_from[current].Y.Equals(node.Y))
                                    continue;
                            neighbors.Add(node);
                        }
                        else
                            neighbors.Add(node);
                    }
                }
            }
            return neighbors;
        }
    }
}
