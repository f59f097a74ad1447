namespace CALRIVEX.control.GUI.CPanel.Properties {
    /// <summary>The panel's texts (Resources.resx): the video-server preset register/delete confirmations.</summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CALRIVEX.control.GUI.CPanel.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string msg1467 {
            get { return ResourceManager.GetString("msg1467"); }
        }

        internal static string msg1468 {
            get { return ResourceManager.GetString("msg1468"); }
        }

        internal static string msg1469 {
            get { return ResourceManager.GetString("msg1469"); }
        }

        internal static string msg1470 {
            get { return ResourceManager.GetString("msg1470"); }
        }

        internal static string msg1471 {
            get { return ResourceManager.GetString("msg1471"); }
        }

        internal static string msg1472 {
            get { return ResourceManager.GetString("msg1472"); }
        }

        internal static string msg1473 {
            get { return ResourceManager.GetString("msg1473"); }
        }

        internal static string msg1474 {
            get { return ResourceManager.GetString("msg1474"); }
        }
    }
}
