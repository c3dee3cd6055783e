/*
 * Wraps model objects in view models. The base stores the wrapped object as Entity, and each
 * subclass exposes it through a typed property that casts Entity back. Abstract intermediate
 * classes group the wrappers into upstand items, connection and support items, and load items, so
 * callers can tell the kinds apart by type. Only NodeViewModel adds behaviour: writing its
 * coordinates moves the wrapped node in place, raises change notifications and then runs a
 * callback. Edges hold the node objects themselves, so they follow the move.
 */
using System;
using TelvoZo.Egcobox.Entities;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// Wraps one model object of the position; the viewport finds the wrapper of a picked object
    /// by comparing Entity by reference.
    /// </summary>
    public abstract class ItemViewModel : ViewModelBase
    {
        /// <summary>
        /// The entity is stored as given without a null check; each subclass constructor fixes its
        /// type.
        /// </summary>
        protected ItemViewModel(object entity)
        {
            Entity = entity;
        }

        public object Entity { get; }
    }

    public class NodeViewModel : ItemViewModel
    {
        /// <summary>
        /// Move calls this without a null check, so a callback must always be supplied.
        /// </summary>
        private readonly Action changed;

        /// <param name="changed">Called after XValue or YValue moved the node.</param>
        public NodeViewModel(Node node, Action changed) : base(node)
        {
            this.changed = changed;
        }

        /// <summary>
        /// This cast cannot fail because the only constructor takes a Node.
        /// </summary>
        public Node Node => (Node)Entity;

        /// <summary>
        /// X of the node in mm; writing moves the node.
        /// </summary>
        public double XValue
        {
            get { return Node.X; }
            // The current Y is passed through unchanged, so only X moves; both setters share Move.
            set { Move(value, Node.Y); }
        }

        public double YValue
        {
            get { return Node.Y; }
            set { Move(Node.X, value); }
        }

        private void Move(double x, double y)
        {
            // Exact equality check: writing back an unchanged value raises no notifications and
            // skips the callback.
            if (x == Node.X && y == Node.Y) return;
            Node.X = x;
            Node.Y = y;
            // Both properties are announced, whichever of the two actually changed.
            OnPropertyChanged(nameof(XValue));
            OnPropertyChanged(nameof(YValue));
            // The callback runs last, so it already sees the node at its new coordinates.
            changed();
        }
    }

    public class HoleViewModel : ItemViewModel
    {
        public HoleViewModel(Hole hole) : base(hole)
        {
        }

        public Hole Hole => (Hole)Entity;
    }

    public abstract class UpstandItemViewModel : ItemViewModel
    {
        protected UpstandItemViewModel(object entity) : base(entity)
        {
        }
    }

    public class UpstandViewModel : UpstandItemViewModel
    {
        public UpstandViewModel(Upstand upstand) : base(upstand)
        {
        }

        public Upstand Upstand => (Upstand)Entity;
    }

    public class EdgeUpstandViewModel : UpstandItemViewModel
    {
        public EdgeUpstandViewModel(EdgeUpstand edgeUpstand) : base(edgeUpstand)
        {
        }

        public EdgeUpstand EdgeUpstand => (EdgeUpstand)Entity;
    }

    public abstract class ConnectionAndSupportItemViewModel : ItemViewModel
    {
        protected ConnectionAndSupportItemViewModel(object entity) : base(entity)
        {
        }
    }

    public class PointSupportViewModel : ConnectionAndSupportItemViewModel
    {
        public PointSupportViewModel(PointSupport pointSupport) : base(pointSupport)
        {
        }

        public PointSupport PointSupport => (PointSupport)Entity;
    }

    public class LineSupportViewModel : ConnectionAndSupportItemViewModel
    {
        public LineSupportViewModel(LineSupport lineSupport) : base(lineSupport)
        {
        }

        public LineSupport LineSupport => (LineSupport)Entity;
    }

    public class EgcoboxConnectionViewModel : ConnectionAndSupportItemViewModel
    {
        public EgcoboxConnectionViewModel(EgcoboxConnection egcoboxConnection) : base(egcoboxConnection)
        {
        }

        public EgcoboxConnection EgcoboxConnection => (EgcoboxConnection)Entity;
    }

    public abstract class LoadItemViewModel : ItemViewModel
    {
        /// <summary>
        /// Unlike the other group bases, this one accepts only a Load.
        /// </summary>
        protected LoadItemViewModel(Load load) : base(load)
        {
        }
    }

    public class PointLoadViewModel : LoadItemViewModel
    {
        public PointLoadViewModel(PointLoad pointLoad) : base(pointLoad)
        {
        }

        public PointLoad PointLoad => (PointLoad)Entity;
    }

    public class LineLoadViewModel : LoadItemViewModel
    {
        public LineLoadViewModel(LineLoad lineLoad) : base(lineLoad)
        {
        }

        public LineLoad LineLoad => (LineLoad)Entity;
    }

    public class AreaLoadViewModel : LoadItemViewModel
    {
        public AreaLoadViewModel(AreaLoad areaLoad) : base(areaLoad)
        {
        }

        public AreaLoad AreaLoad => (AreaLoad)Entity;
    }

    public class HandrailViewModel : LoadItemViewModel
    {
        public HandrailViewModel(Handrail handrail) : base(handrail)
        {
        }

        /// <summary>
        /// A handrail is both a load and an edge item, yet it is grouped with the loads here.
        /// </summary>
        public Handrail Handrail => (Handrail)Entity;
    }
}
