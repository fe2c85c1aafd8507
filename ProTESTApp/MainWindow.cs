/*
 * Handles the main window's startup and session work. It reads app settings into the two shared
 * data models and applies a light or dark skin and a UI language. It prepares the work folders and
 * the log, and logs a user in either through a dialog or automatically as a fixed local user. A
 * successful login sets up the alarm light, the message manager and the optional service plugin,
 * then saves the login host and user back to the settings file; Logout reverses these steps. The
 * Delete and Create helpers all act on the field activeNode, calling the test service and then
 * refreshing the navigator.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics;
using System.Configuration;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls.Ribbon;
using Newtonsoft.Json.Linq;
using CustomWindow;
using MelviRix.Test.Base;
using MelviRix.Message;
using MelviRix.Log;
using MelviRix.Test.Panel;
using MelviRix.Test.Logic;
using MelviRix.Test.Navigation;
using MelviRix.Test.Editor;
using MelviRix.TestServer;
using MelviRix.Data.Core;
using MelviRix.Platform;
using MelviRix.Graph.Trend;
using MelviRix.Graph.Monitor;
using MelviRix.Monitor;

namespace ProTESTApp
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호작용 논리
    /// </summary>
    public partial class MainWindow : EssentialWindow, IBusyIndicator
    {
        /// <summary>
        /// Picks the skin from the configured style and sets the static colours used by the trend
        /// and digital drawing code. Each branch sets a different set of DigitalColor members: the
        /// light branch sets BoardBack and the two scrollbar colours, and the dark branch sets
        /// Back, Offset, BorderLine and BoardBack. Members a branch does not set keep whatever
        /// value they already had.
        /// </summary>
        void InitSkin()
        {
            int skin = SystemSetting.GetConfigSkinStyle();
            // Dark is the default, so any stored skin value other than WhiteSkin ends up with the
            // dark dictionary.
            String strSkin = "Skin\\DarkStyleSkin.xaml";

            if (skin == (int)SystemSkin.WhiteSkin)
            {
                strSkin = "Skin\\LightStyleSkin.xaml";

                TrendDrawingConfig.Back = System.Drawing.Color.FromArgb(0xff, 0xff, 0xff);
                TrendDrawingConfig.Fore = System.Drawing.Color.FromArgb(0x22, 0x22, 0x22);
                TrendDrawingConfig.Grid = System.Drawing.Color.FromArgb(0xa0, 0xa0, 0xa0);
                TrendDrawingConfig.Cursor = System.Drawing.Color.FromArgb(0x00, 0x00, 0xff);
                TrendDrawingConfig.Splitter = System.Drawing.Color.FromArgb(0x88, 0x88, 0x88);
                TrendDrawingConfig.Scroll = System.Drawing.Color.FromArgb(0xaa, 0xaa, 0xaa);
                TrendDrawingConfig.mark = System.Drawing.Color.FromArgb(0xff, 0x66, 0x00);
                TrendDrawingConfig.FontSize = 12;

                DigitalColor.BoardBack = System.Drawing.Color.FromArgb(0xe5, 0xe3, 0xde);
                DigitalColor.ScrollbarBack = System.Drawing.Color.FromArgb(0xff, 0xff, 0xff);
                DigitalColor.ScrollbarFore = System.Drawing.Color.FromArgb(0xaa, 0xaa, 0xaa);
            }
            else
            {
                strSkin = "Skin\\DarkStyleSkin.xaml";

                TrendDrawingConfig.Back = System.Drawing.Color.FromArgb(0x22, 0x22, 0x22);
                TrendDrawingConfig.Fore = System.Drawing.Color.FromArgb(0x88, 0x88, 0x88);
                TrendDrawingConfig.Grid = System.Drawing.Color.FromArgb(0xa0, 0xa0, 0xa0);
                TrendDrawingConfig.Cursor = System.Drawing.Color.Yellow;
                TrendDrawingConfig.Splitter = System.Drawing.Color.FromArgb(0x55, 0x55, 0x55);
                TrendDrawingConfig.Scroll = System.Drawing.Color.FromArgb(0x2c, 0x2c, 0x2c);
                TrendDrawingConfig.mark = System.Drawing.Color.FromArgb(0x00, 0xff, 0x00);
                TrendDrawingConfig.FontSize = 12;

                DigitalColor.Back = System.Drawing.Color.FromArgb(0x38, 0x38, 0x38);
                DigitalColor.Offset = System.Drawing.Color.FromArgb(0x15, 0x15, 0x15);
                DigitalColor.BorderLine = System.Drawing.Color.FromArgb(0x66, 0x66, 0x66);
                DigitalColor.BoardBack = System.Drawing.Color.FromArgb(0x22, 0x22, 0x22);
            }

            // The relative URI is resolved against the application, so the skin XAML files must
            // sit under a Skin folder at that relative location.
            ResourceDictionary r = new ResourceDictionary();
            r.Source = new Uri(strSkin, UriKind.Relative);
            // Slot 0 is overwritten rather than a dictionary being appended, so only one skin
            // dictionary is active at a time. The application resources must already hold at least
            // one merged dictionary, or the indexer throws.
            Application.Current.Resources.MergedDictionaries[0] = r;

            // This is set on every call and does not depend on which skin was chosen.
            DataHelper.NUM_WavePerGroup = 100;
        }

        /// <summary>
        /// Maps the configured language to a culture name, a drawing font name and the window font.
        /// Any language other than English, including unknown values, falls through to the same
        /// settings as Chinese.
        /// </summary>
        void InitLanguage()
        {
            SystemLanguage language = SystemSetting.Setting.GetSystemLanguage();
            String lang = "zh-CN";

            switch (language)
            {
                case SystemLanguage.Chinese:
                    lang = "zh-CN";
                    DrawSetting.fontName = "宋体";
                    this.FontFamily = new FontFamily("Microsoft YaHei");
                    break;
                case SystemLanguage.English:
                    lang = "en-US";
                    DrawSetting.fontName = "Arial";
                    this.FontFamily = new FontFamily("Arial");
                    break;
                default:
                    lang = "zh-CN";
                    DrawSetting.fontName = "宋体";
                    this.FontFamily = new FontFamily("Microsoft YaHei");
                    break;
            }
            // Both the formatting culture and the UI culture are set, so resource lookups and
            // number or date formatting follow the chosen language. This only affects the current
            // thread; other threads keep their own cultures.
            System.Globalization.CultureInfo currentCul = new System.Globalization.CultureInfo(lang);
            Thread.CurrentThread.CurrentUICulture = currentCul;
            Thread.CurrentThread.CurrentCulture = currentCul;
            // The culture's LCID is cast to 16 bits before it is handed to SetThreadUILanguage.
            SetThreadUILanguage((UInt16)(Thread.CurrentThread.CurrentUICulture.LCID));
        }

        /// <summary>
        /// Creates the folders under workFolder that later steps write to. A failed creation only
        /// shows an error and does not stop the later folders from being tried, so the method can
        /// report several errors in one run.
        /// </summary>
        void InitializeWorkFolder()
        {
            if (!CreateFolder(workFolder))
            {
                MessageDialog.ShowError(this, ErrorCode.CreateWorkFolderFailed);
            }
            if (!CreateFolder(workFolder + "\\Message"))
            {
                MessageDialog.ShowError(this, ErrorCode.CreateWorkFolderFailed);
            }
            // The work data folder is emptied only when CreateFolder reports success, so data left
            // from an earlier run is cleared at startup.
            if (CreateFolder(TestServerDataModel.DataModel.GetWorkDataFolder()))
            {
                CleanFolder(TestServerDataModel.DataModel.GetWorkDataFolder());
            }
            else
            {
                MessageDialog.ShowError(this, ErrorCode.CreateWorkFolderFailed);
            }
            if (!CreateFolder(workFolder + "\\Report"))
            {
                MessageDialog.ShowError(this, ErrorCode.CreateWorkFolderFailed);
            }
        }

        /// <summary>
        /// Routes log output to workFolder\log\Log.txt and writes a start entry. The result of
        /// CreateFolder is ignored here, so a failure to create the folder produces no message.
        /// </summary>
        void InitializeLogSystem()
        {
            var logFolder = workFolder + "\\log\\";
            CreateFolder(logFolder);

            LogWriter.SetSoftwareName("DAQTestClient");
            LogWriter.SetPath(logFolder, "Log.txt");
            LogWriter.LogAppendedEvent += (Log log) =>
            {
            };
            LogWriter.Instance.WriteToLog(MelviRix.Log.EventLogEntryType.Information, "Start DAQTestClient.");
        }

        /// <summary>
        /// The stop entry is written before FinalizeLog so that it is still included in the log.
        /// </summary>
        void FinalizeLogSystem()
        {
            LogWriter.Instance.WriteToLog(MelviRix.Log.EventLogEntryType.Information, "Stop DAQTestClient.");
            LogWriter.Instance.FinalizeLog();
        }

        /// <summary>
        /// Reads App.config keys and copies them into TestServerDataModel and OfflineDataModel.
        /// Both models get the same work folder, block size and demo flag. Only the server model
        /// loads the per-user AppSetting file and the ProductMode string.
        /// </summary>
        private void LoadAppConfig()
        {
            // If the WorkFolder key is missing this is null, and every path built from workFolder
            // below and in the other init methods depends on it.
            workFolder = ConfigurationManager.AppSettings["WorkFolder"];

            bool demomode = false;
            // TryParse leaves demomode false when the key is missing or is not "true" or "false".
            Boolean.TryParse(ConfigurationManager.AppSettings["DemoMode"], out demomode);

            // A missing or invalid DataBlockSize keeps the block size of 50000.
            int blocksize;
            if (!Int32.TryParse(ConfigurationManager.AppSettings["DataBlockSize"], out blocksize))
            {
                blocksize = 50000;
            }

            TestServerDataModel.DataModel.WorkFolder = workFolder;
            TestServerDataModel.DataModel.DataBlockSize = blocksize;
            // The settings file is read as UTF-16 (Encoding.Unicode), the same encoding Login and
            // AutoLoginLite use when they save it.
            TestServerDataModel.DataModel.AppSetting.Load(workFolder + "\\" + appSettingFile, Encoding.Unicode);
            TestServerDataModel.DataModel.IsDemoMode = demomode;
            TestServerDataModel.DataModel.ProductMode = ConfigurationManager.AppSettings["ProductMode"];

            OfflineDataModel.DataModel.WorkFolder = workFolder;
            OfflineDataModel.DataModel.DataBlockSize = blocksize;
            OfflineDataModel.DataModel.IsDemoMode = demomode;

            int projectReportMode = 0;
            Int32.TryParse(ConfigurationManager.AppSettings["ProjectReportMode"], out projectReportMode);
            int disableReport = 0;
            Int32.TryParse(ConfigurationManager.AppSettings["DisableReport"], out disableReport);
            // The report button is shown only when both values are 0. A missing or non-numeric key
            // parses to 0, so for example ProjectReportMode=1 hides the button, while no keys at
            // all leaves it visible.
            ButtonReport.Visibility = (projectReportMode == 0 && disableReport == 0) ? Visibility.Visible : Visibility.Collapsed;

            int value = 10;
            // autoTestWaitTimeSec changes only when the key parses as an integer; otherwise the
            // field keeps its previous value.
            if (Int32.TryParse(ConfigurationManager.AppSettings["AutoTestWaitTime"], out value))
            {
                autoTestWaitTimeSec = value;
            }

            // The product mode comparison is exact and case-sensitive. In "UL" mode the two report
            // buttons are relabelled and TrendCursor.PrintDetail is turned off globally.
            if (TestServerDataModel.DataModel.ProductMode == "UL")
            {
                ButtonTestRecord.Header = Resource.IDS_EnglishReport;
                ButtonTestReport.Header = Resource.IDS_ChineseReport;
                TrendCursor.PrintDetail = false;
            }
        }

        /// <summary>
        /// Shows a modal login dialog whose OK callback performs the actual login. The callback's
        /// bool result is reported back to the dialog. Settings are saved and the fatal-error
        /// handler is installed only when ShowDialog returns true.
        /// </summary>
        bool Login()
        {
            // The user name is prefilled from the last successfully saved LoginUser, the password
            // always starts empty, and the host field starts as localhost.
            LoginPanel loginPanel = new LoginPanel()
            {
                HostName = "localhost",
                UserName = TestServerDataModel.DataModel.AppSetting.LoginUser,
                Password = "",
            };

            CustomDialog dlg = new CustomDialog(this, Resource.IDS_LoginDlgTitle, true, panel: loginPanel, okClicked: (object sender) =>
            {
                TimeSpan timeDiff = TimeSpan.Zero;
                DateTime localTime = DateTime.Now;

                Version serverVersion = null;
                Version clientVersion = null;
                // serverInfo is the window field and is filled directly by Login, along with the
                // server-client clock difference and both version numbers.
                ErrorCode result = TestServerDataModel.DataModel.Login(loginPanel.HostName, loginPanel.UserName, loginPanel.Password, localTime,
                    out serverInfo, out serverVersion, out clientVersion, out timeDiff);

                // On success the alarm light, stored clock offset, message manager and plugin are
                // set up in this order. The message manager is told whether the current user is
                // not an admin.
                if (result == ErrorCode.None)
                {
                    InitializeAlarmLight();
                    serverTimeDiff = timeDiff;
                    messageManager.Setup(localTime, timeDiff, !TestServerDataModel.DataModel.CurrentUser.IsAdmin);
                    if (testServicePlugin != null)
                    {
                        testServicePlugin.Open(loginPanel.HostName);
                        testServicePlugin.SetCurrentUser(TestServerDataModel.DataModel.CurrentUser.ID, TestServerDataModel.DataModel.CurrentUser.Name);
                    }
                    TestServerDataModel.DataModel.SvrInfo = serverInfo;
                }
                else if (result == ErrorCode.VersionNotMatch)
                {
                    // Versions are shown as "R" plus the major number and the minor number padded
                    // to two digits; for example, major 3 and minor 5 give "R3.05".
                    MessageDialog.ShowError(this, ErrorCode.VersionNotMatch,
                        String.Format("R{0}.{1:00}", serverVersion.Major, serverVersion.Minor),
                        String.Format("R{0}.{1:00}", clientVersion.Major, clientVersion.Minor));
                }
                else if (result == ErrorCode.PasswordError)
                {
                    MessageDialog.ShowError(this, ErrorCode.PasswordError);
                }
                else if (result == ErrorCode.ClientNumUptoMax)
                {
                    MessageDialog.ShowError(this, ErrorCode.ClientNumUptoMax);
                }
                else if (result != ErrorCode.None)
                {
                    MessageDialog.ShowError(this, ErrorCode.LoginFailed);
                }

                // Capacity warnings run only after a successful login, and only when the server
                // supplied ProductInfo. Index 0 is read as the client limit and index 1 as the
                // test limit.
                if (result == ErrorCode.None && serverInfo.ProductInfo != null)
                {
                    int maxClientNum = serverInfo.ProductInfo[0];
                    int maxTestNum = serverInfo.ProductInfo[1];
                    // Limits of 20 or fewer never warn. Above that, the usage percentage picks the
                    // colour: 95% or more is red, 90% or more is orange, and 80% or more uses the
                    // default colour. For example, 46 online of 50 is 92% and gives the orange
                    // message.
                    if (maxClientNum > 20)
                    {
                        if (serverInfo.OnlineClientNum * 100.0 / maxClientNum >= 95.0)
                        {
                            MessageDialog.ShowMessage(this, MessageCode.LoginToMuch, Brushes.Red, serverInfo.OnlineClientNum, maxClientNum);
                        }
                        else if (serverInfo.OnlineClientNum * 100.0 / maxClientNum >= 90.0)
                        {
                            MessageDialog.ShowMessage(this, MessageCode.LoginToMuch, new SolidColorBrush(Color.FromRgb(255, 127, 39)), serverInfo.OnlineClientNum, maxClientNum);
                        }
                        else if (serverInfo.OnlineClientNum * 100.0 / maxClientNum >= 80.0)
                        {
                            MessageDialog.ShowMessage(this, MessageCode.LoginToMuch, serverInfo.OnlineClientNum, maxClientNum);
                        }
                    }
                    // The running-test check uses the same 20-item floor and the same 95/90/80
                    // percent steps as the client check above.
                    if (maxTestNum > 20)
                    {
                        if (serverInfo.RunningTestNum * 100.0 / maxTestNum >= 95.0)
                        {
                            MessageDialog.ShowMessage(this, MessageCode.RunTestToMuch, Brushes.Red, serverInfo.RunningTestNum, maxTestNum);
                        }
                        else if (serverInfo.RunningTestNum * 100.0 / maxTestNum >= 90.0)
                        {
                            MessageDialog.ShowMessage(this, MessageCode.RunTestToMuch, new SolidColorBrush(Color.FromRgb(255, 127, 39)), serverInfo.RunningTestNum, maxTestNum);
                        }
                        else if (serverInfo.RunningTestNum * 100.0 / maxTestNum >= 80.0)
                        {
                            MessageDialog.ShowMessage(this, MessageCode.RunTestToMuch, serverInfo.RunningTestNum, maxTestNum);
                        }
                    }
                    // The authorisation menu item is made visible only for local access. Logout
                    // collapses it again.
                    if (TestServerDataModel.DataModel.IsLocalAccess)
                    {
                        MenuItemOpenAuth.Visibility = Visibility.Visible;
                    }
                }
                return result == ErrorCode.None;
            });
            
            dlg.Width = 400;
            dlg.Height = 267;
            
            // The panel receives the dialog's SetEnable so it can enable or disable the OK button
            // itself.
            loginPanel.CanClickOk = dlg.SetEnable;

            Nullable<Boolean> dialogResult = dlg.ShowDialog();
            // A null dialog result, such as a closed window, counts the same as Cancel.
            bool ok = dialogResult.HasValue && dialogResult.Value == true;
            if (ok)
            {
                // The handler is assigned with =, so each successful login replaces any handler
                // set by an earlier one.
                TestServerDataModel.DataModel.TestServerFatalErrorEvent = (object _sender, EventArgs _e) =>
                {
                    OnTestServerFatalError();
                };
                // Host and user are written back only after a confirmed login, so a failed attempt
                // never overwrites the saved values.
                TestServerDataModel.DataModel.AppSetting.LoginHost = loginPanel.HostName;
                TestServerDataModel.DataModel.AppSetting.LoginUser = loginPanel.UserName;
                TestServerDataModel.DataModel.AppSetting.Save(workFolder + "\\" + appSettingFile, Encoding.Unicode);
            }
            return ok;
        }

        /// <summary>
        /// Performs the same login steps as the Login dialog callback, with no dialog. It uses host
        /// localhost, user admin and an empty password. It shows the same error and capacity
        /// messages, and on success installs the fatal-error handler and saves those fixed
        /// credentials. Returns true only when the server reports no error.
        /// </summary>
        bool AutoLoginLite()
        {
            TimeSpan timeDiff = TimeSpan.Zero;
            DateTime localTime = DateTime.Now;

            Version serverVersion = null;
            Version clientVersion = null;
            ErrorCode result = TestServerDataModel.DataModel.Login("localhost", "admin", "", localTime,
                out serverInfo, out serverVersion, out clientVersion, out timeDiff);

            if (result == ErrorCode.None)
            {
                InitializeAlarmLight();
                serverTimeDiff = timeDiff;
                messageManager.Setup(localTime, timeDiff, !TestServerDataModel.DataModel.CurrentUser.IsAdmin);
                if (testServicePlugin != null)
                {
                    testServicePlugin.Open("localhost");
                    testServicePlugin.SetCurrentUser(TestServerDataModel.DataModel.CurrentUser.ID, TestServerDataModel.DataModel.CurrentUser.Name);
                }
                TestServerDataModel.DataModel.SvrInfo = serverInfo;
            }
            else if (result == ErrorCode.VersionNotMatch)
            {
                MessageDialog.ShowError(this, ErrorCode.VersionNotMatch,
                    String.Format("R{0}.{1:00}", serverVersion.Major, serverVersion.Minor),
                    String.Format("R{0}.{1:00}", clientVersion.Major, clientVersion.Minor));
            }
            else if (result == ErrorCode.PasswordError)
            {
                MessageDialog.ShowError(this, ErrorCode.PasswordError);
            }
            else if (result == ErrorCode.ClientNumUptoMax)
            {
                MessageDialog.ShowError(this, ErrorCode.ClientNumUptoMax);
            }
            else if (result != ErrorCode.None)
            {
                MessageDialog.ShowError(this, ErrorCode.LoginFailed);
            }

            // These are the same capacity checks as in Login: above a limit of 20, the red, orange
            // or default message is shown at 95, 90 and 80 percent usage.
            if (result == ErrorCode.None && serverInfo.ProductInfo != null)
            {
                int maxClientNum = serverInfo.ProductInfo[0];
                int maxTestNum = serverInfo.ProductInfo[1];
                if (maxClientNum > 20)
                {
                    if (serverInfo.OnlineClientNum * 100.0 / maxClientNum >= 95.0)
                    {
                        MessageDialog.ShowMessage(this, MessageCode.LoginToMuch, Brushes.Red, serverInfo.OnlineClientNum, maxClientNum);
                    }
                    else if (serverInfo.OnlineClientNum * 100.0 / maxClientNum >= 90.0)
                    {
                        MessageDialog.ShowMessage(this, MessageCode.LoginToMuch, new SolidColorBrush(Color.FromRgb(255, 127, 39)), serverInfo.OnlineClientNum, maxClientNum);
                    }
                    else if (serverInfo.OnlineClientNum * 100.0 / maxClientNum >= 80.0)
                    {
                        MessageDialog.ShowMessage(this, MessageCode.LoginToMuch, serverInfo.OnlineClientNum, maxClientNum);
                    }
                }
                if (maxTestNum > 20)
                {
                    if (serverInfo.RunningTestNum * 100.0 / maxTestNum >= 95.0)
                    {
                        MessageDialog.ShowMessage(this, MessageCode.RunTestToMuch, Brushes.Red, serverInfo.RunningTestNum, maxTestNum);
                    }
                    else if (serverInfo.RunningTestNum * 100.0 / maxTestNum >= 90.0)
                    {
                        MessageDialog.ShowMessage(this, MessageCode.RunTestToMuch, new SolidColorBrush(Color.FromRgb(255, 127, 39)), serverInfo.RunningTestNum, maxTestNum);
                    }
                    else if (serverInfo.RunningTestNum * 100.0 / maxTestNum >= 80.0)
                    {
                        MessageDialog.ShowMessage(this, MessageCode.RunTestToMuch, serverInfo.RunningTestNum, maxTestNum);
                    }
                }
                if (TestServerDataModel.DataModel.IsLocalAccess)
                {
                    MenuItemOpenAuth.Visibility = Visibility.Visible;
                }
            }

            if (result == ErrorCode.None)
            {
                TestServerDataModel.DataModel.TestServerFatalErrorEvent = (object _sender, EventArgs _e) =>
                {
                    OnTestServerFatalError();
                };
                // Saving overwrites the stored login user with admin, so a later Login dialog will
                // be prefilled with that name.
                TestServerDataModel.DataModel.AppSetting.LoginHost = "localhost";
                TestServerDataModel.DataModel.AppSetting.LoginUser = "admin";
                TestServerDataModel.DataModel.AppSetting.Save(workFolder + "\\" + appSettingFile, Encoding.Unicode);
            }
            return result == ErrorCode.None;
        }

        /// <summary>
        /// Opens a help web page chosen by the configured language, with one page for Chinese and
        /// another for every other language. Process.Start with an http URL hands it to the
        /// system's default handler.
        /// </summary>
        private void OnLinkClicked(object sender, RoutedEventArgs e)
        {
            SystemLanguage language = SystemSetting.Setting.GetSystemLanguage();
            String url = "http://www.vendor.example/contents/172/338.html";

            if (language != SystemLanguage.Chinese)
            {
                url = "http://www.vendor.example/en/contents/143/279.html";
            }
            Process.Start(url);
        }

        /// <summary>
        /// Undoes the session. It hides the local-access menu, stops the alarm light, clears the
        /// login flag and server info, and blanks the work panel by showing an empty Node in mode
        /// None. Only after that does it log out of the data model, close the plugin if present and
        /// switch the UI to offline.
        /// </summary>
        void Logout()
        {
            MenuItemOpenAuth.Visibility = Visibility.Collapsed;
            FinalizeAlarmLight();
            logined = false;
            serverInfo = new ServerInfo();
            workPanelSelector.ShowPanel(TestServerDataModel.DataModel, new Node(), null, WorkPanelMode.None);
            TestServerDataModel.DataModel.Logout();
            if (testServicePlugin != null)
            {
                testServicePlugin.Close();
            }
            OnOffline();
        }

        /// <summary>
        /// Deletes a directory node only when it has no children. Children are looked up by the
        /// node's RefID, while the delete call uses its ID.
        /// </summary>
        void DeleteDir()
        {
            List<Node> nodeList = null;
            ErrorCode result = TestServiceExecutor.Execute((TestServiceClient client) =>
            {
                client.GetSubNodes(activeNode.RefID, out nodeList);
            });
            if (result == ErrorCode.None)
            {
                // Any child at all, for example a folder holding one project, turns the result
                // into CannotDeleteNotEmptyFolder, and the delete call is skipped.
                if (nodeList.Count > 0)
                {
                    result = ErrorCode.CannotDeleteNotEmptyFolder;
                }
                if (result == ErrorCode.None)
                {
                    result = TestServiceExecutor.Execute((TestServiceClient client) =>
                    {
                        client.DeleteDirectory(activeNode.ID);
                    });
                }
                if (result == ErrorCode.None)
                {
                    // After a delete the navigator reloads the parent node, so the removed folder
                    // disappears from the tree.
                    navigator.UpdateDataModel(activeNode.ParentType, activeNode.ParentID, true, "Home");
                }
                else if (result == ErrorCode.NotExist)
                {
                    // When the server reports NotExist, the node itself is reloaded so the tree
                    // catches up with the server. The error message below is still shown in this
                    // case.
                    navigator.UpdateDataModel(activeNode.Type, activeNode.ID, true, "Home");
                }
            }
            if (result != ErrorCode.None)
            {
                // Every failure, including a failed child lookup, is reported with the node's
                // name.
                MessageDialog.ShowError(this, result, activeNode.Name);
            }
        }

        /// <summary>
        /// Follows the same pattern as DeleteDir without the child check. On success the parent is
        /// refreshed; on NotExist the node itself is refreshed; and any failure is reported with
        /// the node name.
        /// </summary>
        void DeleteProject()
        {
            ErrorCode result = TestServiceExecutor.Execute((TestServiceClient client) =>
            {
                client.DeleteProject(activeNode.ID);
            });
            if (result == ErrorCode.None)
            {
                navigator.UpdateDataModel(activeNode.ParentType, activeNode.ParentID, true, "Home");
            }
            else if (result == ErrorCode.NotExist)
            {
                navigator.UpdateDataModel(activeNode.Type, activeNode.ID, true, "Home");
            }
            if (result != ErrorCode.None)
            {
                MessageDialog.ShowError(this, result, activeNode.Name);
            }
        }

        /// <summary>
        /// Unlike DeleteDir and DeleteProject, any failure including NotExist only shows the error
        /// and leaves the tree unrefreshed. DeleteDevice and DeleteBench below follow the same
        /// rule.
        /// </summary>
        void DeleteTest()
        {
            ErrorCode result = TestServiceExecutor.Execute((TestServiceClient client) =>
            {
                client.DeleteTest(activeNode.ID);
            });
            if (result == ErrorCode.None)
            {
                navigator.UpdateDataModel(activeNode.ParentType, activeNode.ParentID, true, "Home");
            }
            else
            {
                MessageDialog.ShowError(this, result, activeNode.Name);
            }
        }

        void DeleteDevice()
        {
            ErrorCode result = TestServiceExecutor.Execute((TestServiceClient client) =>
            {
                client.DeleteDevice(activeNode.ID);
            });
            if (result == ErrorCode.None)
            {
                navigator.UpdateDataModel(activeNode.ParentType, activeNode.ParentID, true, "Home");
            }
            else
            {
                MessageDialog.ShowError(this, result, activeNode.Name);
            }
        }

        void DeleteBench()
        {
            ErrorCode result = TestServiceExecutor.Execute((TestServiceClient client) =>
            {
                client.DeleteBench(activeNode.ID);
            });
            if (result == ErrorCode.None)
            {
                navigator.UpdateDataModel(activeNode.ParentType, activeNode.ParentID, true, "Home");
            }
            else
            {
                MessageDialog.ShowError(this, result, activeNode.Name);
            }
        }

        /// <summary>
        /// The user and role delete errors are shown without the node name, unlike the other delete
        /// methods.
        /// </summary>
        void DeleteUser()
        {
            ErrorCode result = TestServiceExecutor.Execute((TestServiceClient client) =>
            {
                client.DeleteUser(activeNode.ID);
            });
            if (result == ErrorCode.None)
            {
                navigator.UpdateDataModel(activeNode.ParentType, activeNode.ParentID, true, "Home");
            }
            else
            {
                MessageDialog.ShowError(this, result);
            }
        }

        void DeleteRole()
        {
            ErrorCode result = TestServiceExecutor.Execute((TestServiceClient client) =>
            {
                client.DeleteRole(activeNode.ID);
            });
            if (result == ErrorCode.None)
            {
                navigator.UpdateDataModel(activeNode.ParentType, activeNode.ParentID, true, "Home");
            }
            else
            {
                MessageDialog.ShowError(this, result);
            }
        }

        /// <summary>
        /// Delegates deletion to the handler registered for the node's type. When no handler exists
        /// for that type, nothing happens and no message is shown.
        /// </summary>
        void DeleteCustomItem()
        {
            INodeHandler nodeHandler = GetNodeHandler(activeNode.Type);
            if (nodeHandler != null)
            {
                if (nodeHandler.DeleteNode(activeNode.ID))
                {
                    navigator.UpdateDataModel(activeNode.ParentType, activeNode.ParentID, true, "Home");
                }
                else
                {
                    MessageDialog.ShowError(this, ErrorCode.DeleteNodeFailed);
                }
            }
        }

        /// <summary>
        /// Builds an unsaved child of activeNode with ID -1. Its parent link uses activeNode's
        /// RefID, not its ID, together with activeNode's Type. Both timestamps are local time, and
        /// the current user is the owner.
        /// </summary>
        Node CreateSubNode(Int64 nodeType, String name)
        {
            Node n = new Node();
            n.ID = -1;
            n.Type = nodeType;
            n.ParentID = activeNode.RefID;
            n.ParentType = activeNode.Type;
            n.DisplayName = "";
            n.Name = name;
            n.CreateTime = DateTime.Now;
            n.UpdateTime = DateTime.Now;
            n.OwnerID = TestServerDataModel.DataModel.CurrentUser.ID;
            return n;
        }

        /// <summary>
        /// Works like CreateSubNode but for test nodes. extData is stored as InnerName, and the
        /// optional category, rule and order number default to empty strings and 0.
        /// </summary>
        TestNode CreateTestNode(Int64 nodeType, String name, String extData, String className, String testCategory = "", String testRule = "", long orderNo = 0)
        {
            TestNode n = new TestNode();
            n.ID = -1;
            n.Type = nodeType;
            n.ParentID = activeNode.RefID;
            n.ParentType = activeNode.Type;
            n.DisplayName = "";
            n.Name = name;
            n.TestCategory = testCategory;
            n.TestRule = testRule;
            n.CreateTime = DateTime.Now;
            n.UpdateTime = DateTime.Now;
            n.OwnerID = TestServerDataModel.DataModel.CurrentUser.ID;
            n.ClassName = className;
            n.InnerName = extData;
            n.OrderNo = orderNo;
            return n;
        }

        /// <summary>
        /// The as-cast yields null when activeNode is not a TestNode, and that null is passed on to
        /// TestConfigFile. setting starts as null and is filled by reference. The return value is
        /// exactly what TestConfigFile.CreateTestSetting reports.
        /// </summary>
        bool CreateTestSetting(Node node, JToken testJObject, TestSetting projectSetting, out TestSetting setting)
        {
            setting = null;
            TestNode tn = activeNode as TestNode;

            StatisticProjectSetting psetting = new StatisticProjectSetting(projectSetting);
            return TestConfigFile.CreateTestSetting(TestServerDataModel.DataModel, tn, node, testJObject, 0, psetting.paramSource, ref setting);
        }

        /// <summary>
        /// Fetches a project setting by ID from the service. It can return true while setting is
        /// null, when the call succeeded but returned no project, so callers must check setting as
        /// well as the result.
        /// </summary>
        bool LoadTestSetting(Int64 id, out TestSetting setting)
        {
            TestSetting pjtSetting = null;
            ErrorCode result = TestServiceExecutor.Execute((TestServiceClient client) =>
            {
                client.GetProject(id, out pjtSetting);
            });
            if (result == ErrorCode.None && pjtSetting != null)
            {
                setting = pjtSetting;
            }
            else
            {
                setting = null;
            }
            return result == ErrorCode.None;
        }
        
        /// <summary>
        /// Adds the setting on the server and reports the new ID. addedID stays -1 whenever the
        /// call fails.
        /// </summary>
        bool SaveTestSetting(TestSetting setting, out Int64 addedID)
        {
            addedID = -1;
            Int64 id = -1;
            ErrorCode result = TestServiceExecutor.Execute((TestServiceClient client) =>
            {
                client.AddTest(setting, out id);
            });
            if (result == ErrorCode.None)
            {
                addedID = id;
            }
            return result == ErrorCode.None;
        }
    }
}
