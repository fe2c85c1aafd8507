namespace MelviRix.Message {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // この強く型付けされたリソース クラスは、StronglyTypedResourceBuilder
    // クラスによって ResGen または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションを指定して
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MelviRix.Message.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします
        ///   すべてのリソース参照に対してこの強く型付けされたリソース クラスを使用します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string IDS_AdobeStartFailed {
            get {
                return ResourceManager.GetString("IDS_AdobeStartFailed", resourceCulture);
            }
        }

        internal static string IDS_AlreadyOpen {
            get {
                return ResourceManager.GetString("IDS_AlreadyOpen", resourceCulture);
            }
        }

        internal static string IDS_AuthExist {
            get {
                return ResourceManager.GetString("IDS_AuthExist", resourceCulture);
            }
        }

        internal static string IDS_BackupDirInvalid {
            get {
                return ResourceManager.GetString("IDS_BackupDirInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_BackupImmediately に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_BackupImmediately {
            get {
                return ResourceManager.GetString("IDS_BackupImmediately", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_BackupIsRunning に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_BackupIsRunning {
            get {
                return ResourceManager.GetString("IDS_BackupIsRunning", resourceCulture);
            }
        }
        
        internal static string IDS_BenchNameEmpty {
            get {
                return ResourceManager.GetString("IDS_BenchNameEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_Cancel に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_Cancel {
            get {
                return ResourceManager.GetString("IDS_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CancelTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CancelTest {
            get {
                return ResourceManager.GetString("IDS_CancelTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CannotClosePanel に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CannotClosePanel {
            get {
                return ResourceManager.GetString("IDS_CannotClosePanel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CannotConnectDevice に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CannotConnectDevice {
            get {
                return ResourceManager.GetString("IDS_CannotConnectDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CannotConnectServer に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CannotConnectServer {
            get {
                return ResourceManager.GetString("IDS_CannotConnectServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CannotDealAllData に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CannotDealAllData {
            get {
                return ResourceManager.GetString("IDS_CannotDealAllData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CannotDeleteNotEmptyFolder に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CannotDeleteNotEmptyFolder {
            get {
                return ResourceManager.GetString("IDS_CannotDeleteNotEmptyFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CannotGetDeviceInfo に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CannotGetDeviceInfo {
            get {
                return ResourceManager.GetString("IDS_CannotGetDeviceInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CannotRecvSetting に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CannotRecvSetting {
            get {
                return ResourceManager.GetString("IDS_CannotRecvSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CannotSendSetting に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CannotSendSetting {
            get {
                return ResourceManager.GetString("IDS_CannotSendSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CannotStartRecord に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CannotStartRecord {
            get {
                return ResourceManager.GetString("IDS_CannotStartRecord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ChangeAuthFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ChangeAuthFailed {
            get {
                return ResourceManager.GetString("IDS_ChangeAuthFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ChangeAuthOk に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ChangeAuthOk {
            get {
                return ResourceManager.GetString("IDS_ChangeAuthOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ChannelCountToMax に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ChannelCountToMax {
            get {
                return ResourceManager.GetString("IDS_ChannelCountToMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ChannelIsUsed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ChannelIsUsed {
            get {
                return ResourceManager.GetString("IDS_ChannelIsUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CheckToStartTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CheckToStartTest {
            get {
                return ResourceManager.GetString("IDS_CheckToStartTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ClientNumUptoMax に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ClientNumUptoMax {
            get {
                return ResourceManager.GetString("IDS_ClientNumUptoMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_Close に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_Close {
            get {
                return ResourceManager.GetString("IDS_Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CommErrorToContinue に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CommErrorToContinue {
            get {
                return ResourceManager.GetString("IDS_CommErrorToContinue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CommunicationWithServerError に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CommunicationWithServerError {
            get {
                return ResourceManager.GetString("IDS_CommunicationWithServerError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ConfigNotSame に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ConfigNotSame {
            get {
                return ResourceManager.GetString("IDS_ConfigNotSame", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ConnectAlarmLightFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ConnectAlarmLightFailed {
            get {
                return ResourceManager.GetString("IDS_ConnectAlarmLightFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ConvertToCSVFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ConvertToCSVFailed {
            get {
                return ResourceManager.GetString("IDS_ConvertToCSVFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CreateReportFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CreateReportFailed {
            get {
                return ResourceManager.GetString("IDS_CreateReportFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_CreateWorkFolderFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_CreateWorkFolderFailed {
            get {
                return ResourceManager.GetString("IDS_CreateWorkFolderFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DatabaseError に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DatabaseError {
            get {
                return ResourceManager.GetString("IDS_DatabaseError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DataNotReady に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DataNotReady {
            get {
                return ResourceManager.GetString("IDS_DataNotReady", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DataViewerNotRun に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DataViewerNotRun {
            get {
                return ResourceManager.GetString("IDS_DataViewerNotRun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DataViewerWindowSizeSmall に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DataViewerWindowSizeSmall {
            get {
                return ResourceManager.GetString("IDS_DataViewerWindowSizeSmall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeleteBench に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeleteBench {
            get {
                return ResourceManager.GetString("IDS_DeleteBench", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeleteCalcItem に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeleteCalcItem {
            get {
                return ResourceManager.GetString("IDS_DeleteCalcItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeleteCondition に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeleteCondition {
            get {
                return ResourceManager.GetString("IDS_DeleteCondition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeleteDevice に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeleteDevice {
            get {
                return ResourceManager.GetString("IDS_DeleteDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeleteFolder に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeleteFolder {
            get {
                return ResourceManager.GetString("IDS_DeleteFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeleteNode に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeleteNode {
            get {
                return ResourceManager.GetString("IDS_DeleteNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeleteNodeFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeleteNodeFailed {
            get {
                return ResourceManager.GetString("IDS_DeleteNodeFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeleteProject に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeleteProject {
            get {
                return ResourceManager.GetString("IDS_DeleteProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeleteRole に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeleteRole {
            get {
                return ResourceManager.GetString("IDS_DeleteRole", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeleteTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeleteTest {
            get {
                return ResourceManager.GetString("IDS_DeleteTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeleteUser に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeleteUser {
            get {
                return ResourceManager.GetString("IDS_DeleteUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeviceCommError に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeviceCommError {
            get {
                return ResourceManager.GetString("IDS_DeviceCommError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeviceIsInUse に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeviceIsInUse {
            get {
                return ResourceManager.GetString("IDS_DeviceIsInUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeviceNameAlreadyExists に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeviceNameAlreadyExists {
            get {
                return ResourceManager.GetString("IDS_DeviceNameAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeviceNameEmpty に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeviceNameEmpty {
            get {
                return ResourceManager.GetString("IDS_DeviceNameEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeviceNotLicensed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeviceNotLicensed {
            get {
                return ResourceManager.GetString("IDS_DeviceNotLicensed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DeviceUsedBeDeleted に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DeviceUsedBeDeleted {
            get {
                return ResourceManager.GetString("IDS_DeviceUsedBeDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_DiskSpaceNotEnough に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_DiskSpaceNotEnough {
            get {
                return ResourceManager.GetString("IDS_DiskSpaceNotEnough", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_Error に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_Error {
            get {
                return ResourceManager.GetString("IDS_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_Ethernet に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_Ethernet {
            get {
                return ResourceManager.GetString("IDS_Ethernet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ExceedToStopTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ExceedToStopTest {
            get {
                return ResourceManager.GetString("IDS_ExceedToStopTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ExecStatisticFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ExecStatisticFailed {
            get {
                return ResourceManager.GetString("IDS_ExecStatisticFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_Exit に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_Exit {
            get {
                return ResourceManager.GetString("IDS_Exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ExportBinaryFileFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ExportBinaryFileFailed {
            get {
                return ResourceManager.GetString("IDS_ExportBinaryFileFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ExportCSVFileFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ExportCSVFileFailed {
            get {
                return ResourceManager.GetString("IDS_ExportCSVFileFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ExportDBOK に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ExportDBOK {
            get {
                return ResourceManager.GetString("IDS_ExportDBOK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ExportToBmpFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ExportToBmpFailed {
            get {
                return ResourceManager.GetString("IDS_ExportToBmpFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_FailedToLaunch に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_FailedToLaunch {
            get {
                return ResourceManager.GetString("IDS_FailedToLaunch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_GA10Error に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_GA10Error {
            get {
                return ResourceManager.GetString("IDS_GA10Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_GetDataFileFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_GetDataFileFailed {
            get {
                return ResourceManager.GetString("IDS_GetDataFileFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_GotDeviceInfo に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_GotDeviceInfo {
            get {
                return ResourceManager.GetString("IDS_GotDeviceInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMAlarmAck に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMAlarmAck {
            get {
                return ResourceManager.GetString("IDS_IMAlarmAck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMAutoStop に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMAutoStop {
            get {
                return ResourceManager.GetString("IDS_IMAutoStop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMCancelTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMCancelTest {
            get {
                return ResourceManager.GetString("IDS_IMCancelTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMCloseTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMCloseTest {
            get {
                return ResourceManager.GetString("IDS_IMCloseTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMCreateBench に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMCreateBench {
            get {
                return ResourceManager.GetString("IDS_IMCreateBench", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMCreateDevice に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMCreateDevice {
            get {
                return ResourceManager.GetString("IDS_IMCreateDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMCreateFolder に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMCreateFolder {
            get {
                return ResourceManager.GetString("IDS_IMCreateFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMCreateProject に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMCreateProject {
            get {
                return ResourceManager.GetString("IDS_IMCreateProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMCreateTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMCreateTest {
            get {
                return ResourceManager.GetString("IDS_IMCreateTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMDataFileCreated に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMDataFileCreated {
            get {
                return ResourceManager.GetString("IDS_IMDataFileCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMDeleteBench に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMDeleteBench {
            get {
                return ResourceManager.GetString("IDS_IMDeleteBench", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMDeleteDevice に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMDeleteDevice {
            get {
                return ResourceManager.GetString("IDS_IMDeleteDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMDeleteFolder に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMDeleteFolder {
            get {
                return ResourceManager.GetString("IDS_IMDeleteFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMDeleteProject に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMDeleteProject {
            get {
                return ResourceManager.GetString("IDS_IMDeleteProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMDeleteTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMDeleteTest {
            get {
                return ResourceManager.GetString("IDS_IMDeleteTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMDeviceCommError に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMDeviceCommError {
            get {
                return ResourceManager.GetString("IDS_IMDeviceCommError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMDeviceCommRecovery に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMDeviceCommRecovery {
            get {
                return ResourceManager.GetString("IDS_IMDeviceCommRecovery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMDiskNotEnough に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMDiskNotEnough {
            get {
                return ResourceManager.GetString("IDS_IMDiskNotEnough", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMEndBackup に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMEndBackup {
            get {
                return ResourceManager.GetString("IDS_IMEndBackup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMLogin に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMLogin {
            get {
                return ResourceManager.GetString("IDS_IMLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMLogout に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMLogout {
            get {
                return ResourceManager.GetString("IDS_IMLogout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMOpenTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMOpenTest {
            get {
                return ResourceManager.GetString("IDS_IMOpenTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMPauseTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMPauseTest {
            get {
                return ResourceManager.GetString("IDS_IMPauseTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ImportAuthFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ImportAuthFailed {
            get {
                return ResourceManager.GetString("IDS_ImportAuthFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ImportAuthOk に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ImportAuthOk {
            get {
                return ResourceManager.GetString("IDS_ImportAuthOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ImportDBOK に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ImportDBOK {
            get {
                return ResourceManager.GetString("IDS_ImportDBOK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMResumeTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMResumeTest {
            get {
                return ResourceManager.GetString("IDS_IMResumeTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMStartBackup に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMStartBackup {
            get {
                return ResourceManager.GetString("IDS_IMStartBackup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMStartTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMStartTest {
            get {
                return ResourceManager.GetString("IDS_IMStartTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMStopAllTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMStopAllTest {
            get {
                return ResourceManager.GetString("IDS_IMStopAllTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMStopTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMStopTest {
            get {
                return ResourceManager.GetString("IDS_IMStopTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMTempUpMeetCondition に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMTempUpMeetCondition {
            get {
                return ResourceManager.GetString("IDS_IMTempUpMeetCondition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMTestAlarmOff に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMTestAlarmOff {
            get {
                return ResourceManager.GetString("IDS_IMTestAlarmOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMTestAlarmOn に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMTestAlarmOn {
            get {
                return ResourceManager.GetString("IDS_IMTestAlarmOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMTestOverTolerance に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMTestOverTolerance {
            get {
                return ResourceManager.GetString("IDS_IMTestOverTolerance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMTrailTimeup に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMTrailTimeup {
            get {
                return ResourceManager.GetString("IDS_IMTrailTimeup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMTriggerTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMTriggerTest {
            get {
                return ResourceManager.GetString("IDS_IMTriggerTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMUpdateBench に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMUpdateBench {
            get {
                return ResourceManager.GetString("IDS_IMUpdateBench", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMUpdateDevice に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMUpdateDevice {
            get {
                return ResourceManager.GetString("IDS_IMUpdateDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMUpdateFolder に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMUpdateFolder {
            get {
                return ResourceManager.GetString("IDS_IMUpdateFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMUpdateProject に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMUpdateProject {
            get {
                return ResourceManager.GetString("IDS_IMUpdateProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_IMUpdateTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_IMUpdateTest {
            get {
                return ResourceManager.GetString("IDS_IMUpdateTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_Information に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_Information {
            get {
                return ResourceManager.GetString("IDS_Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_InputLicenseOK に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_InputLicenseOK {
            get {
                return ResourceManager.GetString("IDS_InputLicenseOK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_LicenseWrong に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_LicenseWrong {
            get {
                return ResourceManager.GetString("IDS_LicenseWrong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_LoadData に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_LoadData {
            get {
                return ResourceManager.GetString("IDS_LoadData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_LoginFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_LoginFailed {
            get {
                return ResourceManager.GetString("IDS_LoginFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_LoginToMuch に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_LoginToMuch {
            get {
                return ResourceManager.GetString("IDS_LoginToMuch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_Logout に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_Logout {
            get {
                return ResourceManager.GetString("IDS_Logout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_LvrtTestCanNotCancel に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_LvrtTestCanNotCancel {
            get {
                return ResourceManager.GetString("IDS_LvrtTestCanNotCancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_NeedToStopTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_NeedToStopTest {
            get {
                return ResourceManager.GetString("IDS_NeedToStopTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_NoAmbientChannel に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_NoAmbientChannel {
            get {
                return ResourceManager.GetString("IDS_NoAmbientChannel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_NotAssignedAmbientChannel に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_NotAssignedAmbientChannel {
            get {
                return ResourceManager.GetString("IDS_NotAssignedAmbientChannel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_NotAssignedChannelOrTerminal に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_NotAssignedChannelOrTerminal {
            get {
                return ResourceManager.GetString("IDS_NotAssignedChannelOrTerminal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_NotAssignedChannelOrTerminalInMonitorGroup に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_NotAssignedChannelOrTerminalInMonitorGroup {
            get {
                return ResourceManager.GetString("IDS_NotAssignedChannelOrTerminalInMonitorGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_NotEqualWithConfirmPassword に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_NotEqualWithConfirmPassword {
            get {
                return ResourceManager.GetString("IDS_NotEqualWithConfirmPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_NotExist に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_NotExist {
            get {
                return ResourceManager.GetString("IDS_NotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_NotLogin に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_NotLogin {
            get {
                return ResourceManager.GetString("IDS_NotLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_NotOpen に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_NotOpen {
            get {
                return ResourceManager.GetString("IDS_NotOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_NotPermit に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_NotPermit {
            get {
                return ResourceManager.GetString("IDS_NotPermit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_OK に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_OK {
            get {
                return ResourceManager.GetString("IDS_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_OpenDataFileFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_OpenDataFileFailed {
            get {
                return ResourceManager.GetString("IDS_OpenDataFileFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_PasswordError に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_PasswordError {
            get {
                return ResourceManager.GetString("IDS_PasswordError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_PauseTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_PauseTest {
            get {
                return ResourceManager.GetString("IDS_PauseTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_RawDataMissed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_RawDataMissed {
            get {
                return ResourceManager.GetString("IDS_RawDataMissed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ReadyToStopTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ReadyToStopTest {
            get {
                return ResourceManager.GetString("IDS_ReadyToStopTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_RecvHarmonicData に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_RecvHarmonicData {
            get {
                return ResourceManager.GetString("IDS_RecvHarmonicData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_RecvSettingOk に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_RecvSettingOk {
            get {
                return ResourceManager.GetString("IDS_RecvSettingOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ReportTemplateLoss に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ReportTemplateLoss {
            get {
                return ResourceManager.GetString("IDS_ReportTemplateLoss", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_ResetUserPwd に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_ResetUserPwd {
            get {
                return ResourceManager.GetString("IDS_ResetUserPwd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_RoleNameAlreadyExists に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_RoleNameAlreadyExists {
            get {
                return ResourceManager.GetString("IDS_RoleNameAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_RoleNumUptoMax に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_RoleNumUptoMax {
            get {
                return ResourceManager.GetString("IDS_RoleNumUptoMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_RunningTestCountToMax に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_RunningTestCountToMax {
            get {
                return ResourceManager.GetString("IDS_RunningTestCountToMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_RunTestToMuch に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_RunTestToMuch {
            get {
                return ResourceManager.GetString("IDS_RunTestToMuch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_SampleNoNotValid に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_SampleNoNotValid {
            get {
                return ResourceManager.GetString("IDS_SampleNoNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_SendSettingOk に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_SendSettingOk {
            get {
                return ResourceManager.GetString("IDS_SendSettingOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_Serial に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_Serial {
            get {
                return ResourceManager.GetString("IDS_Serial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_SerialNoNotValid に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_SerialNoNotValid {
            get {
                return ResourceManager.GetString("IDS_SerialNoNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_SpecifiedDirNotExists に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_SpecifiedDirNotExists {
            get {
                return ResourceManager.GetString("IDS_SpecifiedDirNotExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_SpecifiedFileNotExists に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_SpecifiedFileNotExists {
            get {
                return ResourceManager.GetString("IDS_SpecifiedFileNotExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_StopTest に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_StopTest {
            get {
                return ResourceManager.GetString("IDS_StopTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TableDataNotComplete に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TableDataNotComplete {
            get {
                return ResourceManager.GetString("IDS_TableDataNotComplete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TagNameIsDuplicate に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TagNameIsDuplicate {
            get {
                return ResourceManager.GetString("IDS_TagNameIsDuplicate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TagNameIsEmpty に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TagNameIsEmpty {
            get {
                return ResourceManager.GetString("IDS_TagNameIsEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TagNameIsNotValid に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TagNameIsNotValid {
            get {
                return ResourceManager.GetString("IDS_TagNameIsNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TagNotEnough に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TagNotEnough {
            get {
                return ResourceManager.GetString("IDS_TagNotEnough", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TcTypeNotValid に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TcTypeNotValid {
            get {
                return ResourceManager.GetString("IDS_TcTypeNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TerminalCountToMax に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TerminalCountToMax {
            get {
                return ResourceManager.GetString("IDS_TerminalCountToMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TestCreateInChButOpenInTerminal に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TestCreateInChButOpenInTerminal {
            get {
                return ResourceManager.GetString("IDS_TestCreateInChButOpenInTerminal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TestIsOpen に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TestIsOpen {
            get {
                return ResourceManager.GetString("IDS_TestIsOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TestIsRunning に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TestIsRunning {
            get {
                return ResourceManager.GetString("IDS_TestIsRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TestIsRunningInProject に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TestIsRunningInProject {
            get {
                return ResourceManager.GetString("IDS_TestIsRunningInProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TestNameEmpty に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TestNameEmpty {
            get {
                return ResourceManager.GetString("IDS_TestNameEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TooManyAmbientChannel に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TooManyAmbientChannel {
            get {
                return ResourceManager.GetString("IDS_TooManyAmbientChannel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TrialAuthExist に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TrialAuthExist {
            get {
                return ResourceManager.GetString("IDS_TrialAuthExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TrialAuthExpired に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TrialAuthExpired {
            get {
                return ResourceManager.GetString("IDS_TrialAuthExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TrialOverdue に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TrialOverdue {
            get {
                return ResourceManager.GetString("IDS_TrialOverdue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_TrialVersion に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_TrialVersion {
            get {
                return ResourceManager.GetString("IDS_TrialVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_UnknownError に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_UnknownError {
            get {
                return ResourceManager.GetString("IDS_UnknownError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_UserIsLogin に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_UserIsLogin {
            get {
                return ResourceManager.GetString("IDS_UserIsLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_UserNameAlreadyExists に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_UserNameAlreadyExists {
            get {
                return ResourceManager.GetString("IDS_UserNameAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_UserNameEmpty に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_UserNameEmpty {
            get {
                return ResourceManager.GetString("IDS_UserNameEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_UserNumUptoMax に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_UserNumUptoMax {
            get {
                return ResourceManager.GetString("IDS_UserNumUptoMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_VersionNotMatch に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_VersionNotMatch {
            get {
                return ResourceManager.GetString("IDS_VersionNotMatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_Warning に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_Warning {
            get {
                return ResourceManager.GetString("IDS_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_WriteDataFileFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_WriteDataFileFailed {
            get {
                return ResourceManager.GetString("IDS_WriteDataFileFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   IDS_WriteLicenseFailed に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string IDS_WriteLicenseFailed {
            get {
                return ResourceManager.GetString("IDS_WriteLicenseFailed", resourceCulture);
            }
        }
    }
}

namespace MelviRix.Message.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MelviRix.Message.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
