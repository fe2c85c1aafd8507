/*
 * Authorization management panel. Setup builds a fresh AuthDataModel, binds it, and selects the
 * grid row of the current Auth. The change button opens a dialog holding AuthChangePanel,
 * validates the entered serial, and calls AuthManager.ChangeAuth. The add button turns the typed
 * fields into an Auth and imports it. It refuses a second trial for the same function code, and
 * for a device that already has an Auth it offers to change it instead. After every successful
 * change or import, Setup runs again and OnAuthChanged is raised so listeners can react.
 */
using MelviRix.Message;
using MelviRix.SerialNo;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DataFileUtility
{
    /// <summary>
    /// AuthManagePanel.xaml 的交互逻辑
    /// </summary>
    public partial class AuthManagePanel : UserControl
    {
        AuthDataModel dataModel;
        public EventHandler OnAuthChanged;
        public AuthManagePanel()
        {

            InitializeComponent();
                       
        }

        /// <summary>
        /// 安装布局信息
        /// </summary>
        public void Setup()
        {
            // A new model replaces the old one each time, which reloads the list from AuthManager.
            // btnAddAuth_Click reads dataModel, so Setup must have run before that button is used.
            dataModel = new AuthDataModel();

            this.DataContext = dataModel;

            int index = dataModel.GetCurrentAuthIndex();
            // GetCurrentAuthIndex returns -1 when there is no match, which leaves the grid with no
            // selection.
            authDataGrid.SelectedIndex = index;

           
        }

        private void btnChangeAuthClick(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless a row is selected.
            if (authDataGrid.SelectedItems.Count > 0)
            {
                SerialNoChecker checker = new SerialNoChecker();

                // The selected row is cast to AuthItem and its Auth seeds the change panel.
                AuthItem ai = authDataGrid.SelectedItem as AuthItem;
                AuthChangePanel panel = new AuthChangePanel(ai.Auth);
                CustomWindow.CustomDialog dialog
                    = new CustomWindow.CustomDialog(Application.Current.MainWindow, Resource.IDS_AuthActive, true, panel, (object s)=> 
                    {
                        // This callback returns true when the function code is 0 or when
                        // SerialNoChecker accepts the joined serial. Otherwise it shows the
                        // invalid-serial warning and returns false.
                        bool ok = false;
                        // 如果不需要检测则直接返回True
                        if (!panel.NeedCheck())
                        {
                            ok = true;
                        }else if (checker.CheckSerialNo(panel.GetSerialNo())){
                            ok = true;
                        }
                        else
                        {
                            MessageDialog.ShowWarning(Application.Current.MainWindow, WarningCode.SerialNoNotValid);
                        }
                        return ok;
                    });

                dialog.Width = 500;
                dialog.Height = 150;

                // A null or false result means the change is not applied.
                bool? ret = dialog.ShowDialog();
                    
                if (ret.HasValue && ret.Value)
                {
                    // The grid row's device serial identifies which Auth is replaced by the serial
                    // typed in the panel.
                    if (AuthManager.ChangeAuth(ai.GM10SerialNo, panel.GetSerialNo()))
                    {
                        MessageDialog.ShowMessage(Application.Current.MainWindow, MessageCode.ChangeAuthOk);
                        // 再安装一次
                        Setup();
                        // The null-conditional call skips raising the event when no handler is
                        // attached.
                        OnAuthChanged?.Invoke(this, null);
                    }
                    else
                    {
                        MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.ChangeAuthFailed);
                    }
                }
            }
        }

        private void btnAddAuth_Click(object sender, RoutedEventArgs e)
        {

            // The model's device serial and assembled serial are turned into an Auth here. A null
            // result or a function code of 0 falls through to the invalid-serial warning.
            Auth pendingAuth = dataModel.GetAuth();
            bool shouldAdd = false;

            if (pendingAuth != null && pendingAuth.FunctionCode != 0)
            {
                // A trial Auth is imported only when AuthManager has no trial for the same
                // function code. An existing trial shows an expired or already-exists message, and
                // nothing is added.
                if (pendingAuth.IsTrial)
                {
                    // 试用版检测
                    Auth currentAuth = AuthManager.GetTrialAuth(pendingAuth.FunctionCode);
                    
                    if(currentAuth != null)
                    {
                        if (currentAuth.Expired)
                        {
                            MessageDialog.ShowMessage(Application.Current.MainWindow, MessageCode.TrialAuthExpired);
                        }
                        else
                        {
                            MessageDialog.ShowMessage(Application.Current.MainWindow, MessageCode.TrialAuthExist);
                        }
                        shouldAdd = false;

                    }
                    else
                    {
                        shouldAdd = true;
                    }

                }
                else if (AuthManager.HasAuth(pendingAuth.DeviceSerialNo))
                {
                    shouldAdd = false;
                    // Importing over an existing device is not allowed. Instead the user is asked
                    // whether to change that device's Auth; declining leaves everything as it was.
                    if (MessageDialog.ShowMessageWithConfirm(Application.Current.MainWindow, MessageCode.AuthExist))
                    {
                        // The existing Auth for this device serial is replaced with the new serial
                        // string.
                        if (AuthManager.ChangeAuth(pendingAuth.DeviceSerialNo, pendingAuth.SerialNo))
                        {
                            MessageDialog.ShowMessage(Application.Current.MainWindow, MessageCode.ChangeAuthOk);
                            Setup();
                            OnAuthChanged?.Invoke(this, null);
                        }
                        else
                        {
                            MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.ChangeAuthFailed);
                        }
                    }
                }
                else
                {
                    shouldAdd = true;
                }
                // Only the trial-without-existing and new-device branches set shouldAdd to true.
                if (shouldAdd)
                {
                    // 添加验证数据
                    if (AuthManager.ImportAuth(pendingAuth))
                    {
                        MessageDialog.ShowMessage(Application.Current.MainWindow, MessageCode.ImportAuthOk);
                        // The list is rebuilt so the imported Auth appears and the current row is
                        // selected again.
                        Setup();

                        if (OnAuthChanged != null)
                        {
                            OnAuthChanged(this, null);
                        }
                    }
                    else
                    {

                        MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.ImportAuthFailed);
                    }
                }

            }
            else
            {
                // This warning is reached when CreateAuth returned null or the function code is 0.
                MessageDialog.ShowWarning(Application.Current.MainWindow, WarningCode.SerialNoNotValid);
            }
        }
    }
}
