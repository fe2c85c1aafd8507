/*
 * Holds the two file lists bound to the UI. One is a local folder listing filtered by supported
 * extensions and sorted by last write time. The other is a remote directory listing fetched with
 * FluentFTP, with folders placed before files. Setting DataFolder rescans the local folder at once
 * and then raises change notification. The model stores the active folder and file names and
 * pushes them into local items, so each item can decide whether it is the file being recorded.
 * PathChanged tells listeners whether a remote listing was for the server root.
 */
using MelviRix.Message;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using FluentFTP;

namespace MelviRix.iSMARTDAC
{
    internal class DataFileListDataModel : INotifyPropertyChanged
    {
        #region 資料屬性

        /// <summary>
        /// Set true after each remote listing completes; nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool InitLoadFtpData { get; set; }

        public string DataFolder
        {
            get => dataFolder;
            set
            {
                dataFolder = value;
                // Rescans before raising the notification so bindings see the new list. The value
                // is stored even if the folder does not exist, which leaves the list empty.
                RefreshFolder();
                OnPropertyChanged("DataFolder");
            }
        }

        public ObservableCollection<DataFileListItem> DataFileItemView { get; set; }
        public ObservableCollection<DataFileListItem> FTPDataFileItemView { get; set; }

        public bool OpenAll { get; set; }
        #endregion

        #region Local Fileds
        private string dataFolder = "";
        private string activeDataFolder = "";
        private List<string> activeDataFiles = new List<string>();
        /// <summary>
        /// Lowercase suffixes. IsExtFile lowercases the file name, so entries containing upper-case
        /// letters never match.
        /// </summary>
        private List<string> supportExts = new List<string>();
        #endregion

        // FTP Path Changed Event
        public event EventHandler<FtpPathChangedArgs> PathChanged;

        #region Public Methods
        public DataFileListDataModel(List<string> exts)
        {
            // The caller's list is kept by reference, so later changes to it change which files
            // pass IsExtFile.
            supportExts = exts;
            // Writes the field directly, so no folder scan runs during construction. RefreshFolder
            // or the DataFolder setter must run to fill the list.
            dataFolder = @"c:\DAQTestData";
            DataFileItemView = new ObservableCollection<DataFileListItem>();
            FTPDataFileItemView = new ObservableCollection<DataFileListItem>();

            activeDataFiles = new List<string>();
            OpenAll = true;
        }

        /// <summary>
        /// 顯示資料夾內容
        /// </summary>
        public void RefreshFolder()
        {
            // Cleared first so a missing folder leaves an empty list rather than the previous
            // folder's files.
            DataFileItemView.Clear();

            if (Directory.Exists(dataFolder))
            {
                // The *.* pattern lists every file and the supported-extension check does the
                // filtering. The returned names are full paths.
                string[] files = Directory.GetFiles(dataFolder + "/", "*.*").Where(t => IsExtFile(t)).ToArray();
                if (files.Length > 0)
                {
                    List<FileInfo> fileList = new List<FileInfo>();
                    foreach (var file in files)
                    {
                        fileList.Add(new FileInfo(file));
                    }

                    // Ascending by LastWriteTime, so the oldest file is added first.
                    fileList.Sort(CompareFileInfo);
                    fileList.ForEach(f =>
                    {
                        // Type keeps its default File value, so FileSizeStr shows a size.
                        // StartTime is the creation time, not the last write time used for
                        // sorting.
                        DataFileListItem item = new DataFileListItem(new DataFileInfo()
                        {
                            FileName = f.Name,
                            StartTime = f.CreationTime,
                            FileSize = f.Length,
                        });
                        DataFileItemView.Add(item);
                    });
                }
            }
        }

