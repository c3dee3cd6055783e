// Stand-in for the DevExpress WPF docking elements that part 002 uses; it draws plain WPF
// elements: a layout group lays its panels side by side in one row.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Docking
{
    public class DockLayoutManager : ContentControl { }

    public class LayoutGroup : UniformGrid
    {
        public LayoutGroup() { Rows = 1; }
    }

    public class LayoutPanel : ContentControl
    {
        // The stand-in draws no caption either way.
        public bool ShowCaption { get; set; }
    }
}
