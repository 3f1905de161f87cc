// Stand-in for the Windows API Code Pack folder picker, which can't be had here. It holds the
// members that ConfigureWindow and CopyConfigureWindow use, and shows the Windows Forms folder
// browser in place of the shell's dialog.
using System;
using System.Windows;
using System.Windows.Interop;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2,
    }

    /// <summary>
    /// Only Title, InitialDirectory and FileName take effect; the other settings are kept but the
    /// folder browser has no use for them.
    /// </summary>
    public class CommonOpenFileDialog : IDisposable
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public string DefaultDirectory { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; }

        /// <summary>
        /// The chosen folder, set when ShowDialog returns Ok.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Shows the folder browser modal to owner, starting at InitialDirectory.
        /// </summary>
        public CommonFileDialogResult ShowDialog(Window owner)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = this.Title;
                dialog.SelectedPath = this.InitialDirectory;

                System.Windows.Forms.NativeWindow ownerWindow = new System.Windows.Forms.NativeWindow();
                ownerWindow.AssignHandle(new WindowInteropHelper(owner).Handle);
                try
                {
                    if (dialog.ShowDialog(ownerWindow) != System.Windows.Forms.DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                }
                finally
                {
                    ownerWindow.ReleaseHandle();
                }
                this.FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }

        /// <summary>
        /// Nothing to release: ShowDialog disposes its folder browser before it returns.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
