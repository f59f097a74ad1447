using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using CALRIVEX.Lib.Cu950;
using Xunit;

namespace CALRIVEX.Tests.Cu950
{
    /// <summary>
    /// The CU-950 link through a real loopback socket on its fixed port 7001; the tests share the
    /// port, so they run one at a time.
    /// </summary>
    [Collection("Cu950 port 7001")]
    public class Cu950ControllerTests : IDisposable
    {
        private readonly Cu950Controller _controller = new Cu950Controller();
        private readonly List<string> _events = new List<string>();
        private KeypadClient _keypad;
        private readonly EventHandler<Cu950KeyEventArgs> _keyUp;

        public Cu950ControllerTests()
        {
            _controller.KeyDownEX += (s, e) => Add("Down " + e.Function + " " + e.Number);
            _keyUp = (s, e) => Add("Up " + e.Function + " " + e.Number);
            _controller.KeyUpEX += _keyUp;
            _controller.KeyPressEX += (s, e) => Add("Press " + e.Function + " " + e.Number);
            _controller.JoystickMove += (s, e) => Add("Joy " + e.Pan + " " + e.Tilt + " " + e.Zoom + " " + e.Direction);
            _controller.Error += (s, e) => Add("Error " + e.ErrorType);
            Assert.True(_controller.Start());
        }

        public void Dispose()
        {
            if (_keypad != null)
                _keypad.Dispose();
            _controller.Stop();
            _controller.Dispose();
        }

        private void Add(string ev)
        {
            lock (_events) _events.Add(ev);
        }

        private void WaitEvent(string ev, int timeoutMs = 3000)
        {
            KeypadClient.WaitFor(() => { lock (_events) return _events.Contains(ev); }, timeoutMs);
        }

        /// <summary>
        /// Connects a keypad sending keep-alives and waits for the main screen (5 s after connect).
        /// </summary>
        private void ConnectOnMainScreen()
        {
            _keypad = new KeypadClient(true);
            _keypad.WaitLine('b', l => l.StartsWith("MON"), 10000);
        }

        /// <summary>Press and release of a push switch.</summary>
        private void Key(char key)
        {
            _keypad.Send("A" + key + "+");
            _keypad.Send("A" + key + "-");
        }

        [Fact]
        public void FunctionKeysOnTheMainScreenRaiseDownPressAndUp()
        {
            ConnectOnMainScreen();

            _keypad.Send("AO+");
            WaitEvent("Down Wiper 0");
            _keypad.WaitLine('a', l => l.StartsWith("Wiper ON"));
            // While held, each keep-alive repeats KeyDownEX.
            KeypadClient.WaitFor(() => { lock (_events) return _events.FindAll(e => e == "Down Wiper 0").Count >= 2; }, 3000);
            _keypad.Send("AO-");
            WaitEvent("Up Wiper 0");
            _keypad.WaitLine('a', l => l.StartsWith("Wiper OFF"));

            Key('i');
            WaitEvent("Press Display1Screen 0");

            // With no KeyUpEX handler, the release still ends the repeats.
            _controller.KeyUpEX -= _keyUp;
            lock (_events) _events.Clear();
            _keypad.Send("Ap+");
            WaitEvent("Down IrisClose 0");
            _keypad.Send("Ap-");
            Key('i');
            WaitEvent("Press Display1Screen 0");
            Thread.Sleep(2500);
            lock (_events) Assert.Single(_events.FindAll(e => e == "Down IrisClose 0"));
        }

        [Fact]
        public void JoystickGivesSignedPanTiltAndZoom()
        {
            _keypad = new KeypadClient(false);

            _keypad.Send("Bb1A0F3");
            WaitEvent("Joy -26 15 3 b");
            _keypad.Send("Bb1A0F3");
            _keypad.Send("Bh05107");
            WaitEvent("Joy -5 -16 -3 h");
            _keypad.Send("B@00000");
            WaitEvent("Joy 0 0 0 @");
            lock (_events) Assert.Equal(3, _events.Count);

            // A frame that arrives in two parts, a poll apart, still counts.
            _keypad.SendRaw("\u0002Bh05");
            Thread.Sleep(300);
            _keypad.SendRaw("107\u0003");
            KeypadClient.WaitFor(() => { lock (_events) return _events.Count == 4; }, 3000);
            lock (_events) Assert.Equal("Joy -5 -16 -3 h", _events[3]);
        }

