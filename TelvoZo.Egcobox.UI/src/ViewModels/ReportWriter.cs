/*
 * Builds a report as a list of typed lines and only at the end renders that list as plain text or
 * RTF, chosen by the target file's extension. Write clears the list, may add a title page, then
 * walks the positions and appends their input, results or order entries through AddList and Add.
 * Results are not computed here: they come from the delegate given to the constructor. The line
 * list is instance state shared by all calls, so one writer should not run two Write calls at
 * once.
 */
using System;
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
    /// The numeric value of each kind indexes the titles array in Title, so kinds and titles must
    /// stay in the same order.
    /// </summary>
    public enum ReportKind
    {
        Position,
        ShortPosition,
        Project,
        ShortProject,
        OrderList
    }

    /// <summary>
    /// Writes a report on positions as RTF, or as plain text when the file name ends in .txt:
    /// the input of each position and its results per load combination (short reports: the
    /// results only), or the Egcobox connections to order. Lengths in mm.
    /// </summary>
    public class ReportWriter
    {
        public static readonly IList<CreateReportEventArgs.FileFormatSpec> FileFormats = new[]
        {
            new CreateReportEventArgs.FileFormatSpec("Rich Text Format", "rtf"),
            new CreateReportEventArgs.FileFormatSpec("Text", "txt")
        };

        /// <summary>
        /// Indexed by (int)ReportKind; a kind with no title here makes Title throw
        /// IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] titles = { "Position report", "Short position report", "Project report", "Short project report", "Order list" };

        // Kinds of lines.
        private const int PageBreak = -1, Plain = 0, Heading = 1, Subheading = 2;

        private readonly string projectName;
        private readonly Func<ProjectPosition, IEnumerable<LoadCombinationResultViewModel>> getResults;
        /// <summary>
        /// Each entry pairs a line kind with its text; page breaks carry null text. ToText and
        /// ToRtf read only this list.
        /// </summary>
        private readonly List<Tuple<int, string>> lines = new List<Tuple<int, string>>();

        /// <param name="getResults">The load combination results of a position; none or null while it is not calculated.</param>
        public ReportWriter(string projectName, Func<ProjectPosition, IEnumerable<LoadCombinationResultViewModel>> getResults)
        {
            this.projectName = projectName;
            this.getResults = getResults;
        }

        public static string Title(ReportKind kind)
        {
            return titles[(int)kind];
        }

        public void Write(string fileName, ReportKind kind, IList<ProjectPosition> positions, bool includeTitlePage)
        {
            // Without this a second Write on the same writer would repeat the previous report's
            // lines.
            lines.Clear();
            if (includeTitlePage)
            {
                Add(Heading, Title(kind));
                Add(Plain, "Project: " + projectName);
                Add(Plain, "Date: " + DateTime.Today.ToString("d", CultureInfo.CurrentCulture));
                Add(PageBreak, null);
            }
            // Added after the title page too, so with a title page the heading appears on both the
            // title page and the first content page.
            Add(Heading, Title(kind));
            for (int i = 0; i < positions.Count; i++)
            {
                ProjectPosition position = positions[i];
                if (kind == ReportKind.OrderList)
                {
                    // The continue skips the page break, heading and results, so an order list
                    // holds only connections per position and the total below.
                    WriteOrderList(position);
                    continue;
                }
                // A full project report gives each position a page of its own.
                if (i > 0 && kind == ReportKind.Project) Add(PageBreak, null);
                Add(Heading, "Position: " + position.Name);
                // Short kinds skip the input and list only results.
                if (kind == ReportKind.Position || kind == ReportKind.Project) WriteInput(position);
                WriteResults(position);
            }
            if (kind == ReportKind.OrderList)
            {
                // Sums the section lengths of every connection of every position; e.g. connections
                // with sections 0–1200 and 300–800 give 1200 + 500 = 1700 mm.
                Add(Plain, "Total length: " + L(positions.SelectMany(p => p.EgcoboxConnections).Sum(ConnectionLength)));
            }
            // Compared ignoring case, so "Report.TXT" gives text; any other extension, or none,
            // gives RTF.
            bool text = string.Equals(Path.GetExtension(fileName), ".txt", StringComparison.OrdinalIgnoreCase);
            File.WriteAllText(fileName, text ? ToText() : ToRtf());
        }

        private void WriteInput(ProjectPosition position)
        {
            BalconyPlate plate = position.BalconyPlate;
            Outline outline = plate.Outline;
            AddList("Slab outline (thickness " + L(plate.Thickness) + ")",
                outline.Select((n, i) => string.Format("Node {0}: {1}, thickness {2}", i + 1, P(n.ToPoint2d()), L(n.Thickness))));
            // "top at" is added only when Z is not 0.
            AddList("Holes", plate.Holes.Select(h => Shape(h) + ", depth " + L(h.Height) + (h.Z != 0 ? ", top at " + L(h.Z) : "")));
            AddList("Upstands", plate.Upstands.Select(u => Shape(u) + ", height " + L(u.Height))
                .Concat(plate.EdgeUpstands.Select(u => string.Format("Along {0}, width {1}, height {2}", EdgeName(outline, u.Edge), L(u.Width), L(u.Height)))));
            // Any support that is not a PointSupport is cast to LineSupport; the cast throws
            // InvalidCastException for another kind.
            AddList("Supports", position.Supports.Select(s => s is PointSupport ps ? "Point support at " + P(ps.Position)
                : "Line support from " + P(((LineSupport)s).StartPosition) + " to " + P(((LineSupport)s).EndPosition)));
            // Continuous connections print "continuous", the others their sections; the printed
            // length is always the sum of the sections.
            AddList("Egcobox connections", position.EgcoboxConnections.Select(c => string.Format("Along {0}: {1}, height {2}, insulation {3}, length {4}",
                EdgeName(outline, c.Edge), c.ConnectionType == ConnectionType.Continuous ? "continuous"
                    : "sections " + string.Join(", ", c.Sections.Select(s => L(s.From) + " to " + L(s.To))),
                L(c.ConnectionHeight), c.InsulationThickness.ToString().ToLowerInvariant(), L(ConnectionLength(c)))));
            AddList("Loads", position.Loads.Select(l => LoadText(outline, l)));
        }

        private static string LoadText(Outline outline, Load load)
        {
            switch (load)
            {
                case PointLoad l: return string.Format("Point load {0:0.00} kN at {1}", l.Value, P(l.Position));
                case LineLoad l: return string.Format("Line load {0:0.00} kN/m from {1} to {2}", l.Value, P(l.StartPosition), P(l.EndPosition));
                case AreaLoad l: return string.Format("Area load {0:0.00} kN/m² on {1} x {2} centred at {3}", l.Value, L(l.LengthX), L(l.LengthY), P(l.Position));
                default:
                    // Any load that is not a point, line or area load is cast to Handrail, so
                    // another kind throws InvalidCastException.
                    var h = (Handrail)load;
                    return string.Format("Handrail {0:0.00} kN/m along {1}, {2} above the slab", h.Value, EdgeName(outline, h.Edge), L(h.RailHeight));
            }
        }

        private void WriteResults(ProjectPosition position)
        {
            // ToList reads the delegate's sequence once; the null-conditional covers a position
            // whose results are null.
            List<LoadCombinationResultViewModel> results = getResults(position)?.ToList();
            if (results == null || results.Count == 0)
            {
                AddList("Results", new[] { "Not calculated." });
                return;
            }
            // Each combination gives four lines: its name, then indented max and min of
            // deflection, moment and shear force; a missing extreme prints "-".
            AddList("Results", results.SelectMany(r => new[]
            {
                r.Name + ":",
                string.Format("  Deflection max {0}, min {1}", r.MaxPosDeflection?.Deflection ?? "-", r.MaxNegDeflection?.Deflection ?? "-"),
                string.Format("  Moment max {0}, min {1}", r.MaxPosMoment?.Moment ?? "-", r.MaxNegMoment?.Moment ?? "-"),
                string.Format("  Shear force max {0}, min {1}", r.MaxPosShearForce?.ShearForce ?? "-", r.MaxNegShearForce?.ShearForce ?? "-")
            }));
        }

        private void WriteOrderList(ProjectPosition position)
        {
            AddList("Position: " + position.Name, position.EgcoboxConnections.Select(c => string.Format("Egcobox along {0}: length {1}, height {2}, insulation {3}",
                EdgeName(position.BalconyPlate.Outline, c.Edge), L(ConnectionLength(c)), L(c.ConnectionHeight), c.InsulationThickness.ToString().ToLowerInvariant())));
        }

        /// <summary>
        /// Sums To minus From over the sections; e.g. sections 0–500 and 700–1000 give 500 + 300 =
        /// 800. No sections give 0.
        /// </summary>
        private static double ConnectionLength(EgcoboxConnection connection)
        {
            return connection.Sections.Sum(s => s.To - s.From);
        }

        private void AddList(string title, IEnumerable<string> items)
        {
            Add(Subheading, title);
            // Comparing the line count before and after lets an empty sequence print "None." under
            // its subheading.
            int count = lines.Count;
            foreach (string item in items) Add(Plain, item);
            if (lines.Count == count) Add(Plain, "None.");
        }

        private void Add(int kind, string text)
        {
            lines.Add(Tuple.Create(kind, text));
        }

        private static string Shape(PlateFeature feature)
        {
            return feature.Shape == ShapeType.Circle
                ? string.Format("Circular, centre {0}, diameter {1}", P(feature.Position), L(feature.LengthX))
                : string.Format("Rectangular, centre {0}, {1} x {2}", P(feature.Position), L(feature.LengthX), L(feature.LengthY));
        }

        private static string EdgeName(Outline outline, Edge edge)
        {
            return string.Format("edge {0} from {1} to {2}", outline.IndexOfEdge(edge) + 1, P(edge.StartPoint.ToPoint2d()), P(edge.EndPoint.ToPoint2d()));
        }

        private static string L(double length)
        {
            // At most one decimal, with the current culture's separator: 12.34 gives "12.3 mm",
            // 200 gives "200 mm".
            return length.ToString("0.# mm", CultureInfo.CurrentCulture);
        }

        private static string P(Point2d point)
        {
            // A semicolon separates the coordinates because the culture's decimal separator may be
            // a comma, e.g. (1250,5; 300).
            return string.Format(CultureInfo.CurrentCulture, "({0:0.#}; {1:0.#})", point.X, point.Y);
        }

        private string ToText()
        {
            var sb = new StringBuilder();
            foreach (var line in lines)
            {
                // A page break becomes a form feed; headings and subheadings get a blank line
                // before them unless they start the output.
                sb.AppendLine(line.Item1 == PageBreak ? "\f" : line.Item1 == Plain || sb.Length == 0 ? line.Item2 : Environment.NewLine + line.Item2);
            }
            return sb.ToString();
        }

        private string ToRtf()
        {
            // Declares ANSI text, Arial as font 0 and a size of 20 half-points, that is 10 pt, for
            // plain lines.
            var sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\fs20").AppendLine();
            foreach (var line in lines)
            {
                if (line.Item1 == PageBreak)
                {
                    sb.AppendLine(@"\page");
                    continue;
                }
                // Plain lines are a bare group; headings open a new paragraph in bold 16 pt
                // (fs32), subheadings in bold 12 pt.
                sb.Append(line.Item1 == Plain ? "{" : line.Item1 == Heading ? @"\par{\b\fs32 " : @"\par{\b\fs24 ");
                foreach (char c in line.Item2)
                {
                    // RTF escapes braces and backslashes, and gives other than ASCII as signed 16-bit \u codes.
                    if (c == '\\' || c == '{' || c == '}') sb.Append('\\').Append(c);
                    else if (c > 127) sb.Append(@"\u").Append((short)c).Append('?');
                    else sb.Append(c);
                }
                // Closes the line's group and ends its paragraph.
                sb.AppendLine(@"}\par");
            }
            // Closes the outer group opened by the header.
            return sb.Append('}').ToString();
        }
    }
}
