using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Vellanex.Dallarel
{
    /// <summary>
    /// A ListView whose view is sorted by a column when that column's header is clicked; a second
    /// click on the same column reverses the order.
    /// </summary>
    public class SortableListView : ListView
    {
        private string sortedBy;
        private ListSortDirection direction = ListSortDirection.Ascending;

        public SortableListView()
        {
            AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
        }

        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
            if (header == null || header.Column == null || !(header.Column.DisplayMemberBinding is Binding))
                return;

            string path = ((Binding)header.Column.DisplayMemberBinding).Path.Path;
            direction = (path == sortedBy && direction == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            sortedBy = path;

            Items.SortDescriptions.Clear();
            Items.SortDescriptions.Add(new SortDescription(path, direction));
        }
    }
}
