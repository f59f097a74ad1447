namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// キーの種別
    /// </summary>
    internal enum KeyType : byte
    {
        /// <summary>
        /// Used as the wildcard in Count and MakeKeepList and as the "not held" result of
        /// CheckKeyType.
        /// </summary>
        NoAppointment = 0,

        /// <summary>
        /// プッシュスイッチ
        /// </summary>
        PushSwitch = 1,

        /// <summary>
        /// ジョイスティック
        /// </summary>
        Joystick = 2,

        /// <summary>
        /// ジョグダイヤル
        /// </summary>
        JogDial = 3,

        /// <summary>
        /// シャトルリング
        /// </summary>
        Shuttling = 4
    }
}
