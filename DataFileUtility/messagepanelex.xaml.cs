/*
 * Content control for message dialogs. It holds the message type and text, derives the matching
 * icon and localized title from the type, and exposes an optional checkbox whose visibility and
 * checked state the dialog helpers set and read. It binds to itself and does not raise change
 * notifications, so option settings must be made before the panel is shown.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MelviRix.Message;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace DataFileUtility
{
    /// <summary>
    /// MessagePanelEx.xaml 的交互逻辑
    /// </summary>
    public partial class MessagePanelEx : UserControl
    {
        public MessageType MsgType { get; private set; }
        public string Message { get; private set; }

        public ImageSource ImagePath   
        {
            get
            {
                ImageSource source = null;

                if (this.MsgType == MessageType.Error)
                {
                    // Icons are looked up as ImageBrush entries in the first merged resource
                    // dictionary of the application.
                    source = ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["error_32"]).ImageSource;
                }
                else if (this.MsgType == MessageType.Warning)
                {
                    source = ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["warning_32"]).ImageSource;
                }
                else
                {
                    // Any type other than Error or Warning, including Information, gets the
                    // information icon.
                    source = ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["information_32"]).ImageSource;
                }

                return source;
            }
        }

        public string DialogTitle
        {
            get
            {
                string title = "";

                // The title follows the same three-way choice as the icon, with every other type
                // titled as information.
                if (this.MsgType == MessageType.Error)
                {
                    title = ResourceHelper.Helper.GetString("IDS_Error");
                }
                else if (this.MsgType == MessageType.Warning)
                {
                    title = ResourceHelper.Helper.GetString("IDS_Warning");
                }
                else 
                {
                    title = ResourceHelper.Helper.GetString("IDS_Information");
                }

                return title;
            }
        }

        /// <summary>
        /// OPTIONがチェクしたかどうか
        /// </summary>
        public bool IsOptionChecked
        {
            get;set;
        }

        public Visibility OptionVisibility
        {
            get
            {
                // Derived from IsOptionVisible on each read. Because nothing notifies bindings, a
                // later change to IsOptionVisible is not shown.
                if (!IsOptionVisible)
                { return Visibility.Collapsed; }
                else
                { return Visibility.Visible; }
            }
        }

        /// <summary>
        /// OPTION部品が見えるかどうか
        /// </summary>
        public bool IsOptionVisible
        {
            get;set;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="type"></param>
        /// <param name="message"></param>
        public MessagePanelEx(MessageType type, string message)
        {
            InitializeComponent();
            MsgType = type;
            Message = message;
            // The option starts hidden and unchecked. ShowWarningWithHideNext is the helper that
            // turns it on.
            IsOptionChecked = false;
            IsOptionVisible = false;
            // Self binding lets the XAML bind directly to Message, ImagePath and the option
            // properties.
            this.DataContext = this;
        }
    }
}
