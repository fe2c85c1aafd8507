using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CustomWindow;
using MelviRix.Log;
using MelviRix.Message;
using MelviRix.Monitor;
using MelviRix.Platform;
using MelviRix.Test.Base;
using MelviRix.Test.Logic;
using MelviRix.Test.Navigation;
using MelviRix.Test.Panel;
using MelviRix.TestServer;
using Newtonsoft.Json.Linq;

namespace ProTESTApp
{
    /// <summary>
    /// The other part of the main window: its start and end, the busy overlay, and the ribbon's
    /// buttons and the navigator's selection, each reaching a job of MainWindow.cs.
    /// </summary>
    public partial class MainWindow : EssentialWindow, IBusyIndicator
    {
        [DllImport("kernel32.dll")]
        private static extern UInt16 SetThreadUILanguage(UInt16 langId);

        /// <summary>
        /// The host and user of the last login, in the work folder.
        /// </summary>
        private const string appSettingFile = "AppSetting.txt";

        private string workFolder;
        private int autoTestWaitTimeSec = 10;
        private bool logined;
        private ServerInfo serverInfo = new ServerInfo();
        private TimeSpan serverTimeDiff;
        private Node activeNode;
        private List<Node> activeSubNodes;
        private readonly MessageManager messageManager;

        /// <summary>
        /// The server's project export/import plug-in: none ships, so it stays null.
        /// </summary>
        private ITestServicePlugin testServicePlugin = null;

        public MainWindow()
        {
            InitializeComponent();
            LoadAppConfig();
            InitSkin();
            InitLanguage();

            messageManager = new MessageManager(navigator);
            navigator.SelectedNodeChanged = OnSelectedNodeChanged;
            workPanelSelector.PanelEvent += OnPanelEvent;
            Loaded += OnLoaded;
            Closing += OnClosing;
            OnOffline();
        }

        #region Start and end

        /// <summary>
        /// Sets up the work folders and the log (their errors need a shown owner), then logs in, by
        /// itself when the .config's AutoLogin is true, else through the login dialog.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            InitializeWorkFolder();
            InitializeLogSystem();
            bool autoLogin;
            Boolean.TryParse(ConfigurationManager.AppSettings["AutoLogin"], out autoLogin);
            if (autoLogin ? AutoLoginLite() : Login())
            {
                OnOnline();
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (logined)
            {
                Logout();
            }
            FinalizeLogSystem();
        }

        private void OnOnline()
        {
            logined = true;
            navigator.Setup(TestServerDataModel.DataModel.CurrentUser, Thread.CurrentThread.CurrentUICulture.LCID);
            UpdateButtons();
        }

        private void OnOffline()
        {
            messageManager.Stop();
            navigator.Clear();
            activeNode = null;
            UpdateButtons();
        }

