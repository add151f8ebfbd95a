/*
 * Turns file creations in one folder into typed events on fileEvent. GetFileWatcher keeps one
 * instance per folder in a shared static list, and no events fire until StartWatch is called. Each
 * new file is handled on the watcher's callback thread after a half-second pause and routed by the
 * text before its first dot. Report raises an event at once; order_status, error and printer_list
 * wait for a matching done marker; other names are ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DirectPrint
{
    public enum PrinterEvent
    {
        Command = 0,
        PrinterStatus = 1,
        OrderMessage = 2,
        Order = 3,
        Report = 4,
        Error = 5
    }

    public class PrinterEventArgs : EventArgs
    {
        public PrinterEvent Event;
        public string Filename;
    }

    public sealed class FileWatcher : IDisposable
    {
        public delegate void FileEventDelegate(object sender, PrinterEventArgs printerEventArgs);

        readonly FileSystemWatcher _fileSystemWatcher;
        string _folder;
        private static readonly List<FileWatcher> FileWatchers = new List<FileWatcher>();

        public static FileWatcher GetFileWatcher(string folder)
        {
            // A folder name that differs only in letter case returns the existing watcher instead
            // of creating a second one.
            var f = FileWatchers.FirstOrDefault(p => p.Folder.Equals(folder, StringComparison.CurrentCultureIgnoreCase));
            if (f == null)
            {
                f = new FileWatcher(folder);
                FileWatchers.Add(f);
            }
            return f;
        }

        public static void DisposeFileWatcher(string folder)
        {
            var f = FileWatchers.FirstOrDefault(p => p.Folder.Equals(folder, StringComparison.CurrentCultureIgnoreCase));
            // An unknown folder is a no-op. Dispose also drops the entry from the list, so a later
            // GetFileWatcher call creates a new watcher.
            f?.Dispose();
        }

        public event FileEventDelegate fileEvent;
        /// <summary>
        /// Each dictionary maps the third dot-separated part of a status file name to the full path
        /// of the first file seen with that part, until its done marker arrives.
        /// </summary>
        readonly Dictionary<string, string> _orderStatus = new Dictionary<string, string>();
        readonly Dictionary<string, string> _errorStatus = new Dictionary<string, string>();
        readonly Dictionary<string, string> _printerListStatus = new Dictionary<string, string>();


        FileWatcher(string folder)
        {
            _fileSystemWatcher = new FileSystemWatcher(folder);
            Folder = folder;

            _fileSystemWatcher.InternalBufferSize = 4096;
            _fileSystemWatcher.IncludeSubdirectories = false;
            // Only file-name changes are watched and only Created is handled, so later writes to
            // an existing file raise nothing.
            _fileSystemWatcher.NotifyFilter = NotifyFilters.FileName;
            _fileSystemWatcher.Created += _fileSystemWatcher_Created;
            _fileSystemWatcher.Filter = "*.*";
        }

        #region Public properties
        public bool IsSet => _fileSystemWatcher.EnableRaisingEvents;

        public string Folder
        {
            get { return _folder; }
            // Setting the folder also repoints the underlying watcher, and registry lookups then
            // match on the new value.
            set
            {
                _folder = value;
                _fileSystemWatcher.Path = _folder;
            }
        }
        #endregion Public properties

        #region Public methods
        public void StartWatch()
        {
            _fileSystemWatcher.EnableRaisingEvents = true;
        }

        public void StopWatch()
        {
            _fileSystemWatcher.EnableRaisingEvents = false;
        }
        #endregion Public methods

        #region Private methods
        void _fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            // Wait for file
            Thread.Sleep(500);
            ProcessFile(e.FullPath);
        }

        void ProcessFile(string fullFilename)
        {
            var name = Path.GetFileName(fullFilename);
            var splitName = name.Split('.');
            var nameWithoutExt = splitName[0];

            // D700-1.xml, like any other unmatched name, falls through with no event.
            switch (nameWithoutExt)
            {
                case "DX100-1":
                case "command":
                    break; // Nothing to do, the printer still has to receive the file
                case "order_status":
                    ProcessStatus( _orderStatus, splitName, fullFilename, PrinterEvent.OrderMessage);
                    break;
                case "report":
                    ProcessReport(fullFilename);
                    break;
                case "error":
                    ProcessStatus(_errorStatus, splitName, fullFilename, PrinterEvent.Error);
                    break;
                case "printer_list":
                    ProcessStatus(_printerListStatus, splitName, fullFilename, PrinterEvent.PrinterStatus);
                    break;
            }
        }

        void ProcessReport(string filename)
        {
            OnFileEvent(PrinterEvent.Report, filename);
        }
        void ProcessStatus(Dictionary<string, string> statusDict, string[] splitName, string filename, PrinterEvent printerEvent)
        {
            // A name needs at least three dot-separated parts, so a plain order_status.xml is
            // dropped.
            if (splitName.Length < 3)
                return;
            var guid = splitName[2];

            // Example: order_status.xml.K stores its path under K and returns. A later
            // order_status.xml.K.done removes K and raises OrderMessage with the first path. The
            // first file seen for a key is stored whatever its suffix, so if the done file comes
            // first, no event is raised for that key.
            if (!statusDict.ContainsKey(guid))
            {
                statusDict.Add(guid, filename);
                return;
            }

            // A repeat of the key without the done suffix leaves the stored entry as it is.
            if (splitName.Length != 4 || splitName[3] != "done")
                return;
            {
                var filenameWithID = statusDict[guid];
                statusDict.Remove(guid);
                OnFileEvent(printerEvent, filenameWithID);
            }
        }

        void OnFileEvent(PrinterEvent printerEvent, string filename)
        {
            // Handlers run synchronously on the watcher's callback thread; with no subscribers,
            // nothing happens.
            fileEvent?.Invoke(this, new PrinterEventArgs() {Event = printerEvent, Filename = filename});
        }

        void OnFileEvent(PrinterEventArgs printereventargs)
        {
            fileEvent?.Invoke(this, printereventargs);
        }
        #endregion Private methods

        #region IDisposable implementation
        /// <summary>
        /// Removes only this watcher from the shared registry; other watchers stay registered.
        /// </summary>
        public void Dispose()
        {
            FileWatchers.Remove(this);
            _fileSystemWatcher.Dispose();
        }
        #endregion IDisposable implementation
    }
}
