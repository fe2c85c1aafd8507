/*
 * Lets a user create, edit or view one device's connection settings and send them to the test
 * server. Setup must run before Open: it stores the server model, node, mode and event callback.
 * Open then builds a default DeviceSetting or finds the stored one, and unpacks its
 * comma-separated Address string into the form through ConvertDataToFrame. Handlers for device
 * type, communication type and serial interface keep the choices consistent, rebuild a default
 * address when the type changes, and resize grid rows so that only the Ethernet, serial, GPIB or
 * USB fields show. On save, ConvertFrameToData packs the form back into the same DeviceSetting
 * object and a BackgroundWorker sends it to the server; the owner is notified on success, while
 * name, address and dates are rolled back on failure.
 */
using CustomWindow;
using MelviRix.Data.Core;
using MelviRix.Message;
using MelviRix.Monitor;
using MelviRix.Test.Base;
using MelviRix.Test.Panel.Common;
using MelviRix.TestServer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MelviRix.Test.Panel
{
    /// <summary>
    /// ワークパネルデバイスコントロールクラス
    /// </summary>
    public partial class WorkPanelDevice : UserControl, IWorkPanel
    {
        /// <summary>
        /// データバインディングソース取得・設定
        /// </summary>
        private WorkPanelDeviceDataModel dataModel;

        /// <summary>
        /// 外部への通知イベント取得・設定
        /// </summary>
        private PanelEventHandler panelEvent;

        /// <summary>
        /// デバイス
        /// </summary>
        private DeviceSetting deviceSetting;

        /// <summary>
        /// 同一デバイスが登録されているか
        /// </summary>
        private bool hasSameDevice;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WorkPanelDevice()
        {
            // The combo boxes filled below are created by InitializeComponent, so it has to run
            // first.
            InitializeComponent();

            {
                // Each key is the text shown, and each value is the fixed word that every branch
                // in this class compares with: "Ethernet", "Serial", "GPIB" or "USB". With
                // SelectedValuePath "Value" and DisplayMemberPath "Key", setting SelectedValue to
                // a parsed word selects the matching localized entry. Index 0 makes Ethernet the
                // choice before any setting is loaded.
                var items = new Dictionary<string, string>()
                {
                    {ResourceHelper.Helper.GetString("IDS_Ethernet"),"Ethernet"},
                    {ResourceHelper.Helper.GetString("IDS_Serial"),"Serial"},
                    {"GPIB","GPIB"},
                    {"USB","USB"},
                };
                cbCommunicationType.ItemsSource = items;
                cbCommunicationType.SelectedValuePath = "Value";
                cbCommunicationType.DisplayMemberPath = "Key";
                cbCommunicationType.SelectedIndex = 0;
            }
            // Modbusインターバル
            {
                // GetModbusDevicePara casts this box's SelectedValue to int, and
                // ConvertDataToFrame selects by an int interval, so the items have to expose int
                // values.
                cbModbusInterval.ItemsSource = ComboBoxDataItem.MakeIntervals();
            }
            // システムNo
            {
                cbDAQWORXSystemNo.ItemsSource = ComboBoxDataItem.MakeSystemNos();
            }
            // GPIBアドレス
            {
                cbGPIBAddress.ItemsSource = ComboBoxDataItem.MakeGPIBAddress();
            }
            // ポート番号
            {
                // Slot i holds i + 1, giving port codes 1 to 20, so a parsed portNo of 3 selects
                // the third entry. No default is selected here, and ConvertFrameToData casts the
                // selection to int.
                var serialCodes = new int[20];
                for (int i = 0; i < 20; i++)
                {
                    serialCodes[i] = i + 1;
                }
                cbSerialCode.ItemsSource = serialCodes;
            }
            // シリアル通信種別
            {
                // RS-422/RS-485 carries a serial address as well.
                var serialCommunicationTypes = new List<string> { "RS-232C", "RS-422/RS-485" };
                // These two exact strings are compared by ConvertFrameToData,
                // OnSerialCommunicationTypeChanged and SetUIByDeviceAndCommunication, and a parsed
                // serial host is matched against them. No item is selected here;
                // SetUIByDeviceAndCommunication picks RS-232C while the box is still empty.
                cbSerialCommunicationType.ItemsSource = serialCommunicationTypes;
            }
            // シリアルボーレート
            {
                // The int value is what ConvertFrameToData casts and puts into the address; index
                // 0 preselects 1200 bps.
                var baudRates = new Dictionary<string, int>()
                {
                    {"1200bps",1200 },
                    {"2400bps",2400 },
                    {"4800bps",4800 },
                    {"9600bps",9600 },
                    {"19200bps",19200 },
                    {"38400bps",38400 },
                    {"57600bps",57600 },
                    {"115200bps",115200 },
                };
                cbSerialBaudRate.ItemsSource = baudRates;
                cbSerialBaudRate.SelectedValuePath = "Value";
                cbSerialBaudRate.DisplayMemberPath = "Key";
                cbSerialBaudRate.SelectedIndex = 0;
            }
            // シリアルパリティ
            {
                // Only the values None, Odd and Even go into an address; the keys are display
                // text, two of them taken from Resource.
                var parities = new Dictionary<string, string>()
                {
                    { "None","None"},
                    {Resource.IDS_Odd, "Odd" },
                    {Resource.IDS_Even, "Even" },
                };
                cbSerialParity.ItemsSource = parities;
                cbSerialParity.SelectedValuePath = "Value";
                cbSerialParity.DisplayMemberPath = "Key";
                cbSerialParity.SelectedIndex = 0;
            }
            // シリアルストップビット
            {
                // Stop bits of 1 or 2, with 1 preselected.
                var stops = new int[] { 1, 2 };
                cbSerialStopPosition.ItemsSource = stops;
                cbSerialStopPosition.SelectedIndex = 0;
            }
            // シリアルアドレス
            {
                // Serial addresses 1 to 99, slot i holding i + 1, so index 0 preselects address 1.
                // The box is shown only for the RS-422/RS-485 interface.
                var addresss = new int[99];
                for(int i=0;i<99;i++)
                {
                    addresss[i] = (i + 1);
                }
                cbSerialAddress.ItemsSource = addresss;
                cbSerialAddress.SelectedIndex = 0;
            }
        }

        #region IWorkPanelインターフェースの実装

        /// <summary>
        /// ワークパネルを開く
        /// </summary>
        public void Open()
        {
            // Each mode shows the buttons whose handler does its work: Create OK and Cancel, Edit
            // Update and Cancel, View Close.
            WorkPanelMode mode = this.dataModel.PanelMode;
            btnOK.Visibility = (mode == WorkPanelMode.Create) ? Visibility.Visible : Visibility.Collapsed;
            btnUpdateOK.Visibility = (mode == WorkPanelMode.Edit) ? Visibility.Visible : Visibility.Collapsed;
            btnCancel.Visibility = (mode != WorkPanelMode.View) ? Visibility.Visible : Visibility.Collapsed;
            btnClose.Visibility = (mode == WorkPanelMode.View) ? Visibility.Visible : Visibility.Collapsed;

            // デバイス取得
            if (this.dataModel.PanelMode == WorkPanelMode.Create)
            {
                // A new panel starts from a default setting that takes its parent from the node.
                // Edit and View look up the stored setting by the node's ID in the server model.
                this.deviceSetting = this.CreateDeviceSetting(this.dataModel.Node);
            }
            else
            {
                LoadDeviceSetting(this.dataModel.Node.ID, out this.deviceSetting);
            }
            // When neither device list holds the ID, deviceSetting stays null. The owner is then
            // asked to close the panel and no field is filled.
            if (this.deviceSetting == null)
            {
                this.panelEvent?.Invoke(this, WorkPanelEventType.Close, null);
                return;
            }
            // The type list has to be in place before ConvertDataToFrame, because
            // SetDeviceTypeComboBoxBy selects a type by searching these items by name.
            cbDeviceType.ItemsSource = DeviceHelper.MakeDeviceTypeList();

            ConvertDataToFrame();

            // detail, UpdateSave
            if (dataModel.PanelMode != WorkPanelMode.Create)
            {
                // For Edit and View the field groups and row heights are set again after loading,
                // so that they match the loaded device type and communication type.
                SetUIByDeviceAndCommunication();
            }
        }

        /// <summary>
        /// ワークパネルを閉じる
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// ワークパネルの初期化
        /// </summary>
        /// <param name="serverDataModel">サーバデータモデル</param>
        /// <param name="node">ノード</param>
        /// <param name="subNodes">補助ノードリスト</param>
        /// <param name="mode">ワークパネル処理モード</param>
        /// <param name="panelEvent">ワークパネルイベントハンドラ</param>
        public void Setup(IServerDataModel serverDataModel, Node node, List<Node> subNodes, WorkPanelMode mode, PanelEventHandler panelEvent = null)
        {
            // The owner name is looked up only when the node is a DeviceSetting; any other node
            // gives an empty owner name.
            var ownerName = "";
            if (node is DeviceSetting)
            {
                long ownerId = ((DeviceSetting)node).OwnerID;
                ownerName = serverDataModel.GetUserName(ownerId);
            }

            // Open, both save handlers and the name check all read dataModel, and Open and the
            // handlers raise panelEvent, so Setup must be called before Open.
            this.dataModel = new WorkPanelDeviceDataModel(serverDataModel, node, subNodes, mode, ownerName);

            this.panelEvent = panelEvent;

            // Makes the data model the binding source for the markup.
            this.DataContext = this.dataModel;
        }

        /// <summary>
        /// ワークパネルがサポートするノードのタイプかどうかを調べる
        /// </summary>
        /// <param name="nodeType">ノードのタイプ</param>
        /// <returns>サポートしているなら、true</returns>
        public bool IsSupportedNodeType(long nodeType)
        {
            // Only device nodes are handled by this panel.
            return nodeType == (long)NodeType.Device;
        }

        /// <summary>
        /// ワークパネルがサポートするパネルモードかどうかを調べる
        /// </summary>
        /// <param name="mode">パネルモード</param>
        /// <returns>サポートしているなら、true</returns>
        public bool IsSupportedPanelMode(WorkPanelMode mode)
        {
            // Create, Edit and View are accepted; every other mode returns false.
            switch (mode)
            {
                case WorkPanelMode.Create:
                case WorkPanelMode.Edit:
                case WorkPanelMode.View: // 編集・参照モードでは、通常のパネルをそのまま
                    return true;
            }
            return false;
        }

        /// <summary>
        /// ワークパネルがサポートする子ノードのタイプかどうかを調べる
        /// </summary>
        /// <param name="subType">子ノードのタイプ</param>
        /// <returns>サポートしているなら、true</returns>
        public bool IsSupportedSubType(string subType)
        {
            // Every child node type is accepted.
            return true;
        }

        /// <summary>
        /// ワークパネルを閉じることが可能かどうかを調べる
        /// </summary>
        /// <returns>閉じることが可能なら、true</returns>
        public bool CanClose()
        {
            // The panel never refuses to close.
            return true;
        }
        #endregion

        /// <summary>
        /// デバイスからフレームにデータを転送
        /// </summary>
        private void ConvertDataToFrame()
        {
            // 名称
            tbDeviceName.Text = deviceSetting.Name;

            // DeviceType
            int devType = int.Parse(deviceSetting.DeviceType);

            // Address
            string commType = "";
            // The first comma-separated field names the communication type, so an address starting
            // "Serial," gives commType "Serial". Split always returns at least one element, which
            // means address[0] exists even for a string without commas.
            var address = deviceSetting.Address.Split(',');
            if (address.Length >= 1)
            {
                commType = address[0];
            }

            // An empty first field ends the load here. The name is shown, but the connection
            // fields, login, dates, comment and name check are left as they were.
            if (string.IsNullOrWhiteSpace(commType))
            {
                return;
            }

            // The communication type is selected before the per-type fields are filled, and
            // selected again after the device type has been chosen. Any selection handler run by
            // SetDeviceTypeComboBoxBy may switch it, and the later assignment puts back the type
            // read from the stored address.
            cbCommunicationType.SelectedValue = commType;

            // 各パラメータ
            var devTypeName = "";
            // Within each communication type, the device family decides which parser reads the
            // address and which fields it fills. The families are tried in a fixed order
            // (IsDAQWORXDevice, Modbus, custom, then plain), and the first that matches wins.
            if (commType == "Ethernet")
            {
                if (DeviceHelper.IsDAQWORXDevice(devType))
                {
                    string host = "";
                    int portNo = 0;
                    int systemNo = 0;
                    // For these devices the address carries host, port and a system number. The
                    // type name comes from the numeric type, not from the address.
                    DeviceHelper.ParseDAQWORXAddress(deviceSetting.Address, out commType, out host, out portNo, out systemNo);

                    devTypeName = DeviceHelper.GetDeviceTypeName(devType);
                    this.SetDeviceTypeComboBoxBy(devTypeName);
                    tbAddress.Text = host;
                    tbDAQWORXPortNo.Text = portNo.ToString();
                    // A negative system number stands for none and shows the text "None", which
                    // ConvertFrameToData turns back into -1. The box also accepts typed numbers
                    // only when the type name is GATE.
                    if (systemNo >= 0)
                    {
                        cbDAQWORXSystemNo.Text = systemNo.ToString();
                    }
                    else
                    {
                        cbDAQWORXSystemNo.Text = "None";
                    }

                    //
                    cbDAQWORXSystemNo.IsEditable = (devTypeName == "GATE");
                }
                else if (DeviceHelper.IsModbusDevice(devType))
                {
                    string host = "";
                    string name = "";
                    int portNo = 0;
                    int addr = 0;
                    int interval = 0;
                    int timeout = 0;

                    string option01 = "";
                    string option02 = "";
                    string option03 = "";

                    // A Modbus address holds its own device type name, which selects the type box
                    // and chooses the option checkboxes. The device address, interval and timeout
                    // fill the Modbus fields. The port is parsed but not shown, because
                    // ConvertFrameToData takes it from DevicePorts.
                    DeviceHelper.ParseModbusAddress(deviceSetting.Address, out commType, out host, out portNo, out name, out addr, out interval, out timeout, out option01, out option02, out option03);
                    this.SetDeviceTypeComboBoxBy(name);
                    tbAddress.Text = host;
                    tbModbusAddr.Text = addr.ToString();
                    cbModbusInterval.SelectedValue = interval;
                    tbModbusTimeout.Text = timeout.ToString();
                    SetModbusOptions(name, option01, option02, option03);

                }
                else if (DeviceHelper.IsCustomDevice(devType))
                {
                    string host = "";
                    string name = "";
                    int portNo = 0;
                    // A custom address also carries the type name, so the box is selected by that
                    // name rather than by the numeric type.
                    DeviceHelper.ParseCustomAddress(deviceSetting.Address, out commType, out host, out portNo, out name);

                    this.SetDeviceTypeComboBoxBy(name);
                    tbAddress.Text = host;
                    tbPortNo.Text = portNo.ToString();

                }
                else
                {
                    string host = "";
                    int portNo = 0;
                    // Plain Ethernet devices keep only host and port in the address.
                    DeviceHelper.ParseAddress(deviceSetting.Address, out commType, out host, out portNo);

                    devTypeName = DeviceHelper.GetDeviceTypeName(devType);
                    this.SetDeviceTypeComboBoxBy(devTypeName);
                    tbAddress.Text = host;
                    tbPortNo.Text = portNo.ToString();
                }
            }
            else if (commType == "Serial")
            {
                // In a serial address the host field holds the interface string (RS-232C or
                // RS-422/RS-485) and the port field holds the serial port code. serialAddress
                // stays -1 unless the plain parser supplies it.
                devTypeName = DeviceHelper.GetDeviceTypeName(devType);
                int serialAddress = -1;
                string host = "";
                int portNo = 0;
                int baudRate = 0;
                string parity = "";
                int stop = 0;
                if (DeviceHelper.IsModbusDevice(devType))
                {
                    int addr = 0;
                    int interval = 0;
                    int timeout = 0;

                    string option01 = "";
                    string option02 = "";
                    string option03 = "";

                    // Works as in the Ethernet Modbus case, but baud rate, parity and stop bits
                    // are read from the address as well. devTypeName is replaced by the name
                    // stored in the address.
                    DeviceHelper.ParseModbusAddress(deviceSetting.Address,
                        out commType,
                        out host,
                        out portNo,
                        out baudRate,
                        out parity,
                        out stop,
                        out devTypeName,
                        out addr,
                        out interval,
                        out timeout,
                        out option01,
                        out option02,
                        out option03);

                    this.SetDeviceTypeComboBoxBy(devTypeName);

                    //
                    tbModbusAddr.Text = addr.ToString();
                    cbModbusInterval.SelectedValue = interval;
                    tbModbusTimeout.Text = timeout.ToString();

                    //
                    SetModbusOptions(devTypeName, option01, option02, option03);

                }
                else if (DeviceHelper.IsCustomDevice(devType))
                {
                    DeviceHelper.ParseCustomAddress(deviceSetting.Address,
                        out commType,
                        out host,
                        out portNo,
                        out baudRate,
                        out parity,
                        out stop,
                        out devTypeName);

                    this.SetDeviceTypeComboBoxBy(devTypeName);
                }
                else
                {

                    // Only this parser yields a serial address. The type box is selected by the
                    // name of the numeric type.
                    DeviceHelper.ParseAddress(deviceSetting.Address,
                        out commType,
                        out host,
                        out portNo,
                        out baudRate,
                        out parity,
                        out stop,
                        out serialAddress);

                    SetDeviceTypeComboBoxBy(devTypeName);
                }

                // 共通設定
                cbSerialCommunicationType.SelectedValue = host;
                // Each assignment selects the entry whose value equals the parsed one, so a value
                // that is in no list, such as a baud rate of 300, gives that box no match.
                cbSerialCode.SelectedValue = portNo;
                cbSerialBaudRate.SelectedValue = baudRate;
                cbSerialParity.SelectedValue = parity;
                cbSerialStopPosition.SelectedValue = stop;
                // -1 means the address had no serial address, so the box keeps its previous
                // choice.
                if (serialAddress != -1)
                {
                    cbSerialAddress.SelectedValue = (serialAddress);
                }
            }
            else if (commType == "GPIB")
            {
                // GPIB uses only the port field, as the bus address; the host is parsed and
                // ignored.
                devTypeName = DeviceHelper.GetDeviceTypeName(devType);
                if (DeviceHelper.IsCustomDevice(devType))
                {
                    var host = ""; 
                    int portNo = 0;
                    DeviceHelper.ParseCustomAddress(deviceSetting.Address, out commType, out host, out portNo, out devTypeName);
                    SetDeviceTypeComboBoxBy(devTypeName);
                    cbGPIBAddress.SelectedValue = (portNo);
                }
                else
                {
                    var host = "";
                    int portNo = 0;
                    DeviceHelper.ParseAddress(deviceSetting.Address, out commType, out host, out portNo);
                    SetDeviceTypeComboBoxBy(devTypeName);
                    cbGPIBAddress.SelectedValue = (portNo);
                }
            }
            else if (commType == "USB")
            {
                // For USB, tbAddress shows the parameter string stored as the host, and the port
                // goes to tbPortNo.
                string host = "";
                int portNo = 0;
                DeviceHelper.ParseAddress(deviceSetting.Address, out commType, out host, out portNo);

                devTypeName = DeviceHelper.GetDeviceTypeName(devType);
                this.SetDeviceTypeComboBoxBy(devTypeName);
                tbAddress.Text = host;
                tbPortNo.Text = portNo.ToString();
            }

            //
            btnSetup.Visibility = Visibility.Collapsed;
            // The setup button appears only for device types that DeviceHelper.IsConfigable
            // accepts, and only over Ethernet. SetUIByDeviceAndCommunication applies the same rule
            // when the selection changes.
            if (DeviceHelper.IsConfigable(devType, devTypeName))
            {
                if (commType == "Ethernet")
                {
                    btnSetup.Visibility = Visibility.Visible;
                }
            }

            //
            cbCommunicationType.SelectedValue = commType; // 順序重要！別のイベントが処理される。
            // Login, dates and comment are copied as stored, and the creation time is shown in
            // year/month/day 24-hour form. After these, the name check is called directly, so the
            // check image, hasSameDevice and the save buttons reflect the loaded name.
            tbUserName.Text = deviceSetting.UserName;
            tbUserID.Text = deviceSetting.UserID;
            pbPassword.Password = deviceSetting.Password;
            dpCheckTime.SelectedDate = deviceSetting.CheckTime;
            dpValidTime.SelectedDate = deviceSetting.ValidTime;
            tbComment.Text = deviceSetting.Comment;
            tbCreatTime.Text = string.Format("{0:yyyy/MM/dd HH:mm:ss}", deviceSetting.CreateTime);

            //
            this.tbDeviceName_TextChanged(this, null);
        }

        /// <summary>
        /// フレームからデバイスにデータを転送
        /// </summary>
        private void ConvertFrameToData()
        {
            // address collects the serial result before it is stored; the other types write
            // deviceSetting.Address directly.
            string address = string.Empty;

            // Name and device type are written before the communication type is checked, so they
            // change even when the method returns early below.
            deviceSetting.Name = tbDeviceName.Text;

            // The device type is stored as its number in text form, found from the selected type
            // name. This is the reverse of the int.Parse in ConvertDataToFrame.
            var devTypeName = this.cbDeviceType.SelectedItem.ToString();
            int devType = DeviceHelper.GetDeviceType(devTypeName);
            deviceSetting.DeviceType = devType.ToString();
            // With no communication type selected, the address, login, dates and comment are left
            // untouched.
            if (cbCommunicationType.SelectedItem == null)
            {
                return;
            }

            string commType = cbCommunicationType.SelectedValue.ToString();
            if (commType == "Serial")
            {
                // The casts need a selection in each serial box. The host field carries the
                // interface string rather than a network host.
                int portNo = (int)cbSerialCode.SelectedValue;
                string host = cbSerialCommunicationType.SelectedItem.ToString();
                int baudRate = (int)cbSerialBaudRate.SelectedValue;
                string parity = cbSerialParity.SelectedValue.ToString();
                int stop = (int)cbSerialStopPosition.SelectedValue;
                // Only the RS-422/RS-485 interface adds the serial address to the plain address.
                if (host == "RS-422/RS-485")
                {
                    int serialAddress = (int)cbSerialAddress.SelectedValue;
                    address = DeviceHelper.MakeAddress(commType, host, portNo, baudRate, parity, stop, serialAddress);
                }
                else
                {
                    address = DeviceHelper.MakeAddress(commType, host, portNo, baudRate, parity, stop);
                }

                // For Modbus and custom devices, the plain serial address built above is replaced
                // whole by their own format. That format adds the type name, and for Modbus also
                // the Modbus parameters and options.
                if (DeviceHelper.IsModbusDevice(devType))
                {
                    string name;
                    int devAddr;
                    int interval;
                    int timeout;

                    string option01 = "";
                    string option02 = "";
                    string option03 = "";

                    GetModbusDevicePara(out name, out devAddr, out interval, out timeout, out option01, out option02, out option03);

                    address = DeviceHelper.MakeModbusAddress(commType, host, portNo, baudRate, parity, stop, name, devAddr, interval, timeout, option01, option02, option03);
                }
                else if (DeviceHelper.IsCustomDevice(devType))
                {
                    string name = cbDeviceType.SelectedItem.ToString();
                    address = DeviceHelper.MakeCustomAddress(commType, host, portNo, baudRate, parity, stop, name);
                }

                // The stored address therefore keeps the layout that ConvertDataToFrame parses
                // back.
                deviceSetting.Address = address;
            }
            // イーサ
            else if (commType == "Ethernet")
            {
                if (DeviceHelper.IsDAQWORXDevice(devType))
                {
                    var host = tbAddress.Text;
                    var port = 0;
                    var system = 0;
                    // "None" becomes -1, the same value that ConvertDataToFrame shows as "None". A
                    // system text that is not a number gives 0, and so does a port that does not
                    // parse.
                    if (cbDAQWORXSystemNo.Text == "None")
                    {
                        system = -1;
                    }
                    else
                    {
                        int.TryParse(cbDAQWORXSystemNo.Text, out system);
                    }
                    int.TryParse(tbDAQWORXPortNo.Text, out port);

                    deviceSetting.Address = DeviceHelper.MakeDAQWORXAddress(commType, host, port, system);
                }
                else if (DeviceHelper.IsModbusDevice(devType))
                {
                    string name;
                    string option01;
                    string option02;
                    string option03;
                    int devAddr;
                    int interval;
                    int timeout;

                    GetModbusDevicePara(out name, out devAddr, out interval, out timeout, out option01, out option02, out option03);

                    var host = tbAddress.Text;
                    // Over Ethernet the Modbus port is always the one listed for the type name in
                    // DeviceHelper.DevicePorts; tbPortNo is not read in this case.
                    int port = DeviceHelper.DevicePorts[name];

                    deviceSetting.Address = DeviceHelper.MakeModbusAddress(commType, host, port, name,
                        devAddr, interval, timeout, option01, option02, option03);
                }
                else if (DeviceHelper.IsCustomDevice(devType))
                {
                    var name = this.cbDeviceType.SelectedItem.ToString();

                    var host = tbAddress.Text;
                    int port = 0;
                    // A custom device keeps whatever port is typed; text that does not parse gives
                    // 0.
                    int.TryParse(tbPortNo.Text, out port);

                    //
                    deviceSetting.Address = DeviceHelper.MakeCustomAddress(commType, host, port, name);
                }
                else
                {
                    var host = tbAddress.Text;

                    var devName = this.cbDeviceType.SelectedItem.ToString();
                    // The port listed for the type name is the default, and a number typed in
                    // tbPortNo replaces it. "8080" gives 8080, while empty or non-numeric text
                    // keeps the listed port.
                    int port = DeviceHelper.DevicePorts[devName];
                    int parsedPort;
                    if (int.TryParse(tbPortNo.Text, out parsedPort))
                    {
                        port = parsedPort;
                    }

                    //
                    deviceSetting.Address = DeviceHelper.MakeAddress(commType, host, port);
                }
            }
            else if (commType == "GPIB")
            {
                if (DeviceHelper.IsCustomDevice(devType))
                {
                    var name = this.cbDeviceType.SelectedItem.ToString();
                    // GPIB has no host, so an empty host and the selected bus address are stored;
                    // the cast needs a selected bus address.
                    deviceSetting.Address = DeviceHelper.MakeCustomAddress(commType, "", (int)cbGPIBAddress.SelectedValue, name);
                }
                else
                {
                    deviceSetting.Address = DeviceHelper.MakeAddress(commType, "", (int)cbGPIBAddress.SelectedValue);
                }
            }
            else if (commType == "USB")
            {
                // The USB host is the parameter text from tbAddress; a port that does not parse
                // gives 0.
                var host = tbAddress.Text;
                int port = 0;
                int.TryParse(tbPortNo.Text, out port);

                //
                deviceSetting.Address = DeviceHelper.MakeAddress(commType, host, port);
            }

            // These fields are written for every communication type.
            deviceSetting.UserName = tbUserName.Text;
            deviceSetting.UserID = tbUserID.Text;
            deviceSetting.Password = pbPassword.Password;
            // .Value requires both date pickers to hold a date.
            deviceSetting.CheckTime = dpCheckTime.SelectedDate.Value;
            deviceSetting.ValidTime = dpValidTime.SelectedDate.Value;
            deviceSetting.Comment = tbComment.Text;
            deviceSetting.CreateTime = DateTime.Now; //　通信契約を変更したら、作成日も変更する。
        }

        /// <summary>
        /// Modbusの設定を取得
        /// </summary>
        /// <param name="name"></param>
        /// <param name="addr"></param>
        /// <param name="interval"></param>
        /// <param name="timeout"></param>
        /// <param name="option01"></param>
        /// <param name="option02"></param>
        /// <param name="option03"></param>
        private void GetModbusDevicePara(
            out string name,
            out int addr,
            out int interval,
            out int timeout,
            out string option01,
            out string option02,
            out string option03)
        {
            //
            name = cbDeviceType.SelectedItem.ToString();
            // The interval needs a selection. Device address and timeout become 0 when their text
            // is not a number.
            interval = (int)cbModbusInterval.SelectedValue;
            int.TryParse(tbModbusAddr.Text, out addr);
            int.TryParse(tbModbusTimeout.Text, out timeout);
            // An option is reported only when its box is both visible and checked, and its string
            // is the box's label. SetModbusOptions hides unused boxes without clearing their check
            // state, so the visibility test keeps a tick left over from an earlier type out of the
            // address.
            if ((cbOption01.Visibility == Visibility.Visible) && (bool)cbOption01.IsChecked)
            {
                option01 = cbOption01.Content as string;
            }
            else
            {
                option01 = "";
            }

            //
            if ((cbOption02.Visibility == Visibility.Visible) && (bool)cbOption02.IsChecked)
            {
                option02 = cbOption02.Content as string;
            }
            else
            {
                option02 = "";
            }

            //
            if ((cbOption03.Visibility == Visibility.Visible) && (bool)cbOption03.IsChecked)
            {
                option03 = cbOption03.Content as string;
            }
            else
            {
                option03 = "";
            }
        }

        /// <summary>
        /// コネクションとアドレス、タイプをコンフィグに設定する。
        /// </summary>
        /// <param name="devType"></param>
        /// <param name="address"></param>
        private void SetCommAddressToFrame(int devType, string address)
        {
            // Runs after a device type change, to load a freshly built default address into the
            // fields. The communication type is read from the combo box rather than from the
            // address.
            if (cbCommunicationType.SelectedItem == null)
            {
                return;
            }
            // Branches as ConvertDataToFrame does, but fills only connection fields: name, login,
            // dates and comment are kept, and USB is not handled here.
            string commType = cbCommunicationType.SelectedValue.ToString();
            if (commType == "Ethernet")
            {
                if (DeviceHelper.IsDAQWORXDevice(devType))
                {
                    string host = "";
                    int portNo = 0;
                    int systemNo = 0;
                    DeviceHelper.ParseDAQWORXAddress(address, out commType, out host, out portNo, out systemNo);

                    string devTypeName = DeviceHelper.GetDeviceTypeName(devType);
                    SetDeviceTypeComboBoxBy(devTypeName);
                    tbAddress.Text = host;
                    tbDAQWORXPortNo.Text = portNo.ToString();
                    // Here the system number is chosen through SelectedValue rather than through
                    // the box text.
                    cbDAQWORXSystemNo.SelectedValue = systemNo;
                }
                else if (DeviceHelper.IsModbusDevice(devType))
                {
                    string host, name, option01, option02, option03;
                    int portNo, addr, timeout, interval;
                    // The type box is selected by the name stored in the address, and the option
                    // checkboxes are rebuilt for it.
                    DeviceHelper.ParseModbusAddress(address, out commType, out host, out portNo, out name, out addr, out interval, out timeout, out option01, out option02, out option03);

                    this.SetDeviceTypeComboBoxBy(name);
                    tbAddress.Text = host;
                    tbModbusAddr.Text = addr.ToString();
                    cbModbusInterval.SelectedValue = interval;
                    tbModbusTimeout.Text = timeout.ToString();

                    //
                    SetModbusOptions(name, option01, option02, option03);
                }
                else if (DeviceHelper.IsCustomDevice(devType))
                {
                    string host, name;
                    int portNo;
                    DeviceHelper.ParseCustomAddress(address, out commType, out host, out portNo, out name);
                    this.SetDeviceTypeComboBoxBy(name);
                    tbAddress.Text = host;
                    tbPortNo.Text = portNo.ToString();
                }
                else
                {
                    string host = "";
                    int portNo = 0;
                    DeviceHelper.ParseAddress(address, out commType, out host, out portNo);

                    string devTypeName = DeviceHelper.GetDeviceTypeName(devType);
                    SetDeviceTypeComboBoxBy(devTypeName);
                    tbAddress.Text = host;
                    tbPortNo.Text = portNo.ToString();
                }
            }
            else if (commType == "Serial")
            {
                // Defaults for the serial fields. serialAddress stays -1, and the address box
                // keeps its choice, unless the plain parser supplies one.
                string devTypeName = DeviceHelper.GetDeviceTypeName(devType);
                int serialAddress = -1;
                string host = "";
                int portNo = 0;
                int baudRate = 0;
                string parity = "";
                int stop = 0;
                if (DeviceHelper.IsModbusDevice(devType))
                {
                    string option01, option02, option03;
                    int addr, interval, timeout;
                    DeviceHelper.ParseModbusAddress(address, out commType, out host, out portNo, out baudRate, out parity, out stop, out devTypeName, out addr, out interval, out timeout, out option01, out option02, out option03);

                    this.SetDeviceTypeComboBoxBy(devTypeName);
                    tbModbusAddr.Text = addr.ToString();
                    cbModbusInterval.SelectedValue = interval;
                    tbModbusTimeout.Text = timeout.ToString();

                    SetModbusOptions(devTypeName, option01, option02, option03);
                }
                else if (DeviceHelper.IsCustomDevice(devType))
                {
                    DeviceHelper.ParseCustomAddress(address, out commType, out host, out portNo, out baudRate, out parity, out stop, out devTypeName);
                    this.SetDeviceTypeComboBoxBy(devTypeName);
                }
                else
                {

                    DeviceHelper.ParseAddress(address, out commType, out host, out portNo, out baudRate, out parity, out stop, out serialAddress);
                    SetDeviceTypeComboBoxBy(devTypeName);
                }


                // 共通設定
                cbSerialCommunicationType.SelectedValue = host;
                cbSerialCode.SelectedValue = portNo;
                cbSerialBaudRate.SelectedValue = baudRate;
                cbSerialParity.SelectedValue = parity;
                cbSerialStopPosition.SelectedValue = stop;
                if (serialAddress != -1)
                {
                    cbSerialAddress.SelectedValue = (serialAddress);
                }
            }
            else if (commType == "GPIB")
            {
                string devTypeName = DeviceHelper.GetDeviceTypeName(devType);
                if (DeviceHelper.IsCustomDevice(devType))
                {
                    string host;
                    int portNo;
                    // The custom parser replaces devTypeName with the name in the address before
                    // the type box is selected.
                    DeviceHelper.ParseCustomAddress(address, out commType, out host, out portNo, out devTypeName);
                    SetDeviceTypeComboBoxBy(devTypeName);
                    cbGPIBAddress.SelectedValue = (portNo);
                }
                else
                {
                    string host;
                    int portNo;
                    DeviceHelper.ParseAddress(address, out commType, out host, out portNo);
                    SetDeviceTypeComboBoxBy(devTypeName);
                    cbGPIBAddress.SelectedValue = (portNo);
                }
            }
        }

        /// <summary>
        /// 拡張Modbusオプション設定
        /// </summary>
        /// <param name="name"></param>
        /// <param name="option01"></param>
        /// <param name="option02"></param>
        /// <param name="option03"></param>
        private void SetModbusOptions(string name, string option01, string option02, string option03)
        {
            // GetModbusOptions gives the option names for the device name. Up to three are shown,
            // one per checkbox, and a null or short list hides the remaining boxes.
            var opts = DeviceHelper.GetModbusOptions(name);
            if ((opts != null) && (opts.Length > 0))
            {
                cbOption01.Content = opts[0];
                cbOption01.Visibility = Visibility.Visible;
                // A box is checked when its name equals any of the three stored strings, so their
                // order does not matter. With options ["A","B"] and stored option01 "B", the first
                // box is unchecked, the second is checked and the third is hidden.
                cbOption01.IsChecked = (opts[0] == option01) || (opts[0] == option02) || (opts[0] == option03);
            }
            else
            {
                cbOption01.Content = "";
                // Hidden rather than Collapsed keeps the box's space in the layout; IsChecked is
                // left as it was.
                cbOption01.Visibility = Visibility.Hidden;
            }

            //
            if ((opts != null) && (opts.Length > 1))
            {
                cbOption02.Content = opts[1];
                cbOption02.Visibility = Visibility.Visible;
                cbOption02.IsChecked = (opts[1] == option01) || (opts[1] == option02) || (opts[1] == option03);
            }
            else
            {
                cbOption02.Content = "";
                cbOption02.Visibility = Visibility.Hidden;
            }

            //
            if ((opts != null) && (opts.Length > 2))
            {
                cbOption03.Content = opts[2];
                cbOption03.Visibility = Visibility.Visible;
                cbOption03.IsChecked = (opts[2] == option01) || (opts[2] == option02) || (opts[2] == option03);
            }
            else
            {
                cbOption03.Content = "";
                cbOption03.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// デバイスセーブデータを読み込む
        /// </summary>
        /// <param name="id"></param>
        /// <param name="setting"></param>
        private void LoadDeviceSetting(long id, out DeviceSetting setting)
        {
            // The ID is looked up first in DeviceList and then in OsciloscopeDeviceList; setting
            // is null when neither list has it.
            setting = this.dataModel.ServerDataModel.DeviceList
                .Where(device => device.ID == id)
                .FirstOrDefault();
            if (setting == null)
            {
                setting = this.dataModel.ServerDataModel.OsciloscopeDeviceList
                    .Where(device => device.ID == id)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// デバイスセーブファイルを生成
        /// </summary>
        /// <param name="node"></param>
        private DeviceSetting CreateDeviceSetting(Node node)
        {
            // A new device defaults to the DeviceHelper.DeviceType.VZ_20X type. Its
            // Modbus-over-Ethernet address is built from a fixed host, port and type name, with
            // device address 1, interval 1000, timeout 10000 and no options.
            int devType = Convert.ToInt32(DeviceHelper.DeviceType.VZ_20X);
            string address = DeviceHelper.MakeModbusAddress("Ethernet", "192.168.1.1", 34596,
                "YOKOGAWA-VZ20X", 1, 1000, 10000, "", "", "");

            // Parent ID and parent type come from the node; OwnerID is 1, and Channels starts
            // empty.
            DeviceSetting setting = new DeviceSetting()
            {
                Type = (long)NodeType.Device,
                ParentID = node.ParentID,
                ParentType = node.ParentType,
                DisplayName = "",
                Name = "Device",
                CreateTime = System.DateTime.Now,
                UpdateTime = System.DateTime.Now,
                OwnerID = 1,
                Guid = Guid.NewGuid(),
                DeviceType = devType.ToString(),
                Address = address,
                UserName = "admin",
                UserID = "",
                Password = "",
                SerialNo = "",
                CheckTime = System.DateTime.Now,
                ValidTime = System.DateTime.Now.AddYears(1),
                Comment = "",
                Status = 0,
                Channels = new System.Collections.ObjectModel.ObservableCollection<DeviceChannelSetting>()
            };
            // Validity runs for one year less one day from now, the same rule OnSelectDateChanged
            // applies. The user name and password set in the initializer are then replaced by
            // fixed defaults.
            setting.ValidTime = setting.ValidTime.AddDays(-1);
            setting.UserName = "USER1";
            setting.Password = "USER1";

            return setting;
        }

        /// <summary>
        /// コンボボックスにデバイスタイプを設定
        /// </summary>
        /// <param name="devTypeName"></param>
        private void SetDeviceTypeComboBoxBy(string devTypeName)
        {
            // The items are searched in order by their text. When nothing matches, index stays 0,
            // so an unknown name selects the first type instead of leaving the box empty.
            int index = 0;
            for (int i = 0; i < cbDeviceType.Items.Count; ++i)
            {
                if (cbDeviceType.Items[i].ToString() == devTypeName)
                {
                    index = i;
                    break;
                }
            }
            cbDeviceType.SelectedIndex = index;
        }

        /// <summary>
        /// 通信タイプ変更ハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCommunicationTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is done until a device type is selected.
            if (this.cbDeviceType.SelectedItem == null)
            {
                return;
            }

            // IsDAQWORXDevice types can only use Ethernet, so any other choice is switched back.
            // Once the value is Ethernet, a nested change makes no further switch.
            if (DeviceHelper.IsDAQWORXDevice(DeviceHelper.GetDeviceType( this.cbDeviceType.SelectedItem.ToString())))
            {
                cbCommunicationType.SelectedValue = "Ethernet";
            }
            // The visible groups and row heights then follow the new communication type.
            SetUIByDeviceAndCommunication();
        }

        /// <summary>
        /// デバイスタイプ変更ハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            // The newly added item is the chosen type name. Its type number is 0 while nothing has
            // really been chosen, and then the communication type and fields are left alone.
            var selectedName = e.AddedItems[0].ToString();
            var devType = DeviceHelper.GetDeviceType(e.AddedItems[0].ToString());

            // 最初未選択時がある。
            if (devType != 0)
            {
                // IsDAQWORXDevice types are forced to Ethernet, as in OnCommunicationTypeChanged.
                if (DeviceHelper.IsDAQWORXDevice(devType))
                {
                    cbCommunicationType.SelectedValue = "Ethernet";
                }
                else if (DeviceHelper.IsCustomDevice(devType))
                {
                    // A custom type's ModbusDevices entry is found by name. A negative portNo in
                    // that entry switches the communication type to Serial.
                    var md = DeviceHelper.ModbusDevices.Where(d => d.description.devName == selectedName).FirstOrDefault();
                    if ((md.description.devName != null) && (md.portNo < 0))
                    {
                        cbCommunicationType.SelectedValue = "Serial";
                    }
                    // When the entry's options01 equals the value compared here, the label of the
                    // port field reads as a sample rate. Every other custom device, including one
                    // without an entry, gets the port-number label.
                    if ((md.description.devName != null) && (md.description.options01 == "PromiseAutoCAN"))
                    {
                        this.lbPortNo.Content = Resource.IDS_SampleRate;
                    }
                    else
                    {
                        this.lbPortNo.Content = Resource.IDS_PortNo;
                    }
                }
                else if(devType == 537985537)
                {
                    // For the one type number compared here, USB is selected and tbAddress gets a
                    // fixed parameter string, which MakeDefaultAddress below receives as its host
                    // text.
                    cbCommunicationType.SelectedValue = "USB";
                    this.tbAddress.Text =  "100k;A|Y|DC|5V|0;B|Y|DC|5V|0;C|Y|DC|5V|0;D|Y|DC|5V|0";        
                }
                // A default address is built from the current communication type, type number,
                // type name and host text, and SetCommAddressToFrame loads it. Choosing another
                // type therefore resets the connection fields to that type's defaults.
                var address = DeviceHelper.MakeDefaultAddress(this.cbCommunicationType.SelectedValue.ToString(),
                    devType, selectedName, this.tbAddress.Text);
                SetCommAddressToFrame(devType, address);
            }

            //
            SetUIByDeviceAndCommunication();

            //
            UpdateSearchVisible(selectedName);
        }

        /// <summary>
        /// シリアル通信種別変更ハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSerialCommunicationTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            var commtype = cbCommunicationType.SelectedValue.ToString();
            if ((this.cbDeviceType.SelectedItem == null) || (this.cbSerialCommunicationType.SelectedItem == null))
            {
                return;
            }

            // Modbus devices use RS-232C only, so any other interface choice is reset to it.
            if (DeviceHelper.IsModbusDevice(DeviceHelper.GetDeviceType(this.cbDeviceType.SelectedItem.ToString())))
            {
                this.cbSerialCommunicationType.SelectedItem = "RS-232C";
            }

            if (commtype == "Serial")
            {
                // e.AddedItems[0] is the interface just picked. RS-422/RS-485 opens row 5 of
                // gridSerial at 33 pixels for the serial address, and any other choice collapses
                // it to 0. Nothing changes when the communication type is not Serial.
                if (e.AddedItems[0].ToString() == "RS-422/RS-485")
                {
                    cbSerialAddress.Visibility = Visibility.Visible;
                    this.lbSerialAddress.Visibility = Visibility.Visible;
                    this.gridSerial.RowDefinitions[5].Height = new GridLength(33, GridUnitType.Pixel);
                }
                else
                {
                    cbSerialAddress.Visibility = Visibility.Collapsed;
                    this.lbSerialAddress.Visibility = Visibility.Collapsed;
                    this.gridSerial.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// 通信方式とデバイスタイプで、接続情報入力UIを更新する
        /// </summary>
        private void SetUIByDeviceAndCommunication()
        {
            // Needs both a device type and a communication type; with either missing, the layout
            // is left as it is.
            if (this.cbDeviceType.SelectedItem == null)
            {
                return;
            }

            var devType = DeviceHelper.GetDeviceType(this.cbDeviceType.SelectedValue.ToString()); ;
            if (cbCommunicationType.SelectedItem == null)
            {
                return;
            }
            string commType = this.cbCommunicationType.SelectedValue.ToString();
            // Serial shows gridSerial, hides the address text box and sets row 3 of grid1 to 0.
            // Row 3 is 33 pixels exactly when tbAddress is shown.
            if (commType == "Serial")
            {
                this.gridSerial.Visibility = Visibility.Visible;
                this.lbAddress.Visibility = Visibility.Collapsed;
                this.lbUsbParam.Visibility = Visibility.Collapsed;
                this.tbAddress.Visibility = Visibility.Collapsed;
                this.grid1.RowDefinitions[3].Height = new GridLength(0, GridUnitType.Pixel);

                this.gridDAQWORX.Visibility = Visibility.Collapsed;
                this.gridLogin.Visibility = Visibility.Collapsed;
                this.gridGPIB.Visibility = Visibility.Collapsed;
                // Row 4 of grid1 stacks the login, serial, DAQWORX and GPIB groups. Its height is
                // set for each case to fit whichever group is shown: 198 for serial, 99 for
                // DAQWORX, 132 for login, 33 for GPIB, and 0 for Modbus over Ethernet, whose
                // fields are in row 5.
                this.grid1.RowDefinitions[4].Height = new GridLength(198, GridUnitType.Pixel);

                // Modbus over serial fixes the interface to RS-232C and disables its box. It also
                // hides the serial address row and shows gridModbus, with row 4 at 165 pixels
                // instead of the 198 set just above.
                if (DeviceHelper.IsModbusDevice(devType))
                {
                    this.cbSerialCommunicationType.IsEnabled = false;
                    this.cbSerialCommunicationType.SelectedItem = "RS-232C";
                    this.cbSerialAddress.Visibility = Visibility.Collapsed;
                    this.lbSerialAddress.Visibility = Visibility.Collapsed;
                    this.gridSerial.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);

                    this.gridModbus.Visibility = Visibility.Visible;
                    this.grid1.RowDefinitions[4].Height = new GridLength(165, GridUnitType.Pixel);
                }
                else
                {
                    // Other serial devices may pick either interface. Row 5 of gridSerial is 0 for
                    // RS-232C and 33 for RS-422/RS-485, where the serial address is shown.
                    this.cbSerialCommunicationType.IsEnabled = true;
                    // No interface is selected yet when the address was not a serial one; RS-232C
                    // is taken then, as in a new serial address.
                    if (this.cbSerialCommunicationType.SelectedItem == null)
                    {
                        this.cbSerialCommunicationType.SelectedItem = "RS-232C";
                    }
                    if (this.cbSerialCommunicationType.SelectedItem.ToString() == "RS-232C")
                    {
                        this.cbSerialAddress.Visibility = Visibility.Collapsed;
                        this.lbSerialAddress.Visibility = Visibility.Collapsed;
                        this.gridSerial.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);
                    }
                    else
                    {
                        this.cbSerialAddress.Visibility = Visibility.Visible;
                        this.lbSerialAddress.Visibility = Visibility.Visible;
                        this.gridSerial.RowDefinitions[5].Height = new GridLength(33, GridUnitType.Pixel);
                    }

                    this.gridModbus.Visibility = Visibility.Collapsed;
                    this.grid1.RowDefinitions[4].Height = new GridLength(198, GridUnitType.Pixel);
                }
            }
            else if (commType == "Ethernet")
            {
                // Ethernet shows the address text box with its label and sets row 3 to 33 pixels.
                // Row 4 starts at 198 and is then set by device family.
                this.grid1.RowDefinitions[4].Height = new GridLength(198, GridUnitType.Pixel);
                this.gridSerial.Visibility = Visibility.Collapsed;
                this.gridGPIB.Visibility = Visibility.Collapsed;
                this.lbAddress.Visibility = Visibility.Visible;
                this.lbUsbParam.Visibility = Visibility.Hidden;
                this.tbAddress.Visibility = Visibility.Visible;
                this.grid1.RowDefinitions[3].Height = new GridLength(33, GridUnitType.Pixel);

                if (DeviceHelper.IsDAQWORXDevice(devType))
                {
                    this.gridLogin.Visibility = Visibility.Collapsed;
                    this.gridModbus.Visibility = Visibility.Collapsed;
                    this.gridDAQWORX.Visibility = Visibility.Visible;
                    this.gridLogin.Visibility = Visibility.Collapsed;
                    this.grid1.RowDefinitions[4].Height = new GridLength(99, GridUnitType.Pixel);
                }
                else if (DeviceHelper.IsModbusDevice(devType))
                {
                    this.gridModbus.Visibility = Visibility.Visible;
                    this.gridDAQWORX.Visibility = Visibility.Collapsed;
                    this.gridLogin.Visibility = Visibility.Collapsed;
                    this.grid1.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
                }
                else
                {
                    this.gridModbus.Visibility = Visibility.Collapsed;
                    this.gridDAQWORX.Visibility = Visibility.Collapsed;
                    this.gridLogin.Visibility = Visibility.Visible;
                    this.grid1.RowDefinitions[4].Height = new GridLength(132, GridUnitType.Pixel);
                }
            }
            else if (commType == "GPIB")
            {
                // GPIB shows only gridGPIB, with row 3 collapsed and row 4 at 33 pixels.
                this.gridSerial.Visibility = Visibility.Collapsed;
                this.gridGPIB.Visibility = Visibility.Visible;
                this.lbAddress.Visibility = Visibility.Collapsed;
                this.lbUsbParam.Visibility = Visibility.Collapsed;
                this.tbAddress.Visibility = Visibility.Collapsed;
                this.grid1.RowDefinitions[3].Height = new GridLength(0, GridUnitType.Pixel);
                this.grid1.RowDefinitions[4].Height = new GridLength(33, GridUnitType.Pixel);

                this.gridLogin.Visibility = Visibility.Collapsed;
                this.gridModbus.Visibility = Visibility.Collapsed;
                this.gridDAQWORX.Visibility = Visibility.Collapsed;
                this.gridLogin.Visibility = Visibility.Collapsed;
            }
            else if (commType == "USB")
            {
                this.grid1.RowDefinitions[4].Height = new GridLength(198, GridUnitType.Pixel);
                this.gridSerial.Visibility = Visibility.Collapsed;
                this.gridGPIB.Visibility = Visibility.Collapsed;
                // For USB the same text box holds the parameter string. lbAddress is hidden but
                // keeps its space, lbUsbParam is shown instead, and the login group is shown with
                // row 4 at 132 pixels.
                this.lbAddress.Visibility = Visibility.Hidden;
                this.lbUsbParam.Visibility = Visibility.Visible;
                this.tbAddress.Visibility = Visibility.Visible;
                this.grid1.RowDefinitions[3].Height = new GridLength(33, GridUnitType.Pixel);

                this.gridModbus.Visibility = Visibility.Collapsed;
                this.gridDAQWORX.Visibility = Visibility.Collapsed;
                this.gridLogin.Visibility = Visibility.Visible;
                this.grid1.RowDefinitions[4].Height = new GridLength(132, GridUnitType.Pixel);
            }

            // 詳細もしくは、更新保存の場合を次で触る。
            this.btnSetup.Visibility = Visibility.Collapsed;
            // Same rule as at the end of ConvertDataToFrame: the setup button shows only for
            // IsConfigable types over Ethernet.
            if (DeviceHelper.IsConfigable(devType, this.cbDeviceType.SelectedItem.ToString()))
            {
                if (commType == "Ethernet")
                {
                    this.btnSetup.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// 閉じる処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            // A plain close carries no node.
            if (this.panelEvent != null)
            {
                this.panelEvent(this, WorkPanelEventType.Close, null);
            }
        }

        /// <summary>
        /// 登録
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            //
            string oldName = deviceSetting.Name;
            // Name, address and both dates are kept so that they can be put back if the server
            // rejects the save. ConvertFrameToData changes the same DeviceSetting object in place.
            string oldAddress = deviceSetting.Address;
            DateTime oldCheck = deviceSetting.CheckTime;
            DateTime oldValid = deviceSetting.ValidTime;

            this.ConvertFrameToData();

            // The server call runs on a BackgroundWorker so the window stays responsive. The busy
            // indicator appears only when the main window implements IBusyIndicator.
            var bg = new BackgroundWorker();
            var indicator = System.Windows.Application.Current.MainWindow as IBusyIndicator;
            indicator?.ShowBusyIndicator();
            bg.DoWork += (s, args) =>
            {
                args.Result = TestServiceExecutor.Execute((client) =>
                {
                    if (dataModel.PanelMode == WorkPanelMode.Create)
                    {
                        // Adding a device gets a six-minute operation timeout, and the previous
                        // timeout is put back after the call. The ID the server returns becomes
                        // the node's ID, which the CreateSave event then carries.
                        TimeSpan oldTime = client.InnerChannel.OperationTimeout;
                        client.InnerChannel.OperationTimeout = new TimeSpan(0, 6, 0);
                        client.AddDevice(deviceSetting, out long id);
                        this.dataModel.Node.ID = id;
                        client.InnerChannel.OperationTimeout = oldTime;
                    }
                    // 編集保存ボタン
                    else if (dataModel.PanelMode == WorkPanelMode.Edit)
                    {
                        // Edit mode sends UpdateDeviceInfo without changing the timeout; View mode
                        // sends nothing.
                        client.UpdateDeviceInfo(deviceSetting);
                    }
                });
            };

            bg.RunWorkerCompleted += (s, args) =>
            {
                indicator?.HideBusyIndicator();
                // args.Result holds the ErrorCode returned by TestServiceExecutor.Execute.
                var err = (ErrorCode)args.Result;
                if (err == ErrorCode.None)
                {
                    // 作成＋編集保存ボタン
                    if (this.panelEvent != null)
                    {
                        // On success the owner gets CreateSave or EditSave, depending on the mode,
                        // together with the node.
                        this.panelEvent(
                            this,
                            dataModel.PanelMode == WorkPanelMode.Create ? WorkPanelEventType.CreateSave : WorkPanelEventType.EditSave,
                            this.dataModel.Node
                        );
                    }
                }
                else
                {
                    //
                    deviceSetting.Name = oldName;
                    // On failure only the four saved fields are restored. Other fields that
                    // ConvertFrameToData wrote, such as user name, comment and CreateTime, keep
                    // the form's values.
                    deviceSetting.Address = oldAddress;
                    deviceSetting.CheckTime = oldCheck;
                    deviceSetting.ValidTime = oldValid;

                    //
                    MessageDialog.ShowError(Application.Current.MainWindow, err);
                }
            };

            bg.RunWorkerAsync();
        }

        /// <summary>
        /// 更新登録
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUpdateSave(object sender, RoutedEventArgs e)
        {
            // あり
            if (hasSameDevice)
            {
                // A name already used by another device stops the update before anything is
                // written.
                MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.DeviceNameAlreadyExists);
                return;
            }

            //
            string oldName = deviceSetting.Name;
            // Kept for rollback, as in OnSave.
            string oldAddress = deviceSetting.Address;
            DateTime oldCheck = deviceSetting.CheckTime;
            DateTime oldValid = deviceSetting.ValidTime;

            //
            this.ConvertFrameToData();

            //
            var bgWorker = new BackgroundWorker();

            var indicator = System.Windows.Application.Current.MainWindow as IBusyIndicator;
            indicator?.ShowBusyIndicator();
            bgWorker.DoWork += (s, args) =>
            {
                args.Result = TestServiceExecutor.Execute((client) =>
                {
                    // 編集保存ボタン
                    if (dataModel.PanelMode == WorkPanelMode.Edit)
                    {
                        // Unlike the edit branch of OnSave, this calls UpdateDevice, with the
                        // six-minute timeout set around the call.
                        TimeSpan old = client.InnerChannel.OperationTimeout;
                        client.InnerChannel.OperationTimeout = new TimeSpan(0, 6, 0);
                        client.UpdateDevice(deviceSetting);
                        client.InnerChannel.OperationTimeout = old;
                    }
                });
            };

            bgWorker.RunWorkerCompleted += (s, args) =>
            {
                indicator?.HideBusyIndicator();
                var err = (ErrorCode)args.Result;
                if (err == ErrorCode.None)
                {
                    if (this.panelEvent != null)
                    {
                        // Success is always reported as EditSave.
                        this.panelEvent(this, WorkPanelEventType.EditSave, this.dataModel.Node);
                    }

                }
                else
                {
                    // Failure restores name, address and dates, then shows the error.
                    deviceSetting.Name = oldName;
                    deviceSetting.Address = oldAddress;
                    deviceSetting.CheckTime = oldCheck;
                    deviceSetting.ValidTime = oldValid;
                    MessageDialog.ShowError(Application.Current.MainWindow, err);
                }
            };
            bgWorker.RunWorkerAsync();
        }


        /// <summary>
        /// デバイス名変更時の動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbDeviceName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 存在チェック
            var device1 = this.dataModel.ServerDataModel.DeviceList
                .Where(d => (d.Name == tbDeviceName.Text) && (d.ID != deviceSetting.ID))
                .FirstOrDefault();
            // A name clashes when any device with a different ID in either list has exactly the
            // same name. The setting's own entry is excluded, so an unchanged name does not clash
            // with itself.
            var device2 = this.dataModel.ServerDataModel.OsciloscopeDeviceList
                .Where(d => (d.Name == tbDeviceName.Text) && (d.ID != deviceSetting.ID))
                .FirstOrDefault();
            if ((device1 is null) && (device2 is null))
            {
                // The result shows as the check_ok_16 or check_wrong_16 image from the first
                // merged resource dictionary. It is also kept in hasSameDevice for OnUpdateSave.
                imageName.Source = ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["check_ok_16"]).ImageSource;
                hasSameDevice = false;
            }
            else
            {
                imageName.Source = ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["check_wrong_16"]).ImageSource;
                hasSameDevice = true;
            }
            // Both save buttons are enabled only for a non-empty name that no other device uses.
            btnOK.IsEnabled = (tbDeviceName.Text.Length > 0) && (!hasSameDevice);
            btnUpdateOK.IsEnabled = (tbDeviceName.Text.Length > 0) && (!hasSameDevice);
        }

        /// <summary>
        /// チェック時間もしくは、有効期限を更新した時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is corrected until both dates are set.
            if (!dpCheckTime.SelectedDate.HasValue || !dpValidTime.SelectedDate.HasValue)
            {
                return;
            }
            DateTime check = dpCheckTime.SelectedDate.Value;
            DateTime valid = dpValidTime.SelectedDate.Value;
            // When the check date is not before the validity date, validity becomes one year after
            // the check date less one day. A check on the 10th of a month gives validity up to the
            // 9th of that month a year later.
            if (check >= valid)
            {
                valid = check.AddYears(1);
                valid = valid.AddDays(-1);
                dpValidTime.SelectedDate = valid;
            }
        }

        /// <summary>
        /// 詳細
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSetup(object sender, RoutedEventArgs e)
        {
            // Custom devices take their setup action from options02 of their ModbusDevices entry;
            // other devices open the host's web page.
            if (DeviceHelper.IsCustomDevice(DeviceHelper.GetDeviceType(this.cbDeviceType.SelectedItem.ToString())))
            {
                var md = DeviceHelper.ModbusDevices.Where(d => d.description.devName == this.cbDeviceType.SelectedItem.ToString()).FirstOrDefault();
                if ((md.description.devName != null) && (md.description.devName.Length > 0))
                {
                    string option02 = md.description.options02;
                    if (option02.ToLower().StartsWith("http://"))
                    {
                        string url = string.Format(option02, tbAddress.Text);
                        LaunchWeb(url);
                    }
                    else
                    {
                        string dir = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                        // Otherwise options02 is a command format: {0} is the folder of the
                        // running program, {1} the host, {2} the user name, {3} the user ID and
                        // {4} the password.
                        string prog = string.Format(option02, dir, tbAddress.Text, tbUserName.Text, tbUserID.Text, pbPassword.Password);
                        LaunchExe(prog);
                        var devTypeName = this.cbDeviceType.SelectedItem?.ToString();
                        // After the program starts, the thread waits 1.5 seconds. Then, for the
                        // one type name compared here, UIAutomationVZ20X.VZConfigAutoConnect is
                        // given the host, user name and password.
                        System.Threading.Thread.Sleep(1500);
                        if (devTypeName == "YOKOGAWA-VZ20X")
                        {
                            UIAutomationVZ20X.VZConfigAutoConnect(tbAddress.Text, tbUserName.Text, pbPassword.Password);
                        }
                    }
                }
            }
            else
            {
                // Non-custom devices open the root page of the host over HTTP.
                string url = string.Format("http://{0}/", tbAddress.Text);
                LaunchWeb(url);
            }
        }

        /// <summary>
        /// Starts the browser executable named in the call, with the URL as argument. A failure to
        /// start shows FailedToLaunch with that executable's name.
        /// </summary>
        private void LaunchWeb(string url)
        {
            try
            {
                Process.Start("iexplore.exe", url);
            }
            catch (Exception excp)
            {
                MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.FailedToLaunch, "iexplore.exe");
            }

        }

        /// <summary>
        /// Starts the given command and waits up to 5 seconds (5 * 1000 ms) for it to reach an idle
        /// input state. Any exception shows FailedToLaunch with the command text.
        /// </summary>
        private void LaunchExe(string path)
        {
            try
            {
                var p = Process.Start(path);
                p.WaitForInputIdle(5*1000);
            }
            catch (Exception excp)
            {
                MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.FailedToLaunch, path);
            }

        }

        /// <summary>
        /// 接続機器を検索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSearchDevice(object sender, RoutedEventArgs e)
        {
            // Searching needs a selected type name, and the results go to ShowSearchedDevices.
            var devTypeName = this.cbDeviceType.SelectedItem?.ToString();
            if (!string.IsNullOrEmpty(devTypeName))
            {
                SearchDevice(devTypeName, (devices) =>
                {
                    this.ShowSearchedDevices(devices);
                });
            }
        }

        /// <summary>
        /// 検索
        /// </summary>
        /// <param name="devTypeName"></param>
        void SearchDevice(string devTypeName, Action<List<DeviceBasicInfo>> postAction)
        {
            // A search takes two server calls: SearchDevices starts the search, and after a fixed
            // wait GetSearchedDevices collects what was found. Progress is reported so the
            // indicator can show how far it has got.
            var worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            var busyIndicator = System.Windows.Application.Current.MainWindow as IBusyIndicator;
            worker.DoWork += (s, args) =>
            {
                List<DeviceBasicInfo> devices = null;
                var err = TestServiceExecutor.Execute((client) =>
                {
                    client.SearchDevices(devTypeName);
                });
                if (err == ErrorCode.None)
                {
                    // The wait is timed, not polled. 10 is reported first, then 10 to 90 in steps
                    // of 2, each after 125 ms; that is 41 steps, about 5.1 seconds. 100 is
                    // reported once the results are in.
                    worker.ReportProgress(10);
                    for (int i = 10; i <= 90; i = i + 2)
                    {
                        System.Threading.Thread.Sleep(125);
                        worker.ReportProgress(i);
                    }
                    err = TestServiceExecutor.Execute((client) =>
                    {
                        client.GetSearchedDevices(devTypeName, out devices);
                    });
                    worker.ReportProgress(100);
                }
                // If starting the search fails, devices stays null and only the error is passed
                // on.
                args.Result = Tuple.Create(err, devices);
            };
            worker.RunWorkerCompleted += (s, args) =>
            {
                // Completion and progress callbacks run on the UI thread. Success hands the list
                // to postAction, and a failure shows the error.
                busyIndicator.HideProgressIndicator();
                var result = args.Result as Tuple<ErrorCode, List<DeviceBasicInfo>>;
                if (result.Item1 == ErrorCode.None)
                {
                    postAction?.Invoke(result.Item2);
                }
                else
                {
                    MessageDialog.ShowError(Application.Current.MainWindow, result.Item1);
                }
            };
            worker.ProgressChanged += (s, args) =>
            {
                busyIndicator.UpdateProgressIndicator(args.ProgressPercentage, "");
            };
            worker.RunWorkerAsync();
            // The indicator is shown after RunWorkerAsync, but still before any progress callback,
            // because those are posted back to this thread.
            busyIndicator.ShowProgressIndicator(Resource.IDS_Search);
        }

        /// <summary>
        /// 検索されたデバイスを表示
        /// </summary>
        /// <param name="devices"></param>
        private void ShowSearchedDevices(List<DeviceBasicInfo> devices)
        {
            // Each found device becomes a row with name, host, port, user name, user ID, password
            // and extra info.
            var viewItems = new List<DeviceSearchViewItem>();
            devices.ForEach(d =>
            {
                viewItems.Add(new DeviceSearchViewItem(d.Name, d.connection.host, d.connection.port, d.connection.userName, d.connection.userId, d.connection.password, d.connection.extraInfo));
            });

            //
            var content = new DeviceSearchResultPanel()
            {
                Width = 610,
                Height = 250,
            };
            content.Setup(viewItems);

            //
            CustomDialog searchResultDialog = new CustomDialog(Application.Current.MainWindow, Resource.IDS_Search, true, content)
            {
                Width = 630,
                Height = 320
            };
            // OK stays disabled until the result panel reports a non-null selection.
            searchResultDialog.SetEnable(false);

            //
            content.OnSelectChanged = (s, args) =>
            {
                searchResultDialog.SetEnable((s != null));
            };

            //　リストで関連づけ
            bool? result = searchResultDialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                var item = content.GetSelectedItem();
                // The type is selected first, so the found host, port and credentials written
                // after it replace any values a type-change handler fills in. If no type name
                // matches, the first type is selected.
                SetDeviceTypeComboBoxBy(item.DevType);
                this.tbAddress.Text = item.HostName;
                this.tbPortNo.Text = item.PortNo.ToString();
                this.tbUserName.Text = item.UserName;
                this.tbUserID.Text = item.UserID;
                this.pbPassword.Password = item.Password;
            }
        }

        /// <summary>
        /// 可視判定
        /// </summary>
        /// <param name="devTypeName"></param>
        private void UpdateSearchVisible(string devTypeName)
        {
            bool visible = false;
            bool canSearch = false;
            // Asks the server synchronously whether the type supports searching.
            var err = TestServiceExecutor.Execute((client) =>
            {
                client.CanSearchDevice(devTypeName, out canSearch);
            });
            // The button shows only when the call succeeds and the answer is yes. Hidden keeps its
            // space, and a failed call also shows the error.
            visible = (err == ErrorCode.None) ? canSearch : false;
            btnSearch.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            if (err != ErrorCode.None)
            {
                MessageDialog.ShowError(Application.Current.MainWindow, err);
            }
        }

    }
}
