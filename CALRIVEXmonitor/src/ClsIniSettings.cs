using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// Decoder and file settings of the monitor window, read by LoadSettings from the [Monitor]
    /// section of CALRIVEXmonitor.ini beside the program ("key=value" lines; ';' starts a comment).
    /// A key that is missing or not a number keeps its default.
    /// </summary>
    public class ClsIniSettings
    {
        private const string Section = "Monitor";

        /// <summary>The settings file; its folder is the INI folder the window reports at start-up.</summary>
        public string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CALRIVEXmonitor.ini");

        /// <summary>Display mode of the tiles (UserView.DispMode).</summary>
        public int DispMode { get; private set; }
        /// <summary>RGB range of H.264 pictures (UserView.H264ColorRangeMode).</summary>
        public int H264ColorRangeMode { get; private set; }
        /// <summary>Decoding resolution mode (UserView.DecResolutionMode).</summary>
        public int DecResolutionMode { get; private set; }
        /// <summary>1: H.264 is decoded by the hardware (Quick Sync Video) in live view; 0: by software.</summary>
        public int QuickSyncVideo { get; private set; }
        /// <summary>Processing mode handed to visibility enhancement (0 CPU, 1 GPU).</summary>
        public int VEUseGPU { get; private set; }
        /// <summary>First of the ports the tiles receive MPEG-4/H.264 on (two a tile).</summary>
        public int StreamBasePort { get; private set; }
        /// <summary>Folder the snapshot button saves pictures to.</summary>
        public string SnapShotFolder { get; private set; }

        public ClsIniSettings()
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            DispMode = 0;
            H264ColorRangeMode = 0;
            DecResolutionMode = 0;
            QuickSyncVideo = 0;
            VEUseGPU = 0;
            StreamBasePort = 10000;
            SnapShotFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "CALRIVEX");
        }

        /// <summary>Reads the settings file; false (and the defaults) when it cannot be read.</summary>
        public bool LoadSettings()
        {
            SetDefaults();
            string[] lines;
            try
            {
                lines = File.ReadAllLines(FilePath);
            }
            catch (Exception)
            {
                return false;
            }
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool inSection = false;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (inSection && eq > 0)
                {
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            DispMode = ReadInt(values, "DispMode", DispMode);
            H264ColorRangeMode = ReadInt(values, "H264ColorRangeMode", H264ColorRangeMode);
            DecResolutionMode = ReadInt(values, "DecResolutionMode", DecResolutionMode);
            QuickSyncVideo = ReadInt(values, "QuickSyncVideo", QuickSyncVideo);
            VEUseGPU = ReadInt(values, "VEUseGPU", VEUseGPU);
            StreamBasePort = ReadInt(values, "StreamBasePort", StreamBasePort);
            string folder;
            if (values.TryGetValue("SnapShotFolder", out folder) && folder.Length > 0)
            {
                SnapShotFolder = folder;
            }
            return true;
        }

        private static int ReadInt(Dictionary<string, string> values, string key, int def)
        {
            string text;
            int value;
            return values.TryGetValue(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : def;
        }
    }
}
