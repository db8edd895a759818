/*
 * Shows the shared LogProvider.LogEntries through a filtered view, so that each LogControl lists
 * only the entries whose Group equals its own Group.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Vellanex.Dallarel
{
    /// <summary>
    /// Interaction logic for LogControl.xaml
    /// </summary>
    public partial class LogControl : UserControl
    {
        public CollectionViewSource EntriesViewSource;

        /// <summary>
        /// The setter does not refresh EntriesViewSource, so a new Group takes effect only when the
        /// view is next filtered.
        /// </summary>
        public string Group { get { return _group; } set { _group = value; } } private string _group = String.Empty;

        public LogControl()
        {
            this.InitializeComponent();
            
            // Insert code required on object creation below this point.
            this.EntriesViewSource= new CollectionViewSource();
            EntriesViewSource.Source = LogProvider.LogEntries;
            EntriesViewSource.Filter += new FilterEventHandler(EntriesViewSource_Filter);
            LogListView.ItemsSource = EntriesViewSource.View;
        }

        private void EntriesViewSource_Filter(object sender, FilterEventArgs e)
        {
            LogProvider.LogEntry entry = (LogProvider.LogEntry)e.Item;
            // Uses ordinal string equality, so groups differing only in case are treated as
            // different.
            e.Accepted = entry.Group == Group;
        }
    }
}
