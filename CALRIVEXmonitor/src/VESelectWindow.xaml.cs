using System;
using System.Windows;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// Switches visibility enhancement of a tile on or off: OK raises Selected with the choice in
    /// IsEnhancementOn and closes the window.
    /// </summary>
    public partial class VESelectWindow : Window
    {
        public event EventHandler Selected;

        public VESelectWindow(bool isEnhancementOn)
        {
            InitializeComponent();
            RbOn.IsChecked = isEnhancementOn;
            RbOff.IsChecked = !isEnhancementOn;
        }

        /// <summary>The choice: enhancement on.</summary>
        public bool IsEnhancementOn
        {
            get { return RbOn.IsChecked == true; }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (Selected != null)
            {
                Selected(this, EventArgs.Empty);
            }
            Close();
        }
    }
}
