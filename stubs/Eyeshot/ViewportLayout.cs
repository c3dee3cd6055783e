// Stand-in for the Eyeshot 3D control that part 002 uses: a plain WPF element that draws
// nothing. It keeps the entities and labels it is given; picking finds nothing under the cursor,
// and a screen point maps onto the plane through a plain top view.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    public enum mouseButtonsZPR { Right }

    public enum modifierKeys { None, Control }

    public enum actionType { None }

    public enum colorMethodType { byEntity }

    public class ViewportLayout : FrameworkElement
    {
        private readonly Grid grid = new Grid();
        private readonly ViewCubeIcon viewCubeIcon = new ViewCubeIcon();
        private bool sceneInitialized;

        public ViewportLayout()
        {
            Focusable = true;
            Loaded += (s, e) =>
            {
                if (sceneInitialized) return;
                sceneInitialized = true;
                InitializeScene?.Invoke(this, EventArgs.Empty);
            };
        }

        // Raised once, when the control is first loaded.
        public event EventHandler InitializeScene;

        public List<Viewport> Viewports { get; } = new List<Viewport>();

        public EntityList Entities { get; } = new EntityList();

        public List<Label> Labels { get; } = new List<Label>();

        // The stand-in runs no zoom, pan or rotate action of its own.
        public actionType ActionMode => actionType.None;

        public ToolBar ToolBar { get; } = new ToolBar();

        // The stand-in has nothing to unlock; the key is not kept.
        public void Unlock(string licenseKey) { }

        public Grid GetGrid() => grid;

        public ViewCubeIcon GetViewCubeIcon() => viewCubeIcon;

        public void Invalidate() => InvalidateVisual();

        public void ZoomFit() { }

        // The top view of the stand-in: the origin at the bottom left corner, y upwards, a fixed
        // number of pixels a metre, whatever the plane.
        private const double PixelsPerMetre = 100;

        public bool ScreenToPlane(System.Drawing.Point mousePosition, Plane plane, out Point3D point)
        {
            point = new Point3D(mousePosition.X / PixelsPerMetre, (ActualHeight - mousePosition.Y) / PixelsPerMetre);
            return true;
        }

        public int GetEntityUnderMouseCursor(System.Drawing.Point mousePosition, bool option) => -1;

        // A transparent fill, so that the mouse events reach the control.
        protected override void OnRender(DrawingContext drawingContext)
            => drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
    }

    public class Viewport
    {
        public NavigationSettings Pan { get; } = new NavigationSettings();

        public NavigationSettings Rotate { get; } = new NavigationSettings();
    }

    public class NavigationSettings
    {
        public MouseButton MouseButton { get; set; }
    }

    public class MouseButton
    {
        public MouseButton(mouseButtonsZPR button, modifierKeys modifier) { }
    }

    public class Grid
    {
        public Point3D Min { get; set; }

        public Point3D Max { get; set; }

        public bool Visible { get; set; } = true;
    }

    // The toolbar and view cube are not drawn, so no point lies on them.
    public class ToolBar
    {
        public bool Contains(System.Drawing.Point point) => false;
    }

    public class ViewCubeIcon
    {
        public bool Contains(System.Drawing.Point point) => false;
    }

    public class EntityList : List<Entity>
    {
        public void Add(Entity entity, int layerIndex) => Add(entity);

        public void Add(Entity entity, int layerIndex, System.Drawing.Color color)
        {
            entity.Color = color;
            Add(entity);
        }

        public void AddRange(IEnumerable<Entity> entities, int layerIndex, System.Drawing.Color color)
        {
            foreach (var entity in entities) Add(entity, layerIndex, color);
        }

        public void Regen() { }
    }
}

namespace devDept.Graphics
{
    public static class RenderContextUtility
    {
        public static System.Drawing.Point ConvertPoint(System.Windows.Point point) => new System.Drawing.Point((int)point.X, (int)point.Y);
    }
}
