/*
 * Up/down state of a key, as used for SHIFT.
 */
namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// キーステータス
    /// </summary>
    internal enum KeyStatus : byte
    {
        Up = 0,
        Down = 1,
    }
}
