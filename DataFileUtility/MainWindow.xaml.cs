using System.Collections.Generic;
using System.IO;
using System.Windows;
using CustomWindow;
using MelviRix.iSMARTDAC;
using MelviRix.Message;
using MelviRix.Monitor;
using MelviRix.SerialNo;

namespace DataFileUtility
{
    /// <summary>
    /// Main window: the local data folder and the recorder's FTP folder (DataFileListPanel), the
    /// conversion of the DL950 WDF files opened there, the licence manager and About.
    /// </summary>
    public partial class MainWindow : EssentialWindow, IBusyIndicator
    {
        private readonly string settingPath = SystemSetting.MakeSettingFilePath();
        private SystemSetting setting;

        public MainWindow()
        {
            InitializeComponent();

            // Defaults when there is no setting file yet.
            SystemSetting.Load(settingPath, out setting);
            // Without a user of its own (or a password) the FTP login is anonymous.
            dataFileListPanel.SetFtpConnectInfo(setting.hostName, setting.userName, setting.password, setting.remoteDir,
                isFtpPwd: setting.userName != SystemSetting.DefaultUserName || setting.password != SystemSetting.DefaultPassword,
                port: setting.portNo.ToString());
            dataFileListPanel.RefreshFolder(setting.localDir, new List<string>());
            dataFileListPanel.ItemChanged += OnItemChanged;
            dataFileListPanel.OpenFileEvent += OnOpenFiles;
        }

        private void OnItemChanged(object sender, string itemName, object value)
        {
            if (itemName == "DataFolder")
            {
                setting.localDir = (string)value;
                setting.Save(settingPath);
            }
        }

        /// <summary>
        /// Converts each DL950 WDF file into a .wvf/.hdr pair of the same name, when allowed.
        /// </summary>
        private void OnOpenFiles(object sender, List<string> fileNames, bool openAll)
        {
            foreach (string name in fileNames)
            {
                string file = Path.Combine(dataFileListPanel.DataFolder, name);
                if (!DL950WDF.IsDL950WDFFile(file))
                {
                    MessageDialog.ShowError(this, name + ": " + Resource.IDS_NotDL950WDFFile);
                }
                else if (CanConvert(file))
                {
                    new WDF2WVF().ConvertAsync(file, Path.ChangeExtension(file, ".wvf"),
                        () => dataFileListPanel.RefreshFolder(dataFileListPanel.DataFolder, new List<string>()));
                }
            }
        }

        /// <summary>
        /// A licence of the file's recorder granting the conversion, or else a trial that is not
        /// overdue; otherwise the user is told that the trial is over.
        /// </summary>
        private bool CanConvert(string file)
        {
            string version, serialNo;
            List<string> modules;
            DL950WDF.ReadWDFFile(file, out version, out serialNo, out modules);
            for (int i = 0; i < AuthManager.GetAuthNum(); i++)
            {
                Auth auth = AuthManager.GetAuthByIndex(i);
                if (auth.DeviceSerialNo == serialNo && !auth.Expired && auth.CheckAuth(AuthFunctionCode.FileConvert))
                {
                    return true;
                }
            }

            if (!new TrialChecker().CheckTrial())
            {
                return true;
            }
            MessageDialog.ShowError(this, ErrorCode.TrialOverdue);
            return false;
        }

        private void OnFTP(object sender, RoutedEventArgs e)
        {
            dataFileListPanel.OnFTPFile(!dataFileListPanel.ftpPanelOpen);
        }

        private void OnLicence(object sender, RoutedEventArgs e)
        {
            var panel = new AuthManagePanel();
            panel.Setup();
            new CustomDialog(this, "Licence", false, panel) { Width = 600, Height = 400 }.ShowDialog();
        }

        private void OnAbout(object sender, RoutedEventArgs e)
        {
            new CustomDialog(this, "About", false, new AboutPanel()) { Width = 400, Height = 250 }.ShowDialog();
        }

        #region IBusyIndicator
        public void ShowBusyIndicator()
        {
            busyTip.Text = "";
            busyProgress.IsIndeterminate = true;
            busyPanel.Visibility = Visibility.Visible;
        }

        public void HideBusyIndicator()
        {
            busyPanel.Visibility = Visibility.Collapsed;
        }

        public void ShowProgressIndicator(string tip)
        {
            busyTip.Text = tip;
            busyProgress.IsIndeterminate = false;
            busyProgress.Value = 0;
            busyPanel.Visibility = Visibility.Visible;
        }

        public void HideProgressIndicator()
        {
            busyPanel.Visibility = Visibility.Collapsed;
        }

        public void UpdateProgressIndicator(int progress, string tip = "")
        {
            busyProgress.Value = progress;
            if (!string.IsNullOrEmpty(tip))
            {
                busyTip.Text = tip;
            }
        }
        #endregion
    }
}
