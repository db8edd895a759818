using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Vellanex.Dallarel
{
    /// <summary>
    /// The data center's log. Entries are added through Sync (the window's dispatcher) when it is
    /// set, and each one is shown by ToolTipPresenter.
    /// </summary>
    public static class LogProvider
    {
        public enum LogEntryType
        {
            Error,
            Warning,
            Information,
            Success,
            ERROR = Error,
            INFO = Information
        }

        public interface IShowToolTip
        {
            void ShowTooltip(string texto, LogEntryType type);
        }

        public class LogEntry
        {
            public DateTime Time { get; set; }
            public LogEntryType Type { get; set; }
            public string Text { get; set; }
            public string Group { get; set; }
        }

        /// <summary>
        /// The group of the entries added here: the ToolTip of the main window's first log tab.
        /// </summary>
        public const string DataCenterGroup = "Data Center";

        public static ObservableCollection<LogEntry> LogEntries = new ObservableCollection<LogEntry>();
        public static Dispatcher Sync = null;
        public static IShowToolTip ToolTipPresenter = null;

        public static void Add(LogEntryType type, string text)
        {
            LogEntry entry = new LogEntry { Time = DateTime.Now, Type = type, Text = text, Group = DataCenterGroup };
            if (Sync != null)
            {
                Sync.BeginInvoke(new Action(() => Append(entry)));
            }
            else
            {
                lock (LogEntries)
                {
                    Append(entry);
                }
            }
        }

        private static void Append(LogEntry entry)
        {
            LogEntries.Add(entry);
            if (ToolTipPresenter != null)
            {
                ToolTipPresenter.ShowTooltip(entry.Text, entry.Type);
            }
        }
    }
}
