using System.Windows;
using System.Windows.Controls;

namespace CALRIVEX.Lib.Common
{
    /// <summary>
    /// Message box with up to three buttons. A button whose text is null is not shown; after
    /// ShowDialog, isPushButton holds the text of the button pushed (empty when the window was
    /// closed without one).
    /// </summary>
    public partial class msgDialog : Window
    {
        public string isPushButton { get; private set; }

        public msgDialog(iconSelect icon, string buttonTrue, string buttonMid, string buttonFalse, string message)
        {
            InitializeComponent();
            isPushButton = string.Empty;
            txtIcon.Text = icon == iconSelect.Notice_Q ? "?" : string.Empty;
            txtMessage.Text = message;
            SetButton(btnTrue, buttonTrue);
            SetButton(btnMid, buttonMid);
            SetButton(btnFalse, buttonFalse);
        }

        private static void SetButton(Button button, string text)
        {
            button.Content = text;
            button.Visibility = text == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            isPushButton = (string)((Button)sender).Content;
            Close();
        }
    }
}
