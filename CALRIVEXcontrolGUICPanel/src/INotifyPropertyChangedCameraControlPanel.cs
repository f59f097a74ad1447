using System.ComponentModel;
using CALRIVEX.Lib.Common;

namespace CALRIVEX.control.GUI.CPanel
{
    /// <summary>The panel's DataContext: the fog compensation level the slider is bound to.</summary>
    public class INotifyPropertyChangedCameraControlPanel : INotifyPropertyChanged
    {
        private double _fogCompLevel = (double)Consts.VAL_NUMBER.NUM_0;

        public event PropertyChangedEventHandler PropertyChanged;

        public double FogCompLevel
        {
            get { return _fogCompLevel; }
            set
            {
                if (_fogCompLevel == value)
                {
                    return;
                }
                _fogCompLevel = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("FogCompLevel"));
                }
            }
        }

        /// <summary>Back to level 0, the level the reset command leaves the camera at.</summary>
        public void FogCompLevelReset()
        {
            FogCompLevel = (double)Consts.VAL_NUMBER.NUM_0;
        }
    }
}
