/*
 * Runs a batch format conversion in a progress window. The workspace list is copied into a queue,
 * and a BackgroundWorker started on load takes one selected item at a time and hands it to a
 * ConversionCntrl. The control reports back through ProgressEvent with a mode and a value. Init
 * and Preparing reset the bar, Progress moves it, and Done marks the active item and sets an
 * auto-reset event that releases the worker for the next item. The activeItem field is shared by
 * the worker, the progress handler and the Cancel button. When the queue is empty or cancellation
 * is seen, the window closes itself after two seconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using RalreLor;
using System.Collections.ObjectModel;
using System.Threading;

using System.IO;

namespace BrabeTro
{
    /// <summary>
    /// Interaction logic for ConversionProgressWindow.xaml
    /// </summary>
    public partial class ConversionProgressWindow : Window
    {
        public MainWindow _wndMain = null;
        public ObservableCollection<WorkspaceItem> _listWorkspaces = null;
        /// <summary>
        /// Holds a copy of the list taken in the constructor. The worker dequeues from it, so later
        /// changes to the list don't reach a running batch.
        /// </summary>
        public Queue<WorkspaceItem> _queueWorkspaces;
        /// <summary>
        /// Counts the selected queue entries on load. It is shown as the total in the file counter.
        /// </summary>
        int numItems = 0;
        /// <summary>
        /// Holds the item being converted. The worker sets it, Cancel clears it, and the progress
        /// handler reads it to set the item's status.
        /// </summary>
        public WorkspaceItem activeItem;
        public string _outputFolderPath;
        public oiFormat _format;
        public oiCompression _compression;
        public double _quality;

        private BackgroundWorker _worker = null;
        /// <summary>
        /// Works as an auto-reset gate: each Set lets the worker's WaitOne pass once. One item is
        /// started per Done event or per skipped item.
        /// </summary>
        private AutoResetEvent _nextItemEvent;
        private AutoResetEvent _abortEvent;
        private ConversionCntrl wsConversionCntrl;

        public ConversionProgressWindow(string outputFolderPath, oiFormat format, oiCompression compression, double quality, ObservableCollection<WorkspaceItem> listWorkspaces, MainWindow wndMain)
        {
            InitializeComponent();
            this._outputFolderPath = outputFolderPath;
            this._format = format;
            this._compression = compression;
            this._quality = quality;
            this._listWorkspaces = listWorkspaces;
            this._wndMain = wndMain;
            this._queueWorkspaces = new Queue<WorkspaceItem>(listWorkspaces);
            this._nextItemEvent = new AutoResetEvent(false);

            this.wsConversionCntrl = new ConversionCntrl();
            this.wsConversionCntrl.Quality = quality;
            this.wsConversionCntrl.ProgressEvent += wsConversionCntrl_ProgressEvent;
        }
     
        private void wsConversionCntrl_ProgressEvent(int mode,int val)
        {
            switch (mode)
            {
                // Init and Preparing both set the bar's maximum to val and restart it at zero.
                // Dispatcher.Invoke runs each update on the UI thread.
                case 1: //Init
                    this.Dispatcher.Invoke(() => { txtInfo.Text = "Converting "; });

                    this.Dispatcher.Invoke(() => { progressBar.Maximum = val; });
                    this.Dispatcher.Invoke(() => { this.SetProgress(0); });

                    break;

                case 2: //Progress
                    this.Dispatcher.Invoke(() => { this.SetProgress(val); });
                   
                    break;

                // Only a non-null activeItem becomes Completed. Cancelling clears activeItem
                // first, so a cancelled item keeps its Cancelled status. It is read once, as Cancel
                // may clear it on the UI thread meanwhile.
                case 3: //Done
                    WorkspaceItem doneItem = activeItem;
                    if (doneItem != null)
                    {
                        doneItem.Status = "Completed";
                        _wndMain.UpdateItemStatus(doneItem);
                    }

                    // Releases the worker's WaitOne, so it rechecks the queue and the cancel flag
                    // and takes the next item.
                    _nextItemEvent.Set();

                    break;

                case 4: //Preparing
                    this.Dispatcher.Invoke(() => { txtInfo.Text = "Preparing "; });

                    this.Dispatcher.Invoke(() => { progressBar.Maximum = val; });
                    this.Dispatcher.Invoke(() => { this.SetProgress(0); });

                    // Marks the item Converting while the control prepares it.
                    WorkspaceItem preparingItem = activeItem;
                    if (preparingItem != null)
                    {
                        preparingItem.Status = "Converting";
                        _wndMain.UpdateItemStatus(preparingItem);
                    }

                    break;
            }
        }

        /// <summary>
        /// Shows value on the bar and as a whole percent of the maximum, capped at 100. For
        /// example, 37 of 50 gives 74%, 60 of 50 gives 100%, and a maximum of 0 gives 0%.
        /// </summary>
        public void SetProgress(int value)
        {
            progressBar.Value = value;

            double percentage = 0;
            if (progressBar.Maximum > 0)
            {
                percentage = value / progressBar.Maximum;
                percentage *= 100;
                if (percentage > 100)
                    percentage = 100;
          
            }
            lblPercentage.Content = percentage.ToString("F0") + "%";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if ((_queueWorkspaces == null) || (wsConversionCntrl == null))
            {
                this.Close();
                return;
            }

            // Counts only selected items, matching the worker, which skips unselected ones.
            foreach (var item in _queueWorkspaces)
            {
                if (item.isSelected)
                    numItems++;
            }

            txtBlkDest.Text = _outputFolderPath;

            _worker = new BackgroundWorker();
            _worker.DoWork += _worker_DoWork;
            _worker.ProgressChanged += _worker_ProgressChanged;
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
            // Passes the window itself as the argument, so DoWork can close it when the batch
            // ends.
            _worker.RunWorkerAsync(this);
        }

        /// <summary>
        /// Runs on the UI thread for each item the worker starts. ProgressPercentage carries the
        /// item's ordinal, not a percent, so the counter reads like 3/7.... The item goes to the
        /// main window's MarkAsDone as soon as it is reported.
        /// </summary>
        void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            WorkspaceItem item = (WorkspaceItem)e.UserState;

            string filename = ShrinkPath(item.Filename, 40);
            txtBlkSrc.Text = filename;

            lblFileCount.Text = e.ProgressPercentage.ToString() + "/" + numItems.ToString()+"...";

            MarkAsDone(item);

        }

        void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Window wnd = (Window)e.Argument;
           
            int n = 1;

            // Sets the gate in advance so the first WaitOne passes at once. After that, only Done
            // or a skipped item sets it.
            _nextItemEvent.Set();
            while (true)
            {
                
                _nextItemEvent.WaitOne();
               
                // Checks cancellation only here, after the gate opens, so a cancel takes effect
                // once the running item's Done arrives.
                if ((_queueWorkspaces.Count <= 0) || worker.CancellationPending)
                    break;

                WorkspaceItem item = _queueWorkspaces.Dequeue();

                if (!item.isSelected)
                {
                    // A skipped item starts no conversion and so raises no Done event. Setting the
                    // gate here keeps the next WaitOne from blocking forever.
                    _nextItemEvent.Set();
                    continue;
                }

                activeItem = item;//workitem has to be marked as done when user cancels

                worker.ReportProgress(n++, item);

                if (item.MagName.Length > 0)
                    this.wsConversionCntrl.SetObjectiveInfo(item.MagName, item.Mag);

                // The computed path is only shown in txtBlkDest; if it can't be built, destFolder
                // keeps the output folder. ConvertWorkspaceFormat gets the folder and the format,
                // not this path.
                string destFolder = _outputFolderPath;
                GenerateDestFilename(item.Filename, _outputFolderPath, this._format, ref destFolder);

                string destfilename = ShrinkPath(destFolder, 40);
                 
                this.Dispatcher.Invoke(new Action(() => { txtBlkDest.Text = destfilename; }));

                // Always uses tiled organisation. The next pass waits on the gate until the Done
                // mode sets it.
                wsConversionCntrl.ConvertWorkspaceFormat(item.Filename, _outputFolderPath, this._format, oiOrganisation.oiTiled, this._compression);

            }

            // Keeps the final state on screen for two seconds. The close goes through the
            // Dispatcher because this code runs on the worker thread.
            Thread.Sleep(2000);
            this.Dispatcher.Invoke(new Action(() => { wnd.Close(); }));
        }

        /// <summary>
        /// Builds the destination path from the source's file name, with its extension changed for
        /// the format, joined to destPath. For example, D:\in\slide.ndpi with oi_Tiff and E:\out
        /// gives E:\out\slide.tif. Formats without a case keep the source extension. On any
        /// exception, a message box shows it, false is returned and destPathAndFilename is left
        /// unchanged.
        /// </summary>
        private bool GenerateDestFilename(string srcPathAndFilename, 
            string destPath,
            oiFormat format,
            ref string destPathAndFilename)
        {
            string destFilename;
            try
            {
                destFilename = System.IO.Path.GetFileName(srcPathAndFilename);
                //format
                switch (format)
                {
                    case oiFormat.oi_Aperio:
                    case oiFormat.oi_AperioForIMS:
                    case oiFormat.oi_AperioForInstaslide:
                        destFilename = System.IO.Path.ChangeExtension(destFilename, ".svs");
                        break;
                    case oiFormat.oi_Tiff:
                    case oiFormat.oi_BigTiff:
                        destFilename = System.IO.Path.ChangeExtension(destFilename, ".tif");
                        break;
                    case oiFormat.oi_ISyntax:
                        destFilename = System.IO.Path.ChangeExtension(destFilename, ".isyntax");
                        break;
                    case oiFormat.oi_SZI:
                        destFilename = System.IO.Path.ChangeExtension(destFilename, ".szi");
                        break;
                }
                destPathAndFilename = System.IO.Path.Combine(destPath, destFilename);// destination file with path
            }
            catch(Exception x)
            {
                MessageBox.Show(x.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing when no main window was given.
        /// </summary>
        private void MarkAsDone(WorkspaceItem targetItem)
        {
            if (_wndMain == null)
                return;

            _wndMain.MarkAsDone(targetItem);
        }

        /// <summary>
        /// Disables the button after the first press. CancelAsync only sets the flag the worker
        /// reads after its next wake, and Abort is sent to the running conversion.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            btnCancel.IsEnabled = false;

            if (activeItem != null)
            {
                activeItem.Status = "Cancelled";
                activeItem = null;
            }

            if (_worker != null)
                _worker.CancelAsync();

            if (wsConversionCntrl != null)
                wsConversionCntrl.Abort();
        }

        /// <summary>
        /// Closing mid-batch stops the worker and the running job, as Cancel does, before the
        /// control is released.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_worker != null)
                _worker.CancelAsync();

            if (wsConversionCntrl != null)
                wsConversionCntrl.Abort();
            // Once this is null, the checks in Cancel skip the control.
            wsConversionCntrl = null;
        }

        /// <summary>
        /// Fits a path into limit characters by cutting the folder part and keeping the file name
        /// whole where it fits. An empty or null path gives an empty string, and slashDelimiter is
        /// "/" when the path has any forward slash, otherwise a backslash. Traced with
        /// C:\slides\project\image.svs (27 chars, file name 9, minimumLength 10): limit 15 gives
        /// C:\s…\image.svs, limit 10 gives …image.svs, limit 8 gives …image.…, limit 2 gives an
        /// empty string, and 27 or more returns the path unchanged.
        /// </summary>
        public string ShrinkPath(string absolutepath, int limit, string delimiter="…")
        {
            //get the filename

            if (String.IsNullOrEmpty(absolutepath)) return "";
            string filename = System.IO.Path.GetFileName(absolutepath);

            var filenameLength = filename.Length;
            var absolutepathLength = absolutepath.Length;
            
            //folder part
            string folderpart = absolutepath.Substring(0, absolutepathLength - filenameLength);
            var delimiterLength = delimiter.Length;
            var minimumLength = filenameLength + delimiterLength;

            string slashDelimiter = absolutepath.IndexOf("/")>-1 ? "/":"\\";
            if (limit < 2 * delimiterLength + 1)
                return "";

            //Show the entire path if it is less than, or equal to, the limit (largest number of characters) to
            //be shown.
            if (limit >= absolutepathLength)
                return absolutepath;

            //Show the start of the filename enclosed in ellipses.
            if (limit < minimumLength)
                return delimiter+filename.Substring(0,limit - 2 * delimiterLength) + delimiter;

            //Show only a starting ellipsis plus the file name.
            if (limit == minimumLength)
                return delimiter + filename;

            //Show the start of the folder part, an ellipsis and the file name.
            return folderpart.Substring(0, limit -(minimumLength+1))+delimiter+
                slashDelimiter +
                filename;

            
        }
    }
}
