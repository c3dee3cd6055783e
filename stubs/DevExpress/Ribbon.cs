// Stand-in for the DevExpress WPF ribbon controls that part 002 uses; it draws plain WPF
// elements: the ribbon is a tab control with one tab per page, the application menu a tab of its
// own, and the status bar a panel of item links.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Ribbon
{
    public class DXRibbonWindow : Window { }

    public class RibbonGalleryBarItem : BarItem
    {
        private Gallery gallery;

        public Gallery Gallery
        {
            get => gallery;
            set { Adopt(gallery, value); gallery = value; }
        }

        // The content, then one button per gallery item; a click executes the item's Command.
        internal override FrameworkElement CreateView()
        {
            var panel = new WrapPanel();
            panel.Children.Add(new ContentPresenter().Bind(ContentPresenter.ContentProperty, this, ContentProperty));
            var items = gallery?.Groups.OfType<GalleryItemGroup>().SelectMany(g => g.Items.OfType<GalleryItem>()) ?? Enumerable.Empty<GalleryItem>();
            foreach (var item in items)
            {
                // The parameter is bound first, since the command asks CanExecute when it is set.
                panel.Children.Add(new Button().Bind(ContentControl.ContentProperty, item, GalleryItem.CaptionProperty)
                    .Bind(Button.CommandParameterProperty, item, GalleryItem.CommandParameterProperty)
                    .Bind(Button.CommandProperty, item, GalleryItem.CommandProperty));
            }
            return panel;
        }
    }

    public class RibbonGalleryBarItemLink : BarItemLink { }

    [ContentProperty("Categories")]
    public class RibbonControl : TabControl
    {
        private TabItem menuTab;
        private object lastPage;

        public Collection<RibbonDefaultPageCategory> Categories { get; } = new Collection<RibbonDefaultPageCategory>();

        public object ApplicationMenu { get; set; }

        // Once the XAML is read: the application menu's tab, then the pages; the first page shows.
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (ApplicationMenu != null) Items.Add(menuTab = new TabItem { Header = "File", Content = ApplicationMenu });
            foreach (var page in Categories.SelectMany(c => c.Pages)) Items.Add(page);
            SelectedItem = Items.OfType<RibbonPage>().FirstOrDefault();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is RibbonPage) lastPage = SelectedItem;
        }

        // Goes back from the application menu to the page shown before it.
        public void CloseApplicationMenu()
        {
            if (menuTab != null && menuTab.IsSelected) SelectedItem = lastPage;
        }
    }

    [ContentProperty("Pages")]
    public class RibbonDefaultPageCategory : FrameworkElement
    {
        public Collection<RibbonPage> Pages { get; } = new Collection<RibbonPage>();
    }

    [ContentProperty("Groups")]
    public class RibbonPage : TabItem
    {
        private readonly StackPanel groups = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonPage() { Content = groups; }

        public object Caption { get => Header; set => Header = value; }

        public UIElementCollection Groups => groups.Children;
    }

    [ContentProperty("ItemLinks")]
    public class RibbonPageGroup : GroupBox
    {
        private readonly StackPanel links = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonPageGroup() { Content = links; }

        public object Caption { get => Header; set => Header = value; }

        public UIElementCollection ItemLinks => links.Children;
    }

    public class BackstageViewControl : ItemsControl { }

    // The content as caption above the control pane.
    public class BackstageTabItem : DockPanel
    {
        private readonly ContentPresenter caption = new ContentPresenter();
        private UIElement controlPane;

        public BackstageTabItem()
        {
            SetDock(caption, Dock.Top);
            Children.Add(caption);
        }

        public object Content { get => caption.Content; set => caption.Content = value; }

        public UIElement ControlPane
        {
            get => controlPane;
            set
            {
                if (controlPane != null) Children.Remove(controlPane);
                controlPane = value;
                if (value != null) Children.Add(value);
            }
        }
    }

    public class RibbonStatusBarControl : DockPanel
    {
        private readonly StackPanel left = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly StackPanel right = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonStatusBarControl()
        {
            SetDock(right, Dock.Right);
            Children.Add(right);
            Children.Add(left);
        }

        public UIElementCollection LeftItemLinks => left.Children;

        public UIElementCollection RightItemLinks => right.Children;
    }
}
