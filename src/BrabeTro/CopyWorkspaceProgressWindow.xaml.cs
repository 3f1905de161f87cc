/*
 * Copies each queued workspace to an output folder with a chosen tile format and quality, showing
 * progress in this window. A BackgroundWorker started on load dequeues one item at a time, reports
 * it so its file name is shown, and calls CopyWorkspace on a ConversionCntrl. The control's
 * ProgressEvent drives the bar, and its copy-done mode sets an auto-reset event that lets the
 * worker take the next item. Every queued item is copied, with no selection check. The loop ends
 * when the queue is empty or cancellation is seen, and the window closes itself two seconds later.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using RalreLor;

namespace BrabeTro
{
    /// <summary>
    /// Interaction logic for CopyWorkspaceProgressWindow.xaml
    /// </summary>
    public partial class CopyWorkspaceProgressWindow : Window
    {
        private ConversionCntrl wsConversionCntrl;
       
        private BackgroundWorker _worker = null;
        /// <summary>
        /// Works as an auto-reset gate: each Set releases one more item to the worker.
        /// </summary>
        private AutoResetEvent _nextItemEvent;
        /// <summary>
        /// Holds a copy of the list given to the constructor, which the worker drains.
        /// </summary>
        private Queue<WorkspaceItem> _queueWorkspaces;
        private string _outputFolderPath;
        private oiCopyTileFormat _tileFormat;
        private double _quality;

        public CopyWorkspaceProgressWindow(string outputFolderPath, oiCopyTileFormat tileFormat, double quality, ObservableCollection<WorkspaceItem> listWorkspaces)
        {
            InitializeComponent();
            this._outputFolderPath = outputFolderPath;
            this._tileFormat = tileFormat;
            this._quality = quality;
            this._queueWorkspaces = new Queue<WorkspaceItem>(listWorkspaces);
            this._nextItemEvent = new AutoResetEvent(false);

            this.wsConversionCntrl = new ConversionCntrl();
            this.wsConversionCntrl.ProgressEvent += wsConversionCntrl_ProgressEvent;
        }

        /// <summary>
        /// Closing mid-copy stops the worker and the running copy, as Cancel does, before the
        /// control is released.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_worker != null)
                _worker.CancelAsync();

            if (wsConversionCntrl != null)
                wsConversionCntrl.Abort();
            wsConversionCntrl = null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The control is set in the constructor and becomes null only in Window_Closing.
            if (wsConversionCntrl == null)
            {
                this.Close();
                return;
            }

            _worker = new BackgroundWorker();
            _worker.DoWork += _worker_DoWork;
            _worker.ProgressChanged += _worker_ProgressChanged;
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
            _worker.RunWorkerAsync(this);
        }

        /// <summary>
        /// Runs on the UI thread and shows the full file name of the item just started, without
        /// shortening.
        /// </summary>
        void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            txtBlkFilename.Text = ((WorkspaceItem)e.UserState).Filename;
        }

        void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Window wnd = (Window)e.Argument;

            int n = 1;

            // Sets the gate in advance so the first item starts without waiting for a copy-done
            // event.
            _nextItemEvent.Set();
            while (true)
            {

                _nextItemEvent.WaitOne();

                // Reads the cancel flag only after the gate opens.
                if ((_queueWorkspaces.Count <= 0) || worker.CancellationPending)
                    break;

                WorkspaceItem item = _queueWorkspaces.Dequeue();

                worker.ReportProgress(n++, item);

                wsConversionCntrl.CopyWorkspace(item.Filename, _outputFolderPath,
                 _tileFormat, _quality);
            }

            // Keeps the last state visible for two seconds. The close goes through the Dispatcher
            // because this code runs on the worker thread.
            Thread.Sleep(2000);
            this.Dispatcher.Invoke(new Action(() => { wnd.Close(); }));
        }

        /// <summary>
        /// Init sets the bar's maximum to val and restarts it at zero. Each update goes through
        /// Dispatcher.Invoke to the UI thread.
        /// </summary>
        private void wsConversionCntrl_ProgressEvent(int mode, int val)
        {
            
            switch (mode)
            {
                case 1: //Init
                    this.Dispatcher.Invoke(() => { progressBar.Maximum = val; });
                    this.Dispatcher.Invoke(() => { this.SetProgress(0); });
                    break;

                case 2: //Progress
                    this.Dispatcher.Invoke(() => { this.SetProgress(val); });
                    break;

                case 3: //Copy done
                    // Only this mode opens the gate for the next item.
                    _nextItemEvent.Set();
                    break;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            btnCancel.IsEnabled = false;

            // CancelAsync only sets a flag. The control's Abort ends the running copy so the loop
            // can wake and see the flag.
            if (_worker != null)
                _worker.CancelAsync();

            if (wsConversionCntrl != null)
                wsConversionCntrl.Abort();
        }

        /// <summary>
        /// Shows value on the bar, as a percent with one decimal, and as a count against the
        /// maximum. For example, 3 of 8 gives 37.5% and Processing file 3/8.... No cap is applied,
        /// and a maximum of 0 gives 0.0%.
        /// </summary>
        public void SetProgress(int value)
        {
            progressBar.Value = value;

            double percentage = 0;
            if (progressBar.Maximum > 0)
            {
                percentage = value / progressBar.Maximum;
                percentage *= 100;
            }
            
            lblPercentage.Content = percentage.ToString("F1") + "%";
            lblInfo.Content = "Processing file "+value+"/"+Convert.ToInt32(progressBar.Maximum) + "...";
        }

        

    }
}
