/*
 * Shows the cache files with the .tzdb extension found in the CACHE subfolder of the configured
 * data folder as a list of CacheEntry rows. The constructor loads the files already present. A
 * FileSystemWatcher then keeps CacheFiles in step as files are created or deleted, and every
 * change to the collection is queued onto the UI dispatcher. The delete button only removes files
 * from disk; their rows disappear when the watcher reports the deletion and RemoveFile runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Shapes;

namespace Vellanex.Dallarel
{
    /// <summary>
    /// Interaction logic for CacheControl.xaml
    /// </summary>
    public partial class CacheControl : UserControl
    {
        /// <summary>
        /// Rows shown in the list, one per file name that parses. In this code they are changed
        /// only through dispatcher callbacks queued by AddFile and RemoveFile.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<CacheEntry> CacheFiles = new System.Collections.ObjectModel.ObservableCollection<CacheEntry>();
        public CollectionViewSource CacheViewSource;

        public FileSystemWatcher fsw;

        public CacheControl()
        {
            this.InitializeComponent();
            
            // Insert code required on object creation below this point.
            this.CacheViewSource = new CollectionViewSource();
            CacheViewSource.Source = this.CacheFiles;
            CacheListView.ItemsSource = this.CacheViewSource.View;

            // Existing files are listed before the watcher below is enabled, so a file created
            // between this scan and that point gets no row.
            string path = System.IO.Path.Combine(Properties.Settings.Default.Datafolder, "CACHE");
            string[] files = System.IO.Directory.GetFiles(path, "*.tzdb");
            foreach (string file in files)
            {
                AddFile(System.IO.Path.GetFileName( file));
            }

            // Only Created and Deleted are handled, so a renamed or rewritten file keeps its row
            // as first read, including its name and LastChange time.
            fsw = new FileSystemWatcher(path, "*.tzdb");
            fsw.Created += new FileSystemEventHandler(fsw_Created);
            fsw.Deleted += new FileSystemEventHandler(fsw_Deleted);
            fsw.IncludeSubdirectories = false;
            fsw.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Because subdirectories are not watched, e.Name is the bare file name, which matches the
        /// Filename that AddFile stores.
        /// </summary>
        void fsw_Deleted(object sender, FileSystemEventArgs e)
        {
            RemoveFile(e.Name);
        }

        void fsw_Created(object sender, FileSystemEventArgs e)
        {
            AddFile(e.Name);
        }

        /// <summary>
        /// Parses a name of the form symbol-periodicity[-A].ext, splitting on both '-' and '.'. For
        /// "petr4-daily-A.tzdb" the parts are petr4, daily, A and tzdb, giving Symbol PETR4 and
        /// Periodicity "Diário, After-market". For "petr4-daily.tzdb", parts[2] is the extension,
        /// so no suffix is added. Names with fewer than three parts, such as "abc.tzdb", are
        /// skipped and get no row.
        /// </summary>
        private void AddFile(string filename)
        {
            string folder = System.IO.Path.Combine(Properties.Settings.Default.Datafolder, "CACHE");

            string[] parts = filename.Split(new char[] { '-', '.' });

            if (parts.Length > 2)
            {
                string symbol = parts[0];
                string periodicity = TranslatePeriodicity(parts[1]);
                if (parts[2] == "A")
                    periodicity += ", After-market";

                // The write time is read on the calling thread, and only the finished entry is
                // built on the UI thread.
                DateTime lastchange = System.IO.File.GetLastWriteTime(System.IO.Path.Combine(folder, filename));
                // Watcher callbacks run outside the UI thread and CacheFiles is bound to the list,
                // so the add is queued to the Dispatcher instead of being done directly.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Threading.ThreadStart(delegate()
                {
                    CacheFiles.Add(new CacheEntry { Symbol = symbol.ToUpper(), Periodicity = periodicity, Filename = filename, LastChange = lastchange.ToString("dd-MM-yyyy HH:mm:ss") });
                }));
            }
        }

        private void RemoveFile(string filename)
        {
            // Queued in the same way as AddFile, so adds and removes reach CacheFiles in order on
            // the UI thread. A name that never got a row, such as one AddFile skipped, matches
            // nothing and is ignored.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Threading.ThreadStart(delegate()
            {
                CacheEntry entry = CacheFiles.Where(x => x.Filename == filename).FirstOrDefault();
                if (entry != null)
                {
                    CacheFiles.Remove(entry);
                }
            }));
        }

        /// <summary>
        /// Matches the token case-insensitively against a fixed set of names. Any other token is
        /// taken as a count of minutes, so "5" becomes "5 minutos", while "1" has its own singular
        /// text.
        /// </summary>
        private static string TranslatePeriodicity(string periodicity)
        {
            string result = "";
            
            if (String.Compare(periodicity, "1", true) == 0)
                result = "1 minuto";
            else if (String.Compare(periodicity, "hour", true) == 0)
                result = "60 minutos";
            else if (String.Compare(periodicity, "fourhours", true) == 0)
                result = "240 minutos";
            else if (String.Compare(periodicity, "daily", true) == 0)
                result = "Diário";
            else if (String.Compare(periodicity, "weekly", true) == 0)
                result = "Semanal";
            else if (String.Compare(periodicity, "monthly", true) == 0)
                result = "Mensal";
            else if (String.Compare(periodicity, "bimonthly", true) == 0)
                result = "Bimestral";
            else if (String.Compare(periodicity, "quarterly", true) == 0)
                result = "Trimestral";
            else if (String.Compare(periodicity, "fourmonths", true) == 0)
                result = "Quadrimestral";
            else if (String.Compare(periodicity, "semesterly", true) == 0)
                result = "Semestral";
            else if (String.Compare(periodicity, "yearly", true) == 0)
                result = "Anual";
            else
                result = periodicity + " minutos";
            
            return result;
        }

        private void ExcluirButton_Click(object sender, RoutedEventArgs e)
        {
            string folder = System.IO.Path.Combine(Properties.Settings.Default.Datafolder, "CACHE");
            // Rows are not removed here. Each deleted file raises the watcher's Deleted event, and
            // its queued removal can only run after this handler returns, so SelectedItems does
            // not change while it is being enumerated.
            if (CacheListView.SelectedItems.Count > 0)
            {
                foreach (CacheEntry entry in CacheListView.SelectedItems)
                {
                    try 
                    {
                        System.IO.File.Delete(System.IO.Path.Combine(folder, entry.Filename));
                    }
                    catch 
                    {
                        // A file that cannot be deleted is logged as a warning and the loop
                        // continues with the rest of the selection. Its row stays, because no
                        // Deleted event follows.
                        LogProvider.Add(LogProvider.LogEntryType.Warning, "Não foi possível excluir o arquivo " + entry.Filename);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One row of the cache list. Each setter raises PropertyChanged with the property's name, so
    /// bound cells refresh when a value is replaced.
    /// </summary>
    public class CacheEntry : System.ComponentModel.INotifyPropertyChanged
    {
        private string _symbol;
        private string _periodicity;
        private string _filename;
        private string _lastChange;

        /// <summary>
        /// String Symbol
        /// </summary>
        public string Symbol
        {
            get { return _symbol; }
            set { _symbol = value; NotifyChange("Symbol"); }
        }

        /// <summary>
        /// String Periodicity
        /// </summary>
        public string Periodicity
        {
            get { return _periodicity; }
            set { _periodicity = value; NotifyChange("Periodicity"); }
        }

        /// <summary>
        /// String Filename
        /// </summary>
        public string Filename
        {
            get { return _filename; }
            set { _filename = value; NotifyChange("Filename"); }
        }

        /// <summary>
        /// String LastChange
        /// </summary>
        public string LastChange
        {
            get { return _lastChange; }
            set { _lastChange = value; NotifyChange("LastChange"); }
        }

        private void NotifyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
