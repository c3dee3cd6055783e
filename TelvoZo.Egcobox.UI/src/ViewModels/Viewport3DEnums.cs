namespace TelvoZo.Egcobox.UI.ViewModels
{
    /// <summary>
    /// What the viewport shows; each matches a ribbon page.
    /// </summary>
    public enum Viewport3DViewType
    {
        /// <summary>
        /// Everything at once, read-only.
        /// </summary>
        SummaryView,
        BalconyPlateView,
        SupportsView,
        LoadsView,
        ResultSectionsView
    }

    /// <summary>
    /// Which result the ResultSectionsView shows.
    /// </summary>
    public enum Viewport3DResultViewType
    {
        OverallDefinedSectionsView,
        OverallDeflectionsView,
        CornerReactionsView,
        SectionShearForcesView
    }

    /// <summary>
    /// What a left click in the viewport does.
    /// </summary>
    public enum Viewport3DActionType
    {
        /// <summary>
        /// Selects nodes, supports, connections, loads and section results.
        /// </summary>
        Select,
        SelectHole,
        SelectUpstand,
        MoveNode,
        AddNode,
        AddPointSupport,
        AddPointLoad,
        AddLineSupport,
        AddLineLoad,
        AddAreaLoad,
        AddCircularHole,
        AddCircularUpstand,
        AddRectangularHole,
        AddRectangularUpstand,
        AddEgcoboxConnection,
        AddHandrail,
        AddEdgeUpstand
    }
}
