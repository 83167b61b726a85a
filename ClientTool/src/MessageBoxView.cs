/*
 * Builds a small modal dialog in code: a wrapping message above one or two centred buttons, each
 * of which closes the dialog with a fixed result. Show runs the whole dialog through the
 * application dispatcher, so it can be called from any thread, and returns the outcome.
 */
using System.Windows;
using System.Windows.Controls;
using ClientTool.Controls;

namespace ClientTool.Views
{
    /// <summary>
    /// 提示框：第二个按钮（okText）返回 true，第一个按钮（cancelText）或关闭返回 false
    /// </summary>
    public class MessageBoxView : Window
    {
        private MessageBoxView(string title, string msg, bool showCancel, string cancelText, string okText)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            if (showCancel)
            {
                buttons.Children.Add(NewButton(cancelText, false));
            }
            // The OK button is always added and sits last, to the right of the optional cancel
            // button.
            buttons.Children.Add(NewButton(okText, true));
            StackPanel panel = new StackPanel() { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock() { Text = msg, MaxWidth = 400, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 15) });
            panel.Children.Add(buttons);
            Content = panel;
        }

        private ButtonEx NewButton(string text, bool result)
        {
            ButtonEx button = new ButtonEx() { Content = text, MinWidth = 80, Margin = new Thickness(5, 0, 5, 0) };
            // Setting DialogResult on a window shown by ShowDialog closes it, so no Close call is
            // needed.
            button.Click += (s, e) => DialogResult = result;
            return button;
        }

        public static bool? Show(string title, string msg, Window owner = null, bool showCancel = false, string cancelText = "取消", string okText = "确定")
        {
            // Invoke blocks the caller until the dialog closes; on the UI thread it runs the
            // delegate directly.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                MessageBoxView box = new MessageBoxView(title, msg, showCancel, cancelText, okText);
                if (owner != null)
                {
                    box.Owner = owner;
                }
                // Closing from the title bar leaves DialogResult null, which becomes false here,
                // so the result is never null despite the bool? type.
                return box.ShowDialog() ?? false;
            });
        }
    }
}
