/*
 * Tests drive the slab model and its viewport view model through the same calls the viewport
 * makes, each on a fresh 4000 x 2000 mm position from NewViewModel. Most tests assert a Can* check
 * before or instead of the matching Add, Move or Delete call, so each one pins down both the
 * validation and the change it makes to the model. Deletion goes the way the viewport does it: set
 * CurrentAction, select an item through one of the view model's wrapper collections, then execute
 * the delete or remove command. The last tests cover saving and reopening, cloning, change
 * notifications and how load-combination results pick their extremes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelvoZo.Egcobox.Entities;
using TelvoZo.Egcobox.UI.ViewModels;
using torronia.Toolkit.Geometry;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The slab model and the viewport's view model, called the way the viewport calls them (mm).
    /// </summary>
    public class EgcoboxModelTests
    {
        /// <summary>
        /// A 4000 x 2000 mm slab, 200 mm thick; nodes (0,0), (4000,0), (4000,2000), (0,2000), so
        /// edge 0 is the bottom, 1 the right, 2 the top and 3 the left side.
        /// </summary>
        private static Viewport3DViewModel NewViewModel()
        {
            // Each call builds a new position, so no test sees what another one added.
            return new Viewport3DViewModel { ProjectPosition = ProjectPosition.CreateRectangular("P1", 4000, 2000, 200), CurrentView = Viewport3DViewType.BalconyPlateView };
        }

        /// <summary>
        /// Reads the outline straight from the model, so tests can check what the view model did to
        /// the entities themselves rather than to its wrappers.
        /// </summary>
        private static Outline OutlineOf(Viewport3DViewModel vm) => vm.ProjectPosition.BalconyPlate.Outline;

        /// <summary>
        /// The edge the viewport picks for a click at (x, y).
        /// </summary>
        private static Edge EdgeAt(Viewport3DViewModel vm, double x, double y) => OutlineOf(vm).FindNearestEdge(new Point2d(x, y), 300);

        [Fact]
        public void NodeIsAddedMovedAndDeleted()
        {
            var vm = NewViewModel();
            // Counts ModelChanged events. The add, the X and Y edits and the delete below make
            // four changes, which gives the 4 asserted at the end.
            int modelChanges = 0;
            vm.ModelChanged += (s, e) => modelChanges++;

            vm.CurrentAction = Viewport3DActionType.AddNode;
            Assert.True(vm.CanAddNode(2000, -500));
            // The click at (2000, -500) is nearest to the bottom edge 0, so the overlay is the
            // triangle from the click to that edge's ends (0,0) and (4000,0).
            Polygon2d overlay = vm.GetNodeInsertionOverlayPolygon(2000, -500);
            Assert.Equal(new[] { (2000.0, -500.0), (0.0, 0.0), (4000.0, 0.0) }, overlay.Vertices.Select(v => (v.X, v.Y)));
            vm.AddNode(2000, -500);
            // The new node is inserted between the bottom edge's nodes, at index 1. Both of its
            // neighbours are 200 mm thick, so its thickness is 200.
            Node added = OutlineOf(vm)[1];
            Assert.Equal((2000.0, -500.0, 200.0), (added.X, added.Y, added.Thickness));
            // vm.Nodes wraps the outline's own nodes in outline order.
            Assert.Equal(OutlineOf(vm), vm.Nodes.Select(n => n.Node));

            vm.CurrentAction = Viewport3DActionType.MoveNode;
            vm.SelectedNode = vm.Nodes.FirstOrDefault(n => n.Node == added);
            Assert.True(vm.CanMoveNode(added, 2500, -800));
            // Editing the selected wrapper's XValue and YValue writes through to the Node it
            // wraps, as the next assert shows.
            vm.SelectedNode.XValue = 2500;
            vm.SelectedNode.YValue = -800;
            Assert.Equal((2500.0, -800.0), (added.X, added.Y));

            Assert.True(vm.DeleteNodeCommand.CanExecute(null));
            // The command deletes SelectedNode and then clears the selection, so CanExecute turns
            // false afterwards.
            vm.DeleteNodeCommand.Execute(null);
            Assert.DoesNotContain(added, OutlineOf(vm));
            Assert.Equal(4, vm.Nodes.Count);
            Assert.Null(vm.SelectedNode);
            Assert.False(vm.DeleteNodeCommand.CanExecute(null));
            Assert.Equal(4, modelChanges);
        }

        [Fact]
        public void HolesAndUpstandsAreAddedSelectedAndDeleted()
        {
            var vm = NewViewModel();
            BalconyPlate plate = vm.ProjectPosition.BalconyPlate;

            // Press and release corners may come in any order.
            Assert.True(vm.CanAddRectangularHole(1200, 1400, 800, 600));
            vm.AddRectangularHole(1200, 1400, 800, 600);
            Assert.True(vm.CanAddCircularHole(3000, 1000, 300));
            vm.AddCircularHole(3000, 1000, 300);
            // The corners (1200,1400) and (800,600) are stored as centre (1000,1000) with LengthX
            // 400 and LengthY 800. The hole's Height is the slab's 200 mm and its Z is 0.
            Hole rect = plate.Holes[0], circle = plate.Holes[1];
            Assert.Equal((ShapeType.Rect, 1000.0, 1000.0, 400.0, 800.0, 200.0, 0.0), (rect.Shape, rect.Position.X, rect.Position.Y, rect.LengthX, rect.LengthY, rect.Height, rect.Z));
            // The radius of 300 given to AddCircularHole is stored as a LengthX of 600, the
            // diameter.
            Assert.Equal((ShapeType.Circle, 3000.0, 1000.0, 600.0), (circle.Shape, circle.Position.X, circle.Position.Y, circle.LengthX));

            vm.AddRectangularUpstand(2000, 200, 2400, 1800);
            vm.AddCircularUpstand(500, 1500, 200);
            vm.AddEdgeUpstand(EdgeAt(vm, 100, 1000));
            // Upstands holds only the rectangular and circular ones; the edge upstand is kept
            // apart in EdgeUpstands.
            Assert.Equal(new[] { ShapeType.Rect, ShapeType.Circle }, plate.Upstands.Select(u => u.Shape).ToArray());
            // The click at (100,1000) lies 100 mm from the left edge 3, within the 300 mm reach.
            // The upstand is a 200 mm wide strip inside that edge, listed from the edge's start
            // (0,2000) to its end (0,0).
            Assert.Equal(new[] { (0.0, 2000.0), (0.0, 0.0), (200.0, 0.0), (200.0, 2000.0) },
                plate.GetEdgeUpstandPolygon(plate.EdgeUpstands.Single()).Select(p => (p.X, p.Y)));

            // Outside the slab or sticking out of it.
            Assert.False(vm.CanAddRectangularHole(3500, 500, 4500, 1500));
            // The circle centred at x 3800 with radius 300 reaches x 4100, past the right side at
            // 4000, just as the rectangle above reaches x 4500.
            Assert.False(vm.CanAddCircularUpstand(3800, 1000, 300));

            vm.CurrentAction = Viewport3DActionType.SelectHole;
            // Selection goes through the Holes wrappers, and the command deletes the wrapped Hole
            // from the plate.
            vm.SelectedHole = vm.Holes.FirstOrDefault(h => h.Hole == rect);
            vm.DeleteHoleCommand.Execute(null);
            Assert.Equal(new[] { circle }, plate.Holes);
            Assert.Null(vm.SelectedHole);

            vm.CurrentAction = Viewport3DActionType.SelectUpstand;
            // Edge upstands have their own wrapper collection but are deleted by the same command.
            // After that deletion, Upstands[0] is the rectangle.
            vm.SelectedUpstand = vm.EdgeUpstands.Single();
            vm.DeleteUpstandCommand.Execute(null);
            vm.SelectedUpstand = vm.Upstands[0];
            vm.DeleteUpstandCommand.Execute(null);
            Assert.Empty(plate.EdgeUpstands);
            Assert.Equal(ShapeType.Circle, plate.Upstands.Single().Shape);
            // Nothing is selected after a delete, so the command cannot run again.
            Assert.False(vm.DeleteUpstandCommand.CanExecute(null));
        }

        [Fact]
        public void SupportsConnectionsAndLoadsAreAddedAndRemoved()
        {
            var vm = NewViewModel();
            ProjectPosition pp = vm.ProjectPosition;
            vm.CurrentView = Viewport3DViewType.SupportsView;

            vm.AddPointSupport(500, 500);
            vm.AddLineSupport(0, 0, 4000, 0);
            // A click 100 mm above the top edge still picks it, because it lies within the 300 mm
            // reach.
            Edge top = EdgeAt(vm, 2000, 2100);
            Assert.True(vm.CanAddEgcoboxConnection(top));
            vm.AddEgcoboxConnection(top);
            // ConnectionAndSupportItems mixes supports and connections in the order they were
            // added.
            Assert.IsType<PointSupportViewModel>(vm.ConnectionAndSupportItems[0]);
            Assert.IsType<LineSupportViewModel>(vm.ConnectionAndSupportItems[1]);
            EgcoboxConnection connection = Assert.IsType<EgcoboxConnectionViewModel>(vm.ConnectionAndSupportItems[2]).EgcoboxConnection;
            // A new connection's height equals the slab's 200 mm thickness. It gets one section
            // covering the whole 4000 mm top edge.
            Assert.Equal((200.0, InsulationThickness.Normal), (connection.ConnectionHeight, connection.InsulationThickness));
            Assert.Equal(new[] { (0.0, 4000.0) }, connection.Sections.Select(s => (s.From, s.To)));

            vm.CurrentView = Viewport3DViewType.LoadsView;
            vm.AddPointLoad(1000, 1000);
            vm.AddLineLoad(500, 1500, 3500, 1500);
            // The corners (3000,1800) and (1000,200) give centre (2000,1000), LengthX 2000 and
            // LengthY 1600.
            vm.AddAreaLoad(3000, 1800, 1000, 200);
            // The click at (2000,-100) picks the bottom edge, so the handrail starts at node 0 and
            // its single section ends at 4000.
            vm.AddHandrail(EdgeAt(vm, 2000, -100));
            Assert.Equal(new[] { typeof(PointLoadViewModel), typeof(LineLoadViewModel), typeof(AreaLoadViewModel), typeof(HandrailViewModel) },
                vm.Loads.Select(l => l.GetType()));
            AreaLoad area = ((AreaLoadViewModel)vm.Loads[2]).AreaLoad;
            Assert.Equal((2000.0, 1000.0, 2000.0, 1600.0), (area.Position.X, area.Position.Y, area.LengthX, area.LengthY));
            Handrail handrail = ((HandrailViewModel)vm.Loads[3]).Handrail;
            Assert.Equal((0, 4000.0), (OutlineOf(vm).IndexOf(handrail.Edge.StartPoint), handrail.Sections.Single().To));
            // Every load added above starts with a positive value.
            Assert.All(pp.Loads, l => Assert.True(l.Value > 0));

            // The view model's collection shrinks on each removal, so the loop iterates over a
            // copy.
            foreach (var item in vm.ConnectionAndSupportItems.ToList())
            {
                vm.SelectedConnectionAndSupportItem = item;
                vm.RemoveSupportCommand.Execute(null);
            }
            foreach (var item in vm.Loads.ToList())
            {
                vm.SelectedLoad = item;
                vm.RemoveLoadCommand.Execute(null);
            }
            // Supports and connections are both removed through RemoveSupportCommand.
            Assert.Empty(pp.Supports);
            Assert.Empty(pp.EgcoboxConnections);
            Assert.Empty(pp.Loads);
            Assert.False(vm.RemoveLoadCommand.CanExecute(null));
        }

        [Fact]
        public void ProjectIsSavedAndOpenedWithItsPositions()
        {
            var vm = NewViewModel();
            // The radius of 250 comes back after reopening as a diameter of 500.
            vm.AddCircularHole(1000, 1000, 250);
            vm.AddEgcoboxConnection(EdgeAt(vm, 2000, 2000));
            vm.AddHandrail(EdgeAt(vm, 2000, 0));
            vm.AddEdgeUpstand(EdgeAt(vm, 4000, 1000));
            var project = new Project { Name = "Villa", Country = "CH" };
            project.Positions.Add(vm.ProjectPosition);
            project.Positions.Add(ProjectPosition.CreateRectangular("P2", 3000, 1500, 180));

            // Each run gets a unique file name, and the finally block deletes the file even if
            // Save or Load throws.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ebx");
            Project loaded;
            try
            {
                project.Save(file);
                loaded = Project.Load(file);
            }
            finally
            {
                File.Delete(file);
            }

            Assert.Equal(("Villa", "CH"), (loaded.Name, loaded.Country));
            Assert.Equal(new[] { "P1", "P2" }, loaded.Positions.Select(p => p.Name));
            ProjectPosition pos = loaded.Positions[0];
            Outline outline = pos.BalconyPlate.Outline;
            Assert.Equal(new[] { (0.0, 0.0), (4000.0, 0.0), (4000.0, 2000.0), (0.0, 2000.0) }, outline.Select(n => (n.X, n.Y)));
            // Edge references come back as the reopened outline's own nodes.
            Assert.Same(outline[2], pos.EgcoboxConnections.Single().Edge.StartPoint);
            Assert.Same(outline[3], pos.EgcoboxConnections.Single().Edge.EndPoint);
            Assert.Same(outline[0], pos.Loads.OfType<Handrail>().Single().Edge.StartPoint);
            Assert.Same(outline[1], pos.BalconyPlate.EdgeUpstands.Single().Edge.StartPoint);
            Hole hole = pos.BalconyPlate.Holes.Single();
            Assert.Equal((ShapeType.Circle, 1000.0, 1000.0, 500.0), (hole.Shape, hole.Position.X, hole.Position.Y, hole.LengthX));
            // The second position keeps its own 180 mm thickness.
            Assert.Equal(180.0, loaded.Positions[1].BalconyPlate.Outline[0].Thickness);

            // Assigning the reopened position rebuilds the wrappers around its own entities.
            vm.ProjectPosition = pos;
            Assert.Same(hole, vm.Holes.Single().Hole);
            // One connection plus one edge upstand makes 2; the handrail counts as a load and lies
            // in neither collection.
            Assert.Equal(2, vm.ConnectionAndSupportItems.Count + vm.EdgeUpstands.Count);

            // A clone refers to its own nodes.
            ProjectPosition copy = pos.Clone();
            // The clone's connection points at the clone's outline, not at the original's.
            Assert.Same(copy.BalconyPlate.Outline[2], copy.EgcoboxConnections.Single().Edge.StartPoint);
            Assert.NotSame(outline[2], copy.BalconyPlate.Outline[2]);
        }

        [Fact]
        public void HolesAndUpstandsMustHaveASizeAndNotOverlap()
        {
            var vm = NewViewModel();
            // The hole spans x 800–1200 and y 600–1400.
            vm.AddRectangularHole(800, 600, 1200, 1400);

            Assert.True(vm.CanAddRectangularHole(1200, 600, 1600, 1400));     // touches the hole's side
            // This rectangle reaches 100 mm past the hole's right side at x 1200.
            Assert.False(vm.CanAddRectangularHole(1100, 600, 1500, 1000));
            Assert.False(vm.CanAddRectangularUpstand(1000, 1000, 1100, 1100)); // inside the hole
            Assert.False(vm.CanAddCircularUpstand(1500, 1000, 400));          // reaches 100 mm into it
            // A radius of 300 around x 1500 stops at x 1200, exactly on the hole's side, so
            // touching is allowed.
            Assert.True(vm.CanAddCircularUpstand(1500, 1000, 300));

            vm.AddCircularUpstand(3000, 1000, 300);
            // The upstand spans x 2700–3300. A hole at 3500 with radius 300 starts at 3200 and
            // overlaps it by 100 mm.
            Assert.False(vm.CanAddCircularHole(3500, 1000, 300));
            Assert.True(vm.CanAddCircularHole(3600, 1000, 300));             // touches the upstand
            // Equal x values give a zero-width rectangle, and a zero radius is refused as well.
            Assert.False(vm.CanAddRectangularHole(2000, 500, 2000, 900));
            Assert.False(vm.CanAddCircularHole(2000, 1000, 0));
        }

        [Fact]
        public void CanMoveNodeRefusesCrossingOutlinesAndItemsLeftOutside()
        {
            var vm = NewViewModel();
            Node corner = OutlineOf(vm)[0];
            // Pulling the corner outwards keeps the outline a simple polygon.
            Assert.True(vm.CanMoveNode(corner, -500, -500));
            Assert.False(vm.CanMoveNode(corner, 2000, 2500)); // crosses the top edge
            Assert.False(vm.CanMoveNode(corner, 4000, 0));    // onto the next node
            // A node with the same coordinates that is not in the outline is refused, so the check
            // depends on the node's identity.
            Assert.False(vm.CanMoveNode(new Node(0, 0, 200), -500, -500));

            vm.AddRectangularHole(800, 600, 1200, 1400);
            // With corner 0 at (2000,0), the left side runs along x + y = 2000. The hole's corner
            // (800,600) then lies outside that side.
            Assert.False(vm.CanMoveNode(corner, 2000, 0));    // cuts the hole's corner off
            vm.AddPointSupport(3800, 200);
            // With node 1 at (3500,0), the right side runs x = 3500 + y/4, which is 3550 at y 200.
            // The support at (3800,200) would then lie outside.
            Assert.False(vm.CanMoveNode(OutlineOf(vm)[1], 3500, 0));
            Assert.True(vm.CanMoveNode(OutlineOf(vm)[1], 4000, -300));
        }

        [Fact]
        public void NodesGoIntoTheNearestFreeEdgeOnly()
        {
            var vm = NewViewModel();
            OutlineOf(vm)[1].Thickness = 300;
            vm.AddNode(1000, -100);
            // Node 1 sits at x 4000 and the click at x 1000, so the thickness is 200 + 0.25 × (300
            // − 200).
            Assert.Equal(225.0, OutlineOf(vm)[1].Thickness);    // a quarter along the edge from 200 to 300

            vm.AddRectangularHole(800, 600, 1200, 1400);
            Assert.False(vm.CanAddNode(1000, 900));             // its notch would end inside the hole

            vm.AddEgcoboxConnection(EdgeAt(vm, 2000, 2000));
            // The nearest edge here is the top one, which holds the connection. At (4500,1000) the
            // nearest edge is the free right side.
            Assert.False(vm.CanAddNode(2000, 2500));
            Assert.True(vm.CanAddNode(4500, 1000));
        }

        [Fact]
        public void DeletingANodeIsRefusedWhenTheOutlineCannotLoseIt()
        {
            var vm = NewViewModel();
            var errors = new List<string>();
            // Refused deletions are reported through ErrorOccured; these asserts count the
            // messages.
            vm.ErrorOccured += (s, e) => errors.Add(e.ErrorMsg);

            vm.AddEgcoboxConnection(EdgeAt(vm, 2000, 2000));
            // Node 2 starts the top edge, which holds the connection, so the outline keeps all 4
            // nodes.
            vm.SelectedNode = vm.Nodes[2];
            vm.DeleteNodeCommand.Execute(null);
            Assert.Equal(4, OutlineOf(vm).Count);
            Assert.Single(errors);

            // The hole spans x 3000–3800 and y 1400–1800. Without node 1 the diagonal runs along y
            // = x/2, and the corner (3800,1400) falls below it.
            vm.AddRectangularHole(3000, 1400, 3800, 1800);
            vm.SelectedNode = vm.Nodes[1];
            vm.DeleteNodeCommand.Execute(null);                 // the hole would end up outside
            Assert.Equal(2, errors.Count);

            vm.SelectedNode = vm.Nodes[0];
            vm.DeleteNodeCommand.Execute(null);
            // Removing node 0 leaves the triangle (4000,0), (4000,2000), (0,2000).
            Assert.Equal(3, OutlineOf(vm).Count);
            vm.SelectedNode = vm.Nodes[0];
            // A triangle cannot lose a node, so the command is disabled even with a node selected.
            Assert.False(vm.DeleteNodeCommand.CanExecute(null));
        }

        [Fact]
        public void EdgeItemsNeedAnOutlineEdgeWithoutTheSameKind()
        {
            var vm = NewViewModel();
            Edge top = EdgeAt(vm, 2000, 2000);
            Assert.Null(EdgeAt(vm, 2000, 1000));                // farther than 300 mm from every edge
            // A null edge is refused. So is an edge built from new nodes that only match the
            // outline's coordinates.
            Assert.False(vm.CanAddEgcoboxConnection(null));
            Assert.False(vm.CanAddHandrail(new Edge(new Node(0, 0, 200), new Node(4000, 0, 200))));

            // Items of different kinds can share an edge; only a second item of the same kind is
            // refused.
            vm.AddEgcoboxConnection(top);
            vm.AddHandrail(top);
            vm.AddEdgeUpstand(top);
            Assert.False(vm.CanAddEgcoboxConnection(EdgeAt(vm, 2000, 2000)));
            Assert.False(vm.CanAddHandrail(top));
            Assert.False(vm.CanAddEdgeUpstand(top));
            Assert.True(vm.CanAddEgcoboxConnection(EdgeAt(vm, 0, 1000)));
        }

        [Fact]
        public void SupportsAndLoadsMustLieOnTheSlab()
        {
            var vm = NewViewModel();
            vm.AddRectangularHole(800, 600, 1200, 1400);

            // A point on the outline counts as on the slab; a point outside it or in a hole does
            // not.
            Assert.False(vm.CanAddPointSupport(4500, 1000));
            Assert.True(vm.CanAddPointSupport(4000, 1000));      // on the outline
            Assert.False(vm.CanAddPointLoad(1000, 1000));        // in the hole
            // Each of these lines or areas leaves the slab or has zero length or height.
            Assert.False(vm.CanAddLineSupport(3000, 1000, 4500, 1000));
            Assert.True(vm.CanAddLineSupport(0, 0, 4000, 0));
            Assert.False(vm.CanAddLineLoad(100, 100, 100, 100));
            Assert.False(vm.CanAddAreaLoad(3000, 1000, 4500, 1500));
            Assert.False(vm.CanAddAreaLoad(100, 100, 900, 100));

            // A notch from the top edge down to (2000, 1200) lies between the two ends.
            vm.AddNode(2000, 1200);
            // Left of the notch the top boundary runs y = 2000 − 0.4x, which is 1760 at x 600, so
            // the load at y 1700 stays on the slab. The longer load passes x 2000, where the
            // boundary drops to 1200.
            Assert.True(vm.CanAddLineLoad(200, 1700, 600, 1700));
            Assert.False(vm.CanAddLineLoad(500, 1700, 3500, 1700));
        }

        [Fact]
        public void ViewModelTellsTheViewportWhatChanged()
        {
            var vm = NewViewModel();
            var names = new List<string>();
            vm.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            vm.CursorPosition = new Point3d(1250, 300, 0);
            // Setting CursorPosition also raises the derived CursorPositionText.
            Assert.Equal(new[] { "CursorPosition", "CursorPositionText" }, names);
            Assert.Equal("X: 1250 mm  Y: 300 mm", vm.CursorPositionText);
            vm.CursorPosition = Point3d.Undefined;
            Assert.Equal(string.Empty, vm.CursorPositionText);

            int canExecuteChanges = 0;
            vm.DeleteNodeCommand.CanExecuteChanged += (s, e) => canExecuteChanges++;
            names.Clear();
            // Selecting a node raises only SelectedNode and one CanExecuteChanged on the delete
            // command.
            vm.SelectedNode = vm.Nodes[2];
            Assert.Equal(new[] { "SelectedNode" }, names);
            Assert.Equal(1, canExecuteChanges);

            // The parameter is an action name. A name that matches no action cannot execute.
            vm.SelectActionCommand.Execute("AddCircularHole");
            Assert.Equal(Viewport3DActionType.AddCircularHole, vm.CurrentAction);
            Assert.False(vm.SelectActionCommand.CanExecute("Fly"));
            // Switching to a results view resets the action to Select.
            vm.CurrentView = Viewport3DViewType.ResultSectionsView;
            Assert.Equal(Viewport3DActionType.Select, vm.CurrentAction);
            // Null is replaced by the overall defined sections view.
            vm.SelectedResultView = null;
            Assert.Equal(Viewport3DResultViewType.OverallDefinedSectionsView, vm.SelectedResultView.Item);

            // Results of an older model are dropped on every change.
            vm.SectionResults.Add(new LoggiaSectionResultViewModel("S1", true, null, new Point2d(0, 0), new Point2d(1, 0)));
            vm.AddPointLoad(100, 100);
            Assert.Empty(vm.SectionResults);
        }

        [Fact]
        public void LoadCombinationKeepsTheExtremesOfEachSign()
        {
            var deflections = new Dictionary<int, DeflectionPointViewModel>
            {
                [1] = new DeflectionPointViewModel(0, 0, 2.5),
                [2] = new DeflectionPointViewModel(100, 0, 4.0)
            };
            var reactions = new[]
            {
                new ReactionPointViewModel(0, 0, -3, 5, new[] { 1 }, new[] { 1 }),
                new ReactionPointViewModel(100, 0, 7, -2, new int[0], new[] { 1 })
            };
            var result = new LoadCombinationResultViewModel("LC1", deflections, reactions);
            // Both deflections are positive, so there is no negative extreme and the largest, 4.0,
            // wins. Key 3 is missing, so GetDeflection returns null.
            Assert.Null(result.MaxNegDeflection);
            Assert.Same(deflections[2], result.MaxPosDeflection);
            Assert.Null(result.GetDeflection(3));
            // The asserted extremes show the third argument is the moment (−3 vs 7) and the fourth
            // the shear force (5 vs −2).
            Assert.Equal((reactions[0], reactions[1]), (result.MaxNegMoment, result.MaxPosMoment));
            Assert.Equal((reactions[1], reactions[0]), (result.MaxNegShearForce, result.MaxPosShearForce));
            // Only the first reaction has a non-empty fifth argument.
            Assert.Equal((true, false), (reactions[0].IsEgcoboxSupportNode, reactions[1].IsEgcoboxSupportNode));
        }
    }
}