        /// <summary>
        /// The server cannot be reached: the window goes offline, then the error is shown once (the
        /// repeats queued meanwhile find it offline).
        /// </summary>
        private void OnTestServerFatalError()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (logined)
                {
                    Logout();
                    MessageDialog.ShowError(this, ErrorCode.CommunicationWithServerError);
                }
            }));
        }

        /// <summary>
        /// No alarm light is part of the program.
        /// </summary>
        private void InitializeAlarmLight()
        {
            LogWriter.Instance.WriteToLog(MelviRix.Log.EventLogEntryType.Information, "No alarm light to start.");
        }

        private void FinalizeAlarmLight()
        {
            LogWriter.Instance.WriteToLog(MelviRix.Log.EventLogEntryType.Information, "No alarm light to stop.");
        }

        private bool CreateFolder(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes what the folder holds.
        /// </summary>
        private void CleanFolder(string folder)
        {
            try
            {
                foreach (string file in Directory.GetFiles(folder))
                {
                    File.Delete(file);
                }
                foreach (string dir in Directory.GetDirectories(folder))
                {
                    Directory.Delete(dir, true);
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
        }

        private INodeHandler GetNodeHandler(long nodeType)
        {
            return NodeHandlerFactory.GetHandler(nodeType);
        }

        #endregion

        #region IBusyIndicator

        public void ShowBusyIndicator()
        {
            busyTip.Text = "";
            busyProgress.IsIndeterminate = true;
            busyOverlay.Visibility = Visibility.Visible;
        }

        public void HideBusyIndicator()
        {
            busyOverlay.Visibility = Visibility.Collapsed;
        }

        public void ShowProgressIndicator(string tip)
        {
            busyTip.Text = tip;
            busyProgress.IsIndeterminate = false;
            busyProgress.Value = 0;
            busyOverlay.Visibility = Visibility.Visible;
        }

        public void HideProgressIndicator()
        {
            busyOverlay.Visibility = Visibility.Collapsed;
        }

        public void UpdateProgressIndicator(int progress, string tip = "")
        {
            busyProgress.Value = progress;
            if (tip.Length > 0)
            {
                busyTip.Text = tip;
            }
        }

        #endregion

        #region Ribbon and navigator

        private void OnLoginClick(object sender, RoutedEventArgs e)
        {
            if (Login())
            {
                OnOnline();
            }
        }

        private void OnLogoutClick(object sender, RoutedEventArgs e)
        {
            Logout();
        }

        /// <summary>
        /// A selected node is shown in its work panel, to view.
        /// </summary>
        private void OnSelectedNodeChanged(Node node, List<Node> subNodes, Node preSelectedNode)
        {
            activeNode = node;
            activeSubNodes = subNodes;
            workPanelSelector.ShowPanel(TestServerDataModel.DataModel, node, subNodes, WorkPanelMode.View);
            UpdateButtons();
        }

        private void OnEditClick(object sender, RoutedEventArgs e)
        {
            workPanelSelector.ShowPanel(TestServerDataModel.DataModel, activeNode, activeSubNodes, WorkPanelMode.Edit);
        }

        /// <summary>
        /// A new device of the selected devices folder.
        /// </summary>
        private void OnNewDeviceClick(object sender, RoutedEventArgs e)
        {
            workPanelSelector.ShowPanel(TestServerDataModel.DataModel, CreateSubNode((long)NodeType.Device, ""), null, WorkPanelMode.Create);
        }

        /// <summary>
        /// A saved device is read again into the device list and the navigator (a new one under
        /// its folder), and shown to view.
        /// </summary>
        private void OnPanelEvent(object sender, WorkPanelEventType type, Node node)
        {
            if (type != WorkPanelEventType.Close)
            {
                TestServerDataModel.DataModel.RefreshDeviceList();
                if (type == WorkPanelEventType.CreateSave)
                {
                    navigator.UpdateDataModel(node.ParentType, node.ParentID, true, "Home");
                }
                else
                {
                    navigator.UpdateDataModel(node.Type, node.ID, true, "Home");
                }
                workPanelSelector.ShowPanel(TestServerDataModel.DataModel, node, null, WorkPanelMode.View);
            }
        }

        /// <summary>
        /// Deletes the selected node through the Delete of its kind; a plug-in's node through its
        /// handler. The Test folder and the folders beside it stay.
        /// </summary>
        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            if (GetNodeHandler(activeNode.Type) != null)
            {
                DeleteCustomItem();
            }
            else if (activeNode is DeviceSetting)
            {
                DeleteDevice();
            }
            else if (activeNode is BenchSetting)
            {
                DeleteBench();
            }
            else if (activeNode is User)
            {
                DeleteUser();
            }
            else if (activeNode is Role)
            {
                DeleteRole();
            }
            else if (activeNode.Type == (long)NodeType.Project)
            {
                DeleteProject();
            }
            else if (activeNode.Type == (long)NodeType.TestNode)
            {
                DeleteTest();
            }
            else if (IsFolder(activeNode) && activeNode.ParentType == (long)NodeType.TestFolder)
            {
                DeleteDir();
            }
        }

        /// <summary>
        /// A folder under the selected folder.
        /// </summary>
        private void OnNewFolderClick(object sender, RoutedEventArgs e)
        {
            TextBox name = new TextBox();
            if (Ask("New folder", name))
            {
                Node n = CreateSubNode((long)NodeType.TestFolder, name.Text);
                TestDirectory dir = new TestDirectory()
                {
                    ID = n.ID, Type = n.Type, ParentID = n.ParentID, ParentType = n.ParentType, DisplayName = n.DisplayName, Name = n.Name,
                    CreateTime = n.CreateTime, UpdateTime = n.UpdateTime, OwnerID = n.OwnerID,
                };
                long id = -1;
                ErrorCode result = TestServiceExecutor.Execute((TestServiceClient client) =>
                {
                    client.AddDirectory(dir, out id);
                });
                if (result == ErrorCode.None)
                {
                    navigator.UpdateDataModel(activeNode.Type, activeNode.ID, true, "Home");
                }
                else
                {
                    MessageDialog.ShowError(this, result);
                }
            }
        }

        /// <summary>
        /// A project (StatisticProjectSetting) in the selected folder.
        /// </summary>
        private void OnNewProjectClick(object sender, RoutedEventArgs e)
        {
            TextBox name = new TextBox();
            if (Ask("New project", name))
            {
                AddTestSetting(CreateTestNode((long)NodeType.Project, name.Text, name.Text, typeof(StatisticProjectSetting).Name), new JObject(), new TestSetting());
            }
        }

        /// <summary>
        /// A test of the selected project, of a kind TestSettingFactory builds, from the kind's
        /// JSON and the project's parameters.
        /// </summary>
        private void OnNewTestClick(object sender, RoutedEventArgs e)
        {
            TestSetting project;
            if (!LoadTestSetting(activeNode.ID, out project) || project == null)
            {
                MessageDialog.ShowError(this, ErrorCode.NotExist, activeNode.Name);
                return;
            }

            TextBox name = new TextBox();
            ComboBox kind = new ComboBox()
            {
                ItemsSource = typeof(TestSettingFactory).Assembly.GetTypes().Where(t => t.GetInterface("ITestExtendable") != null).Select(t => t.Name).ToList(),
                SelectedIndex = 0,
            };
            TextBox json = new TextBox() { Text = "{}", AcceptsReturn = true, Height = 80 };
            StackPanel panel = new StackPanel();
            panel.Children.Add(name);
            panel.Children.Add(kind);
            panel.Children.Add(json);
            if (Ask("New test", panel))
            {
                JToken testJObject = null;
                try
                {
                    testJObject = JToken.Parse(json.Text);
                }
                catch (Exception ex)
                {
                    LogWriter.Instance.WriteToLog(ex);
                }
                AddTestSetting(CreateTestNode((long)NodeType.TestNode, name.Text, name.Text, kind.SelectedItem.ToString()), testJObject, project);
            }
        }

        /// <summary>
        /// Builds the setting of the new node from its kind's JSON and saves it; the selected node
        /// with its new child is read again. A kind that cannot be built from the JSON, or a
        /// failed save, is shown as an error.
        /// </summary>
        private void AddTestSetting(TestNode node, JToken testJObject, TestSetting projectSetting)
        {
            TestSetting setting;
            long id;
            if ((testJObject != null) && CreateTestSetting(node, testJObject, projectSetting, out setting) && SaveTestSetting(setting, out id))
            {
                navigator.UpdateDataModel(activeNode.Type, activeNode.ID, true, "Home");
            }
            else
            {
                MessageDialog.ShowError(this, ErrorCode.UnknownError);
            }
        }

        /// <summary>
        /// Shows the panel in a dialog; true on OK.
        /// </summary>
        private bool Ask(string title, FrameworkElement panel)
        {
            CustomDialog dlg = new CustomDialog(this, title, true, panel) { Width = 400, Height = 240 };
            return dlg.ShowDialog() == true;
        }

        private static bool IsFolder(Node node)
        {
            return (node is TestDirectory) && (node.Type == (long)NodeType.TestFolder);
        }

        /// <summary>
        /// Each button is enabled where its job can be done: new folders and projects in a folder,
        /// tests in a project, devices in the devices folder; edit where a work panel exists (a
        /// device).
        /// </summary>
        private void UpdateButtons()
        {
            bool selected = logined && (activeNode != null);
            ButtonLogin.IsEnabled = !logined;
            ButtonLogout.IsEnabled = logined;
            ButtonNewFolder.IsEnabled = selected && IsFolder(activeNode);
            ButtonNewProject.IsEnabled = selected && IsFolder(activeNode);
            ButtonNewTest.IsEnabled = selected && (activeNode.Type == (long)NodeType.Project);
            ButtonNewDevice.IsEnabled = selected && (activeNode.Type == (long)NodeType.DevicesFolder);
            ButtonEdit.IsEnabled = selected && (activeNode.Type == (long)NodeType.Device);
            ButtonDelete.IsEnabled = selected;
        }

        #endregion
    }
}
