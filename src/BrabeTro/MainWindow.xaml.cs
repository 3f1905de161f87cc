/*
 * Main window of a WPF tool that gathers workspace files into a list and passes them to conversion
 * and copy windows. Files reach listWorkspaces in two ways: from the Add dialog, or from
 * filenamesToLoad when the window loads. Both paths run AddItemProgress, which fills
 * listWorkspaces and listInvalidMonoWorkspaces. Output path, format, compression, quality and the
 * copy settings are kept in fields. The constructor loads them from an XML file, and each dialog
 * that accepts new values writes them back. ConversionProgressWindow also receives this window,
 * and the public MarkAsDone and UpdateItemStatus match list entries by Filename.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Diagnostics;
using System.Reflection;

namespace BrabeTro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Public and set before the window loads. When it is non-empty, Window_Loaded imports
        /// these files, converts them without user input and then closes the window.
        /// </summary>
        public string[] filenamesToLoad;
        /// <summary>
        /// Read only in Window_Loaded. When true, the copy button, which the constructor collapses,
        /// is made visible.
        /// </summary>
        public bool showCopyButton;
        /// <summary>
        /// Bound as the list view's ItemsSource in the constructor, so adds and removes show up in
        /// the view. The same collection object is handed to the progress windows.
        /// </summary>
        public ObservableCollection<WorkspaceItem> listWorkspaces = new ObservableCollection<WorkspaceItem>();
        /// <summary>
        /// AddItemProgress receives this collection and reports rejected monochrome workspaces
        /// through it. The Add button clears it before each import.
        /// </summary>
        public ObservableCollection<string> listInvalidMonoWorkspaces = new ObservableCollection<string>();
        /// <summary>
        /// Folder the Add dialog opens in. It becomes the folder of the first picked file and is
        /// stored as AddFilePath.
        /// </summary>
        private string _addFilePath;
        /// <summary>
        /// Full path of the XML settings file, built in the constructor from the shared
        /// application-data folder.
        /// </summary>
        private string _configurationFile;
        /// <summary>
        /// Conversion output folder. If it is empty at a command-line run, Window_Loaded replaces
        /// it with the executable's folder.
        /// </summary>
        public string _outputPath;
        /// <summary>
        /// Default used until LoadConfiguration finds a Format element.
        /// </summary>
        public RalreLor.oiFormat _format = RalreLor.oiFormat.oi_Aperio;
        public RalreLor.oiCompression _compression;
        /// <summary>
        /// Stored as a fraction, with 0.90 until the settings file says otherwise.
        /// </summary>
        public double _quality = 0.90;
        /// <summary>
        /// Copy settings are kept apart from the conversion settings. Only btnCopyWorkspace_Click
        /// and the settings file use them.
        /// </summary>
        private string _outputCopyPath;
        private double _copyQuality = 0.90;
        private RalreLor.oiCopyTileFormat _copyTileFormat;

        public MainWindow()
        {
            InitializeComponent();
            // Binding happens first, so the view tracks listWorkspaces from the start.
            lvWorkspaces.ItemsSource = listWorkspaces;
            // All three folders default to the user's documents folder. LoadConfiguration may
            // overwrite them later.
            this._addFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            this._outputPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            this._outputCopyPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            // CreateDirectory does nothing if the folder already exists. It runs before the file
            // name is appended, so it creates the folder and not a folder named after the file.
            this._configurationFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Contoso Slides";
            Directory.CreateDirectory(this._configurationFile);
            this._configurationFile += @"\ALTADEXConverterConfiguration.xml";
            // Stays collapsed until Window_Loaded checks showCopyButton.
            this.btnCopyWorkspace.Visibility = Visibility.Collapsed;

            // Runs last so that stored values override the defaults above. A missing file leaves
            // those defaults in place.
            this.LoadConfiguration(_configurationFile);
        }

        private void mnuFileExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // create file open dialog
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            // config settings for dialog.
            openFileDialog1.Filter = "Workspace Files|*.sws|All Files (*.*)|*.*";
            openFileDialog1.Multiselect = true;

            // ensure path exists
            if (!Directory.Exists(this._addFilePath))
                this._addFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            openFileDialog1.InitialDirectory = this._addFilePath;

            // show dialog
            //if there is no file...
            if (openFileDialog1.ShowDialog(this) != true) return;
            if (openFileDialog1.FileNames.Length <= 0) return;
            // The folder of the first selected file is saved right away, before the import runs.
            _addFilePath = System.IO.Path.GetDirectoryName(openFileDialog1.FileNames[0]);
            this.SaveConfiguration(_configurationFile);
            // add in progress stuff  ---AddItemsFunction begins
            this.listInvalidMonoWorkspaces.Clear();
            // The dialog is given the window's own collections, so whatever it adds to them is
            // visible here once the modal ShowDialog returns.
            AddItemProgress progressDialog = new AddItemProgress();
            progressDialog.Owner = this;
            progressDialog.Filenames = openFileDialog1.FileNames;
            progressDialog.OutputList = listWorkspaces;
            progressDialog.listInvalidMonoWorkspaces = listInvalidMonoWorkspaces;
            progressDialog.ShowDialog();

            if (this.listInvalidMonoWorkspaces.Count > 0)
            {
                // Builds a heading plus one newline-separated name per rejected file. For example,
                // two files give three lines.
                string monoMessage = "The following workspaces are monochrome and unsupported by the converter:";
                foreach (string monoFile in listInvalidMonoWorkspaces)
                {
                    monoMessage = monoMessage + "\n" + monoFile;
                }
                MessageBox.Show(monoMessage, "Unsupported Mono Workspaces", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Buttons are enabled whenever the list holds anything, including items from earlier
            // adds. This method never disables them.
            if(progressDialog.OutputList.Count > 0)
            {
                btnConvert.IsEnabled = true;
                btnRemove.IsEnabled = true;
                btnCopyWorkspace.IsEnabled = true;
            }
            // Only a GridView has columns to refresh. Any other view skips this step.
            GridView gridView = this.lvWorkspaces.View as GridView;
            if (gridView != null)
                MainWindow.UpdateColumnWidths(gridView);
        }
        /// <summary>
        /// Attempts to fix a wierd behaviour in WPF listview, where width of auto-stretch column would
        /// not update if any other column is modified.
        /// </summary>
        public static void UpdateColumnWidths(GridView gridView)
        {
            foreach (var column in gridView.Columns)
            {
                // if auto-resize column, update to trigger auto-resize
                if (double.IsNaN(column.Width))
                {
                    // Setting a fixed width and then NaN again makes WPF remeasure the auto-sized
                    // column. Assigning NaN alone would not be a change.
                    column.Width = 0;
                    column.Width = double.NaN;
                }
            }
        }
        //this method is called when 'remove' is selected in the ListView
        private void RemoveListViewSelections()
        {
            // Selections are copied first, because removing items from the source collection
            // changes SelectedItems while it is being iterated.
            ObservableCollection<WorkspaceItem> items = new ObservableCollection<WorkspaceItem>();
            foreach (WorkspaceItem item in this.lvWorkspaces.SelectedItems)
            {
                items.Add(item);
            }
            foreach (WorkspaceItem item in items)
            {
                ((ObservableCollection<WorkspaceItem>)this.lvWorkspaces.ItemsSource).Remove(item);
            }
            // reset convert button. forcing the user to add smt back. 
            if (this.listWorkspaces.Count <= 0)
            {
                btnConvert.IsEnabled = false;
                btnRemove.IsEnabled = false;
                btnCopyWorkspace.IsEnabled = false;
            }
        }
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            RemoveListViewSelections();
        }
        private void btnConfigure_Click(object sender, RoutedEventArgs e)
        {
            // Edits the conversion settings only. The values are copied back and saved only when
            // the dialog returns true, so Cancel leaves the fields untouched.
            ConfigureWindow configureWindow = new ConfigureWindow();
            configureWindow.Owner = this;

            configureWindow.OutputPath = this._outputPath;
            configureWindow.Format = this._format;
            configureWindow.Compression = this._compression;
            configureWindow.Quality = this._quality;
            if (configureWindow.ShowDialog() == true)
            {
                this._outputPath = configureWindow.OutputPath;
                this._format = configureWindow.Format;
                this._compression = configureWindow.Compression;
                this._quality = configureWindow.Quality;
                this.SaveConfiguration(_configurationFile);
            }
        }
        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            // The settings dialog is shown before every conversion. The run is abandoned only when
            // ShowDialog returns false.
            ConfigureWindow configureWindow = new ConfigureWindow();
            configureWindow.Owner = this;

            configureWindow.OutputPath = this._outputPath;
            configureWindow.Format = this._format;
            configureWindow.Compression = this._compression;
            configureWindow.Quality = this._quality;
            if (configureWindow.ShowDialog() == false) return;
            this._outputPath = configureWindow.OutputPath;
            this._format = configureWindow.Format;
            this._compression = configureWindow.Compression;
            this._quality = configureWindow.Quality;
            this.SaveConfiguration(_configurationFile);
            // The conversion receives the settings just saved, the shared workspace list and this
            // window.
            ConversionProgressWindow conversionProgressWindow = 
                new ConversionProgressWindow(
                    this._outputPath, 
                    this._format, 
                    this._compression,
                    this._quality, 
                    this.listWorkspaces,
                    this
            );
            conversionProgressWindow.Owner = this;
            conversionProgressWindow.ShowDialog();
        }
        /// <summary>
        /// Rewrites the whole file as a Configuration root with eight child elements. It returns
        /// false on an empty name, or after showing any exception.
        /// </summary>
        public bool SaveConfiguration(string filename)
        {
            if (filename.Length <= 0) return false;
            try
            {
                XDocument doc = new XDocument();
                XElement rootElement = new XElement("Configuration");
                doc.Add(rootElement);
                XElement element = new XElement("OutputPath");
                element.Value = this._outputPath;
                rootElement.Add(element);
                element = new XElement("Format");
                // Enums are written through the item classes' string converters, and
                // LoadConfiguration reverses them with StringToEnum.
                element.Value = FormatItem.EnumToString(this._format);
                rootElement.Add(element);
                element = new XElement("Compression");
                element.Value = CompressionItem.EnumToString(this._compression);
                rootElement.Add(element);
                element = new XElement("Quality");
                // Written in the current culture's number format. TryParse in LoadConfiguration
                // uses that same format, so 0.9 reads back as 0.9 under the same settings.
                element.Value = this._quality.ToString();
                rootElement.Add(element);
                element = new XElement("AddFilePath");
                element.Value = this._addFilePath;
                rootElement.Add(element);
                element = new XElement("OutputCopyPath");
                element.Value = this._outputCopyPath;
                rootElement.Add(element);
                element = new XElement("CopyQuality");
                element.Value = this._copyQuality.ToString();
                rootElement.Add(element);
                element = new XElement("CopyTileFormat");
                element.Value = TileFormatItem.EnumToString(this._copyTileFormat);
                rootElement.Add(element);
                doc.Save(filename);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.ToString(), "Error saving configuration", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }
        /// <summary>
        /// An empty name or a missing file returns false with every field unchanged. Each element
        /// is optional, and an absent one keeps the field's current value.
        /// </summary>
        public bool LoadConfiguration(string filename)
        {
            if (filename.Length <= 0) return false;
            if (!System.IO.File.Exists(filename))
                return false;
            try
            {
                XDocument doc = XDocument.Load(filename);
                if (doc == null) return false;
                if (doc.Root == null) return false;

                XElement element = doc.Root.Element("OutputPath");
                if (element != null)
                    this._outputPath = element.Value;
                element = doc.Root.Element("Format");
                if (element != null)
                    this._format = FormatItem.StringToEnum(element.Value);
                element = doc.Root.Element("Compression");
                if (element != null) 
                    this._compression = CompressionItem.StringToEnum(element.Value);
                element = doc.Root.Element("Quality");
                // qualityProbe is only an out target. A value that fails to parse leaves _quality
                // unchanged instead of falling back to 0.9.
                double qualityProbe = .9;
                if (element != null)
                {
                    if (Double.TryParse(element.Value, out qualityProbe))
                        this._quality = qualityProbe;
                }
                element = doc.Root.Element("AddFilePath");
                if (element != null)
                    this._addFilePath = element.Value;
                element = doc.Root.Element("OutputCopyPath");
                if (element != null)
                    this._outputCopyPath = element.Value;
                element = doc.Root.Element("CopyQuality");
                if (element != null)
                {
                    if (Double.TryParse(element.Value, out qualityProbe))
                        this._copyQuality = qualityProbe;
                }
                element = doc.Root.Element("CopyTileFormat");
                if (element != null)
                     this._copyTileFormat = TileFormatItem.StringToEnum(element.Value);
                doc = null;
            }
            catch (Exception er)
            {
                // Any read or parse error shows the exception and returns false. Elements applied
                // before the failure stay applied.
                MessageBox.Show(er.ToString(), "Error loading configuration", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Clears isSelected on the first entry whose Filename equals the target's. Matching is by
        /// name, not by reference, and later duplicates are left as they are.
        /// </summary>
        public void MarkAsDone(WorkspaceItem targetItem)
        {
            if (this.listWorkspaces == null) return;
            if (this.listWorkspaces.Count <= 0) return;
            if (targetItem == null) return;
            foreach (WorkspaceItem item in this.listWorkspaces)
            {
                if(item.Filename == targetItem.Filename)
                {
                    item.isSelected = false;
                    break;
                }
            }

            return;
        }
        private void btnCopyWorkspace_Click(object sender, RoutedEventArgs e)
        {
            // Copy settings go in through the constructor. Unless the dialog returns false, they
            // are copied back and saved, and the copy window receives the whole workspace list.
            CopyConfigureWindow copyConfigureWindow = new CopyConfigureWindow(this._outputCopyPath, this._copyQuality, this._copyTileFormat);
            copyConfigureWindow.Owner = this;

            if (copyConfigureWindow.ShowDialog() == false) return;
            this._outputCopyPath = copyConfigureWindow.OutputPath;
            this._copyQuality = copyConfigureWindow.Quality;
            this._copyTileFormat = copyConfigureWindow.TileFormat;
           
            this.SaveConfiguration(_configurationFile);
            CopyWorkspaceProgressWindow copyWorkspaceProgressWindow = new CopyWorkspaceProgressWindow(this._outputCopyPath, this._copyTileFormat, this._copyQuality, this.listWorkspaces);
            copyWorkspaceProgressWindow.Owner = this;
            copyWorkspaceProgressWindow.ShowDialog();
          
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // The only place showCopyButton is read.
            if (this.showCopyButton)
                this.btnCopyWorkspace.Visibility = Visibility.Visible;

            // checking for cmd line arguments. if non - return.
            if (this.filenamesToLoad == null) return;
            if (this.filenamesToLoad.Length <= 0) return;

            // running the import progress bar with filenames as cmd line arguments
            AddItemProgress progressDialog = new AddItemProgress();
            progressDialog.Owner = this;
            progressDialog.Filenames = this.filenamesToLoad;
            progressDialog.OutputList = listWorkspaces;
            progressDialog.listInvalidMonoWorkspaces = listInvalidMonoWorkspaces;
            progressDialog.ShowDialog();

            // Unlike the Add button path, a single rejected monochrome file closes the window
            // without converting the other files.
            if (listInvalidMonoWorkspaces.Count > 0)
            {
                string monoMessage = "The following workspaces are monochrome and unsupported by the converter:";
                foreach (string monoFile in listInvalidMonoWorkspaces)
                {
                    monoMessage = monoMessage + "\n" + monoFile;
                }
                MessageBox.Show(monoMessage, "Unsupported Mono Workspaces", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
                return;
            }

            // If nothing was imported, the window stays open for normal interactive use.
            if (progressDialog.OutputList.Count <= 0)
                return;
            // All buttons are disabled so the list and settings can't be changed during the
            // command-line conversion.
            this.btnAdd.IsEnabled = false;
            this.btnConvert.IsEnabled = false;
            this.btnRemove.IsEnabled = false;
            this.btnCopyWorkspace.IsEnabled = false;

            // if output path null, set it to the exe path.
            if (this._outputPath.Length <= 0)
            {
                // CodeBase is a file URI, so its directory part is turned back into a local path
                // through Uri.LocalPath.
                string executablePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
                this._outputPath = new Uri(executablePath).LocalPath;
            }
            // now we access the conversion window.
            // passing in listWorkspaces which will contain the cmd line workspace, as well as this 
            //      so we can change the miniwindow to open upon loading (making it modal)
            ConversionProgressWindow conversionProgressWindow =
                new ConversionProgressWindow(
                    this._outputPath,
                    this._format,
                    this._compression,
                    this._quality,
                    this.listWorkspaces,
                    this
            );
            conversionProgressWindow.Owner = this;
            conversionProgressWindow.ShowDialog();
            // The main window closes once the modal conversion window returns.
            this.Close();

        }

        private void lvWorkspaces_KeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key does the same as the Remove button.
            if (Key.Delete == e.Key) RemoveListViewSelections();
        }

        private void mnuHelpAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow aboutWindow = new AboutWindow();
            aboutWindow.Owner = this;
            aboutWindow.ShowDialog();
        }
        /// <summary>
        /// finds the currently selected item in the list and then updates its status field
        /// 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool UpdateItemStatus(WorkspaceItem item)
        {
            // Copies Status to the first entry with the same Filename. It returns true even when
            // nothing matches, and false only for a null item.
            if (item == null) return false;
            foreach(WorkspaceItem currentItem in this.listWorkspaces)
            {
                if(item.Filename == currentItem.Filename)
                {
                    currentItem.Status = item.Status;
                    break;
                }
            }
            // Dispatcher.Invoke runs the layout refresh synchronously on the window's UI thread.
            // The Status assignment above runs on the caller's thread.
            this.Dispatcher.Invoke(
                () => {
                   lvWorkspaces.UpdateLayout();
                }
           );
            return true;
           
        }

        private void mnuHelpViewQuickStart_Click(object sender, RoutedEventArgs e)
        {
            // The guide is looked up in the application's base directory. UseShellExecute opens it
            // with the program the system associates with PDF files.
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "LorreVia Quick Start Guide.pdf";

            // The window handle becomes the parent of the shell's error dialog if the file can't
            // be opened.
            System.Windows.Interop.WindowInteropHelper hw = new System.Windows.Interop.WindowInteropHelper(this);

            Process process = new Process();
            process.StartInfo.FileName = filePath;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.ErrorDialog = true;               
            process.StartInfo.ErrorDialogParentHandle = hw.Handle;
            try
            {
                process.Start();
            }
            catch ( Exception er )
            {
                // Exceptions from Start are shown in a message box and not passed on.
                MessageBox.Show(er.ToString());
            }
        }
    }
}
