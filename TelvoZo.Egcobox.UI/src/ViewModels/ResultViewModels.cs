using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TelvoZo.Egcobox.Entities;
using torronia.Toolkit.Geometry;

namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// An entry of the result view choice.
    /// </summary>
    public class ResultViewItem
    {
        public ResultViewItem(Viewport3DResultViewType item, string name)
        {
            Item = item;
            Name = name;
        }

        public Viewport3DResultViewType Item { get; }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The check of one Egcobox section. StatusOK is null while it is not checked.
    /// </summary>
    public abstract class EgcoboxSectionResultViewModel
    {
        protected EgcoboxSectionResultViewModel(string sectionDisplayName, bool? statusOK)
        {
            SectionDisplayName = sectionDisplayName;
            StatusOK = statusOK;
        }

        public string SectionDisplayName { get; }

        public bool? StatusOK { get; }
    }

    /// <summary>
    /// A section along one connection edge, from StartPoint to EndPoint (mm).
    /// </summary>
    public class StraightSectionResultViewModel : EgcoboxSectionResultViewModel
    {
        public StraightSectionResultViewModel(string sectionDisplayName, bool? statusOK, EgcoboxConnection egcoboxConnection, Point2d startPoint, Point2d endPoint)
            : base(sectionDisplayName, statusOK)
        {
            EgcoboxConnection = egcoboxConnection;
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public EgcoboxConnection EgcoboxConnection { get; }

        public Point2d StartPoint { get; }

        public Point2d EndPoint { get; }
    }

    /// <summary>
    /// A section around the corner where two connection edges meet.
    /// </summary>
    public class CornerSectionResultViewModel : EgcoboxSectionResultViewModel
    {
        public CornerSectionResultViewModel(string sectionDisplayName, bool? statusOK, EgcoboxConnection firstConnection, EgcoboxConnection secondConnection,
            Point2d startPoint, Point2d cornerPoint, Point2d endPoint)
            : base(sectionDisplayName, statusOK)
        {
            FirstConnection = firstConnection;
            SecondConnection = secondConnection;
            StartPoint = startPoint;
            CornerPoint = cornerPoint;
            EndPoint = endPoint;
        }

        public EgcoboxConnection FirstConnection { get; }

        public EgcoboxConnection SecondConnection { get; }

        public Point2d StartPoint { get; }

        public Point2d CornerPoint { get; }

        public Point2d EndPoint { get; }
    }

    /// <summary>
    /// A section of a connection edge held at both ends, as in a loggia.
    /// </summary>
    public class LoggiaSectionResultViewModel : EgcoboxSectionResultViewModel
    {
        public LoggiaSectionResultViewModel(string sectionDisplayName, bool? statusOK, EgcoboxConnection connection, Point2d startPoint, Point2d endPoint)
            : base(sectionDisplayName, statusOK)
        {
            Connection = connection;
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public EgcoboxConnection Connection { get; }

        public Point2d StartPoint { get; }

        public Point2d EndPoint { get; }
    }

    /// <summary>
    /// A node of the finite element mesh: its number and place (mm).
    /// </summary>
    public class FiniteElementNodeViewModel
    {
        public FiniteElementNodeViewModel(int node, double xValue, double yValue)
        {
            Node = node;
            XValue = xValue;
            YValue = yValue;
        }

        public int Node { get; }

        public double XValue { get; }

        public double YValue { get; }
    }

    public class FiniteElementViewModel
    {
        public FiniteElementViewModel(IEnumerable<FiniteElementNodeViewModel> nodes)
        {
            Nodes = nodes.ToList();
        }

        public IReadOnlyList<FiniteElementNodeViewModel> Nodes { get; }

        public int NodeCount => Nodes.Count;
    }

    /// <summary>
    /// Deflection (mm) of a point.
    /// </summary>
    public class DeflectionPointViewModel
    {
        public DeflectionPointViewModel(double xValue, double yValue, double deflectionValue)
        {
            XValue = xValue;
            YValue = yValue;
            DeflectionValue = deflectionValue;
        }

        public double XValue { get; }

        public double YValue { get; }

        public double DeflectionValue { get; }

        public string Deflection => DeflectionValue.ToString("0.00 mm", CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Moment (kNm/m) and shear force (kN/m) at a supported slab point. SectionIds name the
    /// Egcobox sections the point belongs to; points sharing a group id lie on one line.
    /// </summary>
    public class ReactionPointViewModel
    {
        private readonly string shearForceFormat;

        /// <summary>
        /// The shear force is per metre, except at a point support, whose unit is "kN".
        /// </summary>
        public ReactionPointViewModel(double xValue, double yValue, double momentValue, double shearForceValue, IEnumerable<int> sectionIds, IEnumerable<int> groupIds, string shearForceUnit = "kN/m")
        {
            shearForceFormat = "0.00 " + shearForceUnit;
            XValue = xValue;
            YValue = yValue;
            MomentValue = momentValue;
            ShearForceValue = shearForceValue;
            SectionIds = sectionIds.ToList();
            GroupIds = new HashSet<int>(groupIds);
        }

        public double XValue { get; }

        public double YValue { get; }

        public double MomentValue { get; }

        public string Moment => MomentValue.ToString("0.00 kNm/m", CultureInfo.CurrentCulture);

        public double ShearForceValue { get; }

        public string ShearForce => ShearForceValue.ToString(shearForceFormat, CultureInfo.CurrentCulture);

        public List<int> SectionIds { get; }

        public HashSet<int> GroupIds { get; }

        public bool IsEgcoboxSupportNode => SectionIds.Count > 0;
    }

    /// <summary>
    /// The results of one load combination: deflections by mesh node number and the reactions
    /// ordered along each group, with the extremes of each sign (null when there is none).
    /// </summary>
    public class LoadCombinationResultViewModel
    {
        private readonly IDictionary<int, DeflectionPointViewModel> deflections;

        public LoadCombinationResultViewModel(string name, IDictionary<int, DeflectionPointViewModel> deflections, IEnumerable<ReactionPointViewModel> reactions)
        {
            Name = name;
            this.deflections = deflections;
            Reactions = reactions.ToList();
            MaxNegDeflection = Extreme(deflections.Values, d => -d.DeflectionValue);
            MaxPosDeflection = Extreme(deflections.Values, d => d.DeflectionValue);
            MaxNegMoment = Extreme(Reactions, r => -r.MomentValue);
            MaxPosMoment = Extreme(Reactions, r => r.MomentValue);
            MaxNegShearForce = Extreme(Reactions, r => -r.ShearForceValue);
            MaxPosShearForce = Extreme(Reactions, r => r.ShearForceValue);
        }

        public string Name { get; }

        public IReadOnlyList<ReactionPointViewModel> Reactions { get; }

        public DeflectionPointViewModel MaxNegDeflection { get; }

        public DeflectionPointViewModel MaxPosDeflection { get; }

        public ReactionPointViewModel MaxNegMoment { get; }

        public ReactionPointViewModel MaxPosMoment { get; }

        public ReactionPointViewModel MaxNegShearForce { get; }

        public ReactionPointViewModel MaxPosShearForce { get; }

        /// <summary>
        /// The deflection at a mesh node, or null when there is none.
        /// </summary>
        public DeflectionPointViewModel GetDeflection(int node)
        {
            return deflections.TryGetValue(node, out DeflectionPointViewModel deflection) ? deflection : null;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The item with the largest positive value, or null.
        /// </summary>
        private static T Extreme<T>(IEnumerable<T> items, Func<T, double> value) where T : class
        {
            return items.Where(i => value(i) > 0).OrderByDescending(value).FirstOrDefault();
        }
    }
}
