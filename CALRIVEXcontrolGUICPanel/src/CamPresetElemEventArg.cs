using System;

namespace CALRIVEX.control.GUI.CPanel
{
    /// <summary>Preset: mode 0 numbered preset, 3 home position; PositionSet true = register, false = recall.</summary>
    public class CamPresetElemEventArg : EventArgs
    {
        public short PresetMode { get; set; }
        public short PresetNumber { get; set; }
        public bool PositionSet { get; set; }
    }
}
