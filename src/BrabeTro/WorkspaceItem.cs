/*
 * Holds the metadata of one workspace file as a bindable row: its filename, magnification, tile
 * format and count, version, JPEG compression and mono flag. Only isSelected and Status raise
 * PropertyChanged, so they are the only values a bound view refreshes after a change; the other
 * properties are plain fields that a view reads once.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrabeTro
{
    public class WorkspaceItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Both notifying setters pass their name explicitly, so the CallerMemberName default is
        /// never used here; when nothing is subscribed, no event is raised.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string _filename = "";
        public string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        private double _mag = 0.0;
        public double Mag
        {
            get { return _mag; }
            set { _mag = value; }
        }

        private string _magName = "";
        public string MagName
        {
            get { return _magName; }
            set { _magName = value; }
        }

        /// <summary>
        /// Every new row starts selected.
        /// </summary>
        private bool _isSelected = true;
        public bool isSelected
        {
            get { return _isSelected; }
            set {
                _isSelected = value;
                NotifyPropertyChanged("isSelected");
            }
        }

        private string _status = "";
        public string Status
        {
            get { return _status; }
            set {
                // The field is set before notifying, so handlers that read Status see the new
                // text.
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }

        private string _tileFormat = "";
        public string TileFormat
        {
            get { return _tileFormat; }
            set { _tileFormat = value; }
        }

        private long _tileCount = 0;
        public long TileCount
        {
            get { return _tileCount; }
            set { _tileCount = value; }
        }

        private long _workspaceVersion = 0;
        public long WorkspaceVersion
        {
            get { return _workspaceVersion; }
            set { _workspaceVersion = value; }
        }

        private long _jpegCompression = 0;
        public long JpegCompression
        {
            get { return _jpegCompression; }
            set { _jpegCompression = value; }
        }

        private bool _isMono = false;
        public bool isMono
        {
            get { return _isMono; }
            set { _isMono = value; }
        }
    }
}
