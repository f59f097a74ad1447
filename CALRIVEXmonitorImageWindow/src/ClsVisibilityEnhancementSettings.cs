using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// Visibility enhancement settings (snow/rain removal, contrast (DTCC), frame synthesis and the
    /// mask area) that UserView.VEStart applies to the camera control. LoadSettings reads them from
    /// the settings file VisibilityEnhancement.xml beside the program: one element per VEParams
    /// field (SnowEnable, DtccLevel, ...), and MaskX/MaskY/MaskWidth/MaskHeight and
    /// MaskImageWidth/MaskImageHeight for the mask. A value that is missing or not a number keeps
    /// its default (everything disabled, 0).
    /// </summary>
    public class ClsVisibilityEnhancementSettings
    {
        public enum EnableFlagType { SetDisable = 0 }

        public class VEParams
        {
            public int SnowEnable;
            public int SnowMode;
            public int SnowLevel;
            public int DtccEnable;
            public int DtccMode;
            public int DtccLevel;
            public int DtccBrightness;
            public int DtccColorLevel;
            public int DtccCSize;
            public int FrmEnable;
            public int FrmType;
            public int FrmPrecision;
            public int FrmRange;
            public int FrmDetectMode;
            public int FrmDetectLevel;
            public int FrmNoiseLevel;
            public int MaskEnable;
            public Rectangle MaskArea;
            public Size MaskAreaImageSize;
        }

        /// <summary>The settings file; by default VisibilityEnhancement.xml beside the program.</summary>
        public string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VisibilityEnhancement.xml");

        /// <summary>The settings read by the last LoadSettings.</summary>
        public VEParams Params { get; private set; }

        public ClsVisibilityEnhancementSettings()
        {
            Params = new VEParams();
        }

        /// <summary>Reads the settings file; false (and the defaults) when it is missing or not XML.</summary>
        public bool LoadSettings()
        {
            VEParams param = new VEParams();
            Params = param;
            XElement root;
            try
            {
                root = XDocument.Load(FilePath).Root;
            }
            catch (Exception)
            {
                return false;
            }
            foreach (FieldInfo field in typeof(VEParams).GetFields())
            {
                if (field.FieldType == typeof(int))
                {
                    field.SetValue(param, ReadInt(root, field.Name));
                }
            }
            param.MaskArea = new Rectangle(ReadInt(root, "MaskX"), ReadInt(root, "MaskY"), ReadInt(root, "MaskWidth"), ReadInt(root, "MaskHeight"));
            param.MaskAreaImageSize = new Size(ReadInt(root, "MaskImageWidth"), ReadInt(root, "MaskImageHeight"));
            return true;
        }

        private static int ReadInt(XElement root, string name)
        {
            XElement element = root.Element(name);
            int value;
            return (element != null && int.TryParse(element.Value.Trim(), out value)) ? value : 0;
        }
    }
}
