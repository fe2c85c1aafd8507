// Stand-in for the outside WPF window library "CustomWindow", which cannot be had.
// Only the members the parts call: a plain Window base, and a modal dialog hosting a panel.
using System;
using System.Windows;
using System.Windows.Controls;

namespace CustomWindow
{
    public enum WindowButtonState
    {
        Visible,
        Hidden,
    }

    /// <summary>
    /// Base window of the programs' main windows.
    /// </summary>
    public class EssentialWindow : Window
    {
        public WindowButtonState MinimizeButtonState { get; set; }
        public WindowButtonState MaximizeButtonState { get; set; }

        protected virtual Decorator GetWindowButtonsPlaceholder()
        {
            return null;
        }
    }

    /// <summary>
    /// Modal dialog showing a panel. With confirm, OK calls okClicked and closes with true only
    /// when it returns true (or when there is no callback); without confirm only Close is shown.
    /// </summary>
    public class CustomDialog : Window
    {
        private readonly Button okButton = new Button() { Content = "OK", Width = 80, Margin = new Thickness(5), IsDefault = true };

        public CustomDialog(Window owner, string title, bool confirm, FrameworkElement panel, Func<object, bool> okClicked = null)
        {
            Owner = owner;
            Title = title;
            WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

            var buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            var cancelButton = new Button() { Content = confirm ? "Cancel" : "Close", Width = 80, Margin = new Thickness(5), IsCancel = true };
            if (confirm)
            {
                okButton.Click += (sender, e) =>
                {
                    if (okClicked == null || okClicked(sender))
                    {
                        DialogResult = true;
                    }
                };
                buttons.Children.Add(okButton);
            }
            buttons.Children.Add(cancelButton);

            var root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(panel);
            Content = root;
        }

        public void SetEnable(bool enable)
        {
            okButton.IsEnabled = enable;
        }
    }
}
