using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using DevExpress.Compatibility.System.Windows.Controls;
using DevExpress.Compatibility.System.Windows;
using DevExpress.Compatibility.System.Windows.Forms;
using DevExpress.Compatibility.System.Windows.Threading;
#if DXPORTABLE
using System.Windows.Threading;
#endif
namespace DevExpress.Office.Internal {
	public interface IXpfOfficeScrollbar : IOfficeScrollbar {
		Visibility Visibility { get; set; }
		double ViewportSize { get; set; }
		System.Windows.Threading.Dispatcher Dispatcher { get; }
		GeneralTransform TransformToVisual(UIElement visual);
	}
}
