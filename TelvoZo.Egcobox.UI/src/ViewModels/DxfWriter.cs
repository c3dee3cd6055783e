/*
 * Builds a DXF text in memory and writes it to a file in one step. Write opens an ENTITIES section
 * and, for each position, sets the shared shift and layer fields before calling Draw. Every LINE
 * and CIRCLE emitted afterwards therefore picks up that position's X offset and layer. Draw turns
 * the plate's parts into Polygon, Line and Circle calls, and these end in Pair, which writes one
 * group code and one value per two text lines.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TelvoZo.Egcobox.Entities;
using torronia.Toolkit.Geometry;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// Writes positions as an ASCII DXF drawing (mm) of LINE and CIRCLE entities: the outline,
    /// holes, upstands, supports, and the insulated joint of each Egcobox section outside its
    /// edge. Each position lies on a layer named after it, the positions side by side along X.
    /// </summary>
    public class DxfWriter
    {
        /// <summary>
        /// The only format offered: a DXF drawing with the "dxf" extension.
        /// </summary>
        public static readonly IList<CreateReportEventArgs.FileFormatSpec> FileFormats = new[]
        {
            new CreateReportEventArgs.FileFormatSpec("DXF drawing", "dxf")
        };

        /// <summary>
        /// Clearance in mm left along X between the rightmost node of one position and the leftmost
        /// node of the next.
        /// </summary>
        private const double Gap = 1000;
        /// <summary>
        /// Point supports have no size of their own, so each is drawn as a circle of this fixed
        /// radius in mm.
        /// </summary>
        private const double PointSupportRadius = 50;

        /// <summary>
        /// Holds the whole file text; Write clears it first, so the same instance can write again.
        /// </summary>
        private readonly StringBuilder dxf = new StringBuilder();
        /// <summary>
        /// layer and shift describe the position being drawn and are read by Entity and Line, so
        /// they must be set before Draw.
        /// </summary>
        private string layer;
        private double shift;

        public void Write(string fileName, IEnumerable<ProjectPosition> positions)
        {
            dxf.Clear();
            Pair(0, "SECTION");
            Pair(2, "ENTITIES");
            // NaN marks that no position has been placed yet, so the first one keeps its own
            // coordinates.
            double right = double.NaN;
            foreach (ProjectPosition position in positions)
            {
                Outline outline = position.BalconyPlate.Outline;
                // Example: the first plate spans X 0 to 4000, so shift is 0 and right becomes
                // 4000; a second plate starting at X 0 gets shift 4000 + 1000 - 0 = 5000.
                shift = double.IsNaN(right) ? 0 : right + Gap - outline.Min(n => n.X);
                right = outline.Max(n => n.X) + shift;
                layer = LayerName(position.Name);
                Draw(position);
            }
            Pair(0, "ENDSEC");
            Pair(0, "EOF");
            // Replaces any existing file with the finished text.
            File.WriteAllText(fileName, dxf.ToString());
        }

        private void Draw(ProjectPosition position)
        {
            BalconyPlate plate = position.BalconyPlate;
            Polygon(plate.Outline.Select(n => n.ToPoint2d()));
            foreach (PlateFeature feature in plate.Holes.Cast<PlateFeature>().Concat(plate.Upstands))
            {
                // A circle's LengthX is its diameter, so half of it is the radius.
                if (feature.Shape == ShapeType.Circle) Circle(feature.Position, feature.LengthX / 2);
                else Polygon(Polygon2d.Rectangle(feature.Position, feature.LengthX, feature.LengthY).Vertices);
            }
            foreach (EdgeUpstand upstand in plate.EdgeUpstands) Polygon(plate.GetEdgeUpstandPolygon(upstand));
            foreach (Support support in position.Supports)
            {
                // Any support that is not a point support is drawn as a line between its two ends.
                if (support is PointSupport ps) Circle(ps.Position, PointSupportRadius);
                else Line(((LineSupport)support).StartPosition, ((LineSupport)support).EndPosition);
            }
            foreach (EgcoboxConnection connection in position.EgcoboxConnections)
            {
                Node start = connection.Edge.StartPoint;
                Vector2d along = Vector2d.Normalize(connection.Edge.EdgeVector);
                // Example: a counterclockwise outline with edge (0,0) to (4000,0) has outside
                // normal (0,-1); Thick gives joint (0,-120), so section 0 to 4000 draws the
                // rectangle (0,0), (4000,0), (4000,-120), (0,-120).
                Vector2d joint = EgcoboxElement.JointWidthToValue(connection.InsulationThickness) * plate.Outline.GetOutsideNormal(connection.Edge);
                foreach (Section section in connection.Sections)
                {
                    // From and To are distances in mm from the edge start along the unit edge
                    // direction.
                    var from = new Point2d(start.X + section.From * along.X, start.Y + section.From * along.Y);
                    var to = new Point2d(start.X + section.To * along.X, start.Y + section.To * along.Y);
                    Polygon(new[] { from, to, new Point2d(to.X + joint.X, to.Y + joint.Y), new Point2d(from.X + joint.X, from.Y + joint.Y) });
                }
            }
        }

        /// <summary>
        /// Closed: the last point is joined back to the first.
        /// </summary>
        private void Polygon(IEnumerable<Point2d> points)
        {
            List<Point2d> list = points.ToList();
            // The modulo joins the last point back to the first; a single point yields one
            // zero-length line and no points yield nothing.
            for (int i = 0; i < list.Count; i++) Line(list[i], list[(i + 1) % list.Count]);
        }

        private void Line(Point2d start, Point2d end)
        {
            Entity("LINE", start);
            // The end point uses codes 11/21/31, the start point codes 10/20/30; Z is always 0 and
            // only X is shifted.
            Pair(11, end.X + shift);
            Pair(21, end.Y);
            Pair(31, 0.0);
        }

        private void Circle(Point2d centre, double radius)
        {
            Entity("CIRCLE", centre);
            // The radius is a length, not a position, so shift is not added.
            Pair(40, radius);
        }

        private void Entity(string type, Point2d point)
        {
            Pair(0, type);
            Pair(8, layer);
            Pair(10, point.X + shift);
            Pair(20, point.Y);
            Pair(30, 0.0);
        }

        private void Pair(int code, object value)
        {
            // The code is right-aligned to three characters and every line ends in CRLF; doubles
            // use invariant culture with up to six decimals, so 1500.25 writes "1500.25" and 0.0
            // writes "0" even under a comma-decimal locale.
            dxf.Append(code.ToString().PadLeft(3)).Append("\r\n")
                .Append(value is double d ? d.ToString("0.######", CultureInfo.InvariantCulture) : value).Append("\r\n");
        }

        /// <summary>
        /// Layer names hold letters, digits, '-' and '_' only.
        /// </summary>
        private static string LayerName(string name)
        {
            // Example: "Pos 1/a" becomes "Pos_1_a"; a null name is treated as empty.
            string layerName = new string((name ?? string.Empty).Select(c => char.IsLetterOrDigit(c) || c == '-' ? c : '_').ToArray());
            // An empty name falls back to layer "0", which every DXF drawing has.
            return layerName.Length > 0 ? layerName : "0";
        }
    }
}
