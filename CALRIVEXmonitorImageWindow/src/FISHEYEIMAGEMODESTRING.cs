/*
 * Gathers the fisheye auto mode names as string constants, so that callers compare and pass the
 * same literal values. The combined modes join single-mode tokens with an underscore. For example,
 * PANO_SPTZ equals PANORAMA + "_" + SINGLEPTZ, and FISH4M_QPTZ equals FISHEYE_4M + "_" + QUADPTZ.
 * A leading "1m_" marks a variant of a base mode, as in PANORAMA_1M and WPANORAMA_1M. The values
 * are fixed at compile time, so a changed value is copied into every assembly that references it
 * only when that assembly is rebuilt.
 */
namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// FISHEYE AUTO MODE string definition
    /// </summary>
    public class FISHEYEIMAGEMODESTRING
    {
        public const string FISHEYE_3M = "3m_fisheye";
        public const string FISHEYE_1_3M = "1.3m_fisheye";
        public const string SINGLEPTZ = "SinglePTZ";
        public const string QUADPTZ = "QuadPTZ";
        public const string PANORAMA = "panorama";
        public const string PANORAMA_1M ="1m_panorama";
        public const string WPANORAMA = "wpanorama";
        public const string WPANORAMA_1M = "1m_wpanorama";
        public const string PANO_SPTZ = "panorama_SinglePTZ";
        public const string PANO_QPTZ = "panorama_QuadPTZ";
        public const string WPANO_SPTZ = "wpanorama_SinglePTZ";
        public const string WPANO_QPTZ = "wpanorama_QuadPTZ";
        /// <summary>
        /// Despite the 2M in the name, the value holds the 1.3m_fisheye token, the same one used by
        /// FISHEYE_1_3M.
        /// </summary>
        public const string PANO2M_FISH = "panorama_1.3m_fisheye";
        public const string PANO1M_FISH = "1m_panorama_1.3m_fisheye";
        public const string WPANO2M_FISH = "wpanorama_1.3m_fisheye";
        public const string WPANO1M_FISH = "1m_wpanorama_1.3m_fisheye";
        public const string FISH_QPTZ = "1.3m_fisheye_QuadPTZ";
        /// <summary>
        /// This value does not follow the joined-token pattern of the other combined modes.
        /// </summary>
        public const string QUADSTREAM = "4stream";
        public const string FISHEYE_4M = "4m_fisheye";
        public const string FISHEYE_9M = "9m_fisheye";
        public const string FISH4M_WPANO = "4m_fisheye_wpanorama";
        public const string FISH4M_QPTZ = "4m_fisheye_QuadPTZ";
        public const string FISH4M_PANO = "4m_fisheye_panorama";
        public const string FISH8M_WPANO = "8m_fisheye_wpanorama";
        public const string FISH8M_QPTZ = "8m_fisheye_QuadPTZ";
        public const string FISH8M_PANO = "8m_fisheye_panorama";
    }
}
