/*
 * Draws a balcony plate model in a 3D viewport and turns left-button mouse input into edits on the
 * bound Viewport3DViewModel. Whenever the view model raises PropertyChanged (apart from the cursor
 * properties) or ModelChanged, Render clears the scene and rebuilds it from ProjectPosition,
 * scaling model millimetres by ScaleFactor and choosing the layers to draw from CurrentView and
 * SelectedResultView. Most drawn entities carry their model object or result view model in
 * EntityData, which MouseDown uses to map a pick back to the matching view-model item. The mouse
 * handlers share a few fields: MouseDown records a start point and marker, MouseMove moves
 * previews and colours them by the view model's Can* checks, and MouseUp or MouseLeave commit or
 * discard the action and remove the previews. Cursor points are snapped to a 0.1 grid and divided
 * by ScaleFactor before they reach the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Triangulation;

using TelvoZo.Egcobox.UI.ViewModels;
using TelvoZo.Egcobox.Entities;

using LinearPath = devDept.Eyeshot.Entities.LinearPath;
using Point = devDept.Geometry.Point3D;
using Vector = devDept.Geometry.Vector3D;
using Region = devDept.Eyeshot.Entities.Region;
using Arc = devDept.Eyeshot.Entities.Arc;
using Circle = devDept.Eyeshot.Entities.Circle;
using Point2D = torronia.Toolkit.Geometry.Point2d;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using FontStyle = System.Drawing.FontStyle;

namespace TelvoZo.Egcobox.UI.Views
{

    /// <summary>
    /// Interaction logic for Viewport3D.xaml
    /// </summary>
    public partial class Viewport3D : UserControl
    {

        #region Constants

        /// <summary>
        /// Colours for the plate, markers, loads and supports. FromArgb(255, c) keeps a named
        /// colour fully opaque, while the alphas of 128 and 153 further down make overlays and
        /// highlights half transparent.
        /// </summary>
        private static readonly System.Drawing.Color ColorConcrete = Color.LightGray;
        private static readonly System.Drawing.Color ColorVertex = Color.FromArgb(255, Color.Gold);
        private static readonly System.Drawing.Color ColorSelected = Color.FromArgb(255, Color.Fuchsia);
        private static readonly System.Drawing.Color ColorPointLoad = Color.FromArgb(255, Color.Tomato);
        private static readonly System.Drawing.Color ColorLineLoad = Color.FromArgb(255, Color.LimeGreen);
        private static readonly System.Drawing.Color ColorAreaLoad = Color.FromArgb(255, Color.DodgerBlue);
        private static readonly System.Drawing.Color ColorHandrail = Color.FromArgb(255, 183, 211, 221);
        private static readonly System.Drawing.Color ColorHandrailLoad = Color.FromArgb(255, Color.DarkOrange);
        private static readonly System.Drawing.Color ColorPointSupport = Color.FromArgb(255, Color.Tomato);
        private static readonly System.Drawing.Color ColorLineSupport1 = Color.FromArgb(255, Color.LimeGreen);
        private static readonly System.Drawing.Color ColorLineSupport2 = Color.FromArgb(153, Color.Green);
        private static readonly System.Drawing.Color ColorEgcobox = Color.FromArgb(255, Color.LightSteelBlue);
        /// <summary>
        /// Overlay colours show whether a preview passes the view model's Can* check. At alpha 128
        /// the model underneath stays visible through the preview.
        /// </summary>
        private static readonly System.Drawing.Color ColorOverlayOk = Color.FromArgb(128, Color.Green);
        private static readonly System.Drawing.Color ColorOverlayError = Color.FromArgb(128, Color.Red);
        /// <summary>
        /// Alpha 0 makes an unselected hole mesh fully invisible. It is still added with EntityData
        /// so that SelectHole can pick it, while the opening itself is the cut already subtracted
        /// from the plate solid.
        /// </summary>
        private static readonly System.Drawing.Color ColorHole = Color.FromArgb(000, Color.Black);
        private static readonly System.Drawing.Color ColorHoleSelected = Color.FromArgb(128, Color.Fuchsia);
        /// <summary>
        /// Model lengths are in millimetres. Multiplying by this factor gives scene units, so a
        /// node at X = 2500 is drawn at 2.5. Dividing a scene point by it gives millimetres again
        /// for the view model.
        /// </summary>
        private const double ScaleFactor = 0.001; //convert mm to m
        /// <summary>
        /// This is a scene distance. The handlers divide it by ScaleFactor, so FindNearestEdge
        /// receives 300 in model millimetres.
        /// </summary>
        private const double SnapToEdgeDistance = 0.3; //300mm
        /// <summary>
        /// Turns a deflection value into a Z height for the deformed mesh and its labels. For
        /// example, a value of 5 is drawn at z = 0.5.
        /// </summary>
        private const double DeflectionScaleFactor = 0.1;

        #endregion

        #region Fields
        /// <summary>
        /// Bound view model. It is null until a Viewport3DViewModel becomes the DataContext, and
        /// Render and every mouse handler check it before use.
        /// </summary>
        private Viewport3DViewModel viewModel;

        /// <summary>
        /// Preview that follows the cursor: a node sphere, a point-load arrow, or a clone of the
        /// node being dragged. It is created on the first move, shifted by the change from
        /// cursorPos, and removed on MouseUp or MouseLeave.
        /// </summary>
        private Entity overlayEntity;

        private List<Entity> tempEntities;

        /// <summary>
        /// Last snapped cursor point in scene units. MouseMove shifts overlayEntity by the
        /// difference between this and the new point, so it must match where the overlay currently
        /// sits.
        /// </summary>
        private Point cursorPos;
        /// <summary>
        /// First point of a two-point action (line support, line or area load, hole, upstand).
        /// MouseDown sets it and MouseUp and MouseLeave reset it to null; null means no drag is in
        /// progress.
        /// </summary>
        private Point actionStartPos;
        /// <summary>
        /// Marker drawn at actionStartPos. MouseMove recolours it together with the overlay
        /// whenever the action is validated.
        /// </summary>
        private Entity actionStartPointEntity;
        /// <summary>
        /// Rubber-band or edge preview: a line, rectangle, circle, triangle or connection box. Each
        /// MouseMove removes the previous one before it adds a new one.
        /// </summary>
        private Entity actionIntermediateEntity;

        #endregion

        #region Constructors
        public Viewport3D()
        {
            // InitializeComponent must run first, because viewportLayout1 is created from the XAML
            // markup.
            InitializeComponent();
            viewportLayout1.Unlock("YOUR-EYESHOT-LICENSE-KEY");
            // Right drag rotates and Ctrl plus right drag pans. The left button stays free for the
            // selection and drawing handlers below.
            viewportLayout1.Viewports[0].Pan.MouseButton = new devDept.Eyeshot.MouseButton(mouseButtonsZPR.Right, modifierKeys.Control);
            viewportLayout1.Viewports[0].Rotate.MouseButton = new devDept.Eyeshot.MouseButton(mouseButtonsZPR.Right, modifierKeys.None);
            // The grid spans -20 to +20 scene units in X and Y, which is ±20000 mm of model space.
            viewportLayout1.GetGrid().Max = new Point(+20, +20);
            viewportLayout1.GetGrid().Min = new Point(-20, -20);
            // If no view model is bound yet, viewModel stays null here. The subscription and the
            // first Render then happen in UserControl_DataContextChanged when a view model is
            // bound.
            viewModel = this.DataContext as Viewport3DViewModel;
            if (viewModel != null)
            {
                viewModel.PropertyChanged += ViewModelChange;
            }

            tempEntities = new List<Entity>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rebuilds the whole scene on any view-model property change except the two cursor
        /// properties. MouseMove sets CursorPosition on every move, and a full rebuild at that rate
        /// would also clear the live previews, because Render clears all entities.
        /// </summary>
        protected void ViewModelChange(object sender, PropertyChangedEventArgs args)
        {

            if (args.PropertyName != "CursorPosition" && args.PropertyName != "CursorPositionText")
            {
                Render();
            }
        }

        /// <summary>
        /// Rebuilds the scene from scratch: it clears all entities and labels, adds each layer when
        /// CurrentView (and SelectedResultView for results) allows it, and then invalidates the
        /// viewport. When there is no view model or ProjectPosition it returns before clearing
        /// anything, so the previous scene stays on screen.
        /// </summary>
        private void Render()
        {
            if (viewModel == null || viewModel.ProjectPosition == null) return;
            // Every length read from pp is in millimetres and is multiplied by ScaleFactor before
            // it is drawn.
            var pp = viewModel.ProjectPosition;

            //clear all
            viewportLayout1.Entities.Clear();
            // Both lists are cleared because every layer below is created again. Nothing from an
            // earlier Render is reused.
            viewportLayout1.Labels.Clear();

            //add balcony plate
            if (viewModel.CurrentView != Viewport3DViewType.ResultSectionsView || viewModel.SelectedResultView.Item == Viewport3DResultViewType.OverallDefinedSectionsView)
            {
                viewportLayout1.GetGrid().Visible = true;
                // The plate goes on layer 0 in ColorConcrete. Its solid already has the holes
                // subtracted (see CreateBalconyPlateEntity).
                viewportLayout1.Entities.Add(this.CreateBalconyPlateEntity(pp.BalconyPlate), 0, ColorConcrete);

                //add holes
                foreach (Hole hole in pp.BalconyPlate.Holes)
                {
                    // The selected hole is compared by reference below. It is null when nothing is
                    // selected, so no hole is highlighted.
                    Hole selectedHole = viewModel.SelectedHole == null ? null : viewModel.SelectedHole.Hole;

                    Mesh holeMesh = null;
                    if (hole.Shape == ShapeType.Rect)
                    {
                        // The box footprint is LengthX by LengthY, centred on Position. For
                        // example, Position.X 1000 with LengthX 400 gives X from 0.8 to 1.2,
                        // because half the length is subtracted before the shift.
                        holeMesh = Mesh.CreateBox(hole.LengthX * ScaleFactor, hole.LengthY * ScaleFactor, hole.Height * ScaleFactor);
                        // Z spans from Z - Height up to Z. A hole with Z = 0 and Height = 250
                        // reaches from -0.25 to 0, that is, down from the top surface.
                        holeMesh.Translate((hole.Position.X - hole.LengthX / 2) * ScaleFactor, (hole.Position.Y - hole.LengthY / 2) * ScaleFactor, -1 * hole.Height * ScaleFactor + hole.Z * ScaleFactor);
                    }
                    else if (hole.Shape == ShapeType.Circle)
                    {
                        // The radius is half of LengthX, so LengthX acts as the diameter. The
                        // cylinder is built with 100 segments and is placed in Z like the box.
                        holeMesh = Mesh.CreateCylinder(0.5 * hole.LengthX * ScaleFactor, hole.Height * ScaleFactor, 100, Mesh.natureType.Solid);
                        holeMesh.Translate(hole.Position.X * ScaleFactor, hole.Position.Y * ScaleFactor, -1 * hole.Height * ScaleFactor + hole.Z * ScaleFactor);
                    }

                    if (holeMesh != null)
                    {
                        // EntityData lets MouseDown map a picked hole mesh back to its
                        // HoleViewModel. LightWeight marks the mesh as a lightweight entity.
                        holeMesh.EntityData = hole;
                        holeMesh.LightWeight = true;
                        if (hole == selectedHole)
                            this.viewportLayout1.Entities.Add(holeMesh, 0, ColorHoleSelected);
                        else
                            this.viewportLayout1.Entities.Add(holeMesh, 0, ColorHole);
                    }

                    //outline of holes below the top surface
                    if (hole.Z < 0)
                    {
                        Entity holeOutline = null;
                        if (hole.Shape == ShapeType.Rect)
                        {
                            holeOutline = new LinearPath((hole.Position.X - 0.5 * hole.LengthX) * ScaleFactor, (hole.Position.Y - 0.5 * hole.LengthY) * ScaleFactor, hole.LengthX * ScaleFactor, hole.LengthY * ScaleFactor);
                            // The outline is lifted 1 mm so that it draws above the plate's top
                            // face at z = 0.
                            holeOutline.Translate(0, 0, ScaleFactor);
                        }
                        else if (hole.Shape == ShapeType.Circle)
                        {
                            // The circle lies at z = ScaleFactor (1 mm), the same lift as the
                            // rectangular outline, with radius half of LengthX.
                            holeOutline = new Circle(hole.Position.X * ScaleFactor, hole.Position.Y * ScaleFactor, ScaleFactor, 0.5 * hole.LengthX * ScaleFactor);
                        }

                        if (holeOutline != null)
                        {
                            holeOutline.LineTypeMethod = colorMethodType.byEntity;
                            // The dash is 0.05 on and 0.025 off. The byEntity methods make the
                            // outline use its own pattern and weight rather than the layer's.
                            holeOutline.LineTypePattern = new float[] { 0.05f, -0.025f };
                            holeOutline.LineWeight = 4;
                            holeOutline.LineWeightMethod = colorMethodType.byEntity;
                            if (hole == selectedHole)
                                this.viewportLayout1.Entities.Add(holeOutline, 0, ColorHoleSelected);
                            else
                                this.viewportLayout1.Entities.Add(holeOutline, 0, Color.White);
                        }
                    }
                }

                // Upstands and edge upstands share one selection. The selected entity is boxed to
                // object so that both kinds compare by reference against it.
                object selectedUpstandEntity = viewModel.SelectedUpstand == null ? null : (object)viewModel.SelectedUpstand.Entity;

                //add upstands
                foreach (Upstand upstand in pp.BalconyPlate.Upstands)
                {
                    Mesh upstandMesh = null;
                    if (upstand.Shape == ShapeType.Rect)
                    {
                        // Upstands stand on the top surface: Z runs from 0 up to Height, whereas
                        // holes extend downward.
                        upstandMesh = Mesh.CreateBox(upstand.LengthX * ScaleFactor, upstand.LengthY * ScaleFactor, upstand.Height * ScaleFactor);
                        upstandMesh.Translate((upstand.Position.X - upstand.LengthX / 2) * ScaleFactor, (upstand.Position.Y - upstand.LengthY / 2) * ScaleFactor, 0);
                    }
                    else if (upstand.Shape == ShapeType.Circle)
                    {
                        upstandMesh = Mesh.CreateCylinder(0.5 * upstand.LengthX * ScaleFactor, upstand.Height * ScaleFactor, 100, Mesh.natureType.Solid);
                        upstandMesh.Translate(upstand.Position.X * ScaleFactor, upstand.Position.Y * ScaleFactor, 0);
                    }

                    if (upstandMesh != null)
                    {
                        // The mesh is converted to a Solid before it is added. EntityData is set
                        // on that solid, because the solid is what picking returns.
                        Solid upstandSolid = upstandMesh.ConvertToSolid();
                        upstandSolid.EntityData = upstand;
                        if ((object)upstand == selectedUpstandEntity)
                            this.viewportLayout1.Entities.Add(upstandSolid, 0, ColorSelected);
                        else
                            this.viewportLayout1.Entities.Add(upstandSolid, 0, ColorConcrete);
                    }
                }

                //add edge upstands
                foreach (EdgeUpstand edgeUpstand in pp.BalconyPlate.EdgeUpstands)
                {
                    List<Point> upstandPoints = new List<Point>();
                    // The plate supplies the footprint polygon in millimetres. Each vertex is
                    // scaled and placed at z = 0.
                    foreach (Point2D vertex in pp.BalconyPlate.GetEdgeUpstandPolygon(edgeUpstand))
                    {
                        upstandPoints.Add(new Point(vertex.X * ScaleFactor, vertex.Y * ScaleFactor, 0));
                    }
                    // Repeats the first point to close the loop. Indexing [0] requires the polygon
                    // to have at least one vertex.
                    upstandPoints.Add(upstandPoints[0]);
                    // Counter-clockwise order is enforced here, the same way
                    // CreateBalconyPlateEntity normalises the plate outline before building faces.
                    if (devDept.Geometry.Utility.IsOrientedClockwise(upstandPoints))
                    {
                        upstandPoints.Reverse();
                    }

                    // The closed outline becomes a region, which is extruded upward by Height from
                    // z = 0 into a solid mesh.
                    Mesh upstandMesh = new Region(new LinearPath(upstandPoints)).ExtrudeAsMesh(new Vector(0, 0, edgeUpstand.Height * ScaleFactor), 0.5d, Mesh.natureType.Solid);
                    if (upstandMesh != null)
                    {
                        Solid upstandSolid = upstandMesh.ConvertToSolid();
                        upstandSolid.EntityData = edgeUpstand;
                        if ((object)edgeUpstand == selectedUpstandEntity)
                            this.viewportLayout1.Entities.Add(upstandSolid, 0, ColorSelected);
                        else
                            this.viewportLayout1.Entities.Add(upstandSolid, 0, ColorConcrete);
                    }
                }
            }
            else
            {
                // In finite-element result views the plate is not drawn, and the grid is hidden
                // along with it.
                viewportLayout1.GetGrid().Visible = false;
            }

            //determine plate thickness
            double maxPlateThickness = 0;
            foreach (var node in pp.BalconyPlate.Outline)
            {
                if (node.Thickness > maxPlateThickness) maxPlateThickness = node.Thickness;
            }

            // Large numbered node spheres appear only in BalconyPlateView. The supports and loads
            // views use the smaller spheres from CreateSmallNodeEntity.
            if (viewModel.CurrentView == Viewport3DViewType.BalconyPlateView)
            {
                // The selected node is compared by reference with each outline node. It is null
                // when nothing is selected.
                Node selectedNode = viewModel.SelectedNode == null ? null : viewModel.SelectedNode.Node;

                // Labels count from 1 in outline order, so the first outline node shows 1.
                int no = 1;

                foreach (var node in pp.BalconyPlate.Outline)
                {
                    Entity entity = this.CreateNodeEntity(node.X * ScaleFactor, node.Y * ScaleFactor, 0);
                    entity.EntityData = node;

                    //render with highlight-color if node is selected
                    if (node == selectedNode && viewModel.CurrentView == Viewport3DViewType.BalconyPlateView)
                    {
                        this.viewportLayout1.Entities.Add(entity, 0, ColorSelected);
                    }
                    else
                    {
                        this.viewportLayout1.Entities.Add(entity, 0, ColorVertex);
                    }
                    // The number is placed 0.05 above the node and bottom-centred, so it sits
                    // above the 0.025-radius sphere.
                    TextOnly num = new TextOnly(node.X * ScaleFactor, node.Y * ScaleFactor, 0.05, no.ToString(),
                        new System.Drawing.Font("Tahoma", 9, System.Drawing.FontStyle.Bold), System.Drawing.Color.Black, System.Drawing.ContentAlignment.BottomCenter);
                    this.viewportLayout1.Labels.Add(num);
                    no++;
                }
            }

            //add supports
            if (viewModel.CurrentView == Viewport3DViewType.SupportsView ||
                viewModel.CurrentView == Viewport3DViewType.SummaryView)
            {
                //draw joints
                foreach (Node node in pp.BalconyPlate.Outline)
                {
                    // The small spheres carry their Node as EntityData, so a Select click on one
                    // still sets SelectedNode in this view.
                    Entity entity = this.CreateSmallNodeEntity(node.X * ScaleFactor, node.Y * ScaleFactor, 0);
                    entity.EntityData = node;
                    this.viewportLayout1.Entities.Add(entity, 0, ColorVertex);
                }
                // Dispatches on runtime type. Only PointSupport and LineSupport are drawn; a
                // support of any other type is skipped.
                foreach (Support support in pp.Supports)
                {
                    if (support is PointSupport)
                    {
                        PointSupport pointSupport = (PointSupport)support;

                        // A support counts as selected only if SelectedConnectionAndSupportItem is
                        // a PointSupportViewModel wrapping this same object. Any other item type
                        // leaves isSelected false.
                        Boolean isSelected = false;
                        PointSupportViewModel selectedPointSupport = viewModel.SelectedConnectionAndSupportItem as PointSupportViewModel;
                        if (selectedPointSupport != null)
                        {
                            isSelected = pointSupport == selectedPointSupport.PointSupport;
                        }

                        var entity = this.CreatePointSupportEntity(new Point(
                            pointSupport.Position.X * ScaleFactor,
                            pointSupport.Position.Y * ScaleFactor,
                            0),
                            maxPlateThickness * ScaleFactor + 0.25,
                            isSelected);

                        // Every part of the support symbol carries the support, so clicking any of
                        // its parts selects it.
                        entity.ToList().ForEach(ent => ent.EntityData = pointSupport);
                        if (isSelected && viewModel.CurrentView == Viewport3DViewType.SupportsView)
                            this.viewportLayout1.Entities.AddRange(entity, 0, ColorSelected);
                        else
                            this.viewportLayout1.Entities.AddRange(entity, 0, ColorPointSupport);
                    }
                    else if (support is LineSupport)
                    {
                        LineSupport lineSupport = (LineSupport)support;

                        Boolean isSelected = false;
                        LineSupportViewModel selectedLineSupport = viewModel.SelectedConnectionAndSupportItem as LineSupportViewModel;
                        if (selectedLineSupport != null)
                        {
                            isSelected = lineSupport == selectedLineSupport.LineSupport;
                        }

                        // The end points of a line support are placed at z = 0 and get the same
                        // depth as point supports.
                        var entity = this.CreateLineSupportEntity(new Point(
                            lineSupport.StartPosition.X * ScaleFactor,
                            lineSupport.StartPosition.Y * ScaleFactor,
                            0),
                            new Point(
                            lineSupport.EndPosition.X * ScaleFactor,
                            lineSupport.EndPosition.Y * ScaleFactor,
                            0),
                            maxPlateThickness * ScaleFactor + 0.25, isSelected);

                        entity.ToList().ForEach(ent => ent.EntityData = lineSupport);
                        if (isSelected && viewModel.CurrentView == Viewport3DViewType.SupportsView)
                            this.viewportLayout1.Entities.AddRange(entity, 0, ColorSelected);
                        else
                            this.viewportLayout1.Entities.AddRange(entity, 0, ColorLineSupport1);

                    }
                }

                //add egcobox connections

                foreach (var connection in pp.EgcoboxConnections)
                {
                    // Outward normal of the connection's edge. The connection boxes are placed on
                    // this side of the edge, outside the plate.
                    torronia.Toolkit.Geometry.Vector2d normalVector = pp.BalconyPlate.Outline.GetOutsideNormal(connection.Edge);

                    Boolean isSelected = false;
                    EgcoboxConnectionViewModel selectedConnectionViewModel = viewModel.SelectedConnectionAndSupportItem as EgcoboxConnectionViewModel;
                    if (selectedConnectionViewModel != null)
                    {
                        isSelected = connection == selectedConnectionViewModel.EgcoboxConnection;
                    }

                    // Unit direction along the edge. A section's From and To are millimetre
                    // distances from the edge start along this direction.
                    var edgeNormalizedVector = torronia.Toolkit.Geometry.Vector2d.Normalize(
                        new torronia.Toolkit.Geometry.Vector2d(
                            connection.Edge.EndPoint.X - connection.Edge.StartPoint.X,
                            connection.Edge.EndPoint.Y - connection.Edge.StartPoint.Y));
                    foreach (var section in connection.Sections)
                    {
                        // Edge start (0,0) with direction (1,0) and a section from 500 to 1500
                        // gives p1 = (0.5,0,0) and p2 = (1.5,0,0).
                        Point p1 = new Point(
                            (connection.Edge.StartPoint.X + section.From * edgeNormalizedVector.X) * ScaleFactor,
                            (connection.Edge.StartPoint.Y + section.From * edgeNormalizedVector.Y) * ScaleFactor,
                            0);

                        Point p2 = new Point(
                            (connection.Edge.StartPoint.X + section.To * edgeNormalizedVector.X) * ScaleFactor,
                            (connection.Edge.StartPoint.Y + section.To * edgeNormalizedVector.Y) * ScaleFactor,
                            0);

                        // The outward normal as a 3D vector. CreateEgcoboxConnectionEntity
                        // normalises it before use.
                        Vector v = new Vector(normalVector.X, normalVector.Y, 0);

                        var h = connection.ConnectionHeight * ScaleFactor;
                        // The box width comes from the connection's insulation thickness through
                        // JointWidthToValue (mm before scaling), and the depth comes from
                        // ConnectionHeight.
                        var w_outer = EgcoboxElement.JointWidthToValue(connection.InsulationThickness) * ScaleFactor;
                        var entity = this.CreateEgcoboxConnectionEntity(p1, p2, v, h, w_outer, isSelected);

                        // One set of entities per section, all tagged with the connection, so
                        // clicking any section selects the whole connection.
                        entity.ToList().ForEach(ent => ent.EntityData = connection);
                        if (isSelected && viewModel.CurrentView == Viewport3DViewType.SupportsView)
                            this.viewportLayout1.Entities.AddRange(entity, 0, ColorSelected);
                        else
                            this.viewportLayout1.Entities.AddRange(entity, 0, ColorEgcobox);
                    }
                }

            }

            //add loads
            if (viewModel.CurrentView == Viewport3DViewType.LoadsView ||
                viewModel.CurrentView == Viewport3DViewType.SummaryView)
            {

                //draw joints
                foreach (Node node in pp.BalconyPlate.Outline)
                {
                    Entity entity = this.CreateSmallNodeEntity(node.X * ScaleFactor, node.Y * ScaleFactor, 0);
                    entity.EntityData = node;
                    this.viewportLayout1.Entities.Add(entity, 0, ColorVertex);
                }

                // Dispatches on runtime type: point, line and area loads and handrails. A load of
                // any other type is not drawn.
                foreach (Load load in pp.Loads)
                {
                    if (load is PointLoad)
                    {
                        PointLoad pointLoad = (PointLoad)load;

                        Boolean isSelected = false;
                        PointLoadViewModel selectedPointLoad = viewModel.SelectedLoad as PointLoadViewModel;
                        if (selectedPointLoad != null)
                        {
                            isSelected = pointLoad == selectedPointLoad.PointLoad;
                        }

                        Entity entity = this.CreatePointLoadEntity(
                           new Point(
                           pointLoad.Position.X * ScaleFactor,
                           pointLoad.Position.Y * ScaleFactor,
                           0),
                           isSelected);
                        // A point load is a single arrow mesh, so EntityData is set on it directly
                        // rather than through a list.
                        entity.EntityData = pointLoad;
                        if (isSelected && viewModel.CurrentView == Viewport3DViewType.LoadsView)
                            this.viewportLayout1.Entities.Add(entity, 0, ColorSelected);
                        else
                            this.viewportLayout1.Entities.Add(entity, 0, ColorPointLoad);
                    }
                    else if (load is LineLoad)
                    {
                        LineLoad lineLoad = (LineLoad)load;

                        Boolean isSelected = false;
                        LineLoadViewModel selectedLineLoad = viewModel.SelectedLoad as LineLoadViewModel;
                        if (selectedLineLoad != null)
                        {
                            isSelected = lineLoad == selectedLineLoad.LineLoad;
                        }

                        var entity = this.CreateLineLoadEntity(new Point(
                            lineLoad.StartPosition.X * ScaleFactor,
                            lineLoad.StartPosition.Y * ScaleFactor,
                            0),
                            new Point(
                            lineLoad.EndPosition.X * ScaleFactor,
                            lineLoad.EndPosition.Y * ScaleFactor,
                            0),
                            isSelected);

                        // The band and all eleven arrows carry the line load, so clicking any of
                        // them selects it.
                        entity.ToList().ForEach(ent => ent.EntityData = lineLoad);

                        if (isSelected && viewModel.CurrentView == Viewport3DViewType.LoadsView)
                            this.viewportLayout1.Entities.AddRange(entity, 0, ColorSelected);
                        else
                            this.viewportLayout1.Entities.AddRange(entity, 0, ColorLineLoad);

                    }
                    else if (load is AreaLoad)
                    {
                        AreaLoad areaLoad = (AreaLoad)load;

                        Boolean isSelected = false;
                        AreaLoadViewModel selectedAreaLoad = viewModel.SelectedLoad as AreaLoadViewModel;
                        if (selectedAreaLoad != null)
                        {
                            isSelected = areaLoad == selectedAreaLoad.AreaLoad;
                        }

                        // Position is the centre of the area. CreateAreaLoadEntity builds the
                        // rectangle around that centre.
                        var entity = this.CreateAreaLoadEntity(new Point(
                            areaLoad.Position.X * ScaleFactor,
                            areaLoad.Position.Y * ScaleFactor,
                            0),
                            areaLoad.LengthX * ScaleFactor,
                            areaLoad.LengthY * ScaleFactor,
                            isSelected);

                            entity.ToList().ForEach(ent => ent.EntityData = areaLoad);
                        if (isSelected && viewModel.CurrentView == Viewport3DViewType.LoadsView)
                            this.viewportLayout1.Entities.AddRange(entity, 0, ColorSelected);
                        else
                            this.viewportLayout1.Entities.AddRange(entity, 0, ColorAreaLoad);

                    }
                    else if (load is Handrail)
                    {
                        Handrail handrail = (Handrail)load;

                        Boolean isSelected = false;
                        HandrailViewModel selectedHandrail = viewModel.SelectedLoad as HandrailViewModel;
                        if (selectedHandrail != null)
                        {
                            isSelected = handrail == selectedHandrail.Handrail;
                        }
                        // Handrail sections are laid out along the edge in the same way as
                        // connection sections: From and To are millimetre offsets along the unit
                        // edge direction.
                        var edgeNormalizedVector = torronia.Toolkit.Geometry.Vector2d.Normalize(
                          new torronia.Toolkit.Geometry.Vector2d(
                              handrail.Edge.EndPoint.X - handrail.Edge.StartPoint.X,
                              handrail.Edge.EndPoint.Y - handrail.Edge.StartPoint.Y));
                        foreach (var section in handrail.Sections)
                        {
                            // First set for the section: the rail itself, from the section start
                            // to its end, with its top at RailHeight above z = 0.
                            var entity = this.CreateHandrailEntity(new Point(
                              (handrail.Edge.StartPoint.X + section.From * edgeNormalizedVector.X) * ScaleFactor,
                              (handrail.Edge.StartPoint.Y + section.From * edgeNormalizedVector.Y) * ScaleFactor,
                              0),
                              new Point(
                                (handrail.Edge.StartPoint.X + section.To * edgeNormalizedVector.X) * ScaleFactor,
                                (handrail.Edge.StartPoint.Y + section.To * edgeNormalizedVector.Y) * ScaleFactor,
                                0),
                              handrail.RailHeight * ScaleFactor,
                              isSelected);

                            entity.ToList().ForEach(ent => ent.EntityData = handrail);

                            if (isSelected && viewModel.CurrentView == Viewport3DViewType.LoadsView)
                                this.viewportLayout1.Entities.AddRange(entity, 0, ColorSelected);
                            else
                                this.viewportLayout1.Entities.AddRange(entity, 0, ColorHandrail);

                            // Second set for the same section: the load arrows, which reuse the
                            // same end points and rail height.
                            entity = this.CreateHandrailLoadEntity(new Point(
                              (handrail.Edge.StartPoint.X + section.From * edgeNormalizedVector.X) * ScaleFactor,
                              (handrail.Edge.StartPoint.Y + section.From * edgeNormalizedVector.Y) * ScaleFactor,
                              0),
                              new Point(
                                (handrail.Edge.StartPoint.X + section.To * edgeNormalizedVector.X) * ScaleFactor,
                                (handrail.Edge.StartPoint.Y + section.To * edgeNormalizedVector.Y) * ScaleFactor,
                                0),
                              handrail.RailHeight * ScaleFactor,
                              isSelected);

                            entity.ToList().ForEach(ent => ent.EntityData = handrail);

                            if (isSelected)
                                this.viewportLayout1.Entities.AddRange(entity, 0, ColorSelected);
                            else
                                this.viewportLayout1.Entities.AddRange(entity, 0, ColorHandrailLoad);
                        }

                    }
                }
            }

            //add results
            if (viewModel.CurrentView == Viewport3DViewType.ResultSectionsView &&
                viewModel.SelectedResultView.Item == Viewport3DResultViewType.OverallDefinedSectionsView)
            {
                // When results exist, coloured result boxes and gap dimensions replace the plain
                // connections. Otherwise the connections are drawn as in SupportsView, without
                // highlighting.
                if (viewModel.SectionResults != null && viewModel.SectionResults.Count > 0)
                {

                    foreach (var connection in pp.EgcoboxConnections)
                    {
                        // The normal and direction are recomputed for each connection, for the gap
                        // dimensions only.
                        torronia.Toolkit.Geometry.Vector2d normalVector = pp.BalconyPlate.Outline.GetOutsideNormal(connection.Edge);

                        var edgeNormalizedVector = torronia.Toolkit.Geometry.Vector2d.Normalize(
                            new torronia.Toolkit.Geometry.Vector2d(
                                connection.Edge.EndPoint.X - connection.Edge.StartPoint.X,
                                connection.Edge.EndPoint.Y - connection.Edge.StartPoint.Y));

                        // Only connections of type ConnectionSections receive dimensions for the
                        // gaps between their sections.
                        if (connection.ConnectionType == ConnectionType.ConnectionSections)
                        {
                            // The points run start, From1, To1, From2, To2, …, end. Pairing them
                            // two by two gives the uncovered stretches: (start, From1), (To1,
                            // From2), …, (last To, end).
                            var points = new List<Point>();

                            points.Add(new Point(connection.Edge.StartPoint.X * ScaleFactor, connection.Edge.StartPoint.Y * ScaleFactor, 0));
                            foreach (var edc in connection.Sections)
                            {
                                points.Add(new Point((connection.Edge.StartPoint.X + edc.From * edgeNormalizedVector.X) * ScaleFactor, (connection.Edge.StartPoint.Y + edc.From * edgeNormalizedVector.Y) * ScaleFactor, 0));
                                points.Add(new Point((connection.Edge.StartPoint.X + edc.To * edgeNormalizedVector.X) * ScaleFactor, (connection.Edge.StartPoint.Y + edc.To * edgeNormalizedVector.Y) * ScaleFactor, 0));
                            }
                            points.Add(new Point(connection.Edge.EndPoint.X * ScaleFactor, connection.Edge.EndPoint.Y * ScaleFactor, 0));

                            // The loop steps by two over an even count: the two edge ends plus two
                            // points per section.
                            for (int i = 0; i < points.Count; i += 2)
                            {
                                var p1 = points[i];
                                var p2 = points[i + 1];
                                // Gaps of 1 mm or less get no dimension. The offset is 600 mm for
                                // gaps under 750 mm and 800 otherwise, so a 400 mm gap is
                                // dimensioned 600 mm from the edge.
                                if (p1.DistanceTo(p2) > ScaleFactor)
                                    this.viewportLayout1.Entities.Add(this.CreateLinearDimEntity(p1, p2, edgeNormalizedVector, normalVector, p1.DistanceTo(p2) / ScaleFactor < 750.0 ? 600.0 : 800.0));
                            }
                        }
                    }

                    //Highlight secion if selected
                    foreach (EgcoboxSectionResultViewModel resultVm in viewModel.SectionResults)
                    {
                        // Colour precedence: a selected section first, then no status (null) in
                        // sky blue, a passing check in lime green, and a failing check in red.
                        System.Drawing.Color color;
                        if (viewModel.SelectedSectionResult == resultVm) color = ColorSelected;
                        else if (resultVm.StatusOK == null) color = Color.SkyBlue;
                        else if (resultVm.StatusOK == true) color = Color.LimeGreen;
                        else color = Color.Red;

                        // Dispatches on the result type: straight, corner and loggia results. For
                        // any other type only the colour is computed and nothing is drawn.
                        if (resultVm is StraightSectionResultViewModel)
                        {
                            StraightSectionResultViewModel straightResult = (StraightSectionResultViewModel)resultVm;
                            var conn = straightResult.EgcoboxConnection;

                            // Result end points are in millimetres. The box is placed on the
                            // outward side of the connection's edge.
                            torronia.Toolkit.Geometry.Vector2d normalVector = pp.BalconyPlate.Outline.GetOutsideNormal(conn.Edge);
                            Point p1 = new Point(
                              straightResult.StartPoint.X * ScaleFactor,
                              straightResult.StartPoint.Y * ScaleFactor,
                              0);
                            Point p2 = new Point(
                              straightResult.EndPoint.X * ScaleFactor,
                              straightResult.EndPoint.Y * ScaleFactor,
                              0);
                            Vector edgeNormalVector = new Vector(normalVector.X, normalVector.Y, 0);
                            edgeNormalVector.Normalize();

                            var h = conn.ConnectionHeight * ScaleFactor;
                            var w_outer = EgcoboxElement.JointWidthToValue(conn.InsulationThickness) * ScaleFactor;
                            // The colour is set on the entity by CreateEgcoboxEntity and is also
                            // passed again to AddRange below.
                            var entity = this.CreateEgcoboxEntity(p1, p2, edgeNormalVector, h, w_outer, color);

                            // Result boxes carry the result view model itself, which MouseDown
                            // matches directly against SectionResults.
                            entity.ToList().ForEach(ent => ent.EntityData = resultVm);
                            this.viewportLayout1.Entities.AddRange(entity, 0, color);


                            var edVector = new Vector(p1, p2);
                            // The label sits at the middle of the section, shifted half the joint
                            // width outward so it lies over the box, and 0.025 above the plate.
                            var sectionLabel = new TextOnly(new Point(p1.X + 0.5 * edVector.X + 0.5 * w_outer * edgeNormalVector.X,
                              p1.Y + 0.5 * edVector.Y + 0.5 * w_outer * edgeNormalVector.Y, 0.025),
                              resultVm.SectionDisplayName, new Font("Tahoma", 9, System.Drawing.FontStyle.Bold), Color.Black,
                              ContentAlignment.BottomCenter);
                            this.viewportLayout1.Labels.Add(sectionLabel);

                            // This overload picks its own offset: 200 mm for sections under 750 mm
                            // and 400 otherwise, nearer the edge than the gap dimensions.
                            this.viewportLayout1.Entities.Add(this.CreateLinearDimEntity(p1, p2, conn.Edge.EdgeVector, normalVector));
                        }
                        else if (resultVm is CornerSectionResultViewModel)
                        {
                            CornerSectionResultViewModel cornerResult = (CornerSectionResultViewModel)resultVm;
                            var conn1 = cornerResult.FirstConnection;
                            var conn2 = cornerResult.SecondConnection;

                            torronia.Toolkit.Geometry.Vector2d outsidevector1 = pp.BalconyPlate.Outline.GetOutsideNormal(conn1.Edge);
                            torronia.Toolkit.Geometry.Vector2d outsidevector2 = pp.BalconyPlate.Outline.GetOutsideNormal(conn2.Edge);
                            // The depth and width of the corner box come from the second
                            // connection only.
                            var h = conn2.ConnectionHeight * ScaleFactor;
                            var w_outer = EgcoboxElement.JointWidthToValue(conn2.InsulationThickness) * ScaleFactor;

                            Vector edgeNormalVector1 = new Vector(
                              outsidevector1.X,
                              outsidevector1.Y, 0);
                            Vector edgeNormalVector2 = new Vector(
                              outsidevector2.X,
                              outsidevector2.Y, 0);

                            // The corner result's start, end and corner points are scaled from
                            // millimetres. The corner lies between the two legs.
                            Point startPoint = new Point(cornerResult.StartPoint.X * ScaleFactor, cornerResult.StartPoint.Y * ScaleFactor, 0);
                            Point endPoint = new Point(cornerResult.EndPoint.X * ScaleFactor, cornerResult.EndPoint.Y * ScaleFactor, 0);
                            Point cornerPoint = new Point(cornerResult.CornerPoint.X * ScaleFactor, cornerResult.CornerPoint.Y * ScaleFactor, 0);


                            // Builds one L-shaped box that covers both legs around the corner (see
                            // CreateCornerEgcoboxEntity).
                            var entity = this.CreateCornerEgcoboxEntity(startPoint, endPoint, cornerPoint, edgeNormalVector1, edgeNormalVector2,
                              h, w_outer, color);

                            entity.ToList().ForEach(ent => ent.EntityData = resultVm);
                            this.viewportLayout1.Entities.AddRange(entity, 0, color);

                            // The label is offset from the corner by half the joint width along
                            // both outward normals, placing it diagonally over the corner box.
                            var sectionLabel = new TextOnly(new Point(cornerPoint.X + 0.5 * w_outer * edgeNormalVector1.X + 0.5 * w_outer * edgeNormalVector2.X,
                              cornerPoint.Y + 0.5 * w_outer * edgeNormalVector1.Y + 0.5 * w_outer * edgeNormalVector2.Y, 0.025),
                              resultVm.SectionDisplayName, new Font("Tahoma", 9, System.Drawing.FontStyle.Bold), Color.Black,
                              ContentAlignment.BottomCenter);
                            this.viewportLayout1.Labels.Add(sectionLabel);

                            // The normals are negated so that these dimensions land on the plate
                            // side of each leg rather than over the box.
                            this.viewportLayout1.Entities.Add(this.CreateLinearDimEntity(startPoint, cornerPoint,
                              cornerResult.FirstConnection.Edge.EdgeVector, -1 * outsidevector1));
                            this.viewportLayout1.Entities.Add(this.CreateLinearDimEntity(cornerPoint, endPoint,
                              cornerResult.SecondConnection.Edge.EdgeVector, -1 * outsidevector2));

                        }
                        else if (resultVm is LoggiaSectionResultViewModel)
                        {
                            // Drawn exactly like a straight section, but the connection is taken
                            // from Connection.
                            LoggiaSectionResultViewModel loggiaResult = (LoggiaSectionResultViewModel)resultVm;
                            var conn = loggiaResult.Connection;

                            torronia.Toolkit.Geometry.Vector2d normalVector = pp.BalconyPlate.Outline.GetOutsideNormal(conn.Edge);
                            Point p1 = new Point(
                              loggiaResult.StartPoint.X * ScaleFactor,
                              loggiaResult.StartPoint.Y * ScaleFactor,
                              0);
                            Point p2 = new Point(
                              loggiaResult.EndPoint.X * ScaleFactor,
                              loggiaResult.EndPoint.Y * ScaleFactor,
                              0);
                            Vector edgeNormalVector = new Vector(normalVector.X, normalVector.Y, 0);
                            edgeNormalVector.Normalize();

                            var h = conn.ConnectionHeight * ScaleFactor;
                            var w_outer = EgcoboxElement.JointWidthToValue(conn.InsulationThickness) * ScaleFactor;
                            var entity = this.CreateEgcoboxEntity(p1, p2, edgeNormalVector, h, w_outer, color);

                            entity.ToList().ForEach(ent => ent.EntityData = resultVm);
                            this.viewportLayout1.Entities.AddRange(entity, 0, color);


                            var edVector = new Vector(p1, p2);
                            var sectionLabel = new TextOnly(new Point(p1.X + 0.5 * edVector.X + 0.5 * w_outer * edgeNormalVector.X,
                              p1.Y + 0.5 * edVector.Y + 0.5 * w_outer * edgeNormalVector.Y, 0.025),
                              resultVm.SectionDisplayName, new Font("Tahoma", 9, System.Drawing.FontStyle.Bold), Color.Black,
                              ContentAlignment.BottomCenter);
                            this.viewportLayout1.Labels.Add(sectionLabel);

                            this.viewportLayout1.Entities.Add(this.CreateLinearDimEntity(p1, p2, conn.Edge.EdgeVector, normalVector));
                        }
                    }
                }
                else
                {
                    // With no results to show, one plain connection box is drawn per section and
                    // is never highlighted.
                    foreach (var connection in pp.EgcoboxConnections)
                    {
                        torronia.Toolkit.Geometry.Vector2d normalVector = pp.BalconyPlate.Outline.GetOutsideNormal(connection.Edge);

                        var edgeNormalizedVector = torronia.Toolkit.Geometry.Vector2d.Normalize(
                            new torronia.Toolkit.Geometry.Vector2d(
                                connection.Edge.EndPoint.X - connection.Edge.StartPoint.X,
                                connection.Edge.EndPoint.Y - connection.Edge.StartPoint.Y));

                        foreach (var section in connection.Sections)
                        {
                            Point p1 = new Point(
                                (connection.Edge.StartPoint.X + section.From * edgeNormalizedVector.X) * ScaleFactor,
                                (connection.Edge.StartPoint.Y + section.From * edgeNormalizedVector.Y) * ScaleFactor,
                                0);

                            Point p2 = new Point(
                                (connection.Edge.StartPoint.X + section.To * edgeNormalizedVector.X) * ScaleFactor,
                                (connection.Edge.StartPoint.Y + section.To * edgeNormalizedVector.Y) * ScaleFactor,
                                0);

                            Vector v = new Vector(normalVector.X, normalVector.Y, 0);

                            var h = connection.ConnectionHeight * ScaleFactor;
                            var w_outer = EgcoboxElement.JointWidthToValue(connection.InsulationThickness) * ScaleFactor;
                            var entity = this.CreateEgcoboxConnectionEntity(p1, p2, v, h, w_outer, false);

                            entity.ToList().ForEach(ent => ent.EntityData = connection);
                            this.viewportLayout1.Entities.AddRange(entity, 0, ColorEgcobox);
                        }
                    }
                }
            }

            //add finite elements
            if (viewModel.CurrentView == Viewport3DViewType.ResultSectionsView &&
                viewModel.SelectedResultView.Item != Viewport3DResultViewType.OverallDefinedSectionsView &&
                viewModel.FiniteElements != null)
            {
                foreach (FiniteElementViewModel element in viewModel.FiniteElements)
                {
                    // One extra slot closes the outline by repeating the first node, so a
                    // four-node element gives five points.
                    Point[] points = new Point[element.NodeCount + 1];
                    int count = 0;
                    foreach (FiniteElementNodeViewModel node in element.Nodes)
                    {
                        // Node coordinates are converted from millimetres to scene units at z = 0.
                        points[count++] = new Point(node.XValue * ScaleFactor, node.YValue * ScaleFactor, 0);
                    }
                    points[points.Length - 1] = points[0];

                    LinearPath path = new LinearPath(points);
                    this.viewportLayout1.Entities.Add(path, 0, System.Drawing.Color.DimGray);

                    // The deformed copy of each element keeps the same XY but uses Z = deflection
                    // × DeflectionScaleFactor. It is drawn in red over the grey outline.
                    if (viewModel.SelectedResultView.Item == Viewport3DResultViewType.OverallDeflectionsView && viewModel.SelectedLoadCombinationResult != null)
                    {
                        points = new Point[element.NodeCount + 1];
                        count = 0;
                        foreach (FiniteElementNodeViewModel node in element.Nodes)
                        {
                            double deflection = 0;
                            // Nodes with no deflection entry keep a deflection of 0 and stay in
                            // the plate plane.
                            if (viewModel.SelectedLoadCombinationResult.GetDeflection(node.Node) != null)
                            {
                                deflection = viewModel.SelectedLoadCombinationResult.GetDeflection(node.Node).DeflectionValue;
                            }
                            points[count++] = new Point(node.XValue * ScaleFactor, node.YValue * ScaleFactor, deflection * DeflectionScaleFactor);
                        }
                        points[points.Length - 1] = points[0];
                        {
                            path = new LinearPath(points);
                            this.viewportLayout1.Entities.Add(path, 0, System.Drawing.Color.Red);
                        }

                    }
                }

                //Add overall max deflections
                if (viewModel.SelectedResultView.Item == Viewport3DResultViewType.OverallDeflectionsView && viewModel.SelectedLoadCombinationResult != null)
                {

                    // Labels for the extreme deflections sit 10 mm below the negative point and 10
                    // mm above the positive point.
                    if (viewModel.SelectedLoadCombinationResult.MaxNegDeflection != null)
                    {
                        DeflectionPointViewModel deflection = viewModel.SelectedLoadCombinationResult.MaxNegDeflection;
                        TextOnly deflectionsLabel = new TextOnly(deflection.XValue * ScaleFactor, deflection.YValue * ScaleFactor, deflection.DeflectionValue * DeflectionScaleFactor - 0.010,
                            deflection.Deflection,
                            new Font("Tahoma", 9, System.Drawing.FontStyle.Bold),
                            Color.Black, ContentAlignment.BottomCenter);
                        this.viewportLayout1.Labels.Add(deflectionsLabel);
                    }

                    if (viewModel.SelectedLoadCombinationResult.MaxPosDeflection != null)
                    {
                        DeflectionPointViewModel deflection = viewModel.SelectedLoadCombinationResult.MaxPosDeflection;
                        TextOnly deflectionsLabel = new TextOnly(deflection.XValue * ScaleFactor, deflection.YValue * ScaleFactor, deflection.DeflectionValue * DeflectionScaleFactor + 0.010,
                            deflection.Deflection,
                            new Font("Tahoma", 9, System.Drawing.FontStyle.Bold),
                            Color.Black, ContentAlignment.BottomCenter);
                        this.viewportLayout1.Labels.Add(deflectionsLabel);
                    }


                }

                //Add Reactions
                if (viewModel.SelectedResultView.Item == Viewport3DResultViewType.CornerReactionsView && viewModel.SelectedLoadCombinationResult != null)
                {
                    // Largest absolute moment over reactions that belong to at least one section,
                    // or 0 when there are none. Scaling by 0.5/max draws that reaction 0.5 high; a
                    // maximum of 20 gives a factor of 0.025. When the maximum is 0 the factor is
                    // 1.
                    var maxValueForSupportedNodes = viewModel.SelectedLoadCombinationResult.Reactions
                        .Where(r => r.SectionIds.Count > 0)
                        .Select(r => Math.Abs(r.MomentValue))
                        .DefaultIfEmpty(0).Max();
                    var cornerNodesScaleMax = maxValueForSupportedNodes == 0 ? 1 : (0.5 / maxValueForSupportedNodes);

                    // Remembers the previous reaction so that consecutive reactions sharing a
                    // group id are joined at their tops, forming a diagram. Only neighbours in the
                    // Reactions order are ever joined.
                    ReactionPointViewModel lastReaction = null;
                    foreach (ReactionPointViewModel reaction in viewModel.SelectedLoadCombinationResult.Reactions)
                    {
                        // A vertical stick from the plate up to the scaled moment. It is red for
                        // zero or positive values and blue for negative ones.
                        Line moment = new Line(
                            new Point(reaction.XValue * ScaleFactor, reaction.YValue * ScaleFactor, 0),
                            new Point(reaction.XValue * ScaleFactor, reaction.YValue * ScaleFactor, reaction.MomentValue * cornerNodesScaleMax));
                        if (reaction.MomentValue >= 0.0)
                        {
                            this.viewportLayout1.Entities.Add(moment, 0, System.Drawing.Color.Red);
                        }
                        else
                        {
                            this.viewportLayout1.Entities.Add(moment, 0, System.Drawing.Color.Blue);
                        }

                        // The join is drawn only when the two GroupIds sets overlap. Its colour
                        // follows the sign of the current reaction.
                        if (lastReaction != null && lastReaction.GroupIds.Overlaps(reaction.GroupIds))
                        {

                            moment = new Line(
                                new Point(lastReaction.XValue * ScaleFactor, lastReaction.YValue * ScaleFactor, lastReaction.MomentValue * cornerNodesScaleMax),
                                new Point(reaction.XValue * ScaleFactor, reaction.YValue * ScaleFactor, reaction.MomentValue * cornerNodesScaleMax));
                            if (reaction.MomentValue >= 0.0)
                            {
                                this.viewportLayout1.Entities.Add(moment, 0, System.Drawing.Color.Red);
                            }
                            else
                            {
                                this.viewportLayout1.Entities.Add(moment, 0, System.Drawing.Color.Blue);
                            }
                        }

                        lastReaction = reaction;
                    }

                    // ShowAllSupportReactions labels every reaction. Otherwise only the extreme
                    // negative and extreme positive moments are labelled.
                    if (viewModel.ShowAllSupportReactions)
                    {
                        foreach (ReactionPointViewModel reaction in viewModel.SelectedLoadCombinationResult.Reactions)
                        {
                            // The label sits 10 mm past the tip of the stick, in the stick's
                            // direction. A zero moment gives Math.Sign 0, so its label stays at
                            // the plate.
                            TextOnly cornerLabel = new TextOnly(reaction.XValue * ScaleFactor, reaction.YValue * ScaleFactor,
                                reaction.MomentValue * cornerNodesScaleMax + Math.Sign(reaction.MomentValue) * 0.010,
                                reaction.Moment,
                                new Font("Tahoma", 9, System.Drawing.FontStyle.Bold),
                                Color.Black, ContentAlignment.BottomCenter);
                            this.viewportLayout1.Labels.Add(cornerLabel);
                        }
                    }
                    else
                    {
                        // Labels for the extremes are offset by 10 mm: below for the negative
                        // moment and above for the positive one.
                        if (viewModel.SelectedLoadCombinationResult.MaxNegMoment != null)
                        {
                            ReactionPointViewModel reaction = viewModel.SelectedLoadCombinationResult.MaxNegMoment;
                            TextOnly cornerLabel = new TextOnly(reaction.XValue * ScaleFactor, reaction.YValue * ScaleFactor,
                                reaction.MomentValue * cornerNodesScaleMax - 0.010,
                                reaction.Moment,
                                new Font("Tahoma", 9, System.Drawing.FontStyle.Bold),
                                Color.Black, ContentAlignment.BottomCenter);
                            this.viewportLayout1.Labels.Add(cornerLabel);
                        }

                        if (viewModel.SelectedLoadCombinationResult.MaxPosMoment != null)
                        {
                            ReactionPointViewModel reaction = viewModel.SelectedLoadCombinationResult.MaxPosMoment;
                            TextOnly cornerLabel = new TextOnly(reaction.XValue * ScaleFactor, reaction.YValue * ScaleFactor,
                                reaction.MomentValue * cornerNodesScaleMax + 0.010,
                                reaction.Moment,
                                new Font("Tahoma", 9, System.Drawing.FontStyle.Bold),
                                Color.Black, ContentAlignment.BottomCenter);
                            this.viewportLayout1.Labels.Add(cornerLabel);
                        }
                    }

                }
                //add shearforces
                if (viewModel.SelectedResultView.Item == Viewport3DResultViewType.SectionShearForcesView && viewModel.SelectedLoadCombinationResult != null)
                {

                    // Separate maxima are taken for reactions with sections and without, each 0
                    // when that group is empty.
                    var maxValueForSupportedNodes = viewModel.SelectedLoadCombinationResult.Reactions
                        .Where(r => r.SectionIds.Count > 0)
                        .Select(r => Math.Abs(r.ShearForceValue))
                        .DefaultIfEmpty(0).Max();
                    var maxValueForUnsupportedNodes = viewModel.SelectedLoadCombinationResult.Reactions
                        .Where(r => r.SectionIds.Count == 0)
                        .Select(r => Math.Abs(r.ShearForceValue))
                        .DefaultIfEmpty(0).Max();
                    // The supported factor draws the largest supported value 0.5 high, or is 1
                    // when all supported values are 0.
                    var supportedNodesScaleMax = maxValueForSupportedNodes == 0 ? 1 : (0.5 / maxValueForSupportedNodes);
                    var unsupportedNodesScaleMax = 1.0;
                    // Unsupported values reach 0.75 at their maximum if it exceeds the supported
                    // maximum, and 0.25 otherwise. With a supported maximum of 10, an unsupported
                    // maximum of 40 gives 0.75/40, while one of 5 gives 0.05 and is drawn 0.25
                    // high. The factor stays 1 if no unsupported value is nonzero.
                    if (maxValueForUnsupportedNodes > 0)
                    {
                        if (maxValueForUnsupportedNodes > maxValueForSupportedNodes)
                        {
                            unsupportedNodesScaleMax = 0.75 / maxValueForUnsupportedNodes;
                        }
                        else
                        {
                            unsupportedNodesScaleMax = 0.25 / maxValueForUnsupportedNodes;
                        }
                    }

                    ReactionPointViewModel lastReaction = null;
                    foreach (ReactionPointViewModel reaction in viewModel.SelectedLoadCombinationResult.Reactions)
                    {
                        // Each reaction's factor is chosen by IsEgcoboxSupportNode. The stick is
                        // dark orange for non-negative values and lime for negative ones.
                        Line moment = new Line(
                            new Point(reaction.XValue * ScaleFactor, reaction.YValue * ScaleFactor, 0),
                            new Point(reaction.XValue * ScaleFactor, reaction.YValue * ScaleFactor, reaction.ShearForceValue * (reaction.IsEgcoboxSupportNode ? supportedNodesScaleMax : unsupportedNodesScaleMax)));
                        if (reaction.ShearForceValue >= 0.0)
                        {
                            this.viewportLayout1.Entities.Add(moment, 0, System.Drawing.Color.DarkOrange);
                        }
                        else
                        {
                            this.viewportLayout1.Entities.Add(moment, 0, System.Drawing.Color.Lime);
                        }

                        // Joins consecutive reactions with overlapping groups, as for moments,
                        // scaling each end by its own node's factor.
                        if (lastReaction != null && lastReaction.GroupIds.Overlaps(reaction.GroupIds))
                        {

                            moment = new Line(
                                new Point(lastReaction.XValue * ScaleFactor, lastReaction.YValue * ScaleFactor,
                                lastReaction.ShearForceValue * (lastReaction.IsEgcoboxSupportNode ? supportedNodesScaleMax : unsupportedNodesScaleMax)),
                                new Point(reaction.XValue * ScaleFactor, reaction.YValue * ScaleFactor,
                                reaction.ShearForceValue * (reaction.IsEgcoboxSupportNode ? supportedNodesScaleMax : unsupportedNodesScaleMax)));
                            if (reaction.ShearForceValue >= 0.0)
                            {
                                this.viewportLayout1.Entities.Add(moment, 0, System.Drawing.Color.DarkOrange);
                            }
                            else
                            {
                                this.viewportLayout1.Entities.Add(moment, 0, System.Drawing.Color.Lime);
                            }
                        }

                        lastReaction = reaction;
                    }

                    if (viewModel.ShowAllSupportReactions)
                    {
                        foreach (ReactionPointViewModel reaction in viewModel.SelectedLoadCombinationResult.Reactions)
                        {
                            // Same label placement as for moments: 10 mm past the tip, using the
                            // scale factor of the node.
                            TextOnly cornerLabel = new TextOnly(reaction.XValue * ScaleFactor, reaction.YValue * ScaleFactor,
                                reaction.ShearForceValue * (reaction.IsEgcoboxSupportNode ? supportedNodesScaleMax : unsupportedNodesScaleMax) + Math.Sign(reaction.ShearForceValue) * 0.010,
                                reaction.ShearForce,
                                new Font("Tahoma", 9, System.Drawing.FontStyle.Bold),
                                Color.Black, ContentAlignment.BottomCenter);
                            this.viewportLayout1.Labels.Add(cornerLabel);
                        }

                    }
                    else
                    {
                        if (viewModel.SelectedLoadCombinationResult.MaxNegShearForce != null)
                        {
                            ReactionPointViewModel reaction = viewModel.SelectedLoadCombinationResult.MaxNegShearForce;
                            TextOnly cornerLabel = new TextOnly(reaction.XValue * ScaleFactor, reaction.YValue * ScaleFactor,
                                reaction.ShearForceValue * (reaction.IsEgcoboxSupportNode ? supportedNodesScaleMax : unsupportedNodesScaleMax) - 0.010,
                                reaction.ShearForce,
                                new Font("Tahoma", 9, System.Drawing.FontStyle.Bold),
                                Color.Black, ContentAlignment.BottomCenter);
                            this.viewportLayout1.Labels.Add(cornerLabel);
                        }

                        if (viewModel.SelectedLoadCombinationResult.MaxPosShearForce != null)
                        {
                            ReactionPointViewModel reaction = viewModel.SelectedLoadCombinationResult.MaxPosShearForce;
                            TextOnly cornerLabel = new TextOnly(reaction.XValue * ScaleFactor, reaction.YValue * ScaleFactor,
                                reaction.ShearForceValue * (reaction.IsEgcoboxSupportNode ? supportedNodesScaleMax : unsupportedNodesScaleMax) + 0.010,
                                reaction.ShearForce,
                                new Font("Tahoma", 9, System.Drawing.FontStyle.Bold),
                                Color.Black, ContentAlignment.BottomCenter);
                            this.viewportLayout1.Labels.Add(cornerLabel);
                        }
                    }
                }
            }


            // Requests a redraw once every layer has been rebuilt.
            viewportLayout1.Invalidate();

        }

        /// <summary>
        /// Picks the offset of the dimension line from the segment length in millimetres: 200 below
        /// 750 and 400 otherwise. A segment of 0.6 scene units (600 mm) gets 200.
        /// </summary>
        private Entity CreateLinearDimEntity(Point firstPoint, Point secondPoint, torronia.Toolkit.Geometry.Vector2d edgeVector, torronia.Toolkit.Geometry.Vector2d edgeNormalVector)
        {

            var length = firstPoint.DistanceTo(secondPoint) / ScaleFactor;
            var dimLineDist = length < 750.0 ? 200.0 : 400.0;
            return CreateLinearDimEntity(firstPoint, secondPoint, edgeVector, edgeNormalVector, dimLineDist);
        }
        /// <summary>
        /// Builds an aligned linear dimension. The XY plane is rotated about Z by the edge angle,
        /// so the dimension measures along the edge, and both points and the label point lie 1 mm
        /// above the plate. The label point is the midpoint moved dimLineDist millimetres along
        /// edgeNormalVector, so 400 gives 0.4 scene units.
        /// </summary>
        private Entity CreateLinearDimEntity(Point firstPoint, Point secondPoint, torronia.Toolkit.Geometry.Vector2d edgeVector, torronia.Toolkit.Geometry.Vector2d edgeNormalVector, double dimLineDist)
        {

            var length = firstPoint.DistanceTo(secondPoint) / ScaleFactor;

            Plane dimPlane = Plane.XY;
            Transformation transform = new Transformation();
            var angle = Math.Atan2(edgeVector.Y, edgeVector.X);
            transform.Rotation(angle, Vector.AxisZ, Point.Origin);
            dimPlane.TransformBy(transform);
            Point firstDim = new Point(firstPoint.X, firstPoint.Y, 1 * ScaleFactor);
            Point secondDim = new Point(secondPoint.X, secondPoint.Y, 1 * ScaleFactor);
            var labelPoint = new Point(firstPoint.X + 0.5 * (secondPoint.X - firstPoint.X), firstPoint.Y + 0.5 * (secondPoint.Y - firstPoint.Y), 1 * ScaleFactor);

            labelPoint.X += edgeNormalVector.X * dimLineDist * ScaleFactor;
            labelPoint.Y += edgeNormalVector.Y * dimLineDist * ScaleFactor;
            // 0.120 is passed as the dimension's text height in scene units.
            LinearDim linearDim = new LinearDim(dimPlane, firstDim, secondDim, labelPoint, 0.120);
            // The displayed text is the length in millimetres, formatted by the view model's
            // ConvertLength rather than the dimension's own measurement.
            linearDim.TextOverride = viewModel.ConvertLength(length);
            linearDim.Color = Color.Blue;
            linearDim.ColorMethod = colorMethodType.byEntity;

            return linearDim;
        }

        private Entity CreateNodeEntity(Point point)
        {
            return CreateNodeEntity(point.X, point.Y, point.Z);
        }

        /// <summary>
        /// A sphere of radius 0.025 with 30 × 30 subdivisions, moved to the given point. It serves
        /// as the plate-node marker and as the cursor preview.
        /// </summary>
        private Entity CreateNodeEntity(double x, double y, double z)
        {
            Mesh mesh = Mesh.CreateSphere(0.025, 30, 30);
            mesh.LightWeight = true;
            mesh.Translate(x, y, z);
            return mesh;
        }

        /// <summary>
        /// The same as CreateNodeEntity with radius 0.015, used for node markers in the supports
        /// and loads views.
        /// </summary>
        private Entity CreateSmallNodeEntity(double x, double y, double z)
        {
            Mesh mesh = Mesh.CreateSphere(0.015, 30, 30);
            mesh.LightWeight = true;
            mesh.Translate(x, y, z);
            return mesh;
        }

        /// <summary>
        /// Builds the plate solid from a triangulated bottom face at each node's depth, one side
        /// face per edge and a flat top face at z = 0. These are merged into one mesh, converted to
        /// a solid, and each hole is subtracted. The bottom is triangulated rather than extruded
        /// because thickness can differ per node.
        /// </summary>
        private Entity CreateBalconyPlateEntity(BalconyPlate balconyPlate)
        {
            // points2 is the bottom outline, with each node at z = -Thickness. points is the top
            // outline at z = 0.
            List<Point> points2 = new List<Point>();
            List<Point> points = new List<Point>();
            foreach (Node node in balconyPlate.Outline)
            {
                points2.Add(new Point(node.X * ScaleFactor, node.Y * ScaleFactor, -1 * node.Thickness * ScaleFactor));
                points.Add(new Point(node.X * ScaleFactor, node.Y * ScaleFactor, 0));
            }

            // Both outlines are closed by repeating their first point. Both are reversed together
            // when the top outline is clockwise, so top and bottom share one orientation.
            points2.Add(points2[0]);
            points.Add(points[0]);
            if (devDept.Geometry.Utility.IsOrientedClockwise(points))
            {
                points2.Reverse();
                points.Reverse();
            }
            // Triangulates the bottom points with their differing Z values. FlipNormal then
            // reverses the faces of that triangulated bottom.
            Delaunay delaunay = new Delaunay(points2, null);
            delaunay.OutputType = Mesh.natureType.Solid;
            delaunay.DoWork();

            Mesh result = delaunay.Result;
            result.FlipNormal();
            // Adds a side face for node i and its predecessor, wrapping node 0 to the last node.
            // Each face runs top p1, top p2, bottom p2, bottom p1 and back to top p1, so a
            // three-node outline gets three side faces.
            for (int i = 0; i < balconyPlate.Outline.Count; i++)
            {
                List<Point> subPoints = new List<Point>();
                Node p1 = balconyPlate.Outline[i];
                Node p2 = i == 0 ? balconyPlate.Outline[balconyPlate.Outline.Count - 1] : balconyPlate.Outline[i - 1];
                subPoints.Add(new Point(p1.X * ScaleFactor, p1.Y * ScaleFactor, 0));
                subPoints.Add(new Point(p2.X * ScaleFactor, p2.Y * ScaleFactor, 0));
                subPoints.Add(new Point(p2.X * ScaleFactor, p2.Y * ScaleFactor, -1 * p2.Thickness * ScaleFactor));
                subPoints.Add(new Point(p1.X * ScaleFactor, p1.Y * ScaleFactor, -1 * p1.Thickness * ScaleFactor));
                subPoints.Add(new Point(p1.X * ScaleFactor, p1.Y * ScaleFactor, 0));


                Mesh rect = Mesh.CreatePlanar(subPoints, Mesh.natureType.Solid);
                result.MergeWith(rect, true, true);
            }
            {
                // The top face at z = 0, built from the closed top outline.
                Mesh rect2 = Mesh.CreatePlanar(new LinearPath(points));
                result.MergeWith(rect2, true, true);
            }
            Solid solid = result.ConvertToSolid();

            foreach (Hole hole in balconyPlate.Holes)
            {
                Mesh mesh = null;
                if (hole.Shape == ShapeType.Rect)
                {
                    mesh = Mesh.CreateBox(hole.LengthX * ScaleFactor, hole.LengthY * ScaleFactor, hole.Height * ScaleFactor);
                    mesh.Translate((hole.Position.X - hole.LengthX / 2) * ScaleFactor, (hole.Position.Y - hole.LengthY / 2) * ScaleFactor, -1 * hole.Height * ScaleFactor + hole.Z * ScaleFactor);
                }
                else if (hole.Shape == ShapeType.Circle)
                {
                    mesh = Mesh.CreateCylinder(0.5 * hole.LengthX * ScaleFactor, hole.Height * ScaleFactor, 100, Mesh.natureType.Solid);
                    mesh.Translate(hole.Position.X * ScaleFactor, hole.Position.Y * ScaleFactor, -1 * hole.Height * ScaleFactor + hole.Z * ScaleFactor);
                }

                if (mesh != null)
                {
                    Solid solidhole = mesh.ConvertToSolid();
                    // Holes are subtracted one after another. When Difference returns null the
                    // solid keeps its previous shape; otherwise only the first resulting piece is
                    // kept.
                    Solid[] solids = Solid.Difference(solid, solidhole);
                    if (solids != null)
                    {
                        solid = solids[0];
                    }

                }
            }
            // Marked not selectable. The plate also carries no EntityData, so it matches none of
            // the view-model lookups in MouseDown.
            solid.Selectable = false;
            return solid;
        }

        /// <summary>
        /// Builds the connection box along the edge. Its length is the distance between the points,
        /// its width is thickness on the edgeNormalVector side, and its depth is height below z =
        /// 0. For an edge (0,0)–(0,1) with normal (1,0) and thickness 0.08, the centre is (0.04,
        /// 0.5); after a 90° turn the box spans x 0..0.08 and y 0..1.
        /// </summary>
        protected IEnumerable<Entity> CreateEgcoboxConnectionEntity(Point startPoint, Point endPoint, Vector edgeNormalVector,
          double height, double thickness, Boolean isSelected)
        {
            List<Entity> list = new List<Entity>();

            // Vector from start to end. Its length becomes the box length and its direction the
            // rotation angle.
            Vector edgeVector = new Vector(startPoint, endPoint);
            double dist = edgeVector.Length;
            edgeVector.Normalize();
            edgeNormalVector.Normalize();

            // Centre of the box: the midpoint of the edge pushed out by half the thickness along
            // the normal.
            Point towersCenter = new Point(
              startPoint.X + edgeVector.X * 0.5 * dist + edgeNormalVector.X * thickness * 0.5,
              startPoint.Y + edgeVector.Y * 0.5 * dist + edgeNormalVector.Y * thickness * 0.5,
              startPoint.Z);

            Mesh towers = Mesh.CreateBox(dist, thickness, height);

            // Moves the box so that its XY centre is towersCenter and its top is at z = 0.
            towers.Translate(towersCenter.X - 0.5 * dist, towersCenter.Y - 0.5 * thickness, -height);
            // Rotating about towersCenter keeps the centre fixed. This works because the box was
            // built symmetric about that centre.
            towers.Rotate(edgeVector.AngleInXY, Vector.AxisZ, towersCenter);
            list.Add(towers);
            return list;
        }

        /// <summary>
        /// The same box as CreateEgcoboxConnectionEntity, with its colour set on the entity so each
        /// section can show its own result status.
        /// </summary>
        protected IEnumerable<Entity> CreateEgcoboxEntity(Point startPoint, Point endPoint, Vector edgeNormalVector,
          double height, double thickness, System.Drawing.Color color)
        {
            List<Entity> list = new List<Entity>();

            Vector edgeVector = new Vector(startPoint, endPoint);
            double dist = edgeVector.Length;
            edgeVector.Normalize();
            edgeNormalVector.Normalize();

            Point towersCenter = new Point(
              startPoint.X + edgeVector.X * 0.5 * dist + edgeNormalVector.X * thickness * 0.5,
              startPoint.Y + edgeVector.Y * 0.5 * dist + edgeNormalVector.Y * thickness * 0.5,
              startPoint.Z);

            Mesh towers = Mesh.CreateBox(dist, thickness, height);

            towers.Translate(towersCenter.X - 0.5 * dist, towersCenter.Y - 0.5 * thickness, -height);
            towers.Rotate(edgeVector.AngleInXY, Vector.AxisZ, towersCenter);
            towers.ColorMethod = colorMethodType.byEntity;
            towers.Color = color;
            list.Add(towers);
            return list;
        }

        /// <summary>
        /// Builds an L-shaped footprint: out from the start point along the first normal, to the
        /// outer corner offset by both normals, to the outside of the end point, then back along
        /// the inner edges through the corner. The footprint is extruded downward by height. A
        /// polyline start–corner–end marks the plate edge.
        /// </summary>
        protected IEnumerable<Entity> CreateCornerEgcoboxEntity(Point startPoint, Point endPoint, Point cornerPoint,
          Vector edgeNormalVector1, Vector edgeNormalVector2,
          double height, double thickness, System.Drawing.Color color)
        {
            List<Entity> list = new List<Entity>();


            edgeNormalVector1.Normalize();
            edgeNormalVector2.Normalize();

            LinearPath path = new LinearPath(new Point[] {
              startPoint,
              startPoint + edgeNormalVector1 * thickness,

              cornerPoint + edgeNormalVector1 * thickness + edgeNormalVector2 * thickness,

              endPoint + edgeNormalVector2 * thickness,
              endPoint,
              cornerPoint,
              startPoint
            });

            // Extruded to -height so that the box hangs below the plate top, like the straight
            // boxes.
            Mesh towers = new Region(path).ExtrudeAsMesh(new Vector(0, 0, -height), 0.5d, Mesh.natureType.Solid);

            list.Add(towers);

            // A plain polyline along the two inner edges, added after the box.
            path = new LinearPath(new Point[] { startPoint, cornerPoint, endPoint });

            list.Add(path);
            return list;
        }

        /// <summary>
        /// A downward arrow whose base is 0.15 above the given XY position. The position's own Z
        /// value is ignored.
        /// </summary>
        protected Entity CreatePointLoadEntity(Point position, Boolean isSelected)
        {
            Point origin = new Point(position.X, position.Y, 0.15);
            Vector axis = new Vector(0, 0, -1);

            Mesh mesh = Mesh.CreateArrow(origin, axis, 0.025, 0.075, 0.05, 0.075, 50, Mesh.natureType.Solid);
            mesh.LightWeight = true;
            return mesh;
        }

        /// <summary>
        /// Draws a 0.05-wide band 1 mm above the plate along the line, plus eleven downward arrows
        /// at each tenth of its length (i = 0..10, so both ends are included).
        /// </summary>
        protected IEnumerable<Entity> CreateLineLoadEntity(Point startPosition, Point endPosition, Boolean isSelected)
        {
            List<Entity> list = new List<Entity>();

            Vector v = new Vector(endPosition.X - startPosition.X, endPosition.Y - startPosition.Y, 0);
            Point center = new Point(startPosition.X + 0.5 * v.X, startPosition.Y + 0.5 * v.Y);
            // The band is built centred on the origin, rotated to the line's angle, and then moved
            // to the line's midpoint.
            RectangularRegion rect = new RectangularRegion(-0.5 * v.Length, -0.025, v.Length, 0.05);
            rect.Rotate(v.AngleInXY, Vector.AxisZ);
            rect.Translate(center.X, center.Y, 1 * ScaleFactor);
            list.Add(rect);

            // The spacing is a tenth of the length, taken before v is normalised.
            double delta = v.Length / 10;
            v.Normalize();
            for (int i = 0; i <= 10; i++)
            {
                Point origin = new Point(startPosition.X + v.X * delta * i, startPosition.Y + v.Y * delta * i, 0.15);
                Vector axis = new Vector(0, 0, -1);

                Mesh mesh = Mesh.CreateArrow(origin, axis, 0.025, 0.075, 0.05, 0.075, 50, Mesh.natureType.Solid);
                mesh.LightWeight = true;
                list.Add(mesh);
            }
            return list;
        }

        /// <summary>
        /// Draws the rectangle 1 mm above the plate and a 3 × 3 grid of arrows at its corners, edge
        /// midpoints and centre (x and y each from -1 to 1).
        /// </summary>
        protected IEnumerable<Entity> CreateAreaLoadEntity(Point center, double lengthX, double lengthY, Boolean isSelected)
        {
            List<Entity> list = new List<Entity>();

            RectangularRegion region = new RectangularRegion(center.X - 0.5 * lengthX, center.Y - 0.5 * lengthY, lengthX, lengthY);
            region.Translate(0, 0, 1 * ScaleFactor);
            list.Add(region);

            for (int x = -1; x < 2; x++)
            {
                for (int y = -1; y < 2; y++)
                {
                    Point origin = new Point(center.X + lengthX * 0.5 * x, center.Y + lengthY * 0.5 * y, 0.15);
                    Vector axis = new Vector(0, 0, -1);

                    Mesh mesh = Mesh.CreateArrow(origin, axis, 0.025, 0.075, 0.05, 0.075, 50, Mesh.natureType.Solid);
                    mesh.LightWeight = true;
                    list.Add(mesh);
                }
            }

            return list;
        }

        /// <summary>
        /// Draws a top bar at railHeight extended 0.015 past each end, and six posts from z = 0 up
        /// to railHeight at each fifth of the length (i = 0..5, both ends included).
        /// </summary>
        protected IEnumerable<Entity> CreateHandrailEntity(Point startPosition, Point endPosition, double railHeight, Boolean isSelected)
        {
            List<Entity> list = new List<Entity>();

            Vector v = new Vector(endPosition.X - startPosition.X, endPosition.Y - startPosition.Y, 0);
            double delta = v.Length / 5;
            v.Normalize();
            Bar line = new Bar(startPosition.X - 0.015 * v.X, startPosition.Y - 0.015 * v.Y, railHeight, endPosition.X + 0.015 * v.X, endPosition.Y + 0.015 * v.Y, railHeight, 0.015, 50);
            list.Add(line);
            for (int i = 0; i <= 5; i++)
            {
                line = new Bar(startPosition.X + v.X * delta * i, startPosition.Y + v.Y * delta * i, 0, startPosition.X + v.X * delta * i, startPosition.Y + v.Y * delta * i, railHeight, 0.01, 50);
                list.Add(line);
            }
            return list;
        }

        /// <summary>
        /// At eleven points along the rail, adds a downward arrow starting 0.15 above railHeight,
        /// and a horizontal arrow at rail height starting 0.15 back along the perpendicular and
        /// pointing along it.
        /// </summary>
        protected IEnumerable<Entity> CreateHandrailLoadEntity(Point startPosition, Point endPosition, double railHeight, Boolean isSelected)
        {
            List<Entity> list = new List<Entity>();

            // Unit perpendicular of the rail direction. The horizontal arrows point along it.
            torronia.Toolkit.Geometry.Vector2d normalVector = torronia.Toolkit.Geometry.Vector2d.Normalize(
              torronia.Toolkit.Geometry.Vector2d.Perp(
                new torronia.Toolkit.Geometry.Vector2d(
                  endPosition.X - startPosition.X,
                  endPosition.Y - startPosition.Y)));

            Vector v = new Vector(endPosition.X - startPosition.X, endPosition.Y - startPosition.Y, 0);
            double delta = v.Length / 10;
            v.Normalize();
            for (int i = 0; i <= 10; i++)
            {
                Point origin = new Point(startPosition.X + v.X * delta * i, startPosition.Y + v.Y * delta * i, railHeight + 0.15);
                Vector axis = new Vector(0, 0, -1);

                Mesh mesh = Mesh.CreateArrow(origin, axis, 0.025, 0.075, 0.05, 0.075, 50, Mesh.natureType.Solid);
                mesh.LightWeight = true;
                list.Add(mesh);

                Point origin2 = new Point(startPosition.X + v.X * delta * i + -0.15 * normalVector.X, startPosition.Y + v.Y * delta * i + -0.15 * normalVector.Y, railHeight);
                Vector axis2 = new Vector(normalVector.X, normalVector.Y, 0);

                mesh = Mesh.CreateArrow(origin2, axis2, 0.025, 0.075, 0.05, 0.075, 50, Mesh.natureType.Solid);
                mesh.LightWeight = true;
                list.Add(mesh);
            }
            return list;
        }


        /// <summary>
        /// Draws a cross 0.04 wide just above the plate (z = 0.0015) and a cylinder of radius 0.05
        /// whose top is 1 mm above z = 0 and which extends height below that.
        /// </summary>
        protected IEnumerable<Entity> CreatePointSupportEntity(Point position, double height, Boolean isSelected)
        {
            List<Entity> list = new List<Entity>();

            Line line = new Line(position.X - 0.02, position.Y, 0.0015, position.X + 0.02, position.Y, 0.0015);
            line.LineWeightMethod = colorMethodType.byEntity;
            line.LineWeight = 2;
            list.Add(line);

            line = new Line(position.X, position.Y - 0.02, 0.0015, position.X, position.Y + 0.02, 0.0015);
            line.LineWeightMethod = colorMethodType.byEntity;
            line.LineWeight = 2;
            list.Add(line);

            // The cylinder is moved down by height minus 1 mm, so its top ends 1 mm above the
            // plate surface.
            Mesh mesh = Mesh.CreateCylinder(0.05, height, 50, Mesh.natureType.Solid);
            mesh.Translate(position.X, position.Y, -1 * height + ScaleFactor);
            list.Add(mesh);

            return list;
        }


        /// <summary>
        /// Draws a dashed line just above the plate and a 0.05-wide box along the line. The box
        /// runs from 1 mm above z = 0 down by height; it is built at the origin, rotated, and then
        /// moved to the midpoint.
        /// </summary>
        protected IEnumerable<Entity> CreateLineSupportEntity(Point startPosition, Point endPosition, double height, Boolean isSelected)
        {
            List<Entity> list = new List<Entity>();

            Vector v = new Vector(endPosition.X - startPosition.X, endPosition.Y - startPosition.Y, 0);
            Point center = new Point(startPosition.X + 0.5 * v.X, startPosition.Y + 0.5 * v.Y);
            Line line = new Line(startPosition.X, startPosition.Y, 0.0015, endPosition.X, endPosition.Y, 0.0015);
            line.LineTypeMethod = colorMethodType.byEntity;
            // The dash pattern is 0.0125 on, 0.025 off, 0.0125 on. The byEntity methods keep this
            // pattern and the weight of 2.
            line.LineTypePattern = new float[] { 0.0125f, -0.025f, 0.0125f };
            line.LineWeightMethod = colorMethodType.byEntity;
            line.LineWeight = 2;
            list.Add(line);

            Mesh rect = Mesh.CreateBox(v.Length, 0.05, height);
            rect.Translate(-0.5 * v.Length, -0.025, 0);
            rect.Rotate(v.AngleInXY, Vector.AxisZ);
            rect.Translate(center.X, center.Y, -1 * height + ScaleFactor);

            list.Add(rect);
            return list;
        }

        /// <summary>
        /// Rounds scene coordinates to one decimal, which is a 100 mm grid, so 1.26 becomes 1.3.
        /// Math.Round rounds halves to the even neighbour, so an exact half such as 0.25 becomes
        /// 0.2.
        /// </summary>
        private void SnapToGrid(ref Point p)
        {
            p.X = Math.Round(p.X, 1);
            p.Y = Math.Round(p.Y, 1);
        }
        #endregion

        #region Eventhandlers
        /// <summary>
        /// Handles the view model's ModelChanged event by rebuilding the scene.
        /// </summary>
        private void ModelChange(object sender, EventArgs args)
        {
            this.Render();
        }

        /// <summary>
        /// Moves both subscriptions from the old view model to the new one before storing it, so a
        /// replaced view model no longer triggers Render. A DataContext that is not a view model
        /// leaves viewModel null, and Render then does nothing.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Viewport3DViewModel oldViewModel = e.OldValue as Viewport3DViewModel;
            if (oldViewModel != null)
            {
                oldViewModel.PropertyChanged -= this.ViewModelChange;
                oldViewModel.ModelChanged -= this.ModelChange;
            }
            Viewport3DViewModel newViewModel = e.NewValue as Viewport3DViewModel;
            if (newViewModel != null)
            {
                newViewModel.PropertyChanged += this.ViewModelChange;
                newViewModel.ModelChanged += this.ModelChange;
            }
            this.viewModel = newViewModel;
            this.Render();
        }
        #endregion

        /// <summary>
        /// Starts or completes an action on a left press. Presses during a viewport action such as
        /// pan or rotate, or over the toolbar or view cube, are ignored. The point is projected
        /// onto the XY plane and snapped, and SummaryView accepts no edits.
        /// </summary>
        private void viewportLayout1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed) return;
            if (viewportLayout1.ActionMode != devDept.Eyeshot.actionType.None) return;
            if (this.viewportLayout1.ToolBar.Contains(devDept.Graphics.RenderContextUtility.ConvertPoint(e.GetPosition(viewportLayout1)))) return;
            if (viewportLayout1.GetViewCubeIcon().Contains(devDept.Graphics.RenderContextUtility.ConvertPoint(e.GetPosition(viewportLayout1)))) return;

            Point p;
            viewportLayout1.ScreenToPlane(devDept.Graphics.RenderContextUtility.ConvertPoint(e.GetPosition(viewportLayout1)), Plane.XY, out p);
            this.SnapToGrid(ref p);

            if (this.viewModel != null && this.viewModel.CurrentView != Viewport3DViewType.SummaryView)
            {
                if (viewModel.CurrentAction == Viewport3DActionType.Select || viewModel.CurrentAction == Viewport3DActionType.SelectHole || viewModel.CurrentAction == Viewport3DActionType.SelectUpstand ||
                    viewModel.CurrentAction == Viewport3DActionType.MoveNode)
                {
                    // Picks the entity under the cursor and matches its EntityData (set in Render)
                    // by reference to the view-model item holding the same object. A miss, where
                    // the index is below 0, changes nothing.
                    int index = viewportLayout1.GetEntityUnderMouseCursor(devDept.Graphics.RenderContextUtility.ConvertPoint(e.GetPosition(viewportLayout1)), true);
                    if (index >= 0)
                    {
                        Entity ent = viewportLayout1.Entities[index];
                        if (this.viewModel != null)
                        {
                            if (viewModel.CurrentAction == Viewport3DActionType.Select)
                            {
                                if (ent.EntityData is Node)
                                {
                                    // FirstOrDefault assigns null when no node view model wraps
                                    // the picked node.
                                    viewModel.SelectedNode = viewModel.Nodes.FirstOrDefault(vm => vm.Node == ent.EntityData);
                                }
                                else if (ent.EntityData is Support || ent.EntityData is EgcoboxConnection)
                                {
                                    // Supports and connections share one item list, and each item
                                    // is matched through its Entity property.
                                    viewModel.SelectedConnectionAndSupportItem = viewModel.ConnectionAndSupportItems.FirstOrDefault(vm => vm.Entity == ent.EntityData);
                                }
                                else if (ent.EntityData is Load)
                                {
                                    viewModel.SelectedLoad = viewModel.Loads.FirstOrDefault(vm => vm.Entity == ent.EntityData);
                                }
                                else if (ent.EntityData is EgcoboxSectionResultViewModel)
                                {
                                    // Result entities carry the result view model itself, so it is
                                    // compared directly.
                                    viewModel.SelectedSectionResult = viewModel.SectionResults.FirstOrDefault(vm => vm == ent.EntityData);
                                }
                            }
                            else if (viewModel.CurrentAction == Viewport3DActionType.SelectHole)
                            {
                                if (ent.EntityData is Hole)
                                {
                                    viewModel.SelectedHole = viewModel.Holes.FirstOrDefault(vm => vm.Hole == ent.EntityData);
                                }
                            }
                            else if (viewModel.CurrentAction == Viewport3DActionType.SelectUpstand)
                            {
                                if (ent.EntityData is Upstand)
                                {
                                    viewModel.SelectedUpstand = viewModel.Upstands.FirstOrDefault(vm => vm.Upstand == ent.EntityData);
                                }
                                else if (ent.EntityData is EdgeUpstand)
                                {
                                    viewModel.SelectedUpstand = viewModel.EdgeUpstands.FirstOrDefault(vm => vm.EdgeUpstand == ent.EntityData);
                                }
                            }
                            else if (viewModel.CurrentAction == Viewport3DActionType.MoveNode)
                            {
                                if (ent.EntityData is Node)
                                {
                                    viewModel.SelectedNode = viewModel.Nodes.FirstOrDefault(vm => vm.Node == ent.EntityData);
                                }
                            }


                        }
                        if (viewModel.CurrentAction == Viewport3DActionType.MoveNode &&
                            ent.EntityData is Node)
                        {
                            // Starts a node drag. A half-transparent clone of the picked sphere
                            // becomes the overlay that MouseMove shifts, and cursorPos anchors the
                            // movement.
                            overlayEntity = ent.Clone() as Entity;
                            overlayEntity.ColorMethod = colorMethodType.byEntity;
                            overlayEntity.Color = ColorOverlayOk;
                            viewportLayout1.Entities.Add(overlayEntity, 0);
                            cursorPos = p;


                        }
                    }
                }
                else if (viewModel.CurrentAction == Viewport3DActionType.AddNode)
                {
                    // Single-click actions convert the point back to millimetres and add the item
                    // only if the matching Can* check allows it. The scene is then rebuilt.
                    if (this.viewModel.CanAddNode(p.X / ScaleFactor, p.Y / ScaleFactor))
                    {
                        this.viewModel.AddNode(p.X / ScaleFactor, p.Y / ScaleFactor);
                        this.Render();
                    }
                }
                else if (viewModel.CurrentAction == Viewport3DActionType.AddPointSupport)
                {
                    if (this.viewModel.CanAddPointSupport(p.X / ScaleFactor, p.Y / ScaleFactor))
                    {
                        this.viewModel.AddPointSupport(p.X / ScaleFactor, p.Y / ScaleFactor);
                        this.Render();
                    }
                }
                else if (viewModel.CurrentAction == Viewport3DActionType.AddPointLoad)
                {
                    if (this.viewModel.CanAddPointLoad(p.X / ScaleFactor, p.Y / ScaleFactor))
                    {
                        this.viewModel.AddPointLoad(p.X / ScaleFactor, p.Y / ScaleFactor);
                        this.Render();
                    }
                }
                else if (viewModel.CurrentAction == Viewport3DActionType.AddLineSupport ||
                    viewModel.CurrentAction == Viewport3DActionType.AddLineLoad ||
                    viewModel.CurrentAction == Viewport3DActionType.AddAreaLoad ||
                    viewModel.CurrentAction == Viewport3DActionType.AddCircularHole ||
                    viewModel.CurrentAction == Viewport3DActionType.AddCircularUpstand ||
                    viewModel.CurrentAction == Viewport3DActionType.AddRectangularHole ||
                    viewModel.CurrentAction == Viewport3DActionType.AddRectangularUpstand)
                {
                    // For two-point actions only the start is recorded and marked here. MouseUp
                    // adds the item from this start to the release point.
                    actionStartPos = p;
                    if (viewModel.CurrentAction == Viewport3DActionType.AddLineLoad || viewModel.CurrentAction == Viewport3DActionType.AddAreaLoad)
                    {
                        // Load actions mark the start with an arrow; the other actions mark it
                        // with a node sphere.
                        actionStartPointEntity = this.CreatePointLoadEntity(actionStartPos, false);
                    }
                    else
                    {
                        actionStartPointEntity = this.CreateNodeEntity(actionStartPos);
                    }
                    actionStartPointEntity.ColorMethod = colorMethodType.byEntity;
                    actionStartPointEntity.Color = ColorOverlayOk;

                    // Added without a colour argument. The byEntity colour set just above applies.
                    viewportLayout1.Entities.Add(actionStartPointEntity);
                    viewportLayout1.Invalidate();
                }
                else if (viewModel.CurrentAction == Viewport3DActionType.AddEgcoboxConnection ||
                    viewModel.CurrentAction == Viewport3DActionType.AddHandrail || viewModel.CurrentAction == Viewport3DActionType.AddEdgeUpstand)
                {
                    BalconyPlate plate = viewModel.ProjectPosition.BalconyPlate;
                    // Repeats the projection without snapping, so the nearest edge within 300 mm
                    // of the actual cursor is found. The result is null when no edge is that
                    // close.
                    viewportLayout1.ScreenToPlane(devDept.Graphics.RenderContextUtility.ConvertPoint(e.GetPosition(viewportLayout1)), Plane.XY, out p);
                    Edge selectedEdge = plate.Outline.FindNearestEdge(new Point2D(p.X / ScaleFactor, p.Y / ScaleFactor), SnapToEdgeDistance / ScaleFactor);

                    if (selectedEdge != null)
                    {
                        switch (this.viewModel.CurrentAction)
                        {
                            case Viewport3DActionType.AddEgcoboxConnection:
                                // Each edge action checks its own Can* method before it adds the
                                // item and re-renders.
                                if (this.viewModel.CanAddEgcoboxConnection(selectedEdge))
                                {
                                    this.viewModel.AddEgcoboxConnection(selectedEdge);
                                    this.Render();
                                }
                                break;
                            case Viewport3DActionType.AddHandrail:
                                if (this.viewModel.CanAddHandrail(selectedEdge))
                                {
                                    this.viewModel.AddHandrail(selectedEdge);
                                    this.Render();
                                }
                                break;
                            case Viewport3DActionType.AddEdgeUpstand:
                                if (this.viewModel.CanAddEdgeUpstand(selectedEdge))
                                {
                                    this.viewModel.AddEdgeUpstand(selectedEdge);
                                    this.Render();
                                }
                                break;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates CursorPosition and the live previews. It uses the same early returns as
        /// MouseDown and snaps the point before use.
        /// </summary>
        private void viewportLayout1_MouseMove(object sender, MouseEventArgs e)
        {
            if (viewportLayout1.ActionMode != devDept.Eyeshot.actionType.None) return;

            if (this.viewportLayout1.ToolBar.Contains(devDept.Graphics.RenderContextUtility.ConvertPoint(e.GetPosition(viewportLayout1)))) return;
            if (viewportLayout1.GetViewCubeIcon().Contains(devDept.Graphics.RenderContextUtility.ConvertPoint(e.GetPosition(viewportLayout1)))) return;

            Point p = null;
            viewportLayout1.ScreenToPlane(devDept.Graphics.RenderContextUtility.ConvertPoint(e.GetPosition(viewportLayout1)), Plane.XY, out p);
            if (p != null && this.viewModel != null)
            {
                this.SnapToGrid(ref p);
                // CursorPosition is in millimetres. ViewModelChange ignores this property, so
                // updating it does not trigger Render.
                this.viewModel.CursorPosition = new torronia.Toolkit.Geometry.Point3d(p.X / ScaleFactor, p.Y / ScaleFactor, p.Z / ScaleFactor);
            }

            if (this.viewModel != null && this.viewModel.CurrentView != Viewport3DViewType.SummaryView)
            {

                if (viewModel.CurrentAction == Viewport3DActionType.MoveNode && overlayEntity != null)
                {
                    // Shifts the overlay by the change since the last position, so it follows the
                    // cursor without recomputing its absolute position.
                    Vector v = Vector.Subtract(p, cursorPos);
                    overlayEntity.Translate(v);

                    // The overlay turns red when CanMoveNode rejects the position. The model
                    // itself changes only in MouseUp.
                    if (this.viewModel.CanMoveNode(this.viewModel.SelectedNode.Node, p.X / ScaleFactor, p.Y / ScaleFactor))
                    {
                        overlayEntity.Color = ColorOverlayOk;
                    }
                    else
                    {
                        overlayEntity.Color = ColorOverlayError;
                    }
                    viewportLayout1.Entities.Regen();
                    viewportLayout1.Invalidate();
                    cursorPos = p;
                }
                else if (viewModel.CurrentAction == Viewport3DActionType.AddNode)
                {
                    // The previous insertion triangle is removed before a new one is built.
                    if (actionIntermediateEntity != null) viewportLayout1.Entities.Remove(actionIntermediateEntity);

                    // The overlay is created lazily on the first move, including after MouseUp or
                    // MouseLeave has removed it.
                    if (overlayEntity == null)
                    {
                        overlayEntity = this.CreateNodeEntity(p);
                        overlayEntity.ColorMethod = colorMethodType.byEntity;
                        viewportLayout1.Entities.Add(overlayEntity, 0);
                    }
                    else
                    {
                        Vector v = Vector.Subtract(p, cursorPos);
                        overlayEntity.Translate(v);
                    }
                    if (this.viewModel.CanAddNode(p.X / ScaleFactor, p.Y / ScaleFactor))
                    {
                        overlayEntity.Color = ColorOverlayOk;
                    }
                    else
                    {
                        overlayEntity.Color = ColorOverlayError;
                    }

                    // Gets the triangle preview in millimetres from the view model. Its first
                    // three vertices are drawn 1 mm above the plate in the overlay's current
                    // colour, so the triangle turns red when insertion is rejected; null draws
                    // nothing.
                    torronia.Toolkit.Geometry.Polygon2d polygon = viewModel.GetNodeInsertionOverlayPolygon(p.X / ScaleFactor, p.Y / ScaleFactor);

                    if (polygon != null)
                    {
                        actionIntermediateEntity = new Triangle(polygon.Vertices[0].X * ScaleFactor, polygon.Vertices[0].Y * ScaleFactor, ScaleFactor,
                            polygon.Vertices[1].X * ScaleFactor, polygon.Vertices[1].Y * ScaleFactor, ScaleFactor,
                            polygon.Vertices[2].X * ScaleFactor, polygon.Vertices[2].Y * ScaleFactor, ScaleFactor);
                        actionIntermediateEntity.Color = overlayEntity.Color;
                        actionIntermediateEntity.ColorMethod = colorMethodType.byEntity;
                        viewportLayout1.Entities.Add(actionIntermediateEntity);
                    }

                    viewportLayout1.Entities.Regen();
                    viewportLayout1.Invalidate();
                    cursorPos = p;
                }
                else if (viewModel.CurrentAction == Viewport3DActionType.AddPointSupport)
                {
                    if (overlayEntity == null)
                    {
                        overlayEntity = this.CreateNodeEntity(p);
                        overlayEntity.ColorMethod = colorMethodType.byEntity;
                        viewportLayout1.Entities.Add(overlayEntity, 0);
                    }
                    else
                    {
                        Vector v = Vector.Subtract(p, cursorPos);
                        overlayEntity.Translate(v);
                    }
                    if (this.viewModel.CanAddPointSupport(p.X / ScaleFactor, p.Y / ScaleFactor))
                    {
                        overlayEntity.Color = ColorOverlayOk;
                    }
                    else
                    {
                        overlayEntity.Color = ColorOverlayError;
                    }

                    viewportLayout1.Entities.Regen();
                    viewportLayout1.Invalidate();
                    cursorPos = p;
                }
                else if (viewModel.CurrentAction == Viewport3DActionType.AddPointLoad)
                {
                    if (overlayEntity == null)
                    {
                        overlayEntity = this.CreatePointLoadEntity(p, false);
                        overlayEntity.ColorMethod = colorMethodType.byEntity;
                        overlayEntity.Color = ColorOverlayOk;
                        viewportLayout1.Entities.Add(overlayEntity, 0);
                    }
                    else
                    {
                        Vector v = Vector.Subtract(p, cursorPos);
                        overlayEntity.Translate(v);
                    }
                    if (this.viewModel.CanAddPointLoad(p.X / ScaleFactor, p.Y / ScaleFactor))
                    {
                        overlayEntity.Color = ColorOverlayOk;
                    }
                    else
                    {
                        overlayEntity.Color = ColorOverlayError;
                    }

                    viewportLayout1.Entities.Regen();
                    viewportLayout1.Invalidate();
                    cursorPos = p;
                }
                else if (viewModel.CurrentAction == Viewport3DActionType.AddLineSupport || viewModel.CurrentAction == Viewport3DActionType.AddLineLoad || viewModel.CurrentAction == Viewport3DActionType.AddAreaLoad)
                {
                    // With a start point set, a rubber band runs from it to the cursor: a line for
                    // line supports and loads, and a rectangle for area loads.
                    if (actionStartPos != null)
                    {
                        if (actionIntermediateEntity != null) viewportLayout1.Entities.Remove(actionIntermediateEntity);

                        if (actionStartPos != p)
                        {
                            if (viewModel.CurrentAction == Viewport3DActionType.AddLineSupport || viewModel.CurrentAction == Viewport3DActionType.AddLineLoad)
                            {
                                actionIntermediateEntity = new Line(actionStartPos, p);
                            }
                            else
                            {
                                // AreaLoad
                                var lengthX = p.X - actionStartPos.X;
                                // Places the rectangle corner at the smaller coordinate on each
                                // axis. With start X 1.0 and cursor X 0.6, lengthX is -0.4 and the
                                // offset is 1.0 - 0.2 - 0.2 = 0.6; a positive lengthX keeps the
                                // start X. The rectangle is lifted 0.01, and a zero width or
                                // height falls back to a line.
                                var lengthY = p.Y - actionStartPos.Y;
                                if (lengthX != 0.0 && lengthY != 0.0)
                                {
                                    actionIntermediateEntity = new RectangularRegion(Math.Abs(lengthX),
                                      Math.Abs(lengthY));
                                    actionIntermediateEntity.Translate(
                                      actionStartPos.X - Math.Abs(lengthX / 2) + lengthX / 2,
                                      actionStartPos.Y - Math.Abs(lengthY / 2) + lengthY / 2,
                                      0.01);
                                }
                                else
                                {
                                    actionIntermediateEntity = new Line(actionStartPos, p);
                                }
                            }

                            actionIntermediateEntity.ColorMethod = colorMethodType.byEntity;
                            actionIntermediateEntity.Color = ColorOverlayOk;
                            viewportLayout1.Entities.Add(actionIntermediateEntity);
                        }
                    }

                    // The cursor overlay is a node sphere for line supports and an arrow for
                    // loads.
                    if (overlayEntity == null)
                    {
                        if (viewModel.CurrentAction == Viewport3DActionType.AddLineSupport)
                        {
                            overlayEntity = this.CreateNodeEntity(p);
                        }
                        else
                        {
                            overlayEntity = this.CreatePointLoadEntity(p, false);
                        }

                        overlayEntity.ColorMethod = colorMethodType.byEntity;
                        overlayEntity.Color = ColorOverlayOk;
                        viewportLayout1.Entities.Add(overlayEntity, 0);
                    }
                    else
                    {
                        Vector v = Vector.Subtract(p, cursorPos);
                        overlayEntity.Translate(v);
                    }

                    // The validity result colours all three previews. The CanAdd* method receives
                    // both points in millimetres.
                    if (actionStartPos != null)
                    {
                        Boolean hasErrors = false;
                        switch (viewModel.CurrentAction)
                        {
                            case Viewport3DActionType.AddLineSupport:
                                hasErrors = !viewModel.CanAddLineSupport(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor);
                                break;
                            case Viewport3DActionType.AddLineLoad:
                                hasErrors = !viewModel.CanAddLineLoad(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor);
                                break;
                            case Viewport3DActionType.AddAreaLoad:
                                hasErrors = !viewModel.CanAddAreaLoad(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor);
                                break;
                        }
                        if (!hasErrors)
                        {
                            overlayEntity.Color = ColorOverlayOk;
                            actionStartPointEntity.Color = ColorOverlayOk;
                            if (actionIntermediateEntity != null)
                            {
                                actionIntermediateEntity.Color = ColorOverlayOk;
                            }
                        }
                        else
                        {
                            overlayEntity.Color = ColorOverlayError;
                            actionStartPointEntity.Color = ColorOverlayError;
                            if (actionIntermediateEntity != null)
                            {
                                actionIntermediateEntity.Color = ColorOverlayError;
                            }
                        }
                    }
                    viewportLayout1.Entities.Regen();
                    viewportLayout1.Invalidate();
                    cursorPos = p;
                }
                else if (viewModel.CurrentAction == Viewport3DActionType.AddEgcoboxConnection)
                {
                    // The connection preview spans the whole nearest edge. Its depth is the larger
                    // thickness of the two edge ends and its width is the joint width for
                    // InsulationThickness.Normal; it is green or red according to
                    // CanAddEgcoboxConnection.
                    BalconyPlate plate = viewModel.ProjectPosition.BalconyPlate;
                    viewportLayout1.ScreenToPlane(devDept.Graphics.RenderContextUtility.ConvertPoint(e.GetPosition(viewportLayout1)), Plane.XY, out p);
                    Edge selectedEdge = plate.Outline.FindNearestEdge(new Point2D(p.X / ScaleFactor, p.Y / ScaleFactor), SnapToEdgeDistance / ScaleFactor);
                    if (actionIntermediateEntity != null) viewportLayout1.Entities.Remove(actionIntermediateEntity);

                    if (selectedEdge != null)
                    {
                        torronia.Toolkit.Geometry.Vector2d normalVector = plate.Outline.GetOutsideNormal(selectedEdge);

                        Point p1 = new Point(
                          selectedEdge.StartPoint.X * ScaleFactor,
                          selectedEdge.StartPoint.Y * ScaleFactor,
                          0);
                        Point p2 = new Point(
                              selectedEdge.EndPoint.X * ScaleFactor,
                              selectedEdge.EndPoint.Y * ScaleFactor,
                              0);
                        Vector v = new Vector(normalVector.X, normalVector.Y, 0);

                        var h = selectedEdge.StartPoint.Thickness > selectedEdge.EndPoint.Thickness ? selectedEdge.StartPoint.Thickness * ScaleFactor : selectedEdge.EndPoint.Thickness * ScaleFactor;
                        var w_outer = EgcoboxElement.JointWidthToValue(InsulationThickness.Normal) * ScaleFactor;

                        // Only the first entity of the returned list is used as the preview.
                        actionIntermediateEntity = this.CreateEgcoboxConnectionEntity(p1, p2, v, h, w_outer, false).First();

                        actionIntermediateEntity.ColorMethod = colorMethodType.byEntity;
                        if (this.viewModel.CanAddEgcoboxConnection(selectedEdge))
                        {
                            actionIntermediateEntity.Color = ColorOverlayOk;
                        }
                        else
                        {
                            actionIntermediateEntity.Color = ColorOverlayError;
                        }
                        viewportLayout1.Entities.Add(actionIntermediateEntity);
                    }

                    viewportLayout1.Entities.Regen();
                    viewportLayout1.Invalidate();
                }
                else if (viewModel.CurrentAction == Viewport3DActionType.AddHandrail || viewModel.CurrentAction == Viewport3DActionType.AddEdgeUpstand)
                {
                    BalconyPlate plate = viewModel.ProjectPosition.BalconyPlate;
                    viewportLayout1.ScreenToPlane(devDept.Graphics.RenderContextUtility.ConvertPoint(e.GetPosition(viewportLayout1)), Plane.XY, out p);
                    Edge selectedEdge = plate.Outline.FindNearestEdge(new Point2D(p.X / ScaleFactor, p.Y / ScaleFactor), SnapToEdgeDistance / ScaleFactor);
                    if (actionIntermediateEntity != null) viewportLayout1.Entities.Remove(actionIntermediateEntity);

                    if (selectedEdge != null)
                    {
                        // The outward normal is negated, so the preview band lies on the plate
                        // side of the edge.
                        torronia.Toolkit.Geometry.Vector2d normalVector = -1.0 * plate.Outline.GetOutsideNormal(selectedEdge);

                        Point p1 = new Point(
                          selectedEdge.StartPoint.X * ScaleFactor,
                          selectedEdge.StartPoint.Y * ScaleFactor,
                          0);
                        Point p2 = new Point(
                              selectedEdge.EndPoint.X * ScaleFactor,
                              selectedEdge.EndPoint.Y * ScaleFactor,
                              0);
                        Vector v = new Vector(normalVector.X, normalVector.Y, 0);

                        Vector edgeVector = new Vector(p1, p2);
                        Point center = new Point(p1.X + 0.5 * edgeVector.X, p1.Y + 0.5 * edgeVector.Y);
                        // The band is 0.1 wide and built centred across its width. It is rotated
                        // to the edge and then shifted 0.05 inward, so it spans from the edge to
                        // 0.1 inside, 1 mm above the plate.
                        RectangularRegion rect = new RectangularRegion(edgeVector.Length, 0.1);
                        rect.Translate(-0.5 * edgeVector.Length, -0.05, 0);
                        rect.Rotate(edgeVector.AngleInXY, Vector.AxisZ);
                        rect.Translate(center.X + v.X * 0.05, center.Y + v.Y * 0.05, 1 * ScaleFactor);


                        actionIntermediateEntity = rect;
                        actionIntermediateEntity.ColorMethod = colorMethodType.byEntity;

                        switch (this.viewModel.CurrentAction)
                        {
                            case Viewport3DActionType.AddEdgeUpstand:
                                actionIntermediateEntity.Color = this.viewModel.CanAddEdgeUpstand(selectedEdge) ?
                                    ColorOverlayOk : ColorOverlayError;
                                break;
                            case Viewport3DActionType.AddHandrail:
                                actionIntermediateEntity.Color = this.viewModel.CanAddHandrail(selectedEdge) ?
                                    ColorOverlayOk : ColorOverlayError;
                                break;
                        }

                        viewportLayout1.Entities.Add(actionIntermediateEntity);


                    }

                    viewportLayout1.Entities.Regen();
                    viewportLayout1.Invalidate();
                }
                else if (viewModel.CurrentAction == Viewport3DActionType.AddRectangularHole ||
                    viewModel.CurrentAction == Viewport3DActionType.AddRectangularUpstand || viewModel.CurrentAction == Viewport3DActionType.AddCircularHole ||
                    viewModel.CurrentAction == Viewport3DActionType.AddCircularUpstand)
                {
                    if (actionStartPos != null)
                    {
                        if (actionIntermediateEntity != null) viewportLayout1.Entities.Remove(actionIntermediateEntity);

                        if (actionStartPos != p)
                        {
                            if (viewModel.CurrentAction == Viewport3DActionType.AddCircularHole ||
                              viewModel.CurrentAction == Viewport3DActionType.AddCircularUpstand)
                            {
                                // The circle's radius is the distance from the start point (the
                                // centre) to the cursor. A zero radius adds no intermediate
                                // entity.
                                var radius2 = Math.Sqrt(Math.Pow(p.X - actionStartPos.X, 2) + Math.Pow(p.Y - actionStartPos.Y, 2));
                                if (radius2 != 0.0)
                                {
                                    actionIntermediateEntity = new CircularRegion(actionStartPos.X,
                                      actionStartPos.Y,
                                      Math.Abs(radius2));
                                    actionIntermediateEntity.Translate(0, 0, 0.01);
                                }
                            }
                            else
                            {
                                // The rectangle preview follows the same corner rule as the
                                // area-load preview: the corner goes to the smaller coordinate,
                                // and a zero side falls back to a line.
                                var lengthX = p.X - actionStartPos.X;
                                var lengthY = p.Y - actionStartPos.Y;
                                if (lengthX != 0.0 && lengthY != 0.0)
                                {
                                    actionIntermediateEntity = new RectangularRegion(Math.Abs(lengthX),
                                      Math.Abs(lengthY));
                                    actionIntermediateEntity.Translate(
                                      actionStartPos.X - Math.Abs(lengthX / 2) + lengthX / 2,
                                      actionStartPos.Y - Math.Abs(lengthY / 2) + lengthY / 2,
                                      0.01);
                                }
                                else
                                {
                                    actionIntermediateEntity = new Line(actionStartPos, p);
                                }
                            }

                            actionIntermediateEntity.ColorMethod = colorMethodType.byEntity;
                            actionIntermediateEntity.Color = ColorOverlayOk;
                            viewportLayout1.Entities.Add(actionIntermediateEntity);
                        }
                    }

                    // The cursor overlay for holes and upstands is always a node sphere.
                    if (overlayEntity == null)
                    {
                        overlayEntity = this.CreateNodeEntity(p);
                        overlayEntity.ColorMethod = colorMethodType.byEntity;
                        overlayEntity.Color = ColorOverlayOk;
                        viewportLayout1.Entities.Add(overlayEntity, 0);
                    }
                    else
                    {
                        Vector v = Vector.Subtract(p, cursorPos);
                        overlayEntity.Translate(v);
                    }

                    if (actionStartPos != null)
                    {
                        Boolean hasErrors = false;
                        switch (viewModel.CurrentAction)
                        {
                            case Viewport3DActionType.AddCircularHole:
                                // The radius is passed in millimetres, so 0.3 scene units becomes
                                // 300.
                                var radius = Math.Sqrt(Math.Pow(p.X - actionStartPos.X, 2) + Math.Pow(p.Y - actionStartPos.Y, 2));
                                hasErrors = !viewModel.CanAddCircularHole(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, radius / ScaleFactor);
                                break;
                            case Viewport3DActionType.AddCircularUpstand:
                                var radius3 = Math.Sqrt(Math.Pow(p.X - actionStartPos.X, 2) + Math.Pow(p.Y - actionStartPos.Y, 2));
                                hasErrors = !viewModel.CanAddCircularUpstand(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, radius3 / ScaleFactor);
                                break;
                            case Viewport3DActionType.AddRectangularHole:
                                hasErrors = !viewModel.CanAddRectangularHole(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor);
                                break;
                            case Viewport3DActionType.AddRectangularUpstand:
                                hasErrors = !viewModel.CanAddRectangularUpstand(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor);
                                break;
                        }
                        if (!hasErrors)
                        {
                            overlayEntity.Color = ColorOverlayOk;
                            actionStartPointEntity.Color = ColorOverlayOk;
                            if (actionIntermediateEntity != null)
                            {
                                actionIntermediateEntity.Color = ColorOverlayOk;
                            }
                        }
                        else
                        {
                            overlayEntity.Color = ColorOverlayError;
                            actionStartPointEntity.Color = ColorOverlayError;
                            if (actionIntermediateEntity != null)
                            {
                                actionIntermediateEntity.Color = ColorOverlayError;
                            }
                        }
                    }
                    viewportLayout1.Entities.Regen();
                    viewportLayout1.Invalidate();
                    cursorPos = p;
                }
            }
        }

        /// <summary>
        /// Leaving the viewport marks the cursor as Undefined and discards any action in progress,
        /// removing every preview entity.
        /// </summary>
        private void viewportLayout1_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.viewModel != null)
            {
                this.viewModel.CursorPosition = torronia.Toolkit.Geometry.Point3d.Undefined;
            }
            cursorPos = null;
            this.actionStartPos = null;

            if (overlayEntity != null)
            {
                viewportLayout1.Entities.Remove(overlayEntity);
                overlayEntity = null;
            }

            if (actionStartPointEntity != null)
            {
                viewportLayout1.Entities.Remove(actionStartPointEntity);
                actionStartPointEntity = null;
            }
            if (actionIntermediateEntity != null)
            {
                viewportLayout1.Entities.Remove(actionIntermediateEntity);
                actionIntermediateEntity = null;
            }

            viewportLayout1.Invalidate();
        }

        /// <summary>
        /// Completes actions on a left release outside SummaryView, using the snapped release point
        /// and the actionStartPos recorded by MouseDown, and then clears the start state. Unless an
        /// early check returns, it then removes the overlay and calls MouseMove to rebuild the
        /// previews at the current position.
        /// </summary>
        private void viewportLayout1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (viewportLayout1.ActionMode != devDept.Eyeshot.actionType.None) return;

            if (this.viewportLayout1.ToolBar.Contains(devDept.Graphics.RenderContextUtility.ConvertPoint(e.GetPosition(viewportLayout1)))) return;
            if (viewportLayout1.GetViewCubeIcon().Contains(devDept.Graphics.RenderContextUtility.ConvertPoint(e.GetPosition(viewportLayout1)))) return;

            if (this.viewModel != null && e.ChangedButton == System.Windows.Input.MouseButton.Left && this.viewModel.CurrentView != Viewport3DViewType.SummaryView)
            {
                Point p = null;
                viewportLayout1.ScreenToPlane(devDept.Graphics.RenderContextUtility.ConvertPoint(e.GetPosition(viewportLayout1)), Plane.XY, out p);
                if (p != null)
                {
                    // The release point is snapped like the press point, so both ends of a
                    // two-point item lie on the grid.
                    this.SnapToGrid(ref p);

                    switch (this.viewModel.CurrentAction)
                    {
                        case Viewport3DActionType.MoveNode:
                            // The node moves only if a drag started (cursorPos is set) and
                            // CanMoveNode accepts the target. The new position is written in
                            // millimetres through the node view model.
                            if (this.viewModel.SelectedNode != null && cursorPos != null &&
                               this.viewModel.CanMoveNode(this.viewModel.SelectedNode.Node, p.X / ScaleFactor, p.Y / ScaleFactor))
                            {
                                this.viewModel.SelectedNode.XValue = p.X / ScaleFactor;
                                this.viewModel.SelectedNode.YValue = p.Y / ScaleFactor;
                                this.Render();
                            }
                            break;
                        case Viewport3DActionType.AddLineSupport:
                            // Adds a line support from the start point to the release point, both
                            // in millimetres.
                            if (actionStartPos != null && this.viewModel.CanAddLineSupport(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor))
                            {
                                this.viewModel.AddLineSupport(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor);
                                this.Render();
                            }
                            break;
                        case Viewport3DActionType.AddLineLoad:
                            if (actionStartPos != null && this.viewModel.CanAddLineLoad(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor))
                            {
                                this.viewModel.AddLineLoad(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor);
                                this.Render();
                            }
                            break;
                        case Viewport3DActionType.AddAreaLoad:
                            if (actionStartPos != null && this.viewModel.CanAddAreaLoad(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor))
                            {
                                this.viewModel.AddAreaLoad(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor);
                                this.Render();
                            }
                            break;
                        case Viewport3DActionType.AddCircularHole:
                            if (actionStartPos != null)
                            {
                                // The radius is the distance between the centre and the release
                                // point. Centre (1.0, 1.0) and release (1.3, 1.4) give 0.5, which
                                // is 500 mm.
                                var radius = Math.Sqrt(Math.Pow(p.X - actionStartPos.X, 2) + Math.Pow(p.Y - actionStartPos.Y, 2));
                                if (this.viewModel.CanAddCircularHole(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, radius / ScaleFactor))
                                {
                                    this.viewModel.AddCircularHole(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, radius / ScaleFactor);
                                    this.Render();
                                }
                            }
                            break;
                        case Viewport3DActionType.AddCircularUpstand:
                            if (actionStartPos != null)
                            {
                                var radius = Math.Sqrt(Math.Pow(p.X - actionStartPos.X, 2) + Math.Pow(p.Y - actionStartPos.Y, 2));
                                if (this.viewModel.CanAddCircularUpstand(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, radius / ScaleFactor))
                                {
                                    this.viewModel.AddCircularUpstand(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, radius / ScaleFactor);
                                    this.Render();
                                }
                            }
                            break;
                        case Viewport3DActionType.AddRectangularHole:
                            if (actionStartPos != null && this.viewModel.CanAddRectangularHole(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor))
                            {
                                this.viewModel.AddRectangularHole(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor);
                                this.Render();
                            }
                            break;
                        case Viewport3DActionType.AddRectangularUpstand:
                            if (actionStartPos != null && this.viewModel.CanAddRectangularUpstand(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor))
                            {
                                this.viewModel.AddRectangularUpstand(actionStartPos.X / ScaleFactor, actionStartPos.Y / ScaleFactor, p.X / ScaleFactor, p.Y / ScaleFactor);
                                this.Render();
                            }
                            break;
                    }
                }
                // The start state is cleared after every left release, whether or not an item was
                // added.
                actionStartPos = null;
                if (actionStartPointEntity != null)
                {
                    viewportLayout1.Entities.Remove(actionStartPointEntity);
                    actionStartPointEntity = null;
                }
                if (actionIntermediateEntity != null)
                {
                    viewportLayout1.Entities.Remove(actionIntermediateEntity);
                    actionIntermediateEntity = null;
                }
                viewportLayout1.Invalidate();

            }
            // The overlay is removed whatever button was released, which also ends any node drag.
            if (overlayEntity != null)
            {
                cursorPos = null;
                viewportLayout1.Entities.Remove(overlayEntity);
                overlayEntity = null;
                viewportLayout1.Invalidate();
            }
            // Recreates the overlay under the cursor at once instead of waiting for the next mouse
            // move.
            viewportLayout1_MouseMove(this, e);
        }

        /// <summary>
        /// Zooms to fit once the scene has been initialised.
        /// </summary>
        private void viewportLayout1_InitializeScene(object sender, EventArgs e)
        {
            this.viewportLayout1.ZoomFit();
        }

        /// <summary>
        /// Focuses the viewport when the pointer enters, so it receives input without a click.
        /// </summary>
        private void viewportLayout1_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!this.viewportLayout1.IsFocused) this.viewportLayout1.Focus();
        }
    }
}
