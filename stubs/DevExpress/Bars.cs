// Stand-in for the DevExpress WPF bar items, item links and gallery that part 002 uses; it draws
// plain WPF elements. Items live in BarManager.Items; each link shows a fresh element bound to
// the item it names, so the item's bindings to the view model drive what the link shows.
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.Bars
{
    public class BarManager : ContentControl
    {
        public BarManager()
        {
            Items = new LogicalList<BarItem>((old, item) =>
            {
                if (old != null) RemoveLogicalChild(old);
                if (item != null) AddLogicalChild(item);
            });
        }

        public Collection<BarItem> Items { get; }

        protected override IEnumerator LogicalChildren => base.LogicalChildren.With(Items);
    }

    public abstract class BarItem : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(nameof(Content), typeof(object), typeof(BarItem));
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(BarItem));

        private readonly ArrayList children = new ArrayList();

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        protected override IEnumerator LogicalChildren => children.GetEnumerator();

        // The element a link shows for this item.
        internal abstract FrameworkElement CreateView();

        // A button showing the item's content; a click executes the item's Command.
        internal T Commanded<T>(T button) where T : ButtonBase
            => button.Bind(ContentControl.ContentProperty, this, ContentProperty)
                .Bind(ButtonBase.CommandProperty, this, CommandProperty);

        // Replaces the logical child old by item (either may be null).
        internal void Adopt(object old, object item)
        {
            if (old != null) { children.Remove(old); RemoveLogicalChild(old); }
            if (item != null) { children.Add(item); AddLogicalChild(item); }
        }
    }

    public class BarButtonItem : BarItem
    {
        internal override FrameworkElement CreateView() => Commanded(new Button());
    }

    public class BarCheckItem : BarItem
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool?),
            typeof(BarCheckItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        internal override FrameworkElement CreateView()
            => Commanded(new ToggleButton()).Bind(ToggleButton.IsCheckedProperty, this, IsCheckedProperty, BindingMode.TwoWay);
    }

    public class BarEditItem : BarItem
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(nameof(EditValue), typeof(object),
            typeof(BarEditItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private BaseEditSettings editSettings;

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }

        public BaseEditSettings EditSettings
        {
            get => editSettings;
            set { Adopt(editSettings, value); editSettings = value; }
        }

        // The caption, then the editor the settings make; without settings a text box.
        internal override FrameworkElement CreateView()
        {
            var caption = new ContentPresenter().Bind(ContentPresenter.ContentProperty, this, ContentProperty);
            DockPanel.SetDock(caption, Dock.Left);
            var editor = editSettings?.CreateEditor(this) ?? new TextBox().Bind(TextBox.TextProperty, this, EditValueProperty, BindingMode.TwoWay);
            return new DockPanel { Children = { caption, editor } };
        }
    }

    public class BarStaticItem : BarItem
    {
        internal override FrameworkElement CreateView() => new ContentPresenter().Bind(ContentPresenter.ContentProperty, this, ContentProperty);
    }

    [ContentProperty("ItemLinks")]
    public class BarSubItem : BarItem
    {
        public BarSubItem() { ItemLinks = new LogicalList<BarItemLink>(Adopt); }

        public Collection<BarItemLink> ItemLinks { get; }

        // A menu headed by the content, holding the linked items.
        internal override FrameworkElement CreateView()
        {
            var menu = new MenuItem().Bind(HeaderedItemsControl.HeaderProperty, this, ContentProperty);
            // The menu is filled once, from the links that name an item when the view is made, so
            // links added later do not show in this stub; a DevExpress BarSubItem shows its
            // current links each time its menu opens.
            foreach (var item in ItemLinks.Select(l => l.Item).Where(i => i != null)) menu.Items.Add(item.CreateView());
            return new Menu { Items = { menu } };
        }
    }

    // A link shows the bar item named by BarItemName, found in the window's name scope once shown.
    public abstract class BarItemLink : ContentControl
    {
        protected BarItemLink()
        {
            Loaded += (s, e) => { if (Content == null) Content = Item?.CreateView(); };
        }

        public string BarItemName { get; set; }

        internal BarItem Item => FindName(BarItemName) as BarItem;
    }

    public class BarButtonItemLink : BarItemLink { }
    public class BarCheckItemLink : BarItemLink { }
    public class BarEditItemLink : BarItemLink { }
    public class BarSubItemLink : BarItemLink { }
    public class BarStaticItemLink : BarItemLink { }

    // Gallery and group are item holders only; RibbonGalleryBarItem draws their items.
    public class Gallery : ItemsControl
    {
        public ItemCollection Groups => Items;
    }

    public class GalleryItemGroup : ItemsControl { }

    public class GalleryItem : FrameworkElement
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(object), typeof(GalleryItem));
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(GalleryItem));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(GalleryItem));

        public object Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    }
}
