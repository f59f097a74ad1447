using System;
using Microsoft.Win32;

namespace CALRIVEX.Lib.RegistryAccess
{
    /// <summary>
    /// Reads and writes the program's settings under HKEY_LOCAL_MACHINE (sub-keys such as
    /// SOFTWARE\Lorvolin\ASM970\System). A value that is missing or cannot be read gives the
    /// default passed in.
    /// </summary>
    public class ClsRegAccess
    {
        /// <summary>Reads a number; the default when it is missing or not a number.</summary>
        public int getRegData(string subKey, string name, int defaultValue)
        {
            try
            {
                object value = ReadValue(subKey, name);
                return value == null ? defaultValue : Convert.ToInt32(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>Reads a number; the default also when it lies outside min..max.</summary>
        public int getRegData(string subKey, string name, int defaultValue, int min, int max)
        {
            int value = getRegData(subKey, name, defaultValue);
            return (value < min || value > max) ? defaultValue : value;
        }

        /// <summary>Reads a value as text; the default when it is missing.</summary>
        public string getRegData(string subKey, string name, string defaultValue)
        {
            string value;
            return getRegist(subKey, name, out value) ? value : defaultValue;
        }

        /// <summary>Reads a value as text; false (and null) when it is missing.</summary>
        public bool getRegist(string subKey, string name, out string value)
        {
            value = null;
            try
            {
                object data = ReadValue(subKey, name);
                if (data == null)
                {
                    return false;
                }
                value = data.ToString();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool setRegData(string subKey, string name, int value)
        {
            return WriteValue(subKey, name, value, RegistryValueKind.DWord);
        }

        public bool setRegistString(string subKey, string name, string value)
        {
            return WriteValue(subKey, name, value, RegistryValueKind.String);
        }

        private static object ReadValue(string subKey, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        private static bool WriteValue(string subKey, string name, object value, RegistryValueKind kind)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey))
                {
                    key.SetValue(name, value, kind);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
