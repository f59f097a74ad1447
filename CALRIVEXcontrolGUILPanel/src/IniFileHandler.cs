using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// The private-profile (INI file) calls of the settings classes, in managed code with the
    /// semantics of the Win32 calls of the same names: section and key names ignore case, values
    /// lose surrounding blanks and quotes, a missing file or key gives the default, results are
    /// cut to the buffer size. A file keeps its encoding (UTF-16 with byte order mark as the
    /// settings code creates it, UTF-8 with mark, else the system code page); a file the call
    /// creates is written in the system code page.
    /// </summary>
    public static class IniFileHandler
    {
        private static readonly object lockFile = new object();

        /// <summary>
        /// Reads key of section into buf (at most size - 1 characters) and returns the number of
        /// characters copied. A null section lists the section names, a null key the keys of the
        /// section, each name ended by '\0' and the list by one more '\0' (the count leaves out
        /// the last one).
        /// </summary>
        public static uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName)
        {
            string result;
            uint ret = GetProfile(lpAppName, lpKeyName, lpDefault, nSize, lpFileName, out result);
            lpReturnedString.Length = 0;
            lpReturnedString.Append(result);
            return ret;
        }

        /// <summary>
        /// Same as GetPrivateProfileString, into a byte buffer in the system code page; the count
        /// is in bytes.
        /// </summary>
        public static uint GetPrivateProfileStringByByteArray(string lpAppName, string lpKeyName, string lpDefault, byte[] lpReturnedString, uint nSize, string lpFileName)
        {
            string result;
            GetProfile(lpAppName, lpKeyName, lpDefault, uint.MaxValue, lpFileName, out result);
            byte[] bytes = Encoding.Default.GetBytes(result);
            int size = (int)Math.Min(nSize, (uint)lpReturnedString.Length);
            if (size == 0)
            {
                return 0;
            }
            bool isList = lpAppName == null || lpKeyName == null;
            int count = bytes.Length;
            if (count > size - 1)
            {
                // Cut short: a list still ends in two nulls, a value in one.
                count = isList ? Math.Max(size - 2, 0) : size - 1;
                if (isList && count > 0)
                {
                    bytes[count - 1] = 0;
                }
            }
            Array.Copy(bytes, lpReturnedString, count);
            lpReturnedString[count] = 0;
            if (isList && count + 1 < size)
            {
                lpReturnedString[count + 1] = 0;
            }
            return (uint)count;
        }

        /// <summary>
        /// Sets key of section to lpString, adding the section and key when missing. A null key
        /// removes the section, a null value the key. Creates the file when missing.
        /// </summary>
        public static bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName)
        {
            if (lpAppName == null)
            {
                return false;
            }
            lock (lockFile)
            {
                try
                {
                    Encoding enc;
                    bool bom;
                    List<string> lines = ReadLines(lpFileName, out enc, out bom);
                    int start, end;
                    bool found = FindSection(lines, lpAppName, out start, out end);
                    if (lpKeyName == null)
                    {
                        if (found)
                        {
                            lines.RemoveRange(start, end - start);
                        }
                    }
                    else if (!found)
                    {
                        if (lpString != null)
                        {
                            lines.Add("[" + lpAppName + "]");
                            lines.Add(lpKeyName + "=" + lpString);
                        }
                    }
                    else
                    {
                        int keyLine = FindKey(lines, start, end, lpKeyName);
                        if (keyLine >= 0)
                        {
                            if (lpString == null)
                            {
                                lines.RemoveAt(keyLine);
                            }
                            else
                            {
                                lines[keyLine] = lpKeyName + "=" + lpString;
                            }
                        }
                        else if (lpString != null)
                        {
                            // After the section's last line that is not blank.
                            int pos = end;
                            while (pos > start + 1 && lines[pos - 1].Trim().Length == 0)
                            {
                                pos--;
                            }
                            lines.Insert(pos, lpKeyName + "=" + lpString);
                        }
                    }
                    WriteLines(lpFileName, lines, enc, bom);
                    return true;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                    return false;
                }
            }
        }

        private static uint GetProfile(string section, string key, string def, uint size, string file, out string result)
        {
            List<string> lines;
            lock (lockFile)
            {
                Encoding enc;
                bool bom;
                try
                {
                    lines = ReadLines(file, out enc, out bom);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                    lines = new List<string>();
                }
            }

            if (section == null || key == null)
            {
                List<string> names = new List<string>();
                int start = 0, end = lines.Count;
                if (section == null || FindSection(lines, section, out start, out end))
                {
                    for (int i = section == null ? 0 : start + 1; i < end; i++)
                    {
                        string name = section == null ? SectionName(lines[i]) : KeyName(lines[i]);
                        if (name != null && !names.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
                        {
                            names.Add(name);
                        }
                    }
                }
                result = names.Count == 0 ? string.Empty : string.Join("\0", names) + "\0";
                return (uint)result.Length;
            }

            string value = null;
            int s, e;
            if (FindSection(lines, section, out s, out e))
            {
                int keyLine = FindKey(lines, s, e, key);
                if (keyLine >= 0)
                {
                    string line = lines[keyLine];
                    value = line.Substring(line.IndexOf('=') + 1).Trim();
                    if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                    {
                        value = value.Substring(1, value.Length - 2);
                    }
                }
            }
            if (value == null)
            {
                value = def == null ? string.Empty : def.TrimEnd();
            }
            if (size == 0)
            {
                result = string.Empty;
                return 0;
            }
            if (value.Length > size - 1)
            {
                value = value.Substring(0, (int)size - 1);
            }
            result = value;
            return (uint)value.Length;
        }

        private static string SectionName(string line)
        {
            string t = line.Trim();
            int close = t.IndexOf(']');
            if (t.StartsWith("[") && close > 0)
            {
                return t.Substring(1, close - 1).Trim();
            }
            return null;
        }

        private static string KeyName(string line)
        {
            int eq = line.IndexOf('=');
            if (eq < 0 || SectionName(line) != null)
            {
                return null;
            }
            return line.Substring(0, eq).Trim();
        }

        /// <summary>
        /// First section of that name: the line of its header (start) and the line after its last
        /// line (end).
        /// </summary>
        private static bool FindSection(List<string> lines, string section, out int start, out int end)
        {
            start = -1;
            end = lines.Count;
            for (int i = 0; i < lines.Count; i++)
            {
                string name = SectionName(lines[i]);
                if (name == null)
                {
                    continue;
                }
                if (start >= 0)
                {
                    end = i;
                    break;
                }
                if (string.Equals(name, section.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    start = i;
                }
            }
            return start >= 0;
        }

        private static int FindKey(List<string> lines, int start, int end, string key)
        {
            for (int i = start + 1; i < end; i++)
            {
                if (string.Equals(KeyName(lines[i]), key.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private static List<string> ReadLines(string file, out Encoding enc, out bool bom)
        {
            enc = Encoding.Default;
            bom = false;
            List<string> lines = new List<string>();
            if (!File.Exists(file))
            {
                return lines;
            }
            byte[] data = File.ReadAllBytes(file);
            int skip = 0;
            if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
            {
                enc = new UnicodeEncoding(false, true);
                skip = 2;
            }
            else if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF)
            {
                enc = new UnicodeEncoding(true, true);
                skip = 2;
            }
            else if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
            {
                enc = new UTF8Encoding(true);
                skip = 3;
            }
            bom = skip > 0;
            string text = enc.GetString(data, skip, data.Length - skip);
            lines.AddRange(text.Replace("\r\n", "\n").Split('\n'));
            if (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
            {
                lines.RemoveAt(lines.Count - 1);
            }
            return lines;
        }

        private static void WriteLines(string file, List<string> lines, Encoding enc, bool bom)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string line in lines)
            {
                sb.Append(line).Append("\r\n");
            }
            using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                if (bom)
                {
                    byte[] preamble = enc.GetPreamble();
                    fs.Write(preamble, 0, preamble.Length);
                }
                byte[] body = enc.GetBytes(sb.ToString());
                fs.Write(body, 0, body.Length);
            }
        }
    }
}
