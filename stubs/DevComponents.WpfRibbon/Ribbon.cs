// Stand-in for the commercial DevComponents WPF ribbon: plain WPF windows and controls with only the
// members TZDataCenter uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DevComponents.WpfRibbon
{
    public enum eRibbonVisualStyle
    {
        Office2007
    }

    /// <summary>The main window of a ribbon application.</summary>
    public class RibbonWindow : Window
    {
    }

    /// <summary>A dialog window.</summary>
    public class AdvWindow : Window
    {
    }

    /// <summary>The ribbon: one tab per RibbonTab.</summary>
    public class Ribbon : TabControl
    {
        public eRibbonVisualStyle VisualStyle { get; private set; }

        public void ChangeColorScheme(eRibbonVisualStyle style)
        {
            VisualStyle = style;
        }
    }

    /// <summary>A ribbon tab, showing its bars side by side.</summary>
    [ContentProperty("Bars")]
    public class RibbonTab : TabItem
    {
        private readonly StackPanel bars = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonTab()
        {
            Content = bars;
        }

        public UIElementCollection Bars
        {
            get { return bars.Children; }
        }
    }

    /// <summary>A titled group of buttons in a ribbon tab.</summary>
    public class RibbonBar : HeaderedItemsControl
    {
    }

    /// <summary>A ribbon button; its Header is its text.</summary>
    public class ButtonDropDown : Button
    {
        public object Header
        {
            get { return Content; }
            set { Content = value; }
        }
    }
}