        /// <summary>
        /// Connects and lists one remote directory, then refills FTPDataFileItemView with folders
        /// followed by files that pass both the extension check and the filter. A parse or listing
        /// failure returns false with errmsg set. A failed connect shows a dialog and returns false
        /// without setting errmsg.
        /// </summary>
        public bool RefreshFTPFolder(string path, string host, string port, string filter, out string errmsg, bool isFtpPwd = false, string user = "anonymous", string pwd = "")
        {
            try
            {
                errmsg = "";
                using (FtpClient ftpClient = new FtpClient(host))
                {
                    // int.Parse throws on a non-numeric port, and the outer catch turns that into
                    // errmsg.
                    ftpClient.Port = int.Parse(port);
                    ftpClient.Credentials = new System.Net.NetworkCredential(user, pwd);
                    try
                    {
                        ftpClient.Connect();
                    }
                    catch (Exception)
                    {
                        ShowConnectError();
                        return false;
                    }
                    // Cleared only after a successful connect, so a failed connect keeps the
                    // previous remote listing.
                    FTPDataFileItemView.Clear();

                    FtpListItem[] listItems = null;
                    // Dot, slash, backslash, null or blank all count as the server root.
                    if (path == "." || path == "/" || path == "\\" || string.IsNullOrWhiteSpace(path))
                    {
                        // Raised before the listing is fetched, so listeners hear of the path
                        // change even if GetListing then throws.
                        PathChanged?.Invoke(this, new FtpPathChangedArgs { RootDir = true });
                        listItems = ftpClient.GetListing("", FtpListOption.Modify | FtpListOption.Size | FtpListOption.NoPath);
                    }
                    else
                    {
                        PathChanged?.Invoke(this, new FtpPathChangedArgs { RootDir = false });
                        listItems = ftpClient.GetListing(path);
                    }

                    // The using block still disposes the client if anything above throws before
                    // this line.
                    InitLoadFtpData = true;
                    ftpClient.Disconnect();

                    // An empty directory still returns true, with the list left cleared.
                    if (listItems.Length > 0)
                    {
                        // Directories skip the extension check and the filter, and carry no size.
                        // The cast to FileItemType maps by numeric value, so it relies on both
                        // enums ordering File, Directory and Link alike.
                        List<DataFileListItem> folders = listItems.Where(t => t.Type == FtpFileSystemObjectType.Directory).Select(t => new DataFileListItem(new DataFileInfo
                        {
                            EndTime = t.Modified,
                            StartTime = t.Created,
                            FileName = t.Name,
                            FolderName = Path.GetDirectoryName(t.FullName),
                            Type = (FileItemType)t.Type,
                            IsRemoteFile = true,
                        })).ToList();

                        List<FtpListItem> queryFiles = listItems.Where(t => t.Type == FtpFileSystemObjectType.File && IsExtFile(t.FullName)).ToList();
                        // A blank filter, or one ending in .*, keeps every supported file.
                        // Otherwise the extension must equal the filter ignoring case, so .GDS
                        // keeps a.gds, while *.gds keeps nothing because GetExtension yields .gds.
                        if (!string.IsNullOrWhiteSpace(filter) && !filter.EndsWith(".*"))
                        {
                            queryFiles = queryFiles.Where(t => Path.GetExtension(t.FullName).ToLower() == filter?.ToLower()).ToList();
                        }

                        List<DataFileListItem> files = queryFiles.Select(t =>
                        new DataFileListItem(new DataFileInfo
                        {
                            EndTime = t.Modified,
                            StartTime = t.Created,
                            FileName = t.Name,
                            FolderName = Path.GetDirectoryName(t.FullName),
                            Type = (FileItemType)t.Type,
                            FileSize = t.Size,
                            IsRemoteFile = true,
                        })).ToList();
                        // Folders go in before files, and each group keeps the server's listing
                        // order.
                        folders.ForEach(t =>
                        {
                            FTPDataFileItemView.Add(t);
                        });

                        files.ForEach(t =>
                        {
                            FTPDataFileItemView.Add(t);
                        });
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Only stores the value for items built later by UpdateDataFileList; items already in the
        /// list are untouched.
        /// </summary>
        public void SetActiveDataFolder(string folder)
        {
            activeDataFolder = folder;
        }
        public void SetActiveFiles(List<string> activeFiles)
        {
            activeDataFiles = activeFiles;
        }
        /// <summary>
        /// Pushes the active folder and file list into every local item and raises EndTimeStr, so
        /// each row re-evaluates its recording label. All items share the same list instance, and a
        /// null list makes every item inactive.
        /// </summary>
        public void ActiveFiles(string folder, List<string> fileNames)
        {
            if (fileNames == null)
            {
                UpdateAcitiveItem();
            }

            activeDataFolder = folder;
            activeDataFiles = fileNames;
            foreach (var item in DataFileItemView)
            {
                item.ActiveDirectoryName = folder;
                item.ActiveFileNames = fileNames;
                item.OnPropertyChanged("EndTimeStr");
            }
        }

        public bool DeleteFile(DataFileListItem item)
        {
            bool ret = false;

            string fileName = "";
            try
            {
                // The path is built from DataFolder, so the item must come from the local list.
                fileName = Path.Combine(dataFolder, item.ItemInfo.FileName);
                File.Delete(fileName);

                // The companion name replaces the last three characters with pts, so a.gds becomes
                // a.pts. A name under three characters makes Substring throw after the main file
                // is already deleted, which leaves the row listed and returns false.
                string ptsFileName = item.ItemInfo.FileName.Substring(0, item.ItemInfo.FileName.Length - 3) + "pts";

                if (File.Exists(Path.Combine(dataFolder, ptsFileName)))
                    File.Delete(Path.Combine(dataFolder, ptsFileName));

                // The row is removed only after both deletions succeed.
                this.DataFileItemView.Remove(item);
                ret = true;
            }
            catch (Exception e)
            {
                MelviRix.Log.LogWriter.Instance.WriteToLog(e);
            }

            return ret;
        }

        /// <summary>
        /// Returns null, not an empty list, when no item is active, so callers must check for null.
        /// </summary>
        public List<DataFileListItem> GetActiveItems()
        {
            List<DataFileListItem> ret = null;
            for (int i = 0; i < DataFileItemView.Count; i++)
            {
                if (DataFileItemView[i].IsActiveItem)
                {
                    if (ret == null)
                    {
                        ret = new List<DataFileListItem>();
                    }
                    ret.Add(DataFileItemView[i]);
                }
            }
            return ret;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Kept out of RefreshFTPFolder, whose listing then runs where WPF cannot be loaded (Mono).
        /// </summary>
        private static void ShowConnectError()
        {
            MessageDialog.ShowError(Application.Current.MainWindow, "通过FTP访问仪器内文件夹失败。请确认仪表IP地址、用户名和密码是否正确，缺省用户名为anonymous，密码为空。");
        }

        private void UpdateAcitiveItem()
        {

        }
        /// <summary>
        /// Rebuilds the local list from prepared infos, stamping each item with the stored active
        /// folder and files so IsActiveItem answers at once.
        /// </summary>
        private void UpdateDataFileList(List<DataFileInfo> fileInfoList)
        {
            DataFileItemView.Clear();
            for (int i = 0; i < fileInfoList.Count; i++)
            {
                DataFileListItem item = new DataFileListItem(fileInfoList[i]);
                item.ActiveDirectoryName = activeDataFolder;
                item.ActiveFileNames = activeDataFiles;
                DataFileItemView.Add(item);
            }
        }

        /// <summary>
        /// Returns the first item matching both directory and file name whose EndTime has been set.
        /// A match whose EndTime is still DateTime.MinValue counts as not found, and the out value
        /// is then a default DataFileInfo.
        /// </summary>
        private bool FindDataFileInfo(FileInfo info, out DataFileInfo dataFileInfo)
        {
            bool find = false;
            dataFileInfo = new DataFileInfo();
            for (int i = 0; !find && i < DataFileItemView.Count; i++)
            {
                if (info.DirectoryName == DataFileItemView[i].ItemInfo.FolderName)
                {
                    if (info.Name == DataFileItemView[i].ItemInfo.FileName)
                    {
                        if (DataFileItemView[i].ItemInfo.EndTime != DateTime.MinValue)
                        {
                            dataFileInfo = DataFileItemView[i].ItemInfo;
                            find = true;
                        }
                    }
                }
            }

            return find;
        }
        private void LoadFilesAsync(List<FileInfo> fileInfoList, Action<List<DataFileInfo>> postLoadAction)
        {
        }

        /// <summary>
        /// Orders by LastWriteTime ascending, so an older a gives -1 and sorts first. Equal times
        /// give 0, and List.Sort is not stable, so such files may come out in any order.
        /// </summary>
        private static int CompareFileInfo(FileInfo a, FileInfo b)
        {
            int compareRet = 0;
            if (a.LastWriteTime > b.LastWriteTime)
            {
                compareRet = 1;
            }
            else if (a.LastWriteTime < b.LastWriteTime)
            {
                compareRet = -1;
            }
            else
            {
                compareRet = 0;
            }

            return compareRet;
        }

        private bool IsExtFile(string fileName)
        {
            // A suffix test after lowercasing the name; for example, with .gds supported,
            // C:\x\DATA.GDS matches.
            return supportExts.Where(e => fileName.ToLower().EndsWith(e)).Count() > 0;
        }
        #endregion

        #region INotify

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }

    /// <summary>
    /// Tells listeners whether RefreshFTPFolder treated the requested path as the server root
    /// (true) or as a subdirectory (false).
    /// </summary>
    public class FtpPathChangedArgs : EventArgs
    {
        public bool RootDir { get; set; }
    }

}
