/*
 * Keeps the viewport's editable copy of a project position in step with observable wrapper lists,
 * selections and result lists, and decides whether each add, move or delete may happen. Every edit
 * goes through the model's lists and then ModelEdited, which rebuilds the wrappers while keeping
 * those of surviving entities, drops stale selections, clears any results, raises ModelChanged and
 * refreshes the six commands. The view is expected to call a Can… method before the matching Add…
 * method, as the Add methods mostly repeat no checks. Results are put in only by ShowResults and
 * are cleared by the next edit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using TelvoZo.Egcobox.Entities;
using torronia.Toolkit.Geometry;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// The state behind the 3D viewport: the position being edited, the item lists and
    /// selections, the current view and mouse action, and the rules for adding, moving and
    /// removing items. All lengths are in mm.
    /// </summary>
    public class Viewport3DViewModel : ViewModelBase
    {
        #region Constants

        // Defaults of new items: mm, and kN, kN/m, kN/m² for the loads.
        private const double UpstandHeight = 300;
        private const double EdgeUpstandWidth = 200;
        private const double RailHeight = 1000;
        private const double PointLoadValue = 1;
        private const double LineLoadValue = 1;
        private const double AreaLoadValue = 4;
        private const double HandrailLoadValue = 1;

        #endregion

        #region Fields

        private ProjectPosition projectPosition;
        private Viewport3DViewType currentView;
        private Viewport3DActionType currentAction;
        private Point3d cursorPosition = Point3d.Undefined;
        private NodeViewModel selectedNode;
        private HoleViewModel selectedHole;
        private UpstandItemViewModel selectedUpstand;
        private ConnectionAndSupportItemViewModel selectedConnectionAndSupportItem;
        private LoadItemViewModel selectedLoad;
        private EgcoboxSectionResultViewModel selectedSectionResult;
        private ResultViewItem selectedResultView;
        private LoadCombinationResultViewModel selectedLoadCombinationResult;
        private bool showAllSupportReactions;
        /// <summary>
        /// The six commands built in the constructor, kept together so RaiseCanExecuteChanged can
        /// refresh each of them after any edit or selection change.
        /// </summary>
        private readonly RelayCommand[] commands;

        #endregion

        public Viewport3DViewModel()
        {
            // The first entry doubles as the fallback of SelectedResultView, so its place in this
            // array matters.
            ResultViews = new[]
            {
                new ResultViewItem(Viewport3DResultViewType.OverallDefinedSectionsView, "Defined sections"),
                new ResultViewItem(Viewport3DResultViewType.OverallDeflectionsView, "Deflections"),
                new ResultViewItem(Viewport3DResultViewType.CornerReactionsView, "Corner reactions"),
                new ResultViewItem(Viewport3DResultViewType.SectionShearForcesView, "Section shear forces")
            };
            // Set on the field, not the property, so no PropertyChanged is raised while nobody can
            // yet be listening.
            selectedResultView = ResultViews[0];
            var selectAction = new RelayCommand(p => CurrentAction = ParseAction(p).Value, p => ParseAction(p) != null);
            // A node may be deleted only while more than three remain, so the outline never drops
            // below a triangle; SelectedNode is tested first, so Plate is only read once a node is
            // selected.
            var deleteNode = new RelayCommand(p => DeleteNode(), p => SelectedNode != null && Plate.Outline.Count > 3);
            var deleteHole = new RelayCommand(p => Remove(Plate.Holes, SelectedHole.Hole), p => SelectedHole != null);
            var deleteUpstand = new RelayCommand(p => DeleteUpstand(), p => SelectedUpstand != null);
            var removeSupport = new RelayCommand(p => RemoveSupport(), p => SelectedConnectionAndSupportItem != null);
            var removeLoad = new RelayCommand(p => Remove(ProjectPosition.Loads, (Load)SelectedLoad.Entity), p => SelectedLoad != null);
            // Each command built here must be in this array, or its enabled state will not follow
            // edits and selections.
            commands = new[] { selectAction, deleteNode, deleteHole, deleteUpstand, removeSupport, removeLoad };
            SelectActionCommand = selectAction;
            DeleteNodeCommand = deleteNode;
            DeleteHoleCommand = deleteHole;
            DeleteUpstandCommand = deleteUpstand;
            RemoveSupportCommand = removeSupport;
            RemoveLoadCommand = removeLoad;
        }

        #region Events

        /// <summary>
        /// Raised whenever the position's model changes.
        /// </summary>
        public event EventHandler ModelChanged;

        public event EventHandler<ErrorEventArgs> ErrorOccured;

        #endregion

        #region Model, view and action

        /// <summary>
        /// The position shown and edited; setting it rebuilds the item lists and drops the
        /// selections and results.
        /// </summary>
        public ProjectPosition ProjectPosition
        {
            get { return projectPosition; }
            // Always raises PropertyChanged and rebuilds, even when the same position is set
            // again; null empties every list, because Plate then is null and Sync gets no
            // entities.
            set
            {
                projectPosition = value;
                OnPropertyChanged(nameof(ProjectPosition));
                ModelEdited();
            }
        }

        public Viewport3DViewType CurrentView
        {
            get { return currentView; }
            // SetProperty returns true only on a real change, so selecting the current view again
            // leaves the current action as it is.
            set
            {
                // A new view starts with selecting, so no add action of another page stays on.
                if (SetProperty(ref currentView, value)) CurrentAction = Viewport3DActionType.Select;
            }
        }

        public Viewport3DActionType CurrentAction
        {
            get { return currentAction; }
            set { SetProperty(ref currentAction, value); }
        }

        /// <summary>
        /// Parameter: a Viewport3DActionType or its name.
        /// </summary>
        public ICommand SelectActionCommand { get; }

        /// <summary>
        /// The grid-snapped cursor in mm, or Point3d.Undefined while the cursor is outside the
        /// view.
        /// </summary>
        public Point3d CursorPosition
        {
            get { return cursorPosition; }
            // Unlike most setters this one skips the equality test and raises both notifications
            // on every set, so the text tracks each move.
            set
            {
                cursorPosition = value;
                OnPropertyChanged(nameof(CursorPosition));
                OnPropertyChanged(nameof(CursorPositionText));
            }
        }

        /// <summary>
        /// For X = 1250.4 and Y = -300 this gives "X: 1250 mm  Y: -300 mm".
        /// </summary>
        public string CursorPositionText => cursorPosition == null || cursorPosition.IsUndefined ? string.Empty
            : string.Format("X: {0}  Y: {1}", ConvertLength(cursorPosition.X), ConvertLength(cursorPosition.Y));

        /// <summary>
        /// Text of a length in mm, such as "1250 mm".
        /// </summary>
        public string ConvertLength(double lengthMm)
        {
            // The "0" format rounds to whole millimetres: 1249.6 gives "1250 mm", and 0.4 gives "0
            // mm".
            return lengthMm.ToString("0 mm", CultureInfo.CurrentCulture);
        }

        #endregion

        #region Items and selections

        public ObservableCollection<NodeViewModel> Nodes { get; } = new ObservableCollection<NodeViewModel>();

        public ObservableCollection<HoleViewModel> Holes { get; } = new ObservableCollection<HoleViewModel>();

        public ObservableCollection<UpstandViewModel> Upstands { get; } = new ObservableCollection<UpstandViewModel>();

        public ObservableCollection<EdgeUpstandViewModel> EdgeUpstands { get; } = new ObservableCollection<EdgeUpstandViewModel>();

        public ObservableCollection<ConnectionAndSupportItemViewModel> ConnectionAndSupportItems { get; } = new ObservableCollection<ConnectionAndSupportItemViewModel>();

        public ObservableCollection<LoadItemViewModel> Loads { get; } = new ObservableCollection<LoadItemViewModel>();

        /// <summary>
        /// Selection setters go through Select, which also refreshes the commands whose CanExecute
        /// depends on the selection.
        /// </summary>
        public NodeViewModel SelectedNode
        {
            get { return selectedNode; }
            set { Select(ref selectedNode, value); }
        }

        public HoleViewModel SelectedHole
        {
            get { return selectedHole; }
            set { Select(ref selectedHole, value); }
        }

        /// <summary>
        /// An upstand or an edge upstand.
        /// </summary>
        public UpstandItemViewModel SelectedUpstand
        {
            get { return selectedUpstand; }
            set { Select(ref selectedUpstand, value); }
        }

        public ConnectionAndSupportItemViewModel SelectedConnectionAndSupportItem
        {
            get { return selectedConnectionAndSupportItem; }
            set { Select(ref selectedConnectionAndSupportItem, value); }
        }

        public LoadItemViewModel SelectedLoad
        {
            get { return selectedLoad; }
            set { Select(ref selectedLoad, value); }
        }

        public ICommand DeleteNodeCommand { get; }

        public ICommand DeleteHoleCommand { get; }

        public ICommand DeleteUpstandCommand { get; }

        public ICommand RemoveSupportCommand { get; }

        public ICommand RemoveLoadCommand { get; }

        #endregion

        #region Results

        public IReadOnlyList<ResultViewItem> ResultViews { get; }

        /// <summary>
        /// Never null: setting null selects the defined sections view.
        /// </summary>
        public ResultViewItem SelectedResultView
        {
            get { return selectedResultView; }
            // SetProperty still compares against the stored value, so setting null while the first
            // entry is selected raises nothing.
            set { SetProperty(ref selectedResultView, value ?? ResultViews[0]); }
        }

        public ObservableCollection<EgcoboxSectionResultViewModel> SectionResults { get; } = new ObservableCollection<EgcoboxSectionResultViewModel>();

        public EgcoboxSectionResultViewModel SelectedSectionResult
        {
            get { return selectedSectionResult; }
            set { SetProperty(ref selectedSectionResult, value); }
        }

        public ObservableCollection<FiniteElementViewModel> FiniteElements { get; } = new ObservableCollection<FiniteElementViewModel>();

        public ObservableCollection<LoadCombinationResultViewModel> LoadCombinationResults { get; } = new ObservableCollection<LoadCombinationResultViewModel>();

        public LoadCombinationResultViewModel SelectedLoadCombinationResult
        {
            get { return selectedLoadCombinationResult; }
            set { SetProperty(ref selectedLoadCombinationResult, value); }
        }

        /// <summary>
        /// Labels every reaction instead of only the extremes.
        /// </summary>
        public bool ShowAllSupportReactions
        {
            get { return showAllSupportReactions; }
            set { SetProperty(ref showAllSupportReactions, value); }
        }

        /// <summary>
        /// Shows the results of the position, or none for null, with the first load combination.
        /// </summary>
        public void ShowResults(PositionCalculationResult results)
        {
            // Each list is cleared and refilled in place, so bindings keep the same collection
            // objects; the call must come after the last model edit, because ModelEdited clears
            // these lists again.
            Fill(SectionResults, results?.SectionResults, nameof(SectionResults));
            Fill(FiniteElements, results?.FiniteElements, nameof(FiniteElements));
            Fill(LoadCombinationResults, results?.LoadCombinationResults, nameof(LoadCombinationResults));
            SelectedSectionResult = null;
            // Taken after the lists are filled, so it sees the new combinations; with null results
            // the list is empty and the selection becomes null.
            SelectedLoadCombinationResult = LoadCombinationResults.FirstOrDefault();
        }

        private void Fill<T>(ObservableCollection<T> list, IEnumerable<T> items, string propertyName)
        {
            list.Clear();
            // A null source fills nothing, which leaves the list empty.
            foreach (T item in items ?? new T[0]) list.Add(item);
            OnPropertyChanged(propertyName);
        }

        #endregion

        #region Outline nodes

        /// <summary>
        /// True when a node at (x, y), put into the nearest edge, leaves a simple outline around
        /// every item, and that edge carries no connection, handrail or edge upstand.
        /// </summary>
        public bool CanAddNode(double x, double y)
        {
            // Fewer than three nodes means there is no closed outline to split.
            if (ProjectPosition == null || Plate.Outline.Count < 3) return false;
            Edge edge = NearestEdge(x, y);
            // An edge carrying an edge item cannot be split, as that item is stored with the
            // edge's two nodes.
            if (ProjectPosition.EdgeItems.Any(item => item.Edge.Matches(edge))) return false;
            List<Point2d> points = OutlinePoints();
            // Builds on a copy the same list AddNode would produce, inserting right after the
            // edge's index, so the test matches the later insert.
            points.Insert(Plate.Outline.IndexOfEdge(edge) + 1, new Point2d(x, y));
            return OutlineFits(points);
        }

        public void AddNode(double x, double y)
        {
            // Trusts that CanAddNode passed for the same point; it repeats none of its checks.
            Edge edge = NearestEdge(x, y);
            Node a = edge.StartPoint, b = edge.EndPoint;
            // The thickness follows the edge, taken at the point's projection onto it.
            double t = Math.Max(0, Math.Min(1, ((x - a.X) * edge.EdgeVector.X + (y - a.Y) * edge.EdgeVector.Y) / (edge.Length * edge.Length)));
            // t is the fraction along the edge at the point's projection, clamped to 0..1, used to
            // interpolate the thickness. For an edge from (0, 0) with thickness 200 to (1000, 0)
            // with thickness 250 whose EdgeVector is (1000, 0), the point (400, 50) gives t =
            // 400000 / 1000000 = 0.4 and a thickness of 220.
            Plate.Outline.Insert(Plate.Outline.IndexOfEdge(edge) + 1, new Node(x, y, a.Thickness + t * (b.Thickness - a.Thickness)));
            ModelEdited();
        }

        /// <summary>
        /// The triangle of the new point and the two nodes it would go between, or null.
        /// </summary>
        public Polygon2d GetNodeInsertionOverlayPolygon(double x, double y)
        {
            // Two nodes already give an edge to draw, so this needs fewer nodes than CanAddNode.
            if (ProjectPosition == null || Plate.Outline.Count < 2) return null;
            Edge edge = NearestEdge(x, y);
            return new Polygon2d(new[] { new Point2d(x, y), edge.StartPoint.ToPoint2d(), edge.EndPoint.ToPoint2d() });
        }

        /// <summary>
        /// True when node moved to (x, y) leaves a simple outline around every item.
        /// </summary>
        public bool CanMoveNode(Node node, double x, double y)
        {
            // An index of -1 covers both no position and a node that is not in the outline.
            int index = ProjectPosition == null ? -1 : Plate.Outline.IndexOf(node);
            if (index < 0) return false;
            List<Point2d> points = OutlinePoints();
            // Only the copy changes; the outline itself is moved elsewhere once this returns true.
            points[index] = new Point2d(x, y);
            return OutlineFits(points);
        }

        private void DeleteNode()
        {
            Node node = SelectedNode.Node;
            // Checked before the outline test, so edge items get the more specific message; both
            // failures report through ErrorOccured instead of throwing.
            if (ProjectPosition.EdgeItems.Any(item => item.Edge.StartPoint == node || item.Edge.EndPoint == node))
            {
                RaiseError("Remove the connections, handrails and edge upstands on the edges of this node first.");
                return;
            }
            // The outline is tested as it would be without the node; only when it still fits is
            // the node removed.
            if (!OutlineFits(Plate.Outline.Where(n => n != node).Select(n => n.ToPoint2d()).ToList()))
            {
                RaiseError("Without this node the outline would cross itself or leave items outside the slab.");
                return;
            }
            Remove(Plate.Outline, node);
        }

        private Edge NearestEdge(double x, double y)
        {
            // An infinite tolerance means any point finds an edge once the outline has one.
            return Plate.Outline.FindNearestEdge(new Point2d(x, y), double.PositiveInfinity);
        }

        private List<Point2d> OutlinePoints()
        {
            return Plate.Outline.Select(n => n.ToPoint2d()).ToList();
        }

        /// <summary>
        /// True when the outline points form a simple polygon that holds every hole, upstand,
        /// support and load.
        /// </summary>
        private bool OutlineFits(List<Point2d> points)
        {
            var outline = new Polygon2d(points);
            // Edge upstands, connections and handrails are not tested here; they sit on edges,
            // which CanAddNode and DeleteNode guard through the edge items. Footprint gives null
            // for handrails, and the Where filter drops those.
            return outline.IsSimple()
                && Plate.Holes.Cast<PlateFeature>().Concat(Plate.Upstands).All(f => f.LiesInside(outline))
                && ProjectPosition.Supports.Cast<object>().Concat(ProjectPosition.Loads).Select(Footprint).Where(f => f != null).All(outline.Contains);
        }

        #endregion

        #region Holes and upstands

        public bool CanAddRectangularHole(double x1, double y1, double x2, double y2)
        {
            return CanPlace(RectangleOf<Hole>(x1, y1, x2, y2));
        }

        public void AddRectangularHole(double x1, double y1, double x2, double y2)
        {
            AddHole(RectangleOf<Hole>(x1, y1, x2, y2));
        }

        public bool CanAddCircularHole(double centreX, double centreY, double radius)
        {
            return CanPlace(CircleOf<Hole>(centreX, centreY, radius));
        }

        public void AddCircularHole(double centreX, double centreY, double radius)
        {
            AddHole(CircleOf<Hole>(centreX, centreY, radius));
        }

        public bool CanAddRectangularUpstand(double x1, double y1, double x2, double y2)
        {
            return CanPlace(RectangleOf<Upstand>(x1, y1, x2, y2));
        }

        public void AddRectangularUpstand(double x1, double y1, double x2, double y2)
        {
            AddUpstand(RectangleOf<Upstand>(x1, y1, x2, y2));
        }

        public bool CanAddCircularUpstand(double centreX, double centreY, double radius)
        {
            return CanPlace(CircleOf<Upstand>(centreX, centreY, radius));
        }

        public void AddCircularUpstand(double centreX, double centreY, double radius)
        {
            AddUpstand(CircleOf<Upstand>(centreX, centreY, radius));
        }

        public bool CanAddEdgeUpstand(Edge edge)
        {
            return IsFreeEdge(edge, Plate?.EdgeUpstands);
        }

        public void AddEdgeUpstand(Edge edge)
        {
            // OutlineEdge stores the outline's own edge, not the edge passed in, so the item uses
            // the outline's nodes and direction.
            Plate.EdgeUpstands.Add(new EdgeUpstand { Edge = OutlineEdge(edge), Width = EdgeUpstandWidth, Height = UpstandHeight });
            ModelEdited();
        }

        /// <summary>
        /// A hole goes through the slab, from its surface down.
        /// </summary>
        private void AddHole(Hole hole)
        {
            // Taken from the slab thickness at the moment of adding, a later change of thickness
            // does not reach existing holes.
            hole.Height = Plate.Thickness;
            Plate.Holes.Add(hole);
            ModelEdited();
        }

        private void AddUpstand(Upstand upstand)
        {
            upstand.Height = UpstandHeight;
            Plate.Upstands.Add(upstand);
            ModelEdited();
        }

        /// <summary>
        /// True when the shape has a size, lies in the slab and overlaps no hole or upstand.
        /// </summary>
        private bool CanPlace(PlateFeature feature)
        {
            // ProjectPosition is tested first so Plate is not read without a position; zero width
            // or depth fails, as does touching any existing hole or upstand.
            return ProjectPosition != null && feature.LengthX > 0 && feature.LengthY > 0
                && feature.LiesInside(Plate.Outline.ToPolygon())
                && !Plate.Holes.Cast<PlateFeature>().Concat(Plate.Upstands).Any(feature.Overlaps);
        }

        /// <summary>
        /// The rectangle between two opposite corners given in any order.
        /// </summary>
        private static T RectangleOf<T>(double x1, double y1, double x2, double y2) where T : PlateFeature, new()
        {
            // Corners (100, 200) and (500, 50) give the centre (300, 125) with LengthX 400 and
            // LengthY 150, whatever their order.
            return new T { Shape = ShapeType.Rect, Position = new Point2d((x1 + x2) / 2, (y1 + y2) / 2), LengthX = Math.Abs(x2 - x1), LengthY = Math.Abs(y2 - y1) };
        }

        private static T CircleOf<T>(double centreX, double centreY, double radius) where T : PlateFeature, new()
        {
            // LengthX and LengthY hold the diameter, so a radius of 150 gives 300 by 300.
            return new T { Shape = ShapeType.Circle, Position = new Point2d(centreX, centreY), LengthX = 2 * radius, LengthY = 2 * radius };
        }

        private void DeleteUpstand()
        {
            // Anything that is not an Upstand is taken to be an EdgeUpstand, matching the two
            // lists SelectedUpstand may come from.
            if (SelectedUpstand.Entity is Upstand upstand) Remove(Plate.Upstands, upstand);
            else Remove(Plate.EdgeUpstands, (EdgeUpstand)SelectedUpstand.Entity);
        }

        #endregion

        #region Supports and connections

        public bool CanAddPointSupport(double x, double y)
        {
            return IsOnSlab(new Point2d(x, y));
        }

        public void AddPointSupport(double x, double y)
        {
            Add(ProjectPosition.Supports, new PointSupport { Position = new Point2d(x, y) });
        }

        public bool CanAddLineSupport(double x1, double y1, double x2, double y2)
        {
            // The two ends must differ in at least one coordinate; a zero-length segment is
            // refused.
            return (x1 != x2 || y1 != y2) && IsOnSlab(new Point2d(x1, y1), new Point2d(x2, y2));
        }

        public void AddLineSupport(double x1, double y1, double x2, double y2)
        {
            Add(ProjectPosition.Supports, new LineSupport { StartPosition = new Point2d(x1, y1), EndPosition = new Point2d(x2, y2) });
        }

        /// <summary>
        /// An edge takes one connection.
        /// </summary>
        public bool CanAddEgcoboxConnection(Edge edge)
        {
            return IsFreeEdge(edge, ProjectPosition?.EgcoboxConnections);
        }

        /// <summary>
        /// A connection along the whole edge, as high as the thicker end of the edge.
        /// </summary>
        public void AddEgcoboxConnection(Edge edge)
        {
            edge = OutlineEdge(edge);
            // Height example: edge node thicknesses of 200 and 250 give a connection height of
            // 250.
            ProjectPosition.EgcoboxConnections.Add(new EgcoboxConnection
            {
                Edge = edge,
                ConnectionType = ConnectionType.Continuous,
                ConnectionHeight = Math.Max(edge.StartPoint.Thickness, edge.EndPoint.Thickness),
                InsulationThickness = InsulationThickness.Normal
            });
            ModelEdited();
        }

        private void RemoveSupport()
        {
            // The wrapper list joins supports and connections, so anything that is not a Support
            // is cast to EgcoboxConnection.
            if (SelectedConnectionAndSupportItem.Entity is Support support) Remove(ProjectPosition.Supports, support);
            else Remove(ProjectPosition.EgcoboxConnections, (EgcoboxConnection)SelectedConnectionAndSupportItem.Entity);
        }

        #endregion

        #region Loads

        public bool CanAddPointLoad(double x, double y)
        {
            return IsOnSlab(new Point2d(x, y));
        }

        public void AddPointLoad(double x, double y)
        {
            Add(ProjectPosition.Loads, new PointLoad { Position = new Point2d(x, y), Value = PointLoadValue });
        }

        public bool CanAddLineLoad(double x1, double y1, double x2, double y2)
        {
            // As for line supports, only a zero-length segment is refused.
            return (x1 != x2 || y1 != y2) && IsOnSlab(new Point2d(x1, y1), new Point2d(x2, y2));
        }

        public void AddLineLoad(double x1, double y1, double x2, double y2)
        {
            Add(ProjectPosition.Loads, new LineLoad { StartPosition = new Point2d(x1, y1), EndPosition = new Point2d(x2, y2), Value = LineLoadValue });
        }

        public bool CanAddAreaLoad(double x1, double y1, double x2, double y2)
        {
            AreaLoad load = AreaLoadOf(x1, y1, x2, y2);
            // Unlike line items, both sizes must be non-zero, so a flat strip is refused; the four
            // rectangle corners are checked against the slab and its holes.
            return x1 != x2 && y1 != y2 && IsOnSlab(Polygon2d.Rectangle(load.Position, load.LengthX, load.LengthY).Vertices.ToArray());
        }

        public void AddAreaLoad(double x1, double y1, double x2, double y2)
        {
            Add<Load>(ProjectPosition.Loads, AreaLoadOf(x1, y1, x2, y2));
        }

        /// <summary>
        /// An edge takes one handrail.
        /// </summary>
        public bool CanAddHandrail(Edge edge)
        {
            // The handrails are picked out of the loads; with no position the null list makes the
            // answer false.
            return IsFreeEdge(edge, ProjectPosition?.Loads.OfType<Handrail>());
        }

        public void AddHandrail(Edge edge)
        {
            Add(ProjectPosition.Loads, new Handrail { Edge = OutlineEdge(edge), RailHeight = RailHeight, Value = HandrailLoadValue });
        }

        private static AreaLoad AreaLoadOf(double x1, double y1, double x2, double y2)
        {
            // Same corner handling as RectangleOf: corners in any order give the centre and
            // positive lengths.
            return new AreaLoad { Position = new Point2d((x1 + x2) / 2, (y1 + y2) / 2), LengthX = Math.Abs(x2 - x1), LengthY = Math.Abs(y2 - y1), Value = AreaLoadValue };
        }

        #endregion

        #region Rules shared by the items

        /// <summary>
        /// Null whenever there is no position, which is why callers test ProjectPosition before
        /// using it.
        /// </summary>
        private BalconyPlate Plate => ProjectPosition?.BalconyPlate;

        /// <summary>
        /// The ground a support or load covers: a point, a segment or a rectangle. Null for
        /// handrails, which follow their edge.
        /// </summary>
        private static Polygon2d Footprint(object item)
        {
            switch (item)
            {
                case PointSupport s: return new Polygon2d(new[] { s.Position });
                case LineSupport s: return new Polygon2d(new[] { s.StartPosition, s.EndPosition });
                case PointLoad l: return new Polygon2d(new[] { l.Position });
                case LineLoad l: return new Polygon2d(new[] { l.StartPosition, l.EndPosition });
                case AreaLoad l: return Polygon2d.Rectangle(l.Position, l.LengthX, l.LengthY);
                default: return null;
            }
        }

        /// <summary>
        /// True when the point, segment or rectangle through points lies in the slab outline
        /// (its boundary included) and none of points lies in a hole.
        /// </summary>
        private bool IsOnSlab(params Point2d[] points)
        {
            // ProjectPosition is checked first so Plate is never read without a position.
            return ProjectPosition != null && Plate.Outline.ToPolygon().Contains(new Polygon2d(points))
                && !points.Any(p => Plate.Holes.Any(h => h.Covers(p)));
        }

        private bool IsFreeEdge(Edge edge, IEnumerable<IEdgeItem> items)
        {
            // Refuses an edge that is not part of the outline, and compares with Matches rather
            // than by reference when looking for an item already on it; a null list, as from no
            // position, gives false.
            return items != null && edge != null && Plate.Outline.IndexOfEdge(edge) >= 0 && !items.Any(i => i.Edge.Matches(edge));
        }

        /// <summary>
        /// The outline's own edge between the nodes of edge, running in outline order.
        /// </summary>
        private Edge OutlineEdge(Edge edge)
        {
            // Relies on the caller having checked the edge through IsFreeEdge, so IndexOfEdge
            // finds it.
            return Plate.Outline.GetEdge(Plate.Outline.IndexOfEdge(edge));
        }

        private void Add<T>(IList<T> list, T item)
        {
            // Every edit through Add or Remove ends in ModelEdited, so wrappers, selections and
            // results never lag behind the model.
            list.Add(item);
            ModelEdited();
        }

        private void Remove<T>(IList<T> list, T item)
        {
            list.Remove(item);
            ModelEdited();
        }

        #endregion

        #region Updating

        /// <summary>
        /// Brings the item lists in line with the model, keeping the wrappers of items that
        /// remain and dropping selections of items that went. Results no longer fit the model
        /// and are cleared.
        /// </summary>
        private void ModelEdited()
        {
            var pp = ProjectPosition;
            // Each node wrapper is given ModelEdited as its callback.
            Sync(Nodes, Plate?.Outline, e => new NodeViewModel((Node)e, ModelEdited));
            Sync(Holes, Plate?.Holes, e => new HoleViewModel((Hole)e));
            Sync(Upstands, Plate?.Upstands, e => new UpstandViewModel((Upstand)e));
            Sync(EdgeUpstands, Plate?.EdgeUpstands, e => new EdgeUpstandViewModel((EdgeUpstand)e));
            // The null-conditional stops the whole chain when there is no position, so
            // pp.EgcoboxConnections is not read then; supports come first in the joined list,
            // connections after.
            Sync(ConnectionAndSupportItems, pp?.Supports.Cast<object>().Concat(pp.EgcoboxConnections), e => e is PointSupport ps ? new PointSupportViewModel(ps)
                : e is LineSupport ls ? new LineSupportViewModel(ls) : (ConnectionAndSupportItemViewModel)new EgcoboxConnectionViewModel((EgcoboxConnection)e));
            Sync(Loads, pp?.Loads, e => e is PointLoad pl ? new PointLoadViewModel(pl) : e is LineLoad ll ? new LineLoadViewModel(ll)
                : e is AreaLoad al ? new AreaLoadViewModel(al) : (LoadItemViewModel)new HandrailViewModel((Handrail)e));
            // Wrappers are kept for surviving entities, so a selection stays while its item
            // remains; one whose wrapper was dropped becomes null.
            SelectedNode = Nodes.Contains(SelectedNode) ? SelectedNode : null;
            SelectedHole = Holes.Contains(SelectedHole) ? SelectedHole : null;
            SelectedUpstand = Upstands.Contains(SelectedUpstand) || EdgeUpstands.Contains(SelectedUpstand) ? SelectedUpstand : null;
            SelectedConnectionAndSupportItem = ConnectionAndSupportItems.Contains(SelectedConnectionAndSupportItem) ? SelectedConnectionAndSupportItem : null;
            SelectedLoad = Loads.Contains(SelectedLoad) ? SelectedLoad : null;
            // Any edit makes old results stale, so they are cleared here; ShowResults must be
            // called again afterwards.
            SectionResults.Clear();
            FiniteElements.Clear();
            LoadCombinationResults.Clear();
            SelectedSectionResult = null;
            SelectedLoadCombinationResult = null;
            ModelChanged?.Invoke(this, EventArgs.Empty);
            // Done last, so the commands see the new counts and selections; for example, a fourth
            // node deleted leaves three and disables DeleteNodeCommand.
            RaiseCanExecuteChanged();
        }

        private static void Sync<T>(ObservableCollection<T> list, IEnumerable entities, Func<object, T> create) where T : ItemViewModel
        {
            // The old wrappers are copied before clearing so they can be reused; the lookup is
            // linear per entity.
            List<T> old = list.ToList();
            list.Clear();
            foreach (object entity in entities ?? new object[0])
            {
                // With entity typed object, == compares references, so an equal but new entity
                // gets a new wrapper and its old selection lapses.
                list.Add(old.FirstOrDefault(vm => vm.Entity == entity) ?? create(entity));
            }
        }

        private void Select<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Command states are refreshed only when the selection really changes.
            if (SetProperty(ref field, value, propertyName)) RaiseCanExecuteChanged();
        }

        private void RaiseCanExecuteChanged()
        {
            foreach (RelayCommand command in commands) command.RaiseCanExecuteChanged();
        }

        private void RaiseError(string message)
        {
            ErrorOccured?.Invoke(this, new ErrorEventArgs(message, "Egcobox"));
        }

        private static Viewport3DActionType? ParseAction(object parameter)
        {
            if (parameter is Viewport3DActionType action) return action;
            Viewport3DActionType parsed;
            // Enum.TryParse also accepts numeric strings such as "99"; IsDefined rejects those
            // that name no member, so "99" gives null while "AddNode" gives AddNode.
            return parameter is string name && Enum.TryParse(name, out parsed) && Enum.IsDefined(typeof(Viewport3DActionType), parsed) ? parsed : (Viewport3DActionType?)null;
        }

        #endregion
    }
}
