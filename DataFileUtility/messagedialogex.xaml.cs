/*
 * Modal dialog window with up to three buttons around a caller-supplied content control, plus
 * static helpers that build MessagePanelEx message dialogs. Each helper resolves the text (from a
 * message, error or warning code, or from a literal format string), picks the window height by
 * whether detail text is given, shows the dialog modally, and for OK/Cancel variants reports
 * whether button 1 closed it. A button callback can return false to keep the window open. When a
 * button closes the window, ClickedButton records which one it was and the owner window is
 * activated.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MelviRix.Message;
using CustomWindow;

namespace DataFileUtility
{
    /// <summary>
    /// MessageDialogEx.xaml 的交互逻辑
    /// </summary>
    public partial class MessageDialogEx : EssentialWindow
    {
        /// <summary>
        /// Sizes used by the helpers: 400 wide, 220 tall without detail text, and 450 tall when the
        /// detail box is shown.
        /// </summary>
        public const int suitableWidth = 400;
        public const int suitableHeight = 220;
        public const int suitablemsgHeight = 450;

        /// <summary>
        /// Optional per-button callbacks. A callback's return value decides whether the click
        /// closes the dialog.
        /// </summary>
        private BtnClickedHandler btn01Clicked;
        private BtnClickedHandler btn02Clicked;
        private BtnClickedHandler btn03Clicked;

        /// <summary>
        /// Set only when a button click closes the dialog. Helpers compare it with Button01 to see
        /// whether OK was chosen.
        /// </summary>
        public MessageBtns ClickedButton;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="owner">オーナー</param>
        /// <param name="content"></param>
        public MessageDialogEx(Window owner, string title, string btn01Label, string btn02Label, string btn03Label, UserControl content, BtnClickedHandler btn01Clicked = null, BtnClickedHandler btn02Clicked = null, BtnClickedHandler btn03Clicked = null)
        {
            InitializeComponent();

            this.btn01.Content = btn01Label;
            this.btn02.Content = btn02Label;
            this.btn03.Content = btn03Label;

            // An empty label collapses its button, so passing "" for buttons 2 and 3 gives a
            // single-button dialog.
            this.btn01.Visibility = (btn01Label.Length > 0) ? Visibility.Visible : Visibility.Collapsed;
            this.btn02.Visibility = (btn02Label.Length > 0) ? Visibility.Visible : Visibility.Collapsed;
            this.btn03.Visibility = (btn03Label.Length > 0) ? Visibility.Visible : Visibility.Collapsed;

            this.MinimizeButtonState = WindowButtonState.Hidden;
            this.MaximizeButtonState = WindowButtonState.Hidden;

            this.Owner = owner;

            this.Title = title;

            // The caller's control goes into contentPanel, so that control's own properties, such
            // as a MessagePanelEx option checkbox, can be read after ShowDialog returns.
            this.contentPanel.Children.Add(content);

            this.btn01Clicked = btn01Clicked;
            this.btn02Clicked = btn02Clicked;
            this.btn03Clicked = btn03Clicked;
            // The dialog binds to itself, so XAML bindings resolve against this window's members.
            this.DataContext = this;
        }

        public void SetEnable(bool canClick)
        {
            // Only button 1 is affected. Buttons 2 and 3 stay enabled.
            btn01.IsEnabled = canClick;
        }
        #region public methods

        /// <summary>
        /// メッセージコードからメッセージを取得する
        /// </summary>
        /// <param name="code">メッセージコード</param>
        /// <param name="args">プレースホルダーに当てるパラメータ</param>
        /// <returns></returns>
        public static string GetMessage(MessageCode code, params object[] args)
        {
            string msg;
            if (args.Count() > 0)
            {
                // The resource text for the code is used as a format string, so its placeholders
                // take args in order.
                msg = string.Format(ResourceHelper.Helper.GetString(code), args);
            }
            else
            {
                msg = ResourceHelper.Helper.GetString(code);
            }

            // ログ出力のためにエラーコードを追記
            msg += string.Format("(M{0})", (int)code);

            return msg;
        }


        /// <summary>
        /// メッセージコードからメッセージを取得
        /// </summary>
        /// <param name="code">メッセージコード</param>
        /// <param name="args">プレースホルダーに当てるパラメータ</param>
        /// <returns></returns>
        public static string GetMessage(string code, params object[] args)
        {
            string msg;
            if (args.Count() > 0)
            {
                // The code argument itself is the format string. No resource lookup is done and no
                // code suffix is appended.
                msg = string.Format(code, args);
            }
            else
            {
                msg = code;
            }

            return msg;
        }



        /// <summary>
        /// 説明：
        ///  情報ダイアログを表示する
        /// </summary>
        /// <param name="owner">オーナー</param>
        /// <param name="message">情報メッセージ</param>
        /// <param name="detial">詳細</param>
        public static void ShowMessage(Window owner, string message, string detial = "")
        {
            MessagePanelEx messagePanel = new MessagePanelEx(MessageType.Information, message);

            // Whitespace-only detail counts as none and keeps the short 220 height.
            int height = string.IsNullOrWhiteSpace(detial) ? MessageDialogEx.suitableHeight : MessageDialogEx.suitablemsgHeight;

            // There is a single Close button, and no callback is passed, so any click closes the
            // dialog.
            MessageDialogEx dialog = new MessageDialogEx(owner, messagePanel.DialogTitle, Resource.IDS_Close, "", "", messagePanel);
            dialog.Width = MessageDialogEx.suitableWidth;
            dialog.Height = height;
            if (!string.IsNullOrWhiteSpace(detial))
            {
                dialog.detial.Visibility = Visibility.Visible;
                dialog.detial.Text = detial;
            }

            dialog.ShowDialog();
        }

        /// <summary>
        /// 説明：
        ///  エラーダイアログを表示する
        /// </summary>
        /// <param name="owner">オーナー</param>
        /// <param name="message">エラーメッセージ</param>
        /// <param name="detial">詳細</param>
        public static void ShowError(Window owner, string message, string detial = "")
        {

            MessagePanelEx messagePanel = new MessagePanelEx(MessageType.Error, message);

            int height = string.IsNullOrWhiteSpace(detial) ? MessageDialogEx.suitableHeight : MessageDialogEx.suitablemsgHeight;

            MessageDialogEx dialog = new MessageDialogEx(owner, messagePanel.DialogTitle, Resource.IDS_Close, "", "", messagePanel);
            dialog.Width = MessageDialogEx.suitableWidth;
            dialog.Height = height;
            if (!string.IsNullOrWhiteSpace(detial))
            {
                dialog.detial.Visibility = Visibility.Visible;
                dialog.detial.Text = detial;
            }

            dialog.ShowDialog();

        }

        /// <summary>
        /// 説明：
        ///  警告ダイアログを表示する
        /// </summary>
        /// <param name="owner">オーナー</param>
        /// <param name="message">警告メッセージ</param>
        /// <param name="detial">詳細</param>
        public static bool ShowWarning(Window owner, string message, string detial = "")
        {
            MessagePanelEx messagePanel = new MessagePanelEx(MessageType.Warning, message);

            int height = string.IsNullOrWhiteSpace(detial) ? MessageDialogEx.suitableHeight : MessageDialogEx.suitablemsgHeight;

            // Warnings offer OK and Cancel, unlike the information and error variants, which have
            // only Close.
            MessageDialogEx dialog = new MessageDialogEx(owner, messagePanel.DialogTitle, Resource.IDS_Ok, Resource.IDS_Cancel, "", messagePanel);
            dialog.Width = MessageDialogEx.suitableWidth;
            dialog.Height = height;
            if (!string.IsNullOrWhiteSpace(detial))
            {
                dialog.detial.Visibility = Visibility.Visible;
                dialog.detial.Text = detial;
            }

            dialog.ShowDialog();

            // The result is true only when ClickedButton is Button01, which only the OK click
            // handler sets.
            return (dialog.ClickedButton == MessageBtns.Button01);
        }

        /// <summary>
        /// メッセージを表示する(o--)
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="code"></param>
        public static void ShowMessage(Window owner, MessageCode code, params object[] args)
        {
            string msg;
            // Same lookup and formatting as GetMessage(MessageCode), repeated inline before
            // showing the dialog.
            if (args.Count() > 0)
            {
                msg = string.Format(ResourceHelper.Helper.GetString(code), args);
            }
            else
            {
                msg = ResourceHelper.Helper.GetString(code);
            }
           
            // ログ出力のためにエラーコードを追記
            msg += string.Format("(M{0})", (int)code);
            // The code suffix is always appended, for example code 12 gives text ending in
            // "(M12)". No detail is passed, so the short height is used.
            ShowMessage(owner, msg, "");
        }

        /// <summary>
        /// 有部品提示消息框
        /// </summary>
        /// <param name="owner">按钮拥有者</param>
        /// <param name="code">标识IDString</param>
        /// <param name="args">格式化参数</param>
        /// <returns></returns>
        public static bool ShowMessageWithConfirm(Window owner, string code, params object[] args)
        {
            // The string overload is used, so code is shown as literal or formatted text without
            // an "(M…)" suffix.
            string msg = GetMessage(code, args);

            MessagePanelEx messagePanel = new MessagePanelEx(MessageType.Information, msg);

            MessageDialogEx dialog = new MessageDialogEx(
                owner,
                messagePanel.DialogTitle, 
                Resource.IDS_Ok, 
                Resource.IDS_Cancel, 
                "", 
                messagePanel
                ){ Width = MessageDialogEx.suitableWidth, Height = MessageDialogEx.suitableHeight};

            dialog.ShowDialog();

            // No detail text is supported here, so the height is always suitableHeight.
            return (dialog.ClickedButton == MessageBtns.Button01);
        }

        /// <summary>
        /// エラーメッセージを表示する(o--)
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="code"></param>
        public static void ShowError(Window owner, ErrorCode code, params object[] args)
        {
            string msg;
            if (args.Count() > 0)
            {
                msg = string.Format(ResourceHelper.Helper.GetString(code), args);
            }
            else
            {
                msg = ResourceHelper.Helper.GetString(code);
            }
            
            // ログ出力のためにエラーコードを追記
            msg += string.Format("(E{0})", (int)code);
            // Error codes get an "(E<number>)" suffix before the string overload shows them.
            ShowError(owner, msg, "");

        }

        /// <summary>
        /// 警告メッセージを表示する(o--)
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="code"></param>
        public static bool ShowWarning(Window owner, WarningCode code, params object[] args)
        {
            string msg;
            if (args.Count() > 0)
            {
                msg = string.Format(ResourceHelper.Helper.GetString(code), args);
            }
            else
            {
                msg = ResourceHelper.Helper.GetString(code);
            }
            
            // ログ出力のためにエラーコードを追記
            msg += string.Format("(W{0})", (int)code );

            // Warning codes get a "(W<number>)" suffix, and the OK/Cancel result of the string
            // overload is returned.
            return ShowWarning(owner, msg, "");

        }

        
        /// <summary>
        /// 警告メッセージを表示する(带可隐藏OPTION部品的)
        /// </summary>
        /// <param name="owner">窗口拥有者</param>
        /// <param name="optionChecked">用户选择的OPTION返回值</param>
        /// <param name="code">标识ID</param>
        /// <param name="args">格式化参数</param>
        /// <returns></returns>
        public static bool ShowWarningWithHideNext(Window owner, out bool optionChecked, string code, params object[] args)
        {

            string msg;
            if (args.Count() > 0)
            {
                // As with GetMessage(string), code is the format text itself, not a resource key.
                msg = string.Format(code, args);
            }
            else
            {
                msg = code;
            }

            MessagePanelEx messagePanel = new MessagePanelEx(MessageType.Warning, msg);
            // The option checkbox is shown and starts unchecked. These values must be set before
            // the dialog is shown, because MessagePanelEx raises no change notifications.
            messagePanel.IsOptionVisible = true;
            messagePanel.IsOptionChecked = false;

            MessageDialogEx dialog = new MessageDialogEx(owner, messagePanel.DialogTitle, Resource.IDS_Ok, Resource.IDS_Cancel, "", messagePanel);
            dialog.Width = MessageDialogEx.suitableWidth;
            dialog.Height = MessageDialogEx.suitableHeight;

            dialog.ShowDialog();

            // The checkbox state is read after the window closes, whichever way it was closed.
            optionChecked = messagePanel.IsOptionChecked;
            return (dialog.ClickedButton == MessageBtns.Button01);
        }

        #endregion


        /// <summary>
        /// ロードイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EssentialWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // When the window loads, focus moves to the next focusable element, so keyboard focus
            // starts inside the dialog.
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// タイトルバをドラッグしてウィンドウを移動する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Header_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is called only while the left button is held; WPF's DragMove requires the
            // left mouse button to be down.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// ボタン1クリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn01_Click(object sender, RoutedEventArgs e)
        {
            bool shouldExit = true;

            // Focus moves to the button first, so any focused element in the content loses focus
            // before the callback runs.
            this.btn01.Focus();

            if (this.btn01Clicked != null)
            {
                // A callback returning false leaves the window open and ClickedButton unchanged.
                shouldExit = this.btn01Clicked(this);
            }

            if (shouldExit)
            {
                this.ClickedButton = MessageBtns.Button01;
                this.Close();
                // Owner is dereferenced here, so a dialog closed by a button needs a non-null
                // owner.
                this.Owner.Activate();
            }
        }

        /// <summary>
        /// ボタン2クリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn02_Click(object sender, RoutedEventArgs e)
        {
            bool shouldExit = true;

            this.btn02.Focus();

            if (this.btn02Clicked != null)
            {
                shouldExit = this.btn02Clicked(this);
            }

            if (shouldExit)
            {
                this.ClickedButton = MessageBtns.Button02;
                this.Close();
                this.Owner.Activate();
            }
        }

        private void btn03_Click(object sender, RoutedEventArgs e)
        {
            bool shouldExit = true;

            this.btn03.Focus();

            if (this.btn03Clicked != null)
            {
                shouldExit = this.btn03Clicked(this);
            }

            if (shouldExit)
            {
                this.ClickedButton = MessageBtns.Button03;
                this.Close();
                this.Owner.Activate();
            }
        }

        protected override Decorator GetWindowButtonsPlaceholder()
        {
            // Gives the EssentialWindow base the XAML decorator named WindowButtonsPlaceholder.
            return this.WindowButtonsPlaceholder;
        }
    }
}
