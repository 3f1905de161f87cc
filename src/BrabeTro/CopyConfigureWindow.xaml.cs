/*
 * Runs a modal dialog for editing three copy settings: the output folder, the quality value and
 * the tile format. The caller passes starting values to the constructor, then reads OutputPath,
 * Quality and TileFormat after a true DialogResult. The constructor fills the format list and
 * binds the two text boxes to this window. Window_Loaded then pushes the stored values into the
 * slider, folder box and combo box. Paired guard flags keep the slider and the quality text box
 * feeding each other without endless recursion.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using BrabeTro;

namespace BrabeTro
{
    /// <summary>
    /// Interaction logic for CopyConfigureWindow.xaml
    /// </summary>
    public partial class CopyConfigureWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raises PropertyChanged so the bound text boxes refresh; the caller-member default
        /// applies only when no name is passed.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
        }

        /// <summary>
        /// Source list for the format combo box, matched by item name in SelectTileFormatItem.
        /// </summary>
        public ObservableCollection<TileFormatItem> tileFormatItems = new ObservableCollection<TileFormatItem>();

        /// <summary>
        /// The chosen format, set by the constructor and then by each combo box selection.
        /// </summary>
        public RalreLor.oiCopyTileFormat TileFormat;
        
        public string OutputPath
        {
            get 
            { 
                return _outputPath; 
            }
            set 
            { 
                _outputPath = value;
                NotifyPropertyChanged("OutputPath");
            }
        }

        public double Quality
        {
            get 
            { 
                return _quality; 
            }
            set 
            {
                _quality = value;
                NotifyPropertyChanged("Quality");
            }
        }
        /// <summary>
        /// Backing fields for the two bound properties; writing them directly skips change
        /// notification.
        /// </summary>
        public string _outputPath = "C:\\OITEMP";
        public double _quality = 0.90;

        public CopyConfigureWindow(string outputPath, double quality, RalreLor.oiCopyTileFormat tileFormat)
        {
            this.InitializeComponent();
            // Assigned through the field, so no notification is raised; Window_Loaded copies the
            // value into the text box instead.
            this._outputPath = outputPath;
            this.Quality = quality;

            this.TileFormat = tileFormat;
            
            this.tileFormatItems.Add(new TileFormatItem("Original", "Unchanged tile format.", RalreLor.oiCopyTileFormat.oiTileFormatOriginal, true));
            this.tileFormatItems.Add(new TileFormatItem("Bitmap", "Standard Windows bitmap file format.", RalreLor.oiCopyTileFormat.oiTileFormatBitmap, false));
            this.tileFormatItems.Add(new TileFormatItem("JPEG", "Jpeg file format.", RalreLor.oiCopyTileFormat.oiTileFormatJPEG, false));
            this.tileFormatItems.Add(new TileFormatItem("Tiff", "Tiff file format.", RalreLor.oiCopyTileFormat.oiTileFormatTiff, false));

            this.cboFormat.ItemsSource = this.tileFormatItems;

            this.txtboxOutputFolder.DataContext = this;
            this.txtBoxQuality.DataContext = this;

            // Set last so that selection events fired while the combo box is being filled are
            // ignored.
            this.initialized = true;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.sliderQuality.Value = this.Quality;
            this.txtboxOutputFolder.Text = this.OutputPath;

            // Setting SelectedItem here fires cboFormat_SelectionChanged, which now runs because
            // initialized is true and so enables or disables the quality controls.
            this.SelectTileFormatItem(this.TileFormat);
    
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true; // This closes the dialog.
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false; // This closes the dialog and indicates the Cancel.
        }


        private void btnBrowseOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
            dialog.Title = "Select Output Folder";
            dialog.IsFolderPicker = true;
            // A missing folder is replaced by the user's Personal folder, and that replacement
            // stays even if the picker is cancelled.
            if (!Directory.Exists(this.OutputPath))
            {
                this.OutputPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            dialog.InitialDirectory = this.OutputPath;

            dialog.AddToMostRecentlyUsedList = false;
            dialog.AllowNonFileSystemItems = false;
            dialog.DefaultDirectory = this.OutputPath;
            dialog.EnsureFileExists = true;
            dialog.EnsurePathExists = true;
            dialog.EnsureReadOnly = false;
            dialog.EnsureValidNames = true;
            dialog.Multiselect = false;
            dialog.ShowPlacesList = true;

            var result = dialog.ShowDialog(this);

            if (Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok == result)
            {
                this.OutputPath = dialog.FileName;
            }
            // Disposed after reading FileName; focus then goes back to this window.
            dialog.Dispose();
            this.Focus();
        }

        Boolean initialized = false;

        private void cboFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Until the constructor finishes, the window's format state is not changed.
            if (!this.initialized) return;
            
            object obj = cboFormat.SelectedItem;
            if (obj == null)
            {
                return;
            }
            TileFormatItem tileFormatItem = (TileFormatItem)obj;
            this.TileFormat = tileFormatItem.TileFormat;

            Boolean qualityEnabled = false;
            // Quality matters only for the JPEG and Tiff formats; Original and Bitmap disable its
            // controls.
            if (this.TileFormat == RalreLor.oiCopyTileFormat.oiTileFormatJPEG || this.TileFormat == RalreLor.oiCopyTileFormat.oiTileFormatTiff)
            {
                qualityEnabled = true;
            }

            this.lblQuality.IsEnabled = qualityEnabled;
            this.sliderQuality.IsEnabled = qualityEnabled;
            this.txtBoxQuality.IsEnabled = qualityEnabled;
        }

        Boolean sliderIsChanging = false;
        private void sliderQuality_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The flag stops a nested slider change, caused by the text box handler setting Value,
            // from rewriting the text again.
            if (this.sliderIsChanging) return;

            this.sliderIsChanging = true;
            // Two decimals, so a value of 0.9 is shown as "0.90"; the text box handler then stores
            // it into Quality.
            this.txtBoxQuality.Text = e.NewValue.ToString("F2");
            this.sliderIsChanging = false;
        }

        Boolean txtBoxQualityIsChanging = false;
        private void txtBoxQuality_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores the text rewrite made by the slider handler when the slider is moved from
            // here.
            if (this.txtBoxQualityIsChanging) return;

            this.txtBoxQualityIsChanging = true;
            // Empty or unparsable text leaves the slider and Quality unchanged; for example,
            // "0.75" sets both to 0.75.
            if (this.txtBoxQuality.Text.Length > 0)
            {
                double d = 0.0;
                if (Double.TryParse(this.txtBoxQuality.Text, out d))
                {
                    this.sliderQuality.Value = d;
                    this.Quality = d;
                }
            }
            this.txtBoxQualityIsChanging = false;
        }

        private void SelectTileFormatItem(RalreLor.oiCopyTileFormat format)
        {
            // Clears every flag first so that at most one item ends up marked current.
            foreach (TileFormatItem item in this.tileFormatItems)
            {
                item.CurrentItem = false;
            }

            // Items are matched on their display name; if no name matches, no item is marked and
            // the combo box selection is left as it was.
            string formatString = TileFormatItem.EnumToString(format);
            foreach (TileFormatItem item in this.tileFormatItems)
            {
                if (formatString == item.Name)
                {
                    item.CurrentItem = true;
                    this.cboFormat.SelectedItem = item;
                    break;
                }
            }
        }
    }

}
