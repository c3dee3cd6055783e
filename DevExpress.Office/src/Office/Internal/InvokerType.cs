using DevExpress.Compatibility.System.Windows.Threading;
using System.Windows.Threading;
using DevExpress.Compatibility.System.Windows;
#if !DXPORTABLE
using DevExpress.Utils;
using DevExpress.Utils.Internal;
#endif
namespace DevExpress.Office.Internal {
	#region InvokerType
	public enum InvokerType {
		MouseMove,
		Refresh,
		Any
	}
	#endregion
}
