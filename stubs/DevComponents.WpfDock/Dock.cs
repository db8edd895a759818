// Stand-in for the commercial DevComponents WPF docking controls: plain WPF panels and tabs with only
// the members TZDataCenter uses. A dock window that may close is closed by a middle click on its tab.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevComponents.WpfDock
{
    public enum eDockVisualStyle
    {
        Office2007
    }

    /// <summary>The texts of the docking menus.</summary>
    public class DockSystemText
    {
        public string OptionsMenuHideText { get; set; }
        public string OptionsMenuAutoHideText { get; set; }
        public string OptionsMenuFloatingText { get; set; }
        public string OptionsMenuTabbedDocumentText { get; set; }
        public string OptionsMenuDockableText { get; set; }
        public string DockSelectorActiveToolWindowsText { get; set; }
        public string DockSelectorActiveFilesText { get; set; }
    }

    /// <summary>The area that holds the split panels, the last one filling what is left.</summary>
    public class DockSite : DockPanel
    {
        private readonly DockSystemText systemText = new DockSystemText();

        public DockSystemText SystemText
        {
            get { return systemText; }
        }

        public eDockVisualStyle VisualStyle { get; private set; }

        public void ChangeColorScheme(eDockVisualStyle style)
        {
            VisualStyle = style;
        }
    }

    public class SplitPanel : DockPanel
    {
    }

    /// <summary>Dock windows as tabs, each tab headed by its window's Header.</summary>
    public class DockWindowGroup : TabControl
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            DockWindow window = item as DockWindow;
            if (window != null)
            {
                TabItem tab = (TabItem)element;
                tab.Header = window.Header;
                tab.MouseDown += (sender, e) =>
                {
                    if (e.ChangedButton == MouseButton.Middle && window.CanClose)
                        window.Close();
                };
            }
        }
    }

    /// <summary>A dockable window: its content, filling the window; a group's tab shows its header.</summary>
    public class DockWindow : HeaderedContentControl
    {
        public bool CanClose { get; set; }
        public bool CanDockBottom { get; set; }
        public bool CanDockLeft { get; set; }
        public bool CanDockRight { get; set; }
        public bool CanDockTop { get; set; }
        public bool CanAutoHide { get; set; }
        public bool CanFloat { get; set; }
        public bool IsAutoHide { get; set; }

        public event RoutedEventHandler Closed;

        public DockWindow()
        {
            CanClose = true;
            Template = new ControlTemplate(typeof(DockWindow)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
        }

        /// <summary>Takes the window out of its group or panel and tells of it.</summary>
        public void Close()
        {
            ItemsControl group = LogicalTreeHelper.GetParent(this) as ItemsControl;
            Panel panel = LogicalTreeHelper.GetParent(this) as Panel;
            if (group != null)
                group.Items.Remove(this);
            else if (panel != null)
                panel.Children.Remove(this);
            if (Closed != null)
                Closed(this, new RoutedEventArgs());
        }
    }
}
