/*
 * Lets the user pick a file name inside the application's isolated storage and reports it through
 * the FilePanelClosed event. Show sets captions for open or save mode, creates each missing folder
 * along the given path, and then binds that folder's file names to the list. Selecting a list item
 * copies its name into the text box. OK closes the panel with that name, and Cancel closes it with
 * an empty name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO.IsolatedStorage;

namespace MisaLio.Client.FileIO
{
    [System.ComponentModel.DesignTimeVisibleAttribute(false)]
    public partial class FilePanel : System.Windows.Controls.UserControl
    {
        public delegate void FilePanelClosedHandler(FilePanel sender,
                                                     FilePanelClosedEventArgs ea);

        /// <summary>
        /// Holds the current subscriber list. The add and remove accessors replace it with a new
        /// combined delegate, and OnClick invokes it.
        /// </summary>
        FilePanelClosedHandler filePanelClosedEvent;

        public event FilePanel.FilePanelClosedHandler FilePanelClosed
        {
            add
            {
                System.Threading.Interlocked.Exchange(ref filePanelClosedEvent,
                                                       (FilePanelClosedHandler)Delegate.Combine(
                                                         filePanelClosedEvent, value));
            }
            remove
            {
                System.Threading.Interlocked.Exchange(ref filePanelClosedEvent,
                                                       (FilePanelClosedHandler)Delegate.Remove(
                                                         filePanelClosedEvent, value));
            }
        }

        public FilePanel()
        {
            this.InitializeComponent();
        }

        public void Show(FilePanelType type, string folderPath)
        {
            Caption.Text = (type == FilePanelType.Open)
                ? Strings.strOpenFile : Strings.strSaveFile;
            OkButtonCaption.Text = (type == FilePanelType.Open)
                ? Strings.strOpen : Strings.strSave;
            // Only save mode lets the user type a name. In open mode the name comes only from a
            // list selection.
            FileName.IsEnabled = (type == FilePanelType.Save);
            this.Visibility = Visibility.Visible;
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Splits on both slash kinds and rebuilds the path with backslashes, so each level
                // is created in turn. For "a/b", it checks and creates "a", then "a\b".
                string[] Directory = folderPath.Split(new char[] {'\\', '/'});
                string path = string.Empty;
                foreach (string folder in Directory)
                {
                    path += folder;
                    if (isolatedStorage.DirectoryExists(path) == false)
                    {
                        isolatedStorage.CreateDirectory(path);
                    }
                    path += "\\";
                }
                // Lists only the files directly inside folderPath, not those in its subfolders.
                string[] FileList = isolatedStorage.GetFileNames(folderPath + "\\*");
                FileListView.ItemsSource = FileList;
            }
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            // OK with an empty name does nothing and leaves the panel open. Cancel always closes
            // the panel.
            if (((sender as Button) == OkButton) && (FileName.Text.Length == 0))
            {
                return;
            }
            this.Visibility = Visibility.Collapsed;
            if (filePanelClosedEvent != null)
            {
                // OK never reaches this point with an empty name, so an empty FileName can only
                // mean Cancel.
                filePanelClosedEvent(this, new FilePanelClosedEventArgs
                {
                    FileName = ((sender as Button) == OkButton) ? FileName.Text : string.Empty
                });
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection can raise this event with no added items, and that case
            // leaves the typed name unchanged.
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            this.FileName.Text = e.AddedItems[0].ToString();
        }
    }
}
