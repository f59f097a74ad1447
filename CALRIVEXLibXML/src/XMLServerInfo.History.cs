/*
 * Stores screen layout choices in history.xml under m_SetFilePath: a flat <config> root holding
 * <param key=... value=...> elements, where monitor-style entries carry an extra index attribute.
 * makeFile(int, int) merges one panel's open mode, chosen by Control, into that file. getOpenMode
 * reads a panel's mode back and range-checks it. getMonitorState turns the monitor-style entries
 * into a division count and display pattern per monitor window. m_SetFilePath is set only by
 * makePathXMLFiles, so before that call makeFile does nothing and the readers return defaults;
 * when the readers cannot parse the file they delete it, so the next write starts a new one.
 */
using System;
using System.Collections;

using System.IO;
using System.Xml;

using System.Text;


using System.Windows;

using Microsoft.Win32;

using CALRIVEX.Lib.XML;
using CALRIVEX.Lib.ASC970ServerInfo;
using CALRIVEX.Lib.RemoteTransObject;

using ERR970_CODE = CALRIVEX.Lib.ASC970ServerInfo.ERROR_CODE970;

namespace CALRIVEX.Lib.XML
{
	public partial class XMLServerInfo
	{
        /// <summary>
        /// M/WのためOpenModeを保存する
        /// </summary>
        /// <param name="OpenMode">Open mode 保存対象</param>
        /// <param name="Control">操作</param>
        public void makeFile(int OpenMode, int Control)
        {
            // m_SetFilePath is null or empty until makePathXMLFiles runs, and until then no
            // setting is saved.
            if (string.IsNullOrEmpty(m_SetFilePath)==false)
            {
                // Creates the history folder when needed. On later calls it already exists and is
                // left as it is.
                Directory.CreateDirectory(m_SetFilePath);

                string key = string.Empty;
                // Collects up to MAX_MONITOR_WINDOW (4) monitor-style values in file order, so
                // they can be written back after the other keys with indexes taken from that
                // order.
                string[] monitor_value = new string[MAX_MONITOR_WINDOW];
                int count_value = 0;

                // Settingsファイル名
                if (File.Exists(m_SetFilePath + HISTORY_FILE_NAME) == true)
                {
                    try
                    {
                        // Reading and rewriting use the same path. The reader is closed before the
                        // writer below opens the file, because the reader still holds it open
                        // until then.
                        using (XmlTextReader xr = new XmlTextReader(m_SetFilePath + HISTORY_FILE_NAME))
                        {
                            ArrayList list_config = new ArrayList();
                            config conf = null;

                            while (xr.Read())
                            {
                                if (xr.NodeType == XmlNodeType.Element)
                                {
                                    if (xr.LocalName.Equals("param"))
                                    {
                                        conf = new config();
                                        // Only the key and value attributes are kept here. An
                                        // index on a monitor-style entry is dropped, so rewritten
                                        // entries are renumbered by their order in the file, e.g.
                                        // entries with index 2 and 3 become 1 and 2.
                                        while (xr.MoveToNextAttribute())
                                        {
                                            if (xr.Name.Equals("key"))
                                            {
                                                conf.key = xr.Value;
                                            }
                                            else if (xr.Name.Equals("value"))
                                            {
                                                conf.value = xr.Value;
                                            }
                                        }
                                        //Add to array list
                                        list_config.Add(conf);
                                    }
                                }
                            }
                            xr.Close();

                            Hashtable key_value_paires = new Hashtable();
                            foreach (config conf_work in list_config)
                            {
                                // Params without a key are ignored for both the table and the
                                // monitor list.
                                if (string.IsNullOrEmpty(conf_work.key))
                                    continue;

                                if (conf_work.key == "monitor-style")
                                {
                                    // A fifth or later monitor-style entry is dropped and will not
                                    // be written back.
                                    if (count_value < MAX_MONITOR_WINDOW)
                                    {
                                        if (monitor_value[count_value] == null)
                                        {
                                            monitor_value[count_value] = conf_work.value;
                                            count_value++;
                                        }
                                    }
                                }
                                // For ordinary keys the last occurrence wins. monitor-style keeps
                                // only its first value in the table, but the table value is never
                                // written back, because monitor_value carries those entries.
                                if (key_value_paires.ContainsKey(conf_work.key))
                                {
                                    if (conf_work.key != "monitor-style")
                                        key_value_paires[conf_work.key] = conf_work.value;
                                }
                                else
                                {
                                    key_value_paires.Add(conf_work.key, conf_work.value);
                                }
                            }

                            // Control selects the key to set: 0 left tree style, 1 right tree
                            // style, 2 under panel, 3 controller style. Any other value leaves key
                            // empty, and the file is rewritten with its existing values only.
                            switch(Control){
                                case 0:
                                    key = StrLeftTreeStyle;
                                    break;
                                case 1:
                                    key = StrRightTreeStyle;
                                    break;
                                case 2:
                                    key = StrUnderPanel;
                                    break;
                                case 3:
                                    key = StrControllerStyle;
                                    break;
                            }
                            // Replaces the stored value or adds a new key, e.g. Control 1 with
                            // OpenMode 4 stores right-tree-style = "4".
                            if (string.IsNullOrEmpty(key) == false)
                                key_value_paires[key] = OpenMode.ToString();

                            // Hashtable Keys and Values enumerate in the same order, so keylist[i]
                            // belongs to value_ary[i]. That order is the hash order, so the params
                            // are not written back in their original file order.
                            string[] keylist = new string[key_value_paires.Count];
                            key_value_paires.Keys.CopyTo(keylist, 0);

                            string[] value_ary = new string[key_value_paires.Count];
                            key_value_paires.Values.CopyTo(value_ary, 0);

                            // Overwrites history.xml as UTF-8, with the ordinary params first and
                            // the monitor-style entries after them.
                            using (XmlTextWriter xw = new XmlTextWriter(m_SetFilePath + HISTORY_FILE_NAME, Encoding.UTF8))
                            {
                                xw.WriteStartDocument();
                                xw.WriteStartElement("config");

                                for (int i = 0; i < key_value_paires.Count; i++)
                                {
                                    // Monitor-style keys are skipped here because they are
                                    // rewritten below from monitor_value, each with its index.
                                    if (keylist[i] != "monitor-style")
                                    {
                                        xw.WriteStartElement("param");
                                        xw.WriteStartAttribute("key", "");
                                        xw.WriteString(keylist[i]);
                                        xw.WriteStartAttribute("value", "");
                                        xw.WriteString(value_ary[i]);
                                        xw.WriteEndElement();
                                    }
                                }
                                int value = 0;
                                // Each collected value gets index i + 1, e.g. values "4A" and "9"
                                // found in that order are written with index 1 and 2.
                                for (int i = 0; i < MAX_MONITOR_WINDOW; i++)
                                {
                                    if (monitor_value[i] != null)
                                    {
                                        value = i + 1;
                                        xw.WriteStartElement("param");
                                        xw.WriteStartAttribute("key", "");
                                        xw.WriteString("monitor-style");
                                        xw.WriteStartAttribute("value", "");
                                        xw.WriteString(monitor_value[i]);
                                        xw.WriteStartAttribute("index", "");
                                        xw.WriteString(value.ToString());
                                        xw.WriteEndElement();
                                    }
                                }
                                xw.WriteEndElement();
                                xw.WriteEndDocument();

                                xw.Close();
                            }

                            key_value_paires.Clear();
                            key_value_paires = null;
                            keylist = null;
                            value_ary = null;
                            list_config = null;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
                else
                {
                    // No file yet: the new file holds a single param with this key and OpenMode.
                    // If Control is outside 0..3, the param has no attributes, and the readers
                    // skip it because its key is empty.
                    try
                    {
                        using (XmlTextWriter xw_temp = new XmlTextWriter(m_SetFilePath + HISTORY_FILE_NAME, Encoding.UTF8))
                        {
                            xw_temp.WriteStartDocument();
                            xw_temp.WriteStartElement("config");
                            xw_temp.WriteStartElement("param");
                            switch (Control)
                            {
                                case 0:
                                    key = StrLeftTreeStyle;
                                    break;
                                case 1:
                                    key = StrRightTreeStyle;
                                    break;
                                case 2:
                                    key = StrUnderPanel;
                                    break;
                                case 3:
                                    key = StrControllerStyle;
                                    break;
                            }
                            if (string.IsNullOrEmpty(key) == false)
                            {
                                xw_temp.WriteStartAttribute("key", "");
                                xw_temp.WriteString(key);
                                xw_temp.WriteStartAttribute("value", "");
                                xw_temp.WriteString(OpenMode.ToString());
                            }
                            xw_temp.WriteEndElement();
                            xw_temp.WriteEndElement();
                            xw_temp.WriteEndDocument();

                            xw_temp.Close();
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// M/W用　設定ファイルのOpenModeを取得
        /// </summary>
        /// <param name="Control"></param>
        /// <returns></returns>
        public int getOpenMode(int Control)
        {
            // The result is 0 when the file, the key or a numeric value is missing, when reading
            // fails, or when the stored number is outside the panel's range.
            int OpenMode = 0;
            // Directory.Exists is false for a null or empty m_SetFilePath, so the default applies
            // until makePathXMLFiles has run.
            if (Directory.Exists(m_SetFilePath) && File.Exists(m_SetFilePath + HISTORY_FILE_NAME))
            {
                ArrayList list_config = new ArrayList();
                config conf = null;

                try
                {
                    using (XmlTextReader xr = new XmlTextReader(m_SetFilePath + HISTORY_FILE_NAME))
                    {
                        while (xr.Read())
                        {
                            if (xr.NodeType == XmlNodeType.Element)
                            {
                                if (xr.LocalName.Equals("param"))
                                {
                                    // Same param parsing as makeFile: only the key and value
                                    // attributes are read.
                                    conf = new config();
                                    while (xr.MoveToNextAttribute())
                                    {
                                        if (xr.Name.Equals("key"))
                                        {
                                            conf.key = xr.Value;
                                        }
                                        else if (xr.Name.Equals("value"))
                                        {
                                            conf.value = xr.Value;
                                        }
                                    }
                                    list_config.Add(conf);
                                }
                            }
                        }
                        xr.Close();
                    }
                }
                catch (System.Exception)
                {
                    // A file that cannot be parsed is deleted. The next makeFile call then finds
                    // no file and writes a new one, instead of failing to read this one again.
                    File.Delete(m_SetFilePath + HISTORY_FILE_NAME);
                    return OpenMode;
                }

                Hashtable key_value_paires = new Hashtable();
                if (list_config != null)
                {
                    foreach (config conf_work in list_config)
                    {
                        if (string.IsNullOrEmpty(conf_work.key))
                            continue;
                        // The last param with a given key wins, e.g. two left-tree-style params
                        // "1" and then "2" give 2.
                        if (key_value_paires.ContainsKey(conf_work.key))
                        {
                            key_value_paires[conf_work.key] = conf_work.value;
                        }
                        else
                        {
                            key_value_paires.Add(conf_work.key, conf_work.value);
                        }
                    }
                    string strOpenMode;
                    switch (Control)
                    {
                        // Ranges differ per panel: left tree and under panel accept 0..3, right
                        // tree 0..5, controller style 0..2. A stored right-tree 5 is returned, but
                        // a left-tree 5 becomes 0. A non-numeric value gives 0 because TryParse
                        // zeroes OpenMode, and a Control outside 0..3 also gives 0.
                        case 0:
                            if (key_value_paires.ContainsKey(StrLeftTreeStyle))
                            {
                                strOpenMode = key_value_paires[StrLeftTreeStyle].ToString();
                                if (int.TryParse(strOpenMode, out OpenMode))
                                {
                                    if (OpenMode < 0 || OpenMode > 3)
                                    {
                                        OpenMode = 0;
                                    }
                                }
                            }
                            break;
                        case 1:
                            if (key_value_paires.ContainsKey(StrRightTreeStyle))
                            {
                                strOpenMode = key_value_paires[StrRightTreeStyle].ToString();
                                if (int.TryParse(strOpenMode, out OpenMode))
                                {
                                    if (OpenMode < 0 || OpenMode > 5)
                                    {
                                        OpenMode = 0;
                                    }
                                }
                            }
                            break;
                        case 2:
                            if (key_value_paires.ContainsKey(StrUnderPanel))
                            {
                                strOpenMode = key_value_paires[StrUnderPanel].ToString();
                                if (int.TryParse(strOpenMode, out OpenMode))
                                {
                                    if (OpenMode < 0 || OpenMode > 3)
                                    {
                                        OpenMode = 0;
                                    }
                                }
                            }
                            break;
                        case 3:
                            if (key_value_paires.ContainsKey(StrControllerStyle))
                            {
                                strOpenMode = key_value_paires[StrControllerStyle].ToString();
                                if (int.TryParse(strOpenMode, out OpenMode))
                                {
                                    if (OpenMode < 0 || OpenMode > 2)
                                    {
                                        OpenMode = 0;
                                    }
                                }
                            }
                            break;
                    }

                    key_value_paires.Clear();
                    key_value_paires = null;

                    list_config = null;
                }
            }
            return OpenMode;
        }

        /// <summary>
        /// M/W用　モニター画面の状態取得処理
        /// </summary>
        /// <returns>ViewState型のデータ</returns>
        public MonitorState getMonitorState
        {
            get
            {
                // Every window starts as a single view (ViewDiv 1) with pattern 0. These values
                // stay when the file is missing or unreadable, and for any window without a usable
                // entry.
                MonitorState res = new MonitorState();
                for (int i = 0; i < MAX_MONITOR_WINDOW; i++)
                {
                    res.ViewDiv[i] = 1;
                    res.DispPatern[i] = 0;
                }

                //Settingsファイルが存在する場合
                if (Directory.Exists(m_SetFilePath) && File.Exists(m_SetFilePath + HISTORY_FILE_NAME))
                {
                    ArrayList list_config = new ArrayList();
                    config conf = null;

                    try
                    {
                        // Besides key and value, the index attribute written by the makeFile
                        // methods is read here, so each monitor-style entry can be tied to its
                        // window.
                        using (XmlTextReader xr = new XmlTextReader(m_SetFilePath + HISTORY_FILE_NAME))
                        {
                            while (xr.Read())
                            {
                                if (xr.NodeType == XmlNodeType.Element)
                                {
                                    if (xr.LocalName.Equals("param"))
                                    {
                                        conf = new config();
                                        while (xr.MoveToNextAttribute())
                                        {
                                            if (xr.Name.Equals("key"))
                                            {
                                                conf.key = xr.Value;
                                            }
                                            else if (xr.Name.Equals("value"))
                                            {
                                                conf.value = xr.Value;
                                            }
                                            else if (xr.Name.Equals("index"))
                                            {
                                                conf.index = xr.Value;
                                            }
                                        }
                                        //リストに格納
                                        list_config.Add(conf);
                                    }
                                }
                            }
                            xr.Close();
                        }
                    }
                    catch (System.Exception)
                    {
                        // An unreadable file is deleted, as in getOpenMode, and the defaults are
                        // returned.
                        File.Delete(m_SetFilePath + HISTORY_FILE_NAME);
                        return res;
                    }

                    if (list_config != null)
                    {
                        Hashtable key_value_paires = new Hashtable();
                        // monitor_style maps the index text of each monitor-style entry to its
                        // style code.
                        Hashtable monitor_style = new Hashtable();
                        // keycnt numbers monitor-style entries that carry no index: such an entry
                        // takes the number after the previous monitor-style entry. For example,
                        // entries with index 2, none, none become 2, 3, 4, and a first entry
                        // without an index becomes 1.
                        int keycnt = 1;
                        foreach (config conf_work in list_config)
                        {
                            if (string.IsNullOrEmpty(conf_work.key))
                                continue;
                            if (key_value_paires.ContainsKey(conf_work.key))
                            {
                                key_value_paires[conf_work.key] = conf_work.value;
                            }
                            else
                            {
                                key_value_paires.Add(conf_work.key, conf_work.value);
                            }
                            if (conf_work.key == "monitor-style")
                            {
                                if (conf_work.index == null)
                                {
                                    conf_work.index = keycnt.ToString();
                                }
                                else
                                {
                                    keycnt = int.Parse(conf_work.index);
                                }
                                keycnt++;
                                // A later entry with the same index replaces the earlier one.
                                if (monitor_style.ContainsKey(conf_work.index))
                                {
                                    monitor_style[conf_work.index] = conf_work.value;
                                }
                                else
                                {
                                    monitor_style.Add(conf_work.index, conf_work.value);
                                }
                            }
                        }

                        for (int i = 0; i < MAX_MONITOR_WINDOW; i++)
                        {
                            int tmp_i = i + 1;
                            // Window i uses the entry with index i + 1. The lookup is by exact
                            // string, so an index "01" never matches. Without an entry, the
                            // fallback "1A" gives division 1 and pattern 0.
                            string tmp_key = "1A";
                            if (monitor_style.ContainsKey(tmp_i.ToString()))
                            {
                                tmp_key = monitor_style[tmp_i.ToString()].ToString();
                            }
                            if (!string.IsNullOrEmpty(tmp_key))
                            {
                                short tmp_value;
                                // A plain number is a division count and is kept only if it is 1,
                                // 4, 7, 9, 10, 13 or 16, with the pattern left at 0. Any other
                                // number skips the window, which keeps its defaults.
                                if (short.TryParse(tmp_key, out tmp_value))
                                {
                                    switch (tmp_value)
                                    {
                                        case 1:
                                        case 4:
                                        case 9:
                                        case 7:
                                        case 10:
                                        case 13:
                                        case 16:
                                            break;
                                        default:
                                            continue;
                                    }
                                    res.ViewDiv[i] = tmp_value;
                                }
                                else
                                {
                                    // Otherwise the text is a code as written by
                                    // makeFile(MonitorState): "1A".."1P" mean division 1 with
                                    // pattern 0..15, and "4A".."4D" mean division 4 with pattern
                                    // 0..3. For example, "1C" gives ViewDiv 1 and DispPatern 2; an
                                    // unknown code falls back to 1 and 0.
                                    short value1 = 1;
                                    short value2 = 0;
                                    switch (tmp_key)
                                    {
                                        case "1A":
                                            value1 = 1;
                                            value2 = 0;
                                            break;
                                        case "1B":
                                            value1 = 1;
                                            value2 = 1;
                                            break;
                                        case "1C":
                                            value1 = 1;
                                            value2 = 2;
                                            break;
                                        case "1D":
                                            value1 = 1;
                                            value2 = 3;
                                            break;
                                        case "1E":
                                            value1 = 1;
                                            value2 = 4;
                                            break;
                                        case "1F":
                                            value1 = 1;
                                            value2 = 5;
                                            break;
                                        case "1G":
                                            value1 = 1;
                                            value2 = 6;
                                            break;
                                        case "1H":
                                            value1 = 1;
                                            value2 = 7;
                                            break;
                                        case "1I":
                                            value1 = 1;
                                            value2 = 8;
                                            break;
                                        case "1J":
                                            value1 = 1;
                                            value2 = 9;
                                            break;
                                        case "1K":
                                            value1 = 1;
                                            value2 = 10;
                                            break;
                                        case "1L":
                                            value1 = 1;
                                            value2 = 11;
                                            break;
                                        case "1M":
                                            value1 = 1;
                                            value2 = 12;
                                            break;
                                        case "1N":
                                            value1 = 1;
                                            value2 = 13;
                                            break;
                                        case "1O":
                                            value1 = 1;
                                            value2 = 14;
                                            break;
                                        case "1P":
                                            value1 = 1;
                                            value2 = 15;
                                            break;
                                        case "4A":
                                            value1 = 4;
                                            value2 = 0;
                                            break;
                                        case "4B":
                                            value1 = 4;
                                            value2 = 1;
                                            break;
                                        case "4C":
                                            value1 = 4;
                                            value2 = 2;
                                            break;
                                        case "4D":
                                            value1 = 4;
                                            value2 = 3;
                                            break;
                                    }
                                    res.ViewDiv[i] = value1;
                                    res.DispPatern[i] = value2;
                                }
                            }
                        }
                        key_value_paires.Clear();
                        key_value_paires = null;
                    }
                }
                return res;
            }
        }
	} // CLASS END
} // NAME SPACE END
