// Stand-in for the DevExpress WPF editors and edit settings that part 002 uses; it draws plain
// WPF elements (combo box, check box, list box).
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Editors
{
    // Settings make the editor a BarEditItem shows, bound two way to its EditValue.
    public abstract class BaseEditSettings : FrameworkElement
    {
        internal abstract FrameworkElement CreateEditor(BarEditItem item);
    }

    public class ComboBoxEditSettings : BaseEditSettings
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(ComboBoxEditSettings));
        public static readonly DependencyProperty DisplayMemberProperty =
            DependencyProperty.Register(nameof(DisplayMember), typeof(string), typeof(ComboBoxEditSettings));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }

        internal override FrameworkElement CreateEditor(BarEditItem item)
            => new ComboBox().Bind(ItemsControl.ItemsSourceProperty, this, ItemsSourceProperty)
                .Bind(ItemsControl.DisplayMemberPathProperty, this, DisplayMemberProperty)
                .Bind(Selector.SelectedItemProperty, item, BarEditItem.EditValueProperty, BindingMode.TwoWay);
    }

    public class CheckEditSettings : BaseEditSettings
    {
        internal override FrameworkElement CreateEditor(BarEditItem item)
            => new CheckBox().Bind(ToggleButton.IsCheckedProperty, item, BarEditItem.EditValueProperty, BindingMode.TwoWay);
    }

    public class ListBoxEdit : ListBox
    {
        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(nameof(DisplayMember), typeof(string),
            typeof(ListBoxEdit), new PropertyMetadata(null, (d, e) => ((ListBoxEdit)d).DisplayMemberPath = (string)e.NewValue));

        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }

        public event RoutedEventHandler SelectedIndexChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedIndexChanged?.Invoke(this, new RoutedEventArgs());
        }
    }
}
