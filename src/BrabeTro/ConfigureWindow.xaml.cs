/*
 * Dialog for choosing output format, compression, JPEG quality and output folder; the caller reads
 * the results from Format, Compression, Quality and OutputPath after ShowDialog. The constructor
 * fills both combo boxes and points the folder and quality text boxes at this window.
 * Window_Loaded then selects the items matching the preset Format and Compression, so the caller
 * should set these before showing the dialog. The selection handlers copy the chosen enum back
 * into the fields and enable the quality controls only for JPEG.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.IO;
using System.Windows.Controls.Primitives;

namespace BrabeTro
{
    /// <summary>
    /// Interaction logic for ConfigureWindow.xaml
    /// </summary>
    public partial class ConfigureWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Default output folder; browsing replaces it with the user's documents folder when it
        /// does not exist.
        /// </summary>
        private string _outputPath = @"C:\OITEMP";
        private double _quality = 0.9;
        private string _qualityDescription = "0.0 means the lowest possible fidelity rendition, 1.0 means the highest fidelity but larger file size.";

        public ObservableCollection<FormatItem> formatItems = new ObservableCollection<FormatItem>();
        public ObservableCollection<CompressionItem> compressionItems = new ObservableCollection<CompressionItem>();
        /// <summary>
        /// Preset by the caller and overwritten by cboCompression_SelectionChanged; read back after
        /// the dialog closes.
        /// </summary>
        public RalreLor.oiCompression Compression = RalreLor.oiCompression.oiNoCompression;

        public RalreLor.oiFormat Format = RalreLor.oiFormat.oi_Aperio;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged so the bound text boxes refresh; the property setters pass their
        /// names explicitly.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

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


        public ConfigureWindow()
        {
            InitializeComponent();

            // SelectFormatItem finds the entry whose Name equals FormatItem.EnumToString of the
            // preset format, so a format without a matching Name leaves no item selected.
            formatItems.Add(new FormatItem("Aperio", "Aperio (.svs)", 
                "Compatible with Aperio ImageScope viewer application.",
                RalreLor.oiFormat.oi_Aperio, false));
            formatItems.Add(new FormatItem("Aperio SVS for IMS", "Aperio (.svs) for IMS",
                "Compatible with Philips IMS platform.",
                RalreLor.oiFormat.oi_AperioForIMS, false));
            formatItems.Add(new FormatItem("Aperio SVS for Instaslide", "Aperio (.svs) for Instaslide",
                "Compatible with MicroVisioneer Instaslide platform.",
                RalreLor.oiFormat.oi_AperioForInstaslide, false));
            formatItems.Add(new FormatItem("BigTiff", "BigTiff (.tif)",
                "Compatible with Aperio ImageScope viewer application, ImageJ and others.",
                RalreLor.oiFormat.oi_BigTiff, false));
            formatItems.Add(new FormatItem("Tiff", "Tiff (.tif)",
                "Compatible with Aperio ImageScope viewer application, ImageJ and others.",
                RalreLor.oiFormat.oi_Tiff, false));
            formatItems.Add(new FormatItem("EasyZoom", "EasyZoom (.szi)",
                "Compatible with SmartInMedia EasyZoom platform.",
                RalreLor.oiFormat.oi_SZI, false));

            cboFormat.ItemsSource = formatItems;


            // Only these two compression choices exist; SelectCompression matches them by Name the
            // same way formats are matched.
            compressionItems.Add(new CompressionItem("None", "No compression of image data.", 
                RalreLor.oiCompression.oiNoCompression,
                true));
            compressionItems.Add(new CompressionItem("Jpeg", "Jpeg compression of image data.", 
                RalreLor.oiCompression.oiJPEGCompression,
                false));

            cboCompression.ItemsSource = compressionItems;

            // Setting DataContext lets the text boxes' bindings resolve against this window's
            // properties.
            txtboxOutputFolder.DataContext = this;
            txtBoxQuality.DataContext = this;
        }

        private void SelectFormatItem(RalreLor.oiFormat format)
        {
            // Clears every CurrentItem flag first so that at most one item is marked after the
            // match below.
            foreach (FormatItem item in formatItems)
            {
                item.CurrentItem = false;
            }
            string name = FormatItem.EnumToString(format);
            foreach (FormatItem item in formatItems)
            {
                if (name == item.Name)
                {
                    item.CurrentItem = true;
                    // Setting SelectedItem raises cboFormat_SelectionChanged, which updates the
                    // description text and Format.
                    cboFormat.SelectedItem = item;
                    break;
                }
            }
        }

        private void SelectCompression(RalreLor.oiCompression compression)
        {
            foreach (CompressionItem item in compressionItems)
            {
                item.CurrentItem = false;
            }
            string name = CompressionItem.EnumToString(compression);

            foreach (CompressionItem item in compressionItems)
            {
                if (name == item.Name)
                {
                    item.CurrentItem = true;
                    cboCompression.SelectedItem = item;
                    break;
                }
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and returns this value to
            // the caller.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void cboFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object cbItem = cboFormat.SelectedItem;
            if (cbItem != null)
            {
                FormatItem item = (FormatItem)cbItem;
                txtBlkFormatDescription.Text = item.Description;

                Format = item.Format;
            }
        }

        private void cboCompression_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object cbItem = cboCompression.SelectedItem;
            if (cbItem != null)
            {
                CompressionItem item = (CompressionItem)cbItem;
                txtBlkCompressionDescription.Text = item.Description;

                Compression = item.Compression;

                // Quality applies only to JPEG, so the slider, label, text box and description are
                // disabled when there is no compression.
                if (item.Compression == RalreLor.oiCompression.oiJPEGCompression)
                {
                    EnableQualityOption(true);
                }
                else
                {
                    EnableQualityOption(false);
                }
            }
        }

        private void btnBrowseOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog cfd = new CommonOpenFileDialog();
            cfd.Title = "Select Output Folder";
            cfd.IsFolderPicker = true;

            // A missing folder would be a bad starting point for the picker, so the path falls
            // back to the personal documents folder, which also updates the bound text box.
            if (!Directory.Exists(OutputPath))
            {
                OutputPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            cfd.InitialDirectory = OutputPath;
            cfd.AddToMostRecentlyUsedList = false;
            cfd.AllowNonFileSystemItems = false;
            cfd.DefaultDirectory = OutputPath;
            cfd.EnsureFileExists = true;
            cfd.EnsurePathExists = true;
            cfd.EnsureReadOnly = false;
            cfd.EnsureValidNames = true;
            cfd.Multiselect = false;
            cfd.ShowPlacesList = true;

            CommonFileDialogResult result = cfd.ShowDialog(this);
            // On cancel, OutputPath keeps its earlier value, including the fallback set above.
            if (result == CommonFileDialogResult.Ok)
            {
                OutputPath = cfd.FileName;
            }
            cfd.Dispose();
            // Returns focus to this dialog after the picker closes.
            this.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Selection runs on load rather than in the constructor so that values the caller set
            // on Format, Compression and Quality after construction are shown.
            SelectFormatItem(Format);
            SelectCompression(Compression);
            // Setting the slider fires sliderQuality_ValueChanged, which writes the value back
            // into Quality.
            sliderQuality.Value = Quality;
            txtBlkQualityDescription.Text = _qualityDescription;
        }

        private void sliderQuality_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Keeps Quality in step with the slider; the setter notifies the bound text box.
            Quality = e.NewValue;
        }

        void EnableQualityOption(bool bEnable)
        {
            sliderQuality.IsEnabled = bEnable;
            lblQuality.IsEnabled = bEnable;
            txtBoxQuality.IsEnabled = bEnable;
            txtBlkQualityDescription.IsEnabled = bEnable;
        }
    }
}
