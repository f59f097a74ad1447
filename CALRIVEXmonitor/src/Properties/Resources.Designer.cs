namespace CALRIVEX.monitor.Properties {
    /// <summary>The monitor window's texts (Resources.resx).</summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CALRIVEX.monitor.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>Title of the monitor window.</summary>
        internal static string msg0000 {
            get { return ResourceManager.GetString("msg0000"); }
        }
    }
}
