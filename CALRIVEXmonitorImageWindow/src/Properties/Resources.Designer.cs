namespace CALRIVEX.monitor.ImageWindow.Properties {
    /// <summary>The tiles' texts (Resources.resx): the visibility-enhancement label and the print captions.</summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CALRIVEX.monitor.ImageWindow.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>Label shown on the image while visibility enhancement runs.</summary>
        internal static string msg2054 {
            get { return ResourceManager.GetString("msg2054"); }
        }

        /// <summary>Print caption of the date and time row.</summary>
        internal static string msg2118 {
            get { return ResourceManager.GetString("msg2118"); }
        }

        /// <summary>Print caption of the title row.</summary>
        internal static string msg2119 {
            get { return ResourceManager.GetString("msg2119"); }
        }
    }
}
