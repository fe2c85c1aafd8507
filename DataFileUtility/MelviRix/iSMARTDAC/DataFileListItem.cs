/*
 * Wraps one DataFileInfo struct for list binding and derives display strings for size, start and
 * end time, and type. It counts as active (recording) when its folder and file name match the
 * active folder and file list that the model assigns. UpdateInfo changes data only for active
 * items: it replaces the whole struct and raises notifications for the derived strings. Static
 * helpers classify names by extension, and the same file declares the info struct and the item
 * enums.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using DataFileUtility;

namespace MelviRix.iSMARTDAC
{
    /// <summary>
    /// 資料夾內的檔案項目
    /// </summary>
    public class DataFileListItem : INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// 檔案 Info
        /// </summary>
        public DataFileInfo ItemInfo { get; private set; }

        /// <summary>
        /// 正在作用的資料夾 Name
        /// </summary>
        public string ActiveDirectoryName { get; set; }

        /// <summary>
        /// 正在作用的檔案名稱集合
        /// </summary>
        private List<string> activeFileNames;
        /// <summary>
        /// The setter stores the reference without raising PropertyChanged. Whoever sets it must
        /// raise EndTimeStr for rows to refresh, as DataFileListDataModel.ActiveFiles does.
        /// </summary>
        public List<string> ActiveFileNames
        {
            get => activeFileNames;
            set
            {
                activeFileNames = value;
            }
        }

        /// <summary>
        /// 是否為作用檔
        /// </summary>
        public bool IsActiveItem
        {
            get
            {
                // The folder matches exactly, or when the stored folder has one extra trailing
                // backslash: active C:\Data matches both C:\Data and C:\Data\. File names are
                // compared case-sensitively by List.Contains, and a null list always means
                // inactive.
                if (ActiveDirectoryName == ItemInfo.FolderName ||
                    ActiveDirectoryName + @"\" == ItemInfo.FolderName)
                {
                    if (ActiveFileNames != null)
                        return ActiveFileNames.Contains(ItemInfo.FileName);
                }
                return false;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// 【建構函數】使用 檔案資訊 進行初始化
        /// </summary>
        /// <param name="info">檔案資訊</param>
        public DataFileListItem(DataFileInfo info)
        {
            // DataFileInfo is a struct, so the item holds its own copy and later changes to the
            // caller's variable do not reach it.
            ItemInfo = info;
        }

        /// <summary>
        /// Only active (recording) items are updated. The struct is rebuilt because DataFileInfo is
        /// a value type.
        /// </summary>
        public void UpdateInfo(long fileSize, int dataNum, DateTime endTime)
        {
            // Non-active items ignore the update entirely, and no notifications are raised for
            // them.
            if (IsActiveItem)
            {
                DataFileInfo oldInfo = ItemInfo;

                ItemInfo = new DataFileInfo()
                {
                    FileName = oldInfo.FileName,
                    FolderName = oldInfo.FolderName,
                    DataNum = dataNum,
                    StartTime = oldInfo.StartTime,
                    EndTime = endTime,
                    FileSize = fileSize,
                    Interval = oldInfo.Interval,
                    IsRemoteFile = oldInfo.IsRemoteFile,
                    Type = oldInfo.Type
                };

                // The display strings derive from ItemInfo, so each one is raised for bindings to
                // re-read.
                OnPropertyChanged("FileSizeStr");
                OnPropertyChanged("EndTimeStr");
                OnPropertyChanged("StartTimeStr");
                OnPropertyChanged("ItemInfo");
            }
        }

        public string FileSizeStr
        {
            get
            {
                // Directories and links get an empty string even when a size is set.
                return GetFileSizeStr(ItemInfo.FileSize, ItemInfo.Type);
            }
        }

        public string StartTimeStr
        {
            get
            {
                // Files ending in .gev, .gds or .gte show a dash instead of a start time, whether
                // local or remote.
                if (this.IsHardwareFile())
                {
                    return "-";
                }
                // In a custom format, / is the culture's date separator, so the output follows the
                // current culture.
                return ItemInfo.StartTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
        }

        public string TypeStr
        {
            get
            {
                // Link and any other value show an empty type.
                if (ItemInfo.Type == FileItemType.Directory)
                {
                    return Resource.IDS_Folder;
                }
                else if (ItemInfo.Type == FileItemType.File)
                {
                    return Resource.IDS_FILE;
                }
                return "";
            }
        }
        public string EndTimeStr
        {
            get
            {
                if (this.IsHardwareFile())
                {
                    // A hardware-format file shows a dash only when it is local; a remote one
                    // falls through to the normal logic.
                    if (!ItemInfo.IsRemoteFile)
                        return "-";
                }
                string ret = "";
                // Active items show the recording label. Otherwise EndTime is printed, which for
                // an item whose EndTime was never set gives 0001/01/01 00:00:00.
                if (IsActiveItem)
                    ret = Resource.IDS_Recording;
                else
                    ret = ItemInfo.EndTime.ToString("yyyy/MM/dd HH:mm:ss");

                return ret;
            }
        }

        public bool IsHardwareFile()
        {
            return IsHardwareFile(ItemInfo.FileName);
        }
        public static bool IsHardwareFile(string fileName)
        {
            // The extension is lowercased first, so A.GDS counts, and a name with no extension
            // returns false.
            string ext = Path.GetExtension(fileName).ToLower();
            return ext == ".gev" || ext == ".gds" || ext == ".gte";
        }

        public static bool IsSoftwareFile(string fileName)
        {
            string ext = Path.GetExtension(fileName).ToLower();
            return ext == ".ptf";
        }

        private static string GetFileSizeStr(long fileSize, FileItemType type)
        {
            string sizeStr = "";
            // Same strict thresholds as AppHelper.GetByteSizeString, so 2048 gives 2.000K.
            if (fileSize > 1024 * 1024 * 1024.0)
            {
                sizeStr = (fileSize * 1.0 / 1024 / 1024 / 1024).ToString("F3") + "G";
            }
            else if (fileSize > 1024 * 1024.0)
            {
                sizeStr = (fileSize * 1.0 / 1024 / 1024).ToString("F3") + "M";
            }
            else if (fileSize > 1024)
            {
                sizeStr = (fileSize * 1.0 / 1024).ToString("F3") + "K";
            }
            else
            {
                sizeStr = fileSize.ToString();
            }
            // The type check runs after formatting, so a non-file always ends up blank.
            if (type != FileItemType.File)
            {
                sizeStr = "";
            }

            return sizeStr;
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
    /// 檔案資訊
    /// </summary>
    public struct DataFileInfo
    {
        /// <summary>
        /// 檔名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 資料夾名
        /// </summary>
		public string FolderName { get; set; }

        /// <summary>
        /// 檔案大小
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// 紀錄資料個數
        /// </summary>
        public int DataNum { get; set; }

        /// <summary>
        /// 開始時間
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 結束時間
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 記錄時距
        /// </summary>
        public double Interval { get; set; }

        /// <summary>
        /// ftp
        /// </summary>
        public bool IsRemoteFile { get; set; }

        /// <summary>
        /// file or directory.
        /// </summary>
        public FileItemType Type { get; set; }
    }

    /// <summary>
    /// 拖拽效果
    /// </summary>
    public enum DragEffects
    {
        Move,
        Copy
    }

    public enum FileItemType
    {
        /// <summary>
        /// File is value 0, so a DataFileInfo whose Type was never set counts as a file, as
        /// RefreshFolder's items do. RefreshFTPFolder casts to this enum by number.
        /// </summary>
        File,
        Directory,
        Link
    }
}
