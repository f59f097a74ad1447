// Stand-in for the configuration server client's error codes (the client library is not in the tree).
// Int constants, not an enum: callers compare them with int ErrorCode values.
namespace CALRIVEX.Lib.ASC970ServerInfo
{
    public static class ERROR_CODE970
    {
        public const int ERR970_OK = 0;
        public const int ERR970_MAPFAILD = -101;
        public const int ERR970_MAPREADFAILD = -102;
        public const int ERR970_MAPWRITEFAILD = -103;
        public const int ERR970_MAPNOTFOUND = -104;
        public const int ERR970_MAPDATASIZEOVER = -105;
        public const int ERR970_MAPBITMAPSIZEOVER = -106;
        public const int ERR970_MAPLOCKED = -107;
        public const int ERR970_MAPDELETED = -108;
        public const int ERR970_MAPOTHERFAULT = -109;
    }
}
