using System;
using System.Windows;
#if !DXPORTABLE
#endif
using System.Resources;
using System.ComponentModel;
using System.Reflection;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Localization;
using System.Windows.Controls;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.Xpf.Utils.Themes;
using DevExpress.Office.Internal;
using System.Text;
using DevExpress.Utils;
using DevExpress.Utils.Internal;
using DevExpress.XtraRichEdit.Internal;
using DevExpress.Compatibility.System.Windows;
using DevExpress.Compatibility.System.Windows.Forms;
using System.Windows.Ink;
namespace DevExpress.Xpf.RichEdit.Localization {
	#region DevExpressXpfRichEditLocalizedDescriptionAttribute
	[AttributeUsage(AttributeTargets.All)]
	class DevExpressXpfRichEditLocalizedDescriptionAttribute : DescriptionAttribute {
		static ResourceManager rm;
		bool loaded;
		public DevExpressXpfRichEditLocalizedDescriptionAttribute(string name) : base(name) { }
		public override string Description {
			get {
				if(!loaded) {
					loaded = true;
					if(rm == null) {
						lock(typeof(DevExpressXpfRichEditLocalizedDescriptionAttribute)) {
							if(rm == null) {
								rm = new ResourceManager("DevExpress.XtraRichEdit.Descriptions", typeof(DevExpressXpfRichEditLocalizedDescriptionAttribute).Assembly);
							}
						}
					}
					DescriptionValue = rm.GetString(base.Description);
				}
				return base.Description;
			}
		}
	}
	#endregion
}
