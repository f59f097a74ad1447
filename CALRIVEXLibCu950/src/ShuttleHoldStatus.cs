/*
 * Shuttle hold state. While On, joystick and shuttle input is dropped.
 */
namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// シャトルホールドステータス
    /// </summary>
    internal enum ShuttleHoldStatus : byte
    {
        Off = 0,
        On = 1,
    }
}