        [Fact]
        public void DigitsBuildTheNumberShownOnLine1AndGoWithTheKey()
        {
            ConnectOnMainScreen();

            Key('1'); Key('2'); Key('3');
            _keypad.WaitLine('a', l => l.TrimEnd().EndsWith(" 123"));
            // Four digits at most: older digits roll off the left.
            Key('4'); Key('5');
            _keypad.WaitLine('a', l => l.TrimEnd().EndsWith(" 2345"));

            Key('D');
            WaitEvent("Press PresetCall 2345");
            _keypad.WaitLine('a', l => l.StartsWith("PresetCall 2345"));
        }

        [Fact]
        public void MpuStatusChangesBothLcdLines()
        {
            ConnectOnMainScreen();
            // The guide of the last key gives way to the status that follows.
            Key('1'); Key('2'); Key('D');
            _keypad.WaitLine('a', l => l.StartsWith("PresetCall 12"));

            Cu950MpuStatus status = new Cu950MpuStatus { MonitorID = 2, CameraID = 15, DvrID = 0, TourType = 1, TourPause = true, MonitorLocked = true, AlarmID = 3, AlarmStatus = EAlarmStatus.AlarmActive };
            _controller.RecvMpuStatus(status);

            _keypad.WaitLine('a', l => l.StartsWith("CAM15 "));
            // The line is full: the alarm stays whole, the other states give way.
            _keypad.WaitLine('b', l => l == "MON2 SEQ1 PAU A3:ACT");
            Assert.True(_controller.IsSelectCamera);
            Assert.Equal(15, _controller.CurrentSelID);
            Assert.Equal(1, _controller.CurTourType);
            // A paused tour turns the right key into a sequence step.
            Key('H');
            WaitEvent("Press IncSeqStep 0");
        }

        [Fact]
        public void MpuErrorIsShownOnLine1ForTwoSeconds()
        {
            ConnectOnMainScreen();
            string normal = _keypad.Last('a');

            _controller.RecvMpuError(new Cu950MpuError(5, -1, -1));
            _keypad.WaitLine('a', l => l.TrimEnd() == "E5 ERROR");
            _keypad.WaitLine('a', l => l == normal, 4000);

            // Without SHIFT the search key is not available: the library shows its own error.
            Key('T');
            _keypad.WaitLine('a', l => l == "E34816 NOT AVAILABLE");
        }

        [Fact]
        public void AlarmLightsTheLedAndSoundsTheBuzzer()
        {
            _keypad = new KeypadClient(false);
            _keypad.WaitLine('c', l => l == "000000000000");

            _controller.RecvMpuAlarm(1, new[] { 7, 8 }, new short[] { 1, 2 });
            _keypad.WaitLine('c', l => l == "100000000000");
            _keypad.WaitLine('d', l => l == "F");

            _controller.RecvMpuAlarm(1, new[] { 8 }, new short[] { 4 });
            _keypad.WaitLine('c', l => l == "000000000000");
            Assert.Equal(1, _keypad.Count("dF"));
        }

        [Fact]
        public void PortInUseAndLinkTimeoutRaiseError()
        {
            using (Cu950Controller second = new Cu950Controller())
            {
                ErrorType error = ErrorType.None;
                second.Error += (s, e) => error = e.ErrorType;
                Assert.False(second.Start());
                Assert.Equal(ErrorType.PortRepeatError, error);
            }

            // A keypad that sends nothing is dropped after 10 s ...
            _keypad = new KeypadClient(false);
            KeypadClient.WaitFor(() => _keypad.ClosedByHost, 13000);
            lock (_events) Assert.Empty(_events);

            // ... and the 180 s deadline without "@CU650" raises Error; it is brought forward here.
            object middle = typeof(Cu950Controller).GetField("_middleLayer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_controller);
            middle.GetType().GetField("_linkCodeTimeout2", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(middle, DateTime.Now);
            WaitEvent("Error ConnectTimeoutError");
        }
    }
}
