/*
 * Writes integer and string values under a unique subkey of HKEY_LOCAL_MACHINE and checks how
 * reads fall back to a default. Dispose removes the whole subkey tree and passes false so it does
 * not throw when the key is absent.
 */
using System;
using CALRIVEX.Lib.RegistryAccess;
using Microsoft.Win32;
using Xunit;

namespace CALRIVEX.Tests.Lib
{
    public class RegAccessTests : IDisposable
    {
        private readonly string subKey = @"SOFTWARE\Lorvolin\ASM970\Test" + Guid.NewGuid().ToString("N");
        private readonly ClsRegAccess reg = new ClsRegAccess();

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(subKey, false);
        }

        [Fact]
        public void WrittenValuesAreReadBack()
        {
            Assert.True(reg.setRegData(subKey, "Monitor Enabled", 3));
            Assert.True(reg.setRegistString(subKey, "MonitorLogDir", "/tmp/log"));

            // After the name come the default and the lower and upper bounds. 3 lies inside 0..4,
            // so the stored value comes back.
            Assert.Equal(3, reg.getRegData(subKey, "Monitor Enabled", 1, 0, 4));
            string dir;
            Assert.True(reg.getRegist(subKey, "MonitorLogDir", out dir));
            Assert.Equal("/tmp/log", dir);
            // The string overload with a default returns the stored text, not the "x" default.
            Assert.Equal("/tmp/log", reg.getRegData(subKey, "MonitorLogDir", "x"));
        }

        [Fact]
        public void GetRegDataGivesTheDefaultWhenMissingUnreadableOrOutOfRange()
        {
            reg.setRegData(subKey, "Low", 0);
            reg.setRegData(subKey, "High", 17);
            reg.setRegData(subKey, "Edge", 16);
            reg.setRegistString(subKey, "Text", "abc");
            reg.setRegistString(subKey, "Number", "12");

            Assert.Equal(9, reg.getRegData(subKey, "Missing", 9));
            Assert.Equal(9, reg.getRegData(subKey, "Text", 9));
            // A string value that parses as a number is accepted: "12" gives 12, while "abc" on
            // the line above gives the default 9.
            Assert.Equal(12, reg.getRegData(subKey, "Number", 9));
            // The default may itself lie outside the range (EnableRecvFrmBuffering: 0, 1..999).
            Assert.Equal(0, reg.getRegData(subKey, "Low", 0, 1, 999));
            // 17 is above the upper bound 16 and gives the default 9, while 16 itself is kept on
            // the next line, so the upper bound is inclusive.
            Assert.Equal(9, reg.getRegData(subKey, "High", 9, 0, 16));
            Assert.Equal(16, reg.getRegData(subKey, "Edge", 9, 0, 16));
            Assert.Equal("2.0", reg.getRegData(subKey, "Missing", "2.0"));
            string value;
            // A missing value makes getRegist return false and set the out string to null.
            Assert.False(reg.getRegist(subKey, "Missing", out value));
            Assert.Null(value);
        }
    }
}
