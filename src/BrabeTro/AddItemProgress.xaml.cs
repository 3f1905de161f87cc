/*
 * Adds files to a caller-supplied workspace list on a background thread while a progress bar
 * tracks the work. The caller must set Filenames, OutputList and listInvalidMonoWorkspaces before
 * the window loads, or the window closes at once. Each file not already in OutputList is scanned
 * with ScanInfo.GetScanInfo. Mono results go to the invalid list and others go to OutputList.
 * Every collection and control update from the worker is marshalled through the Dispatcher, and
 * the worker closes the window when it finishes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace BrabeTro
{
    /// <summary>
    /// Interaction logic for AddItemProgress.xaml
    /// </summary>
    public partial class AddItemProgress : Window
    {
        public string[] Filenames = null;
        public ObservableCollection<WorkspaceItem> OutputList = null;
        public ObservableCollection<string> listInvalidMonoWorkspaces = null;
        private BackgroundWorker _worker = null;

        public int numItems = 0;

        public AddItemProgress()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Filenames == null)
            {
                this.Close();
                return;
            }
            if (OutputList == null || listInvalidMonoWorkspaces == null)
            {
                this.Close();
                return;
            }

            numItems = Filenames.Length;
            progressBar.Minimum = 0;
            // The maximum counts every filename, but the bar advances only for added non-mono
            // items, so duplicates, failed scans and mono files leave it short of full.
            progressBar.Maximum = numItems;
            progressBar.Value = 0;
            txtBlkInfo.Text = "Adding item 0 of " + numItems.ToString();

            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
            _worker.ProgressChanged += new ProgressChangedEventHandler(_worker_ProgressChanged);
            _worker.WorkerReportsProgress = true;
            _worker.RunWorkerAsync(this);
        }

        private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value += 1;
        }

        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // The window itself is passed as the worker argument so the background thread can
            // close it at the end.
            Window wnd = (Window)e.Argument;

            int iCounter = 0;
            foreach (string filename in Filenames)
            {
                // Skips filenames already present in OutputList, so the same file is never added
                // twice.
                int count = OutputList.Where(x => x.Filename == filename).Count();
                if (count > 0)
                    continue;

                WorkspaceItem item = new WorkspaceItem();
                item.Filename = filename;
                if (!ScanInfo.GetScanInfo(item))
                {
                    continue;
                }
                if (item.isMono)
                {
                    this.Dispatcher.Invoke(() => listInvalidMonoWorkspaces.Add(filename));
                }
                else
                {
                    this.Dispatcher.Invoke(() => OutputList.Add(item));

                    iCounter += 1;
                    this.Dispatcher.Invoke(() => txtBlkInfo.Text = "Adding item " + iCounter.ToString() + " of " + numItems.ToString());
                    worker.ReportProgress(0);
                }
            }
            this.Dispatcher.Invoke(() => wnd.Close());
        }
    }
}
