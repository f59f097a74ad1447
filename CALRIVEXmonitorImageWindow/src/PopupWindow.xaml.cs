/*
 * Shows a tile's popup menu, whose items are buttons carrying their action number as a string in
 * Tag. A click parses that tag into actionType and raises popupActionHandler; the owner then reads
 * the number back through getActionType. Losing focus raises popupCloseHandler, unless OnClosing
 * has already set the closing flag. The set…Visibility methods show or collapse single items
 * before the menu is opened.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// Popup menu of a tile (right click). A chosen item raises popupActionHandler, and
    /// getActionType then gives its action number; leaving the menu raises popupCloseHandler.
    /// </summary>
    public partial class PopupWindow : Window
    {
        /// <summary>
        /// Keeps the last chosen number; it is not reset to -1 after a choice.
        /// </summary>
        private int actionType = -1;
        /// <summary>
        /// Set once by OnClosing and never cleared.
        /// </summary>
        private bool closing;

        public event EventHandler popupActionHandler;
        public event EventHandler popupCloseHandler;

        public PopupWindow()
        {
            InitializeComponent();
        }

        /// <summary>The action number of the chosen item; -1 while none is chosen.</summary>
        public int getActionType()
        {
            return actionType;
        }

        public void setFaceVisibility(bool visible) { FaceMenu.Visibility = ToVisibility(visible); }

        public void setFaceFilterVisibility(bool visible) { FaceFilterMenu.Visibility = ToVisibility(visible); }

        public void setKnowWhoFilterVisibility(bool visible) { KnowWhoFilterMenu.Visibility = ToVisibility(visible); }

        public void setIntelliViewVisibility(bool visible) { IntelliViewMenu.Visibility = ToVisibility(visible); }

        public void setFisheyeVisibility(bool visible) { FisheyeMenu.Visibility = ToVisibility(visible); }

        public void setVisibilityEnhancementVisibility(bool visible) { VisibilityEnhancementMenu.Visibility = ToVisibility(visible); }

        /// <summary>
        /// Collapsed rather than Hidden, so a hidden item also gives up its space in the menu.
        /// </summary>
        private static Visibility ToVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must be an integer string, read with the invariant culture. For
            // example, Tag "3" gives 3, while a non-numeric Tag throws before any handler runs.
            actionType = int.Parse((string)((Button)sender).Tag, CultureInfo.InvariantCulture);
            if (popupActionHandler != null)
            {
                popupActionHandler(this, EventArgs.Empty);
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // A Deactivated that arrives once closing has begun does not raise popupCloseHandler.
            if (!closing && popupCloseHandler != null)
            {
                popupCloseHandler(this, EventArgs.Empty);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Set before the base call, so a deactivation raised while the window closes already
            // sees it.
            closing = true;
            base.OnClosing(e);
        }
    }
}
