using System;
using System.Windows;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Split chooser of a monitor: the number of screens (MonitorNumber) and which group of the
    /// monitor's 16 screens is shown (MonitorStyle, 0 = the first). OK raises onMonitoDivided with
    /// the window as sender; closing raises onCloseWindow.
    /// </summary>
    public partial class MonitorStyleWindow : Window
    {
        private const int ScreenMax = 16;

        /// <summary>Splits each monitor device can show.</summary>
        private static readonly short[] DivisionASM = { 1, 3, 4, 6, 7, 9, 10, 13, 16 };
        private static readonly short[] DivisionGXD = { 1, 4, 9, 16 };

        public event RoutedEventHandler onMonitoDivided;
        public event EventHandler onCloseWindow;

        public short MonitorNumber { get; private set; }
        public short MonitorStyle { get; private set; }

        public MonitorStyleWindow()
        {
            InitializeComponent();
            SelectMonitorID(MonDevice.ASM);
        }

        /// <summary>Offers the splits of the given monitor device.</summary>
        public void SelectMonitorID(MonDevice device)
        {
            lst_Division.Items.Clear();
            foreach (short div in device == MonDevice.ASM ? DivisionASM : DivisionGXD)
            {
                lst_Division.Items.Add(div);
            }
            lst_Division.SelectedIndex = 0;
        }

        /// <summary>A split of n screens shows one of ceil(16 / n) groups.</summary>
        private void lst_Division_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            lst_Group.Items.Clear();
            if (lst_Division.SelectedItem == null)
            {
                return;
            }
            short div = (short)lst_Division.SelectedItem;
            for (int i = 0; i < (ScreenMax + div - 1) / div; i++)
            {
                lst_Group.Items.Add((i * div + 1) + "-" + Math.Min((i + 1) * div, ScreenMax));
            }
            lst_Group.SelectedIndex = 0;
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            if (lst_Division.SelectedItem == null || lst_Group.SelectedIndex < 0)
            {
                return;
            }
            MonitorNumber = (short)lst_Division.SelectedItem;
            MonitorStyle = (short)lst_Group.SelectedIndex;
            if (onMonitoDivided != null)
            {
                onMonitoDivided(this, new RoutedEventArgs());
            }
            Close();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (onCloseWindow != null)
            {
                onCloseWindow(this, e);
            }
        }
    }
}
