using System;
using System.IO;
using System.Threading;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.CustomTitle
{
    public class CustomTitleFileWatcher
    {
        readonly object lockObject;
        EventHandler changed;
        FileSystemWatcher folderWatcher;
        FileSystemWatcher folderParentWatcher;
        readonly string customTitleFilePath;
        readonly string customTitleFileSearchPattern;
        readonly string customTitleFilePathDirectoryName;
        readonly string customTitleFilePathParentDirectoryName;

        public event EventHandler Changed
        {
            add { EventHandler handler = this.changed; EventHandler handler2; do { handler2 = handler; handler = Interlocked.CompareExchange(ref changed, (EventHandler)Delegate.Combine(handler2, value), handler2); } while (handler != handler2); }
            remove { EventHandler handler = this.changed; EventHandler handler2; do { handler2 = handler; handler = Interlocked.CompareExchange(ref changed, (EventHandler)Delegate.Remove(handler2, value), handler2); } while (handler != handler2); }
        }

        public CustomTitleFileWatcher(string path)
        {
            this.lockObject = new object();
            this.changed = delegate {};
            this.customTitleFilePath = path;
            this.customTitleFilePathDirectoryName = Path.GetDirectoryName(this.customTitleFilePath);
            this.customTitleFilePathParentDirectoryName = Path.GetDirectoryName(this.customTitleFilePathDirectoryName);
            this.customTitleFileSearchPattern = Path.GetFileName(path);
        }

        public void Start()
        {
            lock (this.lockObject)
            {
                this.Stop();
                try
                {
                    this.folderWatcher = new FileSystemWatcher(this.customTitleFilePathDirectoryName, this.customTitleFileSearchPattern);
                    this.folderWatcher.IncludeSubdirectories = false;
                    this.folderWatcher.Created += this.HandleChange;
                    this.folderWatcher.Changed += this.HandleChange;
                    this.folderWatcher.Deleted += this.HandleChange;
                    this.folderWatcher.Renamed += this.HandleChange;
                    this.folderWatcher.EnableRaisingEvents = true;

                    this.folderParentWatcher = new FileSystemWatcher(this.customTitleFilePathParentDirectoryName);
                    this.folderParentWatcher.IncludeSubdirectories = false;
                    this.folderParentWatcher.Renamed += this.HandleChange;
                    this.folderParentWatcher.EnableRaisingEvents = true;
                }
                catch (Exception err)
                {
                    ApplicationLog.WriteError(err);
                }
            }
        }

        public void Stop()
        {
            lock (this.lockObject)
            {
                if (folderWatcher != null)
                {
                    this.folderWatcher.EnableRaisingEvents = false;
                    this.folderWatcher.Created -= this.HandleChange;
                    this.folderWatcher.Changed -= this.HandleChange;
                    this.folderWatcher.Deleted -= this.HandleChange;
                    this.folderWatcher.Renamed -= this.HandleChange;
                    this.folderWatcher.Dispose();
                    this.folderWatcher = null;
                }

                if (folderParentWatcher != null)
                {
                    this.folderParentWatcher.EnableRaisingEvents = false;
                    this.folderParentWatcher.Renamed -= this.HandleChange;
                    this.folderParentWatcher.Dispose();
                    this.folderParentWatcher = null;
                }
            }
        }

        private void HandleChange(object source, FileSystemEventArgs e)
        {
            lock (this.lockObject)
            {
                if (this.folderWatcher != null)
                {
                    if (string.Compare(e.FullPath, this.customTitleFilePath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        this.RaiseChanged();
                    }
                }
            }
        }

        private void HandleChange(object source, RenamedEventArgs e)
        {
            if (string.Compare(e.OldFullPath, this.customTitleFilePathDirectoryName, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, this.customTitleFileSearchPattern)))
            {
                this.RaiseChanged();
                return;
            }

            if (string.Compare(e.FullPath, this.customTitleFilePathDirectoryName, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, this.customTitleFileSearchPattern)))
            {
                this.RaiseChanged();
                return;
            }

            if (string.Compare(e.OldFullPath, this.customTitleFilePath, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(e.FullPath, this.customTitleFilePath, StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.RaiseChanged();
                return;
            }
        }

        private void RaiseChanged()
        {
            this.changed(this, EventArgs.Empty);
        }
    }
}
