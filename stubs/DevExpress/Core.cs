// Stand-in for the DevExpress WPF core types that part 002 uses (windows, message box, theme
// name); it draws plain WPF elements.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/ribbon", "DevExpress.Xpf.Ribbon")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/docking", "DevExpress.Xpf.Docking")]

namespace DevExpress.Xpf.Core
{
    public class DXWindow : Window { }

    public static class DXMessageBox
    {
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
            => MessageBox.Show(owner, messageBoxText, caption, button, icon);
    }

    public static class ThemeManager
    {
        // Only kept on the element; the stand-in has no themes.
        public static readonly DependencyProperty ThemeNameProperty =
            DependencyProperty.RegisterAttached("ThemeName", typeof(string), typeof(ThemeManager));
    }

    // A collection whose items become logical children of its owner, so that they inherit the
    // owner's DataContext and find names in the window's name scope. adopt(old, new).
    internal sealed class LogicalList<T> : Collection<T>
    {
        private readonly Action<object, object> adopt;

        internal LogicalList(Action<object, object> adopt) { this.adopt = adopt; }

        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); adopt(null, item); }
        protected override void SetItem(int index, T item) { adopt(this[index], item); base.SetItem(index, item); }
        protected override void RemoveItem(int index) { adopt(this[index], null); base.RemoveItem(index); }
        protected override void ClearItems() { foreach (var item in this) adopt(item, null); base.ClearItems(); }
    }

    internal static class Bindings
    {
        // Binds target's property one way (unless told otherwise) to source's property.
        internal static T Bind<T>(this T target, DependencyProperty property, DependencyObject source, DependencyProperty sourceProperty,
            BindingMode mode = BindingMode.OneWay) where T : FrameworkElement
        {
            target.SetBinding(property, new Binding { Source = source, Path = new PropertyPath(sourceProperty), Mode = mode });
            return target;
        }

        // The base class's logical children followed by the extra ones.
        internal static IEnumerator With(this IEnumerator children, IEnumerable more)
        {
            var all = new ArrayList();
            while (children != null && children.MoveNext()) all.Add(children.Current);
            foreach (var child in more) if (child != null) all.Add(child);
            return all.GetEnumerator();
        }
    }
}

namespace DevExpress.Xpf.LayoutControl
{
    // Part 002 only names this namespace; this panel is its one type.
    public class LayoutItem : System.Windows.Controls.ContentControl { }
}
