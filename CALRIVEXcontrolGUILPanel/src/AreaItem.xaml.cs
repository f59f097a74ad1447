/*
 * Shows one area as a clickable button whose ID and title are stored directly in its two text
 * elements. It also carries a map number and a selection flag that the owning panel sets. A click
 * is passed on through ItemClicked only while the item is not marked selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
 
namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Interaction logic for vmsareaItem
    /// </summary>
    public partial class AreaItem : UserControl
    {
        public event RoutedEventHandler ItemClicked;
  
        public AreaItem()
        {
            InitializeComponent();
        }
 
        #region Properties
        
        //Property IDstring
        public string ID
        {
            get
            {
                return this.AreaID.Text;
            }
            set
            {
                this.AreaID.Text = value;
            }
        }

        //Property Title
        public string Title
        {
            get
            {
                return this.AreaName.Text;
            }
            set
            {
                this.AreaName.Text = value;
            }
        }
        //是否被選中
        private bool isSelected = false;
        public bool isItemSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                this.isSelected = value;
            }
        }

        public Int32 MapID { get; set; }

        #endregion
 
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The flag is never changed inside this control, only by the panel, so a selected item
            // ignores clicks until the panel clears its flag again.
            if ((!this.isSelected) && ItemClicked != null)
            {
                ItemClicked(this, e);
            }
        }
    }
}
