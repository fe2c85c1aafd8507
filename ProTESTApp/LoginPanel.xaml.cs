using System;
using System.Windows;
using System.Windows.Controls;

namespace ProTESTApp
{
    /// <summary>
    /// The login dialog's panel: server host, user name, password. CanClickOk is told whether
    /// the host and user name are filled.
    /// </summary>
    public partial class LoginPanel : UserControl
    {
        public Action<bool> CanClickOk { get; set; }

        public string HostName
        {
            get { return tbHostName.Text; }
            set { tbHostName.Text = value; }
        }

        public string UserName
        {
            get { return tbUserName.Text; }
            set { tbUserName.Text = value; }
        }

        public string Password
        {
            get { return pbPassword.Password; }
            set { pbPassword.Password = value; }
        }

        public LoginPanel()
        {
            InitializeComponent();
            Loaded += OnInputChanged;
        }

        private void OnInputChanged(object sender, RoutedEventArgs e)
        {
            CanClickOk?.Invoke((tbHostName.Text.Length > 0) && (tbUserName.Text.Length > 0));
        }
    }
}
