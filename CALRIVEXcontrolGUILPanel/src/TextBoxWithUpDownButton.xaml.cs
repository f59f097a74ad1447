using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// A number box with up and down buttons, kept within MinNumber..MaxNumber and shown in
    /// ToStringFormat. DispChanged follows every change of the number.
    /// </summary>
    public partial class TextBoxWithUpDownButton : UserControl
    {
        public event EventHandler DispChanged;

        private int _DisplayNumber = 0;

        public int MaxNumber { get; set; } = int.MaxValue;
        public int MinNumber { get; set; } = int.MinValue;

        private string _ToStringFormat = string.Empty;
        public string ToStringFormat
        {
            get { return _ToStringFormat; }
            set { _ToStringFormat = value; ShowNumber(); }
        }

        public TextBoxWithUpDownButton()
        {
            InitializeComponent();
            ShowNumber();
        }

        /// <summary>
        /// Setting it brings the value into MinNumber..MaxNumber, so assigning the current value
        /// again after a limit changed applies the limit.
        /// </summary>
        public int DisplayNumber
        {
            get { return _DisplayNumber; }
            set
            {
                int num = Math.Max(MinNumber, Math.Min(MaxNumber, value));
                bool changed = num != _DisplayNumber;
                _DisplayNumber = num;
                ShowNumber();
                if (changed && DispChanged != null)
                {
                    DispChanged(this, new EventArgs());
                }
            }
        }

        private void ShowNumber()
        {
            txt_Number.Text = _DisplayNumber.ToString(_ToStringFormat);
        }

        /// <summary>Takes a typed number; anything else puts the shown number back.</summary>
        private void ApplyText()
        {
            int num;
            if (int.TryParse(txt_Number.Text, out num))
            {
                DisplayNumber = num;
            }
            ShowNumber();
        }

        private void btn_Up_Click(object sender, RoutedEventArgs e)
        {
            if (_DisplayNumber < MaxNumber)
            {
                DisplayNumber = _DisplayNumber + 1;
            }
        }

        private void btn_Down_Click(object sender, RoutedEventArgs e)
        {
            if (_DisplayNumber > MinNumber)
            {
                DisplayNumber = _DisplayNumber - 1;
            }
        }

        private void txt_Number_LostFocus(object sender, RoutedEventArgs e)
        {
            ApplyText();
        }

        private void txt_Number_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ApplyText();
            }
        }
    }
}
