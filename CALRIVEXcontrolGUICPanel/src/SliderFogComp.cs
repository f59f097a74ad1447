using System.Windows.Controls;

namespace CALRIVEX.control.GUI.CPanel
{
    /// <summary>
    /// The fog compensation level slider: whole levels, so each step of the －/＋ buttons
    /// (Slider.DecreaseSmall/IncreaseSmall) changes the level sent by one.
    /// </summary>
    public class SliderFogComp : Slider
    {
        public SliderFogComp()
        {
            this.SmallChange = 1;
            this.LargeChange = 1;
            this.TickFrequency = 1;
            this.IsSnapToTickEnabled = true;
        }
    }
}
