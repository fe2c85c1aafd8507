/*
 * Lists a local data folder and, in a side panel that can be shown or hidden, a folder on an FTP
 * server. Clicks, double clicks and drag-and-drop become calls on a DataFileListDataModel that is
 * also the control's DataContext. Opening local files is left to the host through OpenFileEvent,
 * and local folder changes are reported through ItemChanged. SetFtpConnectInfo stores the host,
 * port and credentials that every later FTP refresh and download reuses. Downloads run one file at
 * a time on a BackgroundWorker, report progress through the main window when it implements
 * IBusyIndicator, then refresh the local list.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using DataFileUtility;
using MelviRix.Wpf.Controls;
using System.ComponentModel;
using System.Threading;
using MelviRix.Message;
using System.Windows.Input;
using MelviRix.Monitor;
using FluentFTP;
using MelviRix.Log;
using System.Net;

namespace MelviRix.iSMARTDAC
{
    /// <summary>
    /// Only raised with the name "DataFolder" and the model's current folder, after the browse
    /// dialog or a download changes the local folder.
    /// </summary>
    public delegate void SettingItemChangedEventHandler(object sender, string itemName, object value);
    /// <summary>
    /// Carries the FileName of each selected item in selection order, plus the model's OpenAll
    /// flag.
    /// </summary>
    public delegate void DataFileEventHandler(object sender, List<string> fileNames, bool openAll);

    /// <summary>
    /// DataFileListPanel.xaml 的交互逻辑
    /// </summary>
    public partial class DataFileListPanel : UserControl
    {
        /// <summary>
        /// Created in the constructor from the extension patterns and set as DataContext, so
        /// bindings and all file operations go through this one instance.
        /// </summary>
        private DataFileListDataModel dataModel;
        /// <summary>
        /// Cleared for the rest of the panel's life once the user ticks the option not to show the
        /// overwrite warning again.
        /// </summary>
        private bool showOverwriteWarning = true;

        public string DataFolder
        {
            get { return dataModel.DataFolder; }
            set { dataModel.DataFolder = value; }
        }
        public DataFileEventHandler OpenFileEvent;
        public SettingItemChangedEventHandler ItemChanged;

        private bool rootDir = true;

        /// <summary>
        /// Set by OnFTPFile before FtpPanelCollapseChangedEvent fires, so handlers read the new
        /// state.
        /// </summary>
        public bool ftpPanelOpen;
        public event EventHandler FtpPanelCollapseChangedEvent;

        /// <summary>
        /// Both are set only by SetFtpConnectInfo with a non-blank host, and are passed to every
        /// FTP refresh and download.
        /// </summary>
        public bool IsFtpPwd { get; private set; }
        public string FtpPort { get; private set; }
        public string RemoteFolder { get { return ftpPath.Text; } }

        /// <summary>
        /// Read only by OnFTPRefresh; the other refresh paths take the filter from the combo box's
        /// SelectionBoxItem instead.
        /// </summary>
        private string remoteFileFilterExt = "*.*";        //远程文件选择过滤条件

        private string hostName = "";
        private string userName = "";
        private string password = "";

        public DataFileListPanel()
        {
            this.InitializeComponent();

            var patterns = new List<string>();
            // Starts at index 1, so the combo box's first item is not passed to the model as a
            // pattern.
            for (int i = 1; i < cmb_ext.Items.Count; i++)
            {
                patterns.Add(((ComboBoxItem)cmb_ext.Items[i]).Content.ToString());
            }
            dataModel = new DataFileListDataModel(patterns);
            this.DataContext = dataModel;

            // Keeps the up button disabled while the model reports the root folder.
            dataModel.PathChanged += (sender, e) =>
            {
                rootDir = e.RootDir;
                btnRefreshUp.IsEnabled = !e.RootDir;
            };

            // A drop on the local grid ignores the dragged data object. It downloads the file
            // items currently selected in the FTP grid, and any directories in that selection are
            // skipped.
            dataGridDataFile.PreviewDrop += (sender, e) =>
            {
                if (ftpGridDataFile.SelectedItem != null)
                {
                    var fileListItems = (from i in ftpGridDataFile.SelectedItems.Cast<DataFileListItem>()
                                         where i.ItemInfo.Type == FileItemType.File
                                         select i).ToList();
                    if (fileListItems.Count > 0)
                    {
                        DownloadFileAsync(fileListItems);
                    }
                }
            };
        }

        public void RefreshFolder(string dataFolder, List<string> activeFiles)
        {
            dataModel.SetActiveDataFolder(dataFolder);
            dataModel.SetActiveFiles(activeFiles);
            dataModel.DataFolder = dataFolder;
        }

        public void ActiveFiles(string folder, List<string> fileNames)
        {
            dataModel.ActiveFiles(folder, fileNames);
        }

        /// <summary>
        /// Looks up the first listed item with a matching FileName. If the file exists under
        /// DataFolder, the item is refreshed with the size from disk, the given data count and
        /// DateTime.MinValue as the time. An unlisted or missing file is left alone.
        /// </summary>
        public void UpdateData(string fileName, int dataNum)
        {
            DataFileListItem item = (from i in dataModel.DataFileItemView
                                     where i.ItemInfo.FileName == fileName
                                     select i).FirstOrDefault();

            if (item != null)
            {
                string filePath = Path.Combine(DataFolder, fileName);
                if (File.Exists(filePath))
                {
                    var fi = new FileInfo(filePath);
                    item.UpdateInfo(fi.Length, dataNum, DateTime.MinValue);
                }
            }
        }

        public void EnablePanel(bool enabled)
        {
            btnBrowser.IsEnabled = enabled;
        }

        /// <summary>
        /// Returns true unless a refresh ran and the model reported failure. The server is
        /// contacted only when opening with refresh requested before the model has loaded FTP data,
        /// so OnFTPFile(true, false) just shows the panel. Showing the panel narrows the local grid
        /// to one column; hiding it restores two.
        /// </summary>
        public bool OnFTPFile(bool open, bool refresh = true)
        {
            bool ret = true;
            if (open)
            {
                if (!dataModel.InitLoadFtpData & refresh)
                {
                    string errorMessage;
                    ret = dataModel.RefreshFTPFolder(ftpPath.Text, hostName, FtpPort, cmb_ext.SelectionBoxItem?.ToString(), out errorMessage, IsFtpPwd, userName, password);
                }
                ftpFileGridList.Visibility = Visibility.Visible;
                Grid.SetColumnSpan(fileGridList, 1);
            }
            else
            {
                ftpFileGridList.Visibility = Visibility.Hidden;
                Grid.SetColumnSpan(fileGridList, 2);
            }
            ftpPanelOpen = open;
            FtpPanelCollapseChangedEvent?.Invoke(this, null);

            return ret;
        }

        public void SetFtpConnectInfo(string hostName, string userName, string password, string dir, 
            bool loadData = false, bool isFtpPwd = false, string port = "21")
        {
            // A blank host clears the model's loaded flag and hides the panel, without touching
            // the stored credentials.
            if (string.IsNullOrWhiteSpace(hostName))
            {
                dataModel.InitLoadFtpData = false;
                OnFTPFile(false);
                return;
            }
            IsFtpPwd = isFtpPwd;
            FtpPort = port;
            this.hostName = hostName;
            // Without password login, the given user and password are replaced by the anonymous
            // account.
            if (isFtpPwd)
            {
                this.userName = userName;
                this.password = password;
            }
            else
            {
                this.userName = "anonymous";
                this.password = "";
            }

            ftpPath.Text = dir;
            string errorMessage;

            // Removing the handler before adding it leaves exactly one attached, however often
            // this method runs, so a filter change refreshes the FTP list once. The handler is
            // attached only here.
            cmb_ext.SelectionChanged-= cmb_ext_SelectionChanged;
            cmb_ext.SelectionChanged += cmb_ext_SelectionChanged;

            if (loadData)
            {
                dataModel.RefreshFTPFolder(
                    path: ftpPath.Text, 
                    host: this.hostName, 
                    port: port, 
                    filter: cmb_ext.SelectionBoxItem?.ToString(), 
                    errmsg: out errorMessage,
                    isFtpPwd: isFtpPwd,
                    user: this.userName,
                    pwd: this.password);
            }
        }

        #region event

        private void OnClose(object sender, RoutedEventArgs e)
        {
            OnFTPFile(false);
        }

        /// <summary>
        /// The folder and ItemChanged are updated only when the dialog returns OK with a path
        /// different from the current one.
        /// </summary>
        private void btnBrowserClick(object sender, RoutedEventArgs e)
        {
            var prevDataFolder = dataModel.DataFolder;
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.SelectedPath = dataModel.DataFolder;
            fbd.ShowNewFolderButton = true;
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK && prevDataFolder != fbd.SelectedPath)
            {
                dataModel.DataFolder = fbd.SelectedPath;
                if (ItemChanged != null) { ItemChanged(this, "DataFolder", dataModel.DataFolder); }
            }
        }

        /// <summary>
        /// Delete stays disabled only when a single active item is selected. With two or more
        /// items, one of them active, Delete is enabled and OnDeleteFile skips the active one.
        /// </summary>
        private void dataGridDataFile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItems = dataGridDataFile.SelectedItems;
            var activeItems = dataModel.GetActiveItems();

            btnOpen.IsEnabled = selectedItems.Count > 0;
            btnDelete.IsEnabled = selectedItems.Count > 0
                && (selectedItems.Count != 1 || activeItems == null || !activeItems.Contains(selectedItems[0]));
        }

        private void OnOpenFile(object sender, RoutedEventArgs e)
        {
            if (OpenFileEvent != null && dataGridDataFile.SelectedItems.Count > 0)
            {
                var results = new List<string>();
                foreach (var item in dataGridDataFile.SelectedItems)
                {
                    var dataItem = item as DataFileListItem;
                    results.Add(dataItem.ItemInfo.FileName);
                }
                OpenFileEvent(this, results, dataModel.OpenAll);
            }
        }

        private void OnDeleteFile(object sender, RoutedEventArgs e)
        {
            if (dataGridDataFile.SelectedItems.Count > 0)
            {
                if (MelviRix.Message.MessageDialog.ShowWarning(
                    Application.Current.MainWindow, "请确认要删除选择的文件吗？"))
                {
                    // The selection is copied to an array first, so the loop does not walk the
                    // live selection while the model deletes items.
                    var items = new DataFileListItem[dataGridDataFile.SelectedItems.Count];
                    dataGridDataFile.SelectedItems.CopyTo(items, 0);
                    bool result = true;
                    // Stops at the first failed delete and leaves later items in place. Active
                    // items are skipped without a message and do not count as failures.
                    for (int i = 0; result && i < items.Length; i++)
                    {
                        if (!items[i].IsActiveItem)
                        {
                            result = dataModel.DeleteFile(items[i]);
                        }
                    }
                    if (!result)
                    {
                        MelviRix.Message.MessageDialog.ShowError(
                            Application.Current.MainWindow, "删除文件失败，请确认文件没有被其他程序打开，然后再次执行操作。");
                    }
                }
            }
        }

        private void dataGridDataFile_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (OpenFileEvent != null && dataGridDataFile.SelectedItems.Count > 0)
            {
                var results = new List<string>();
                foreach (var item in dataGridDataFile.SelectedItems)
                {
                    var dataItem = item as DataFileListItem;
                    results.Add(dataItem.ItemInfo.FileName);
                }
                OpenFileEvent(this, results, dataModel.OpenAll);
            }
        }

        /// <summary>
        /// Static, so it is shared by both grids and every panel instance. It remembers the last
        /// clicked cell so a repeat click can be detected.
        /// </summary>
        private static DataGridCell preClickCell = null;
        /// <summary>
        /// Set around DoDragDrop, which returns only when the drag ends, so moves during a drag do
        /// not start another one.
        /// </summary>
        protected bool m_IsDraging = false;
        protected Point m_DragStartPoint;

        /// <summary>
        /// Clicking the same cell twice in a row clears the selection, so a second click on a
        /// selected row deselects it. The press position is kept as the drag start point.
        /// </summary>
        private void dataGridDataFile_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var clickCell = DataGridHelper.GetDataGridCell(e.OriginalSource as DependencyObject);
            if (clickCell != null)
            {
                if (preClickCell == clickCell)
                {
                    dataGridDataFile.SelectedItems.Clear();
                }
            }
            preClickCell = clickCell;
            m_DragStartPoint = e.GetPosition(null);
        }

        private void ftpGridDataFile_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var clickCell = DataGridHelper.GetDataGridCell(e.OriginalSource as DependencyObject);
            if (clickCell != null)
            {
                if (preClickCell == clickCell)
                {
                    ftpGridDataFile.SelectedItems.Clear();
                }
            }
            preClickCell = clickCell;
            m_DragStartPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Uses remoteFileFilterExt, which is "*.*" until the filter combo box changes.
        /// </summary>
        private void OnFTPRefresh(object sender, RoutedEventArgs e)
        {
            string errorMessage;
            dataModel.RefreshFTPFolder(ftpPath.Text, hostName, FtpPort, remoteFileFilterExt, out errorMessage, IsFtpPwd, userName, password);
        }

        /// <summary>
        /// Cuts the path box at its last backslash: "\data\sub" refreshes "\data", "\data"
        /// refreshes the empty root path, and a path without a backslash does nothing. The box is
        /// updated only after the model reports success, with forward slashes turned into
        /// backslashes.
        /// </summary>
        private void OnFTPRefreshUp(object sender, RoutedEventArgs e)
        {
            string errorMessage;

            int index = ftpPath.Text.LastIndexOf('\\');
            if (index >= 0)
            {
                string parentPath = ftpPath.Text.Substring(0, index);
                if (index == 0)
                {
                    parentPath = "";
                }

                bool ret = dataModel.RefreshFTPFolder(parentPath, hostName, FtpPort, cmb_ext.SelectionBoxItem?.ToString(),
                    out errorMessage, IsFtpPwd, userName, password);
                if (ret)
                {
                    ftpPath.Text = parentPath.Replace("/", "\\");
                }
            }
        }
        

        private void OnFTPDownload(object sender, RoutedEventArgs e)
        {
            if (ftpGridDataFile.SelectedItem != null)
            {
                var fileListItems = (from i in ftpGridDataFile.SelectedItems.Cast<DataFileListItem>()
                                     where i.ItemInfo.Type == FileItemType.File
                                     select i).ToList();
                if (fileListItems.Count > 0)
                {
                    DownloadFileAsync(fileListItems);
                }   
            }
        }

        private void ftpGridDataFile_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ftpGridDataFile.SelectedItem != null)
            {
                IInputElement element = ftpGridDataFile.InputHitTest(e.MouseDevice.GetPosition(ftpGridDataFile));
                // A double click whose hit target is a TextBlock showing one of the column header
                // texts is ignored, so clicking a header does not open or download the selected
                // row.
                if (element is TextBlock)
                {
                    if ((element as TextBlock).Text == Resource.IDS_FileName
                        || (element as TextBlock).Text == Resource.IDS_CreateTime
                        || (element as TextBlock).Text == Resource.IDS_FileName
                        || (element as TextBlock).Text == Resource.IDS_FileSize
                        || (element as TextBlock).Text == Resource.IDS_Type)
                    {
                        return;
                    }
                }

                var item = ftpGridDataFile.SelectedItem as DataFileListItem;
                // A directory becomes the new path, built from its folder and name with forward
                // slashes replaced by backslashes, and the FTP list is reloaded from it.
                if (item.ItemInfo.Type == FileItemType.Directory)
                {
                    ftpPath.Text = Path.Combine(item.ItemInfo.FolderName, item.ItemInfo.FileName).Replace("/", "\\");
                    string errorMessage;
                    dataModel.RefreshFTPFolder(ftpPath.Text, hostName, FtpPort, cmb_ext.SelectionBoxItem?.ToString(),                          
                        out errorMessage, IsFtpPwd, userName, password);
                }
                else if (item.ItemInfo.Type == FileItemType.File)
                {
                    // A file is downloaded first. The open callback runs from the worker's
                    // completion handler, and only when this single download succeeds.
                    DownloadFileAsync(new List<DataFileListItem>() { item },
                        () =>
                        {
                            Thread.Sleep(100);          //工作线程接下来会有一个刷新工作，会锁定数据文件，所以这里   
                            var fileNames = new List<string>();
                            fileNames.Add(item.ItemInfo.FileName);
                            OpenFileEvent(this, fileNames, dataModel.OpenAll);
                        });
                }
            }
        }

        private void ftpGridDataFile_MouseMove(object sender, MouseEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            
            if (dataGrid.SelectedItems == null || dataGrid.SelectedItems.Count == 0)
            {
                return;
            }

            var p = e.GetPosition(ftpGridDataFile);
            Console.WriteLine(p.X + " " + p.Y);
            if (p.X > 4)
            {
                if (p.X > ftpGridDataFile.ActualWidth - 20 || p.Y < ftpGridDataFile.ActualHeight + 9999)
                {
                    return;
                }
            }

            // A drag starts only with the left button held, no drag running, and movement past the
            // system minimum drag distance from the press point. The data object wraps the grid's
            // SelectedItems, though the local grid's drop handler reads the FTP selection
            // directly.
            if (e.LeftButton == MouseButtonState.Pressed && !m_IsDraging)
            {
                var clickobj = ftpGridDataFile.InputHitTest(p);

                
                if (Math.Abs(p.X - m_DragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(p.Y - m_DragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    m_IsDraging = true;
                    DataObject dragData = new DataObject(typeof(object), dataGrid.SelectedItems);
                    DragDrop.DoDragDrop(dataGrid, dragData, DragDropEffects.Copy);
                    m_IsDraging = false;
                }
            }
        }

        private void ftpGridDataFile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Download is enabled when the selection holds at least one file, not only
            // directories.
            var hasFile = ftpGridDataFile.SelectedItems.Cast<DataFileListItem>().Any(i => i.ItemInfo.Type == FileItemType.File);
            btnDownLoad.IsEnabled = hasFile;
        }

        private void cmb_ext_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Takes the first newly selected item's text as the filter and reloads the FTP list
            // with it.
            remoteFileFilterExt = ((ComboBoxItem)(e.AddedItems[0])).Content.ToString();
            OnFTPRefresh(sender, e);
        }

        #endregion

        #region download ftp file

        /// <summary>
        /// Returns true as soon as one item's file name, without its folder part, already exists in
        /// DataFolder. For example, with items a and b where only b is local, the loop checks a,
        /// then b, and stops with true.
        /// </summary>
        private bool IsLocalFileExist(List<DataFileListItem> items)
        {
            bool ret = false;

            for (int i = 0; i < items.Count && !ret; i++)
            {
                string fileName = System.IO.Path.GetFileName(items[i].ItemInfo.FileName);
                ret = File.Exists(Path.Combine(DataFolder, fileName));
            }

            return ret;
        }

        /// <summary>
        /// Asks before overwriting only when some file already exists locally and the warning is
        /// still enabled. Answering no cancels the whole download.
        /// </summary>
        private void DownloadFileAsync(List<DataFileListItem> items, Action postAction = null)
        {
            bool ret = true;
            if (IsLocalFileExist(items) && showOverwriteWarning)
            {
               ret = MessageDialogEx.ShowWarningWithHideNext(System.Windows.Application.Current.MainWindow, out bool dontshow,
                    "保存的文件夹下已经存在文件，确定覆盖该文件吗？");
                showOverwriteWarning = !dontshow;
            }

            if (ret)
            {
                //优化，选择文件太大，时间太长大于40秒时进行提示
                double allSize = items.Sum(t => t.ItemInfo.FileSize * 1.0) / 1024 / 1024;
                // Sizes are summed in bytes and divided twice by 1024 to get MiB. Above 80 MiB the
                // user must confirm an estimate of half a second per MiB, so 200 MiB shows 100
                // seconds.
                if (allSize > 80)        //350预估80M的大小，需要40s左右的时间
                {
                    int time = (int)allSize / 2;
                    if (!MessageDialogEx.ShowMessageWithConfirm(System.Windows.Application.Current.MainWindow,
                        "当前选择复制到本地的数据量比较大，复制大约需要{0}秒，是否继续？", time))
                    {
                        return;
                    }
                }

                string title = Resource.IDS_DownloadFile;

                // Started from the UI thread, so ProgressChanged and RunWorkerCompleted run there
                // and may update controls.
                BackgroundWorker work = new BackgroundWorker();
                work.WorkerReportsProgress = true;
                var busyIndicator = Application.Current.MainWindow as IBusyIndicator;
                int downloadFileNum = 0;
                // Files download one at a time, and the loop stops at the first failure.
                // downloadFileNum counts only the successes before it.
                work.DoWork += (s, args) =>
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        var t = items[i];
                        if (!DownloadFile(work, DataFolder, Path.Combine(t.ItemInfo.FolderName, t.ItemInfo.FileName),
                            hostName, FtpPort, userName, password, i + 1, items.Count, t.ItemInfo.FileSize))
                        {
                            break;
                        }
                        downloadFileNum++;
                        Thread.Sleep(100);          //工作线程接下来会有一个刷新工作，会锁定数据文件，所以这里   
                    }
                };
                work.ProgressChanged += (sender, e) =>
                {
                    if (busyIndicator != null)
                    {
                        busyIndicator.UpdateProgressIndicator(e.ProgressPercentage);
                    }
                };

                // Runs postAction only when every file arrived and reports an error when any did
                // not. When at least one file arrived, it refreshes the local list and notifies
                // the host, so 3 of 5 files shows the error and still refreshes.
                work.RunWorkerCompleted += (s, args) =>
                {
                    if (busyIndicator != null)
                    {
                        busyIndicator.HideProgressIndicator();
                    }

                    if (postAction != null && downloadFileNum == items.Count)
                    {
                        postAction();
                    }

                    if (downloadFileNum != items.Count)
                    {
                        MelviRix.Message.MessageDialog.ShowError(
                            Application.Current.MainWindow, "下载文件部分或全部失败。");
                    }

                    if (downloadFileNum > 0)
                    {
                        dataModel.RefreshFolder();
                        if (ItemChanged != null) { ItemChanged(this, "DataFolder", dataModel.DataFolder); }
                    }

                    foreach (var t in items)
                    {
                        SetSelectedRow(ftpGridDataFile, t);
                    }
                };

                if (busyIndicator != null)
                {
                    busyIndicator.ShowProgressIndicator(title);
                }

                work.RunWorkerAsync();
            }
        }

        /// <summary>
        /// ContainerFromItem gives null for rows with no generated container, such as rows scrolled
        /// out of a virtualized grid; those rows are skipped.
        /// </summary>
        private void SetSelectedRow(DataGrid grid, object item)
        {
            var dataGridRow = (DataGridRow)grid.ItemContainerGenerator.ContainerFromItem(item);
            if (dataGridRow != null)
            {
                dataGridRow.IsSelected = true;
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        private bool DownloadFile(BackgroundWorker work, string localPath, string remotePath, string host, 
            string port, string user, string pwd, int fileNo, int fileNum, long fileSize)
        {
            // Returns false on a failed connection or any exception, and true only after the
            // transfer call returns without throwing.
            bool result = false;
            try
            {
                // The local file takes the last component of the remote path and is placed
                // directly in localPath.
                string savefile = Path.GetFileName(remotePath);
                string localFile = Path.Combine(localPath, savefile);

                // A new client connects for each file and is disposed when that file is done.
                using (FluentFTP.FtpClient client = new FluentFTP.FtpClient(host))
                {
                    // int.Parse throws on a non-numeric port; the outer catch logs it and the file
                    // counts as failed.
                    client.Port = int.Parse(port);
                    client.Credentials = new NetworkCredential(user, pwd);

                    try
                    {
                        client.Connect();
                    }
                    catch (Exception)
                    {
                        // This runs on the worker thread: the dialog opens on the main window's thread.
                        Application.Current.Dispatcher.Invoke(() => MelviRix.Message.MessageDialog.ShowError(Application.Current.MainWindow, "通过FTP访问仪器内文件夹失败。"));
                        return false;
                    }

                    // With several files, progress advances per file before its transfer: for 3
                    // files, Math.Ceiling gives 34, 67 and 100.
                    if (fileNum > 1)
                    {
                        work.ReportProgress((int)Math.Ceiling(fileNo * 100.0 / fileNum));
                    }


                    // FtpLocalExists.Overwrite replaces an existing local file (the user has
                    // confirmed it), and no verification is done.
                    client.DownloadFile(localFile , remotePath, FtpLocalExists.Overwrite, FtpVerify.None, e => 
                    {
                        // With a single file, progress comes from the transfer callback's
                        // percentage instead.
                        if (fileNum == 1)
                        {
                            int progress = (int)e.Progress;
                            work.ReportProgress(progress);
                            Console.WriteLine("progress:{0}", progress);
                        }
                    });

                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Errors other than a failed connection are only logged with the remote path. The
                // caller sees false and stops the batch.
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, 
                    string.Format("Failed to download file({0}), error:{1}", remotePath, ex.Message));
            }
            return result;
        }

        #endregion

        private void OnSelectAll(object sender, RoutedEventArgs e)
        {
            ftpGridDataFile.SelectAll();
        }

        private void OnDataFolderKeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the typed folder only when it exists. Unlike the browse dialog, no
            // ItemChanged is raised here.
            if (e.Key == Key.Return)
            {
                if (Directory.Exists(tbDataFolder.Text))
                {
                    DataFolder = tbDataFolder.Text;
                }
            }
        }
    }
}
