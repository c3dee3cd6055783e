// Stand-in: the DevExpress namespaces that part 001's using lines name. The real DevExpress
// assemblies are not served here; these empty declarations let 001 compile.
namespace DevExpress.Compatibility.System.Windows { }
namespace DevExpress.Compatibility.System.Windows.Controls { }
namespace DevExpress.Compatibility.System.Windows.Forms { }
namespace DevExpress.Compatibility.System.Windows.Threading { }
namespace DevExpress.Utils { }
namespace DevExpress.Utils.Internal { }
namespace DevExpress.XtraRichEdit { }
namespace DevExpress.XtraRichEdit.Localization { }
namespace DevExpress.XtraRichEdit.API.Native { }
namespace DevExpress.XtraRichEdit.Commands { }
namespace DevExpress.XtraRichEdit.Internal { }
namespace DevExpress.XtraPrinting.Native { }
namespace DevExpress.Xpf.Utils.Themes { }
