/*
 * Each enum relies on implicit numbering: apart from NUM_0, no member has an explicit value, so
 * each member's code is its zero-based position in its enum.
 */
namespace CALRIVEX.Lib.Common
{
    /// <summary>
    /// Control codes the camera control panel sends to its host (cast to Int16).
    /// </summary>
    public static class Consts
    {
        public enum VAL_NUMBER
        {
            NUM_0 = 0,
        }

        public enum BACKFOCUSCONTROL
        {
            MODE,
            ADJUSTINGTYPE,
            ADJUSTING,
        }

        public enum BACKFOCUS_MODE
        {
            AUTO,
        }

        /// <summary>
        /// STOP is 0, FAR 1 and NEAR 2, so (Int16)BACKFOCUS_ADJUSTING.NEAR gives 2.
        /// </summary>
        public enum BACKFOCUS_ADJUSTING
        {
            STOP,
            FAR,
            NEAR,
        }

        public enum CAMERAIMAGESETUP_MODE
        {
            DYNAMIC_OFF,
            DYNAMIC_ON,
        }

        /// <summary>
        /// CAMERAMENUPLUSE is 0 and CAMERAMENUINIT 9; inserting or moving a member shifts every
        /// later code.
        /// </summary>
        public enum CAMERAMENUCONTROL
        {
            CAMERAMENUPLUSE,
            CAMERAMENUMINUS,
            CAMERAMENUUP,
            CAMERAMENUDOWN,
            CAMERAMENULEFT,
            CAMERAMENURIGHT,
            CAMERAMENUENTER,
            CAMERAMENUESCAPE,
            CAMERAMENURESET,
            CAMERAMENUINIT,
        }

        public enum FOGCOMP_CONTROL
        {
            FOGCOMP_OFF,
            FOGCOMP_ON,
            FOGCOMP_RESET,
            FOGCOMP_DEFAULT,
        }
    }
}
