/*
 * Shows modal message popups and prepares rows for a message list. Each static Show helper builds
 * its text, either passed in directly or looked up by code, formatted with args and given a
 * letter-and-number suffix. It then calls the private ShowDialog, which wraps a new MessageDialog
 * in a CustomDialog of 384 by 200, blocks until the window closes, and returns true only if the
 * dialog's callback ran. The dialog's title and icon both follow MsgType. MessageListItemData
 * wraps one InstantMessage and exposes its icon, colour, time and text for display.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using CustomWindow;

namespace MelviRix.Message
{
    /// <summary>
    /// 사용자에게 표시할 Message를 담는 UserControl
    /// 사용자 결정 사항과 Modal 창 표시를 위한 ShowDialog 기능 제공
    /// </summary>
    public partial class MessageDialog : UserControl
    {
        public MessageType MsgType { get; private set; }
        public string Message { get; private set; }

        public ImageSource ImagePath
        {
            get
            {
                ImageSource ret = null;
                if (MsgType == MessageType.Error)
                {
                    // Requires the first merged resource dictionary to hold each icon key as an
                    // ImageBrush; otherwise the as cast yields null and reading ImageSource
                    // throws.
                    ret = (Application.Current.Resources.MergedDictionaries[0]["error_32"] as ImageBrush).ImageSource;
                }
                else if (MsgType == MessageType.Warning)
                {
                    ret = (Application.Current.Resources.MergedDictionaries[0]["warning_32"] as ImageBrush).ImageSource;
                }
                else
                {
                    // Information and any type other than Error or Warning fall back to the
                    // information icon.
                    ret = (Application.Current.Resources.MergedDictionaries[0]["information_32"] as ImageBrush).ImageSource;
                }
                return ret;
            }
        }

        public string DialogTitle
        {
            get 
            {
                string title = "";
                if (MsgType == MessageType.Error)
                {
                    title = ResourceHelper.Helper.GetString("IDS_Error");
                }
                else if (MsgType == MessageType.Warning)
                {
                    title = ResourceHelper.Helper.GetString("IDS_Warning");
                }
                else
                {
                    // As with the icon, every type other than Error and Warning gets the
                    // information title.
                    title = ResourceHelper.Helper.GetString("IDS_Information");
                }

                return title;
            }
        }

        public MessageDialog(MessageType type, string message)
        {
            InitializeComponent();
            MsgType = type;
            Message = message;
            // With the instance as its own DataContext, bindings on the control resolve against
            // Message, ImagePath and DialogTitle.
            this.DataContext = this;
        }

        /// <summary>
        /// 기본 메세지 다이얼로그 '확인' 버튼 - message 문자열로 다이얼로그 창 띄우기
        /// </summary>
        public static bool ShowMessageWithConfirm(Window owner, string message)
        {
            // Passing confirm as true makes the returned bool report whether the confirm callback
            // ran.
            return MessageDialog.ShowDialog(owner, MessageType.Information, message, true);
        }
        public static void ShowMessage(Window owner, string message)
        {
            // Shown without confirm, and the result is discarded.
            MessageDialog.ShowDialog(owner, MessageType.Information, message, false);
        }
        public static void ShowError(Window owner, string message)
        {
            MessageDialog.ShowDialog(owner, MessageType.Error, message, false);
        }
        public static bool ShowWarning(Window owner, string message)
        {
            // Warnings are shown with confirm, and the caller gets back whether the user
            // confirmed.
            return MessageDialog.ShowDialog(owner, MessageType.Warning, message, true);
        }

        /// <summary>
        /// 기본 메세지 다이얼로그 '확인' 버튼 - code값 해당 문자열로 다이얼로그 창 띄우기
        /// </summary>
        public static bool ShowMessageWithConfirm(Window owner, MessageCode code, params object[] args)
        {
            string showMsg;
            // With no args, the resource text is used unformatted, so braces in it are never
            // parsed as placeholders and cannot make string.Format throw.
            if (args.Count() > 0)
            {
                showMsg = string.Format(ResourceHelper.Helper.GetString(code), args);
            }
            else
            {
                showMsg = (ResourceHelper.Helper.GetString(code));
            }

            // The numeric code is appended straight after the text with no space; for example,
            // code 12 adds (M12).
            showMsg += string.Format("(M{0})", (int)code);
            return MessageDialog.ShowDialog(owner, MessageType.Information, showMsg, true);
        }
        public static void ShowMessage(Window owner, MessageCode code, params object[] args)
        {
            string showMsg;
            if (args.Count() > 0)
            {
                showMsg = string.Format(ResourceHelper.Helper.GetString(code), args);
            }
            else
            {
                showMsg = (ResourceHelper.Helper.GetString(code));
            }
            showMsg += string.Format("(M{0})", (int)code);
            MessageDialog.ShowDialog(owner, MessageType.Information, showMsg, false);
        }
        public static void ShowError(Window owner, ErrorCode code, params object[] args)
        {
            string showMsg;
            if (args.Count() > 0)
            {
                showMsg = string.Format(ResourceHelper.Helper.GetString(code), args);
            }
            else
            {
                showMsg = (ResourceHelper.Helper.GetString(code));
            }
            // Errors use the E prefix, so code 5 adds (E5).
            showMsg += string.Format("(E{0})", (int)code);
            MessageDialog.ShowDialog(owner, MessageType.Error, showMsg, false);
        }
        public static bool ShowWarning(Window owner, WarningCode code, params object[] args)
        {
            string showMsg;
            if (args.Count() > 0)
            {
                showMsg = string.Format(ResourceHelper.Helper.GetString(code), args);
            }
            else
            {
                showMsg = (ResourceHelper.Helper.GetString(code));
            }
            // Warnings use the W prefix and, unlike errors, ask for confirmation.
            showMsg += string.Format("(W{0})", (int)code);
            return MessageDialog.ShowDialog(owner, MessageType.Warning, showMsg, true);
        }
        /// <summary>
        /// 기본 메세지 다이얼로그 '확인' 버튼 - brush로 message 글자색 수정 및 message 문자열로 다이얼로그 창 띄우기
        /// </summary>
        public static void ShowMessage(Window owner, MessageCode code, Brush brush, params object[] args)
        {
            string showMsg;
            if (args.Count() > 0)
            {
                showMsg = string.Format(ResourceHelper.Helper.GetString(code), args);
            }
            else
            {
                showMsg = (ResourceHelper.Helper.GetString(code));
            }

            showMsg += string.Format("(M{0})", (int)code);
            // The brush is passed through so ShowDialog recolours the message before the window
            // appears.
            MessageDialog.ShowDialog(owner, MessageType.Information, showMsg, false, brush);
        }

        /// <summary>
        /// 다이얼로그에 표시될 Message TextBlock의 글자색 수정
        /// </summary>
        public void SetMessageColorBrush(Brush brush)
        {
            tbMessage.Foreground = brush;
        }

        /// <summary>
        /// Message 다이얼로그 팝업 창 표시
        /// </summary>
        private static bool ShowDialog(Window owner, MessageType type, string message, bool confirm, Brush brush = null)
        {
            // Stays false unless the confirm callback below runs before the window closes.
            bool result = false;
            // The title is read from the content, so it follows the same MsgType as the icon.
            MessageDialog Content = new MessageDialog(type, message);
            // The callback runs only when the user confirms, and it is the only thing that sets
            // result to true.
            CustomWindow.CustomDialog MsgDlg = new CustomWindow.CustomDialog(owner, Content.DialogTitle, confirm, Content,
                delegate(object sender)
                {
                    result = true;
                    return result;
                });


            MsgDlg.Width = 384;
            MsgDlg.Height = 200;
            if (brush != null)
            {
                // Applied after construction but before the blocking ShowDialog, so the colour is
                // already set when the window is shown.
                Content.SetMessageColorBrush(brush); 
            }
            // Blocks until the window closes; result is read only afterwards, so any write from
            // the callback is returned.
            MsgDlg.ShowDialog();

            return result;
        }
    }

    /// <summary>
    /// A display adapter for one InstantMessage row; every property is computed from the stored
    /// message on each read.
    /// </summary>
    public class MessageListItemData
    {
        private InstantMessage message;

        public ImageSource MessageImage
        {
            get
            {
                ImageSource ret;

                // Type is derived from Code divided by 100, so the icon depends on the code's
                // hundreds range.
                if (message.Type == InstantMessageType.System)
                {
                    ret = (Application.Current.Resources.MergedDictionaries[0]["computer_16"] as ImageBrush).ImageSource;
                }
                else if (message.Type == InstantMessageType.Test)
                {
                    ret = (Application.Current.Resources.MergedDictionaries[0]["test_16_100"] as ImageBrush).ImageSource;
                }
                else if (message.Type == InstantMessageType.Bench)
                {
                    ret = (Application.Current.Resources.MergedDictionaries[0]["table_16"] as ImageBrush).ImageSource;
                }
                else if (message.Type == InstantMessageType.Device)
                {
                    ret = (Application.Current.Resources.MergedDictionaries[0]["device_16"] as ImageBrush).ImageSource;
                }
                else if (message.Type == InstantMessageType.Project)
                {
                    ret = (Application.Current.Resources.MergedDictionaries[0]["project_16"] as ImageBrush).ImageSource;
                }
                else if (message.Type == InstantMessageType.Folder)
                {
                    ret = (Application.Current.Resources.MergedDictionaries[0]["folder_16"] as ImageBrush).ImageSource;
                }
                else
                {
                    // Categories not listed above get no icon.
                    ret = null;
                }

                return ret;
            }
        }

        public Brush MessageBrush
        {
            get
            {
                Brush ret = null;

                // These five codes are drawn in pure red.
                if (message.Code == InstantMessageCode.IMTrailTimeup ||
                    message.Code == InstantMessageCode.IMDiskNotEnough ||
                    message.Code == InstantMessageCode.IMTestAlarmOn ||
                    message.Code == InstantMessageCode.IMTempUpMeetCondition ||
                    message.Code == InstantMessageCode.IMDeviceCommError)
                {
                    // A new brush is created on every read rather than being shared.
                    ret = new SolidColorBrush(Color.FromRgb(0xFF, 0x00, 0x00));
                }
				else if (message.Code == InstantMessageCode.IMTestAlarmOff ||
					message.Code == InstantMessageCode.IMDeviceCommRecovery)
                {
                    // These two codes are drawn in pure green.
                    ret = new SolidColorBrush(Color.FromRgb(0x00, 0xFF, 0x00));
                }
                else
                {
                    // All other codes use the LabelForeground resource; the as cast gives null if
                    // that resource is not a SolidColorBrush.
                    ret = (Application.Current.Resources.MergedDictionaries[0]["LabelForeground"] as SolidColorBrush);
                }
                return ret;
            }
        }

        public string MessageTime
        {
            get
            {
                // The format omits the year, and HH gives a 24-hour clock.
                return message.Time.ToString("MM/dd HH:mm:ss");
            }
        }

        public string MessageContent
        {
            get
            {
                // The code is zero-padded to three digits, so 7 shows as (007), while 1234 prints
                // in full as (1234).
                return message.GetDisplayMessage() + string.Format("({0:000})", (int)message.Code);
            }
        }

        public MessageListItemData(InstantMessage message)
        {
            // InstantMessage is a struct, so this stores a copy; later changes to the caller's
            // value do not reach the row.
            this.message = message;
        }
    }
}
