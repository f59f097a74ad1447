/*
 * Keeps per-section cropping and layout settings in an INI file and moves them between that file
 * and the public Infos dictionary. Load lists every section of the file and keeps only names made
 * of two space-separated parts whose second part is an integer. For each such section it builds
 * one ClsCroppingInfo from the CropFlag, CropMode, crop and layout keys. Save walks Infos and
 * writes back either every section or the one named by ipa and ch, limited to the keys picked by a
 * SaveTargetType value. When Load had to fall back to a default, it calls Save for all sections so
 * the file is rewritten from what was loaded; both methods return 0, or -1 after tracing a caught
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Both methods use the inherited filePath for every profile read and write, and Save also uses
    /// the inherited dirPath to create the folder. Load must run, or Infos must be filled by the
    /// caller, before Save has anything to write, because Save only writes sections present in
    /// Infos.
    /// </summary>
    public class ClsCroppingSettings : ClsIniFileSettingBase
    {
        /// <summary>
        /// 保存対象の種別
        /// </summary>
        public enum SaveTargetType
        {
            /// <summary>
            /// Makes Save write every key of each selected section: CropMode, CropFlag, all 25 crop
            /// keys and all 30 layout keys. Load passes this value when it repairs the file.
            /// </summary>
            All,
            /// <summary>
            /// Each crop group has one _All member that writes the group's five crop keys ID1 to
            /// ID5, followed by one member per key. The same six-member pattern repeats for 5B, 5C,
            /// 5D and 1.
            /// </summary>
            Crop5A_All,
            /// <summary>
            /// A single ID member writes only that one key of the section. For example, Crop5A_ID1
            /// writes just the Crop5A_ID1 key, and nothing at all if that crop is null in Infos.
            /// </summary>
            Crop5A_ID1,
            Crop5A_ID2,
            Crop5A_ID3,
            Crop5A_ID4,
            Crop5A_ID5,
            /// <summary>
            /// The 5B crop members select the Crop5B_ID1 to Crop5B_ID5 keys in Save exactly as the
            /// 5A members do for their group.
            /// </summary>
            Crop5B_All,
            Crop5B_ID1,
            Crop5B_ID2,
            Crop5B_ID3,
            Crop5B_ID4,
            Crop5B_ID5,
            /// <summary>
            /// The 5C crop members behave the same way for the Crop5C keys.
            /// </summary>
            Crop5C_All,
            Crop5C_ID1,
            Crop5C_ID2,
            Crop5C_ID3,
            Crop5C_ID4,
            Crop5C_ID5,
            /// <summary>
            /// The 5D crop members behave the same way for the Crop5D keys.
            /// </summary>
            Crop5D_All,
            Crop5D_ID1,
            Crop5D_ID2,
            Crop5D_ID3,
            Crop5D_ID4,
            Crop5D_ID5,
            /// <summary>
            /// The Crop1 group is treated exactly like the four Crop5 groups in both Load and Save.
            /// </summary>
            Crop1_All,
            Crop1_ID1,
            Crop1_ID2,
            Crop1_ID3,
            Crop1_ID4,
            Crop1_ID5,
            /// <summary>
            /// Layout groups have six keys, ID0 to ID5, so a layout _All member writes up to six
            /// values. Each layout is written through GetLayoutString, whereas crops are written
            /// through GetString.
            /// </summary>
            Layout5A_All,
            /// <summary>
            /// ID0 exists only for layouts; there is no crop ID0 member or key. On load, the ID0
            /// layout of a group borrows the base size of that group's crop ID1.
            /// </summary>
            Layout5A_ID0,
            Layout5A_ID1,
            Layout5A_ID2,
            Layout5A_ID3,
            Layout5A_ID4,
            Layout5A_ID5,
            /// <summary>
            /// The Layout5B members select the Layout5B_ID0 to Layout5B_ID5 keys in the same way.
            /// </summary>
            Layout5B_All,
            Layout5B_ID0,
            Layout5B_ID1,
            Layout5B_ID2,
            Layout5B_ID3,
            Layout5B_ID4,
            Layout5B_ID5,
            /// <summary>
            /// The Layout5C members select the Layout5C keys in the same way.
            /// </summary>
            Layout5C_All,
            Layout5C_ID0,
            Layout5C_ID1,
            Layout5C_ID2,
            Layout5C_ID3,
            Layout5C_ID4,
            Layout5C_ID5,
            /// <summary>
            /// The Layout5D members select the Layout5D keys in the same way.
            /// </summary>
            Layout5D_All,
            Layout5D_ID0,
            Layout5D_ID1,
            Layout5D_ID2,
            Layout5D_ID3,
            Layout5D_ID4,
            Layout5D_ID5,
            /// <summary>
            /// The Layout1 members select the Layout1 keys in the same way as the four Layout5
            /// groups.
            /// </summary>
            Layout1_All,
            Layout1_ID0,
            Layout1_ID1,
            Layout1_ID2,
            Layout1_ID3,
            Layout1_ID4,
            Layout1_ID5,
            /// <summary>
            /// Makes Save write only CropMode and CropFlag, with the flag stored as 1 or 0. No crop
            /// or layout key is touched by this value.
            /// </summary>
            Ohter
        }

        /// <summary>
        /// iniファイルの識別キー
        /// </summary>
        string IniKeyCropMode = "CropMode";
        /// <summary>
        /// The file stores the crop flag as the integer 0 or 1, not as bool text. Load treats any
        /// other content, or a missing key, as needing repair.
        /// </summary>
        string IniKeyCropFlag = "CropFlag";
        /// <summary>
        /// There is one crop key per group (5A, 5B, 5C, 5D, 1) and ID 1 to 5, 25 in all. Each key
        /// string equals the name of the ClsCroppingInfo property it fills and of the
        /// SaveTargetType member that selects it in Save, so the three must be renamed together.
        /// </summary>
        string IniKeyCrop5AID1 = "Crop5A_ID1";
        string IniKeyCrop5AID2 = "Crop5A_ID2";
        string IniKeyCrop5AID3 = "Crop5A_ID3";
        string IniKeyCrop5AID4 = "Crop5A_ID4";
        string IniKeyCrop5AID5 = "Crop5A_ID5";
        string IniKeyCrop5BID1 = "Crop5B_ID1";
        string IniKeyCrop5BID2 = "Crop5B_ID2";
        string IniKeyCrop5BID3 = "Crop5B_ID3";
        string IniKeyCrop5BID4 = "Crop5B_ID4";
        string IniKeyCrop5BID5 = "Crop5B_ID5";
        string IniKeyCrop5CID1 = "Crop5C_ID1";
        string IniKeyCrop5CID2 = "Crop5C_ID2";
        string IniKeyCrop5CID3 = "Crop5C_ID3";
        string IniKeyCrop5CID4 = "Crop5C_ID4";
        string IniKeyCrop5CID5 = "Crop5C_ID5";
        string IniKeyCrop5DID1 = "Crop5D_ID1";
        string IniKeyCrop5DID2 = "Crop5D_ID2";
        string IniKeyCrop5DID3 = "Crop5D_ID3";
        string IniKeyCrop5DID4 = "Crop5D_ID4";
        string IniKeyCrop5DID5 = "Crop5D_ID5";
        string IniKeyCrop1ID1 = "Crop1_ID1";
        string IniKeyCrop1ID2 = "Crop1_ID2";
        string IniKeyCrop1ID3 = "Crop1_ID3";
        string IniKeyCrop1ID4 = "Crop1_ID4";
        string IniKeyCrop1ID5 = "Crop1_ID5";

        /// <summary>
        /// There are 30 layout keys: the same five groups with IDs 0 to 5. A layout value is loaded
        /// only when a crop of the same group has already been loaded, because it is parsed against
        /// that crop's BaseWidth and BaseHeight.
        /// </summary>
        string IniKeyLayout5AID0 = "Layout5A_ID0";
        string IniKeyLayout5AID1 = "Layout5A_ID1";
        string IniKeyLayout5AID2 = "Layout5A_ID2";
        string IniKeyLayout5AID3 = "Layout5A_ID3";
        string IniKeyLayout5AID4 = "Layout5A_ID4";
        string IniKeyLayout5AID5 = "Layout5A_ID5";
        string IniKeyLayout5BID0 = "Layout5B_ID0";
        string IniKeyLayout5BID1 = "Layout5B_ID1";
        string IniKeyLayout5BID2 = "Layout5B_ID2";
        string IniKeyLayout5BID3 = "Layout5B_ID3";
        string IniKeyLayout5BID4 = "Layout5B_ID4";
        string IniKeyLayout5BID5 = "Layout5B_ID5";
        string IniKeyLayout5CID0 = "Layout5C_ID0";
        string IniKeyLayout5CID1 = "Layout5C_ID1";
        string IniKeyLayout5CID2 = "Layout5C_ID2";
        string IniKeyLayout5CID3 = "Layout5C_ID3";
        string IniKeyLayout5CID4 = "Layout5C_ID4";
        string IniKeyLayout5CID5 = "Layout5C_ID5";
        string IniKeyLayout5DID0 = "Layout5D_ID0";
        string IniKeyLayout5DID1 = "Layout5D_ID1";
        string IniKeyLayout5DID2 = "Layout5D_ID2";
        string IniKeyLayout5DID3 = "Layout5D_ID3";
        string IniKeyLayout5DID4 = "Layout5D_ID4";
        string IniKeyLayout5DID5 = "Layout5D_ID5";
        string IniKeyLayout1ID0 = "Layout1_ID0";
        string IniKeyLayout1ID1 = "Layout1_ID1";
        string IniKeyLayout1ID2 = "Layout1_ID2";
        string IniKeyLayout1ID3 = "Layout1_ID3";
        string IniKeyLayout1ID4 = "Layout1_ID4";
        string IniKeyLayout1ID5 = "Layout1_ID5";

        /// <summary>
        /// セクションごとのクロッピング設定を取得・管理するDictionary
        /// </summary>
        public Dictionary<string, CALRIVEX.Lib.RemoteTransObject.ClsCroppingInfo> Infos = new Dictionary<string, CALRIVEX.Lib.RemoteTransObject.ClsCroppingInfo>();

        /// <summary>
        /// 保存されたクロッピング設定を読込む
        /// </summary>
        /// <returns></returns>
        public int Load()
        {
            // rtn stays 0 unless the outer catch runs. A result of 0 says nothing about how many
            // sections were found; a file with no valid section also returns 0 with Infos empty.
            int rtn = 0;
            // A single 256-character buffer is reused for every key of every section. Each read
            // overwrites it, so its text has to be consumed before the next read, and a stored
            // value longer than the buffer cannot come back whole.
            System.Text.StringBuilder sbTmp = new StringBuilder(256);
            // A freshly constructed ClsCroppingInfo supplies the fallback CropFlag and CropMode.
            // The defaults therefore come from that class's constructor, not from this method.
            CALRIVEX.Lib.RemoteTransObject.ClsCroppingInfo defaultInfo = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingInfo();
            // This flag is set when any section's CropFlag or CropMode had to be replaced by a
            // default. After the loop it decides whether the whole file is rewritten.
            bool saveflag = false;

            // Any exception inside this block aborts the whole load, including one thrown by
            // SetString or SetLayoutString. Infos then holds only the sections added before the
            // failure, and rtn becomes -1.
            try
            {
                // This variable holds the count returned by each read. It is used first for the
                // section list and then for every crop and layout key. Infos is emptied next, so
                // the load replaces everything a caller may have put there.
                uint lRtnRead = 0;

                // clear
                Infos.Clear();

                //***************************************************
                // 設定ファイルから有効セクションを取得する
                // ([IPアドレス チャンネル]形式)

                uint uintMaxSize = 2046;
                // buffer
                byte[] Buffer = new byte[uintMaxSize];

                // read all sections from file
                lRtnRead = IniFileHandler.GetPrivateProfileStringByByteArray(
                    null, null, null, Buffer, uintMaxSize, this.filePath
                    );
                // A null section and key ask the reader for the list of section names. The code
                // expects them as NUL-separated text and decodes only the lRtnRead bytes actually
                // returned, using the system default encoding. After trailing NULs are trimmed,
                // the text is split on NUL, so an empty or missing file gives a single empty name,
                // which the two-part check rejects. Section names that do not fit in the 2046-byte
                // buffer never reach the loop.
                string buffer = System.Text.Encoding.Default.GetString(Buffer, 0, (int)lRtnRead);

                // get enable data and get string array data
                string[] allSectionName = buffer.TrimEnd(new char[] { '\0' }).Split(new char[] { '\0' });

                // set Dictionary
                foreach (string sectionName in allSectionName)
                {
                    // nValue first receives the channel number parsed from the section name and is
                    // then reused for CropFlag and CropMode. The parsed channel itself is not kept
                    // anywhere.
                    int nValue = 0;

                    // 解析処理
                    string[] analyzeResult = sectionName.Split(new char[] { ' ' });

                    // 【IPアドレス チャンネル】形式ではない場合は判定に失敗してしまうのでここで弾く
                    if (analyzeResult.Length == 2 && int.TryParse(analyzeResult[1], out nValue))
                    {
                        // This line is reached only for names like "cam 3": splitting on single
                        // spaces gives exactly two parts, and the second parses as an int. "cam 3
                        // x" gives three parts, "cam  3" with a double space gives an empty middle
                        // part and so also three, and "cam three" fails the parse, so all three
                        // are skipped silently. The first part is not checked at all. Once every
                        // key is read, info is added to Infos under the full section name, and Add
                        // throws on a name already present.
                        CALRIVEX.Lib.RemoteTransObject.ClsCroppingInfo info = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingInfo();

                        //***************************************************
                        // CropFlagの値取得

                        // ini file read
                        IniFileHandler.GetPrivateProfileString(sectionName, IniKeyCropFlag, defaultInfo.CropFlag.ToString(), sbTmp, (uint)sbTmp.Capacity, this.filePath);

                        // parse
                        if (int.TryParse(sbTmp.ToString(), out nValue))
                        {
                            // 正しい値のみ反映

                            if (nValue == (int)0 || nValue == (int)1)
                            {
                                // Only 0 and 1 reach this branch: 0 clears the flag and 1 sets it,
                                // and neither marks the file for rewriting.
                                if (nValue == (int)0)
                                {
                                    // 0あるいは1の場合
                                    info.CropFlag = false;
                                }
                                else
                                {
                                    // A stored 1 is the only way to load the flag as set.
                                    info.CropFlag = true;
                                }
                            }
                            else
                            {
                                // 上記以外はデフォルト（クロッピング無し）
                                info.CropFlag = defaultInfo.CropFlag;
                                // Any other integer, such as 2 or -1, falls back to the default
                                // flag and marks the file for rewriting. Save will then store the
                                // default flag as 0 or 1.
                                saveflag = true;
                            }
                        }
                        else
                        {
                            // 取得できない場合はデフォルト（クロッピング無し）
                            info.CropFlag = defaultInfo.CropFlag;
                            // The default text given to the reader is
                            // defaultInfo.CropFlag.ToString(), which for a bool is "True" or
                            // "False" and never parses as an int. A section with no CropFlag key
                            // therefore lands here too. It takes the default and sets saveflag, so
                            // Load writes the key back as 0 or 1.
                            saveflag = true;
                        }


                        //***************************************************
                        // CropModeの値取得

                        // ini file read
                        IniFileHandler.GetPrivateProfileString(sectionName, IniKeyCropMode, defaultInfo.CropMode.ToString(), sbTmp, (uint)sbTmp.Capacity, this.filePath);

                        // parse
                        if (int.TryParse(sbTmp.ToString(), out nValue))
                        {
                            // 値を反映する

                            info.CropMode = nValue;
                        }
                        else
                        {
                            // 取得できない場合はデフォルト

                            info.CropMode = defaultInfo.CropMode;
                            // The default text here is the default CropMode's own text, so a
                            // missing CropMode key parses back to that default without setting
                            // saveflag. Only text that is present but not an integer, such as
                            // "abc", comes here. Any integer is accepted with no range check.
                            saveflag = true;
                        }


                        //***************************************************
                        // Cropサイズの取得

                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5AID1, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        // Crop keys are read with an empty default, so lRtnRead is 0 when a key is
                        // missing or empty. In that case the property keeps whatever the new
                        // ClsCroppingInfo gave it. A non-empty value replaces it with a new
                        // ClsCroppingBaseInfo filled by SetString.
                        if (lRtnRead > 0)
                        {
                            // A new object is created for each key found, so nothing from
                            // ClsCroppingInfo's own initial crop object survives once a value is
                            // loaded.
                            info.Crop5A_ID1 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5A_ID1.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5AID2, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        // Each crop key is tied to one property. If a key and its property are
                        // paired wrongly here, Load puts a value in the wrong slot while Save
                        // keeps writing it under its own key.
                        if (lRtnRead > 0)
                        {
                            info.Crop5A_ID2 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5A_ID2.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5AID3, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5A_ID3 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5A_ID3.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5AID4, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5A_ID4 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5A_ID4.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5AID5, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5A_ID5 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5A_ID5.SetString(sbTmp.ToString());
                        }
                        // The 5B, 5C, 5D and 1 blocks below repeat the 5A pattern key for key,
                        // each reading into the property of the same name.
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5BID1, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5B_ID1 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5B_ID1.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5BID2, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5B_ID2 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5B_ID2.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5BID3, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5B_ID3 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5B_ID3.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5BID4, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5B_ID4 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5B_ID4.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5BID5, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5B_ID5 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5B_ID5.SetString(sbTmp.ToString());
                        }
                        // The crop text is stored as SetString interprets it, with no check in
                        // this method. A parse failure inside SetString ends the whole Load
                        // through the outer catch.
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5CID1, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5C_ID1 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5C_ID1.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5CID2, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5C_ID2 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5C_ID2.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5CID3, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5C_ID3 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5C_ID3.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5CID4, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5C_ID4 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5C_ID4.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5CID5, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5C_ID5 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5C_ID5.SetString(sbTmp.ToString());
                        }
                        // The crop reads have no order constraint among themselves. They only have
                        // to finish before the layout section that depends on them.
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5DID1, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5D_ID1 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5D_ID1.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5DID2, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5D_ID2 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5D_ID2.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5DID3, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5D_ID3 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5D_ID3.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5DID4, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5D_ID4 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5D_ID4.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop5DID5, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop5D_ID5 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop5D_ID5.SetString(sbTmp.ToString());
                        }
                        // The Crop1 group is read last among the crops and is used as the base for
                        // the Layout1 group below.
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop1ID1, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop1_ID1 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop1_ID1.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop1ID2, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop1_ID2 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop1_ID2.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop1ID3, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop1_ID3 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop1_ID3.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop1ID4, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop1_ID4 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop1_ID4.SetString(sbTmp.ToString());
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyCrop1ID5, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            info.Crop1_ID5 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                            info.Crop1_ID5.SetString(sbTmp.ToString());
                        }


                        //***************************************************
                        // レイアウトサイズの取得

                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5AID0, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        // Layouts are read only after all crops, because each one is parsed with
                        // the BaseWidth and BaseHeight of an already loaded crop of the same
                        // group. Moving this section above the crop reads would drop every layout
                        // whose crop starts out null.
                        if (lRtnRead > 0)
                        {
                            // Layout ID0 has no crop of its own and borrows crop ID1's base size.
                            // If crop ID1 is null, the stored ID0 value is ignored and
                            // info.Layout5A_ID0 keeps its initial value. The key stays in the
                            // file, since Save only writes keys.
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5a_id1 = info.Crop5A_ID1;
                            if (crop5a_id1 != null)
                            {
                                info.Layout5A_ID0 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                // This reads Crop5A_ID1 from info instead of the local copy; both
                                // refer to the same object at this point.
                                info.Layout5A_ID0.SetLayoutString(sbTmp.ToString(), info.Crop5A_ID1.BaseWidth, info.Crop5A_ID1.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5AID1, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            // From ID1 on, layout IDn is parsed against crop IDn of its own group.
                            // For example, Layout5A_ID3 uses Crop5A_ID3's BaseWidth and
                            // BaseHeight.
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5a_id1 = info.Crop5A_ID1;
                            if (crop5a_id1 != null)
                            {
                                info.Layout5A_ID1 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5A_ID1.SetLayoutString(sbTmp.ToString(), crop5a_id1.BaseWidth, crop5a_id1.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5AID2, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            // sbTmp still holds the Layout5A_ID2 text when SetLayoutString runs,
                            // because no other read happens between the read and the parse.
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5a_id2 = info.Crop5A_ID2;
                            if (crop5a_id2 != null)
                            {
                                info.Layout5A_ID2 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5A_ID2.SetLayoutString(sbTmp.ToString(), crop5a_id2.BaseWidth, crop5a_id2.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5AID3, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5a_id3 = info.Crop5A_ID3;
                            if (crop5a_id3 != null)
                            {
                                info.Layout5A_ID3 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5A_ID3.SetLayoutString(sbTmp.ToString(), crop5a_id3.BaseWidth, crop5a_id3.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5AID4, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5a_id4 = info.Crop5A_ID4;
                            if (crop5a_id4 != null)
                            {
                                info.Layout5A_ID4 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5A_ID4.SetLayoutString(sbTmp.ToString(), crop5a_id4.BaseWidth, crop5a_id4.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5AID5, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5a_id5 = info.Crop5A_ID5;
                            if (crop5a_id5 != null)
                            {
                                info.Layout5A_ID5 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5A_ID5.SetLayoutString(sbTmp.ToString(), crop5a_id5.BaseWidth, crop5a_id5.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5BID0, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            // Layout5B_ID0 follows the same rule as 5A and depends on Crop5B_ID1.
                            // When that crop is null, both the ID0 and the ID1 layouts of group 5B
                            // are skipped.
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5b_id1 = info.Crop5B_ID1;
                            if (crop5b_id1 != null)
                            {
                                info.Layout5B_ID0 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5B_ID0.SetLayoutString(sbTmp.ToString(), crop5b_id1.BaseWidth, crop5b_id1.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5BID1, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5b_id1 = info.Crop5B_ID1;
                            if (crop5b_id1 != null)
                            {
                                info.Layout5B_ID1 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5B_ID1.SetLayoutString(sbTmp.ToString(), crop5b_id1.BaseWidth, crop5b_id1.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5BID2, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5b_id2 = info.Crop5B_ID2;
                            if (crop5b_id2 != null)
                            {
                                info.Layout5B_ID2 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5B_ID2.SetLayoutString(sbTmp.ToString(), crop5b_id2.BaseWidth, crop5b_id2.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5BID3, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5b_id3 = info.Crop5B_ID3;
                            if (crop5b_id3 != null)
                            {
                                info.Layout5B_ID3 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5B_ID3.SetLayoutString(sbTmp.ToString(), crop5b_id3.BaseWidth, crop5b_id3.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5BID4, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5b_id4 = info.Crop5B_ID4;
                            if (crop5b_id4 != null)
                            {
                                info.Layout5B_ID4 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5B_ID4.SetLayoutString(sbTmp.ToString(), crop5b_id4.BaseWidth, crop5b_id4.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5BID5, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5b_id5 = info.Crop5B_ID5;
                            if (crop5b_id5 != null)
                            {
                                info.Layout5B_ID5 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5B_ID5.SetLayoutString(sbTmp.ToString(), crop5b_id5.BaseWidth, crop5b_id5.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5CID0, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            // Each layout group checks only its own crop group. A missing 5C crop
                            // has no effect on the layouts of 5A, 5B, 5D or 1.
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5c_id1 = info.Crop5C_ID1;
                            if (crop5c_id1 != null)
                            {
                                info.Layout5C_ID0 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5C_ID0.SetLayoutString(sbTmp.ToString(), crop5c_id1.BaseWidth, crop5c_id1.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5CID1, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5c_id1 = info.Crop5C_ID1;
                            if (crop5c_id1 != null)
                            {
                                info.Layout5C_ID1 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5C_ID1.SetLayoutString(sbTmp.ToString(), crop5c_id1.BaseWidth, crop5c_id1.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5CID2, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5c_id2 = info.Crop5C_ID2;
                            if (crop5c_id2 != null)
                            {
                                info.Layout5C_ID2 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5C_ID2.SetLayoutString(sbTmp.ToString(), crop5c_id2.BaseWidth, crop5c_id2.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5CID3, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5c_id3 = info.Crop5C_ID3;
                            if (crop5c_id3 != null)
                            {
                                info.Layout5C_ID3 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5C_ID3.SetLayoutString(sbTmp.ToString(), crop5c_id3.BaseWidth, crop5c_id3.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5CID4, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5c_id4 = info.Crop5C_ID4;
                            if (crop5c_id4 != null)
                            {
                                info.Layout5C_ID4 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5C_ID4.SetLayoutString(sbTmp.ToString(), crop5c_id4.BaseWidth, crop5c_id4.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5CID5, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5c_id5 = info.Crop5C_ID5;
                            if (crop5c_id5 != null)
                            {
                                info.Layout5C_ID5 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5C_ID5.SetLayoutString(sbTmp.ToString(), crop5c_id5.BaseWidth, crop5c_id5.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5DID0, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            // In the 5D group too, ID0 and ID1 share Crop5D_ID1 as their base.
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5d_id1 = info.Crop5D_ID1;
                            if (crop5d_id1 != null)
                            {
                                info.Layout5D_ID0 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5D_ID0.SetLayoutString(sbTmp.ToString(), crop5d_id1.BaseWidth, crop5d_id1.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5DID1, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5d_id1 = info.Crop5D_ID1;
                            if (crop5d_id1 != null)
                            {
                                info.Layout5D_ID1 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5D_ID1.SetLayoutString(sbTmp.ToString(), crop5d_id1.BaseWidth, crop5d_id1.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5DID2, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5d_id2 = info.Crop5D_ID2;
                            if (crop5d_id2 != null)
                            {
                                info.Layout5D_ID2 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5D_ID2.SetLayoutString(sbTmp.ToString(), crop5d_id2.BaseWidth, crop5d_id2.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5DID3, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5d_id3 = info.Crop5D_ID3;
                            if (crop5d_id3 != null)
                            {
                                info.Layout5D_ID3 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5D_ID3.SetLayoutString(sbTmp.ToString(), crop5d_id3.BaseWidth, crop5d_id3.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5DID4, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5d_id4 = info.Crop5D_ID4;
                            if (crop5d_id4 != null)
                            {
                                info.Layout5D_ID4 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5D_ID4.SetLayoutString(sbTmp.ToString(), crop5d_id4.BaseWidth, crop5d_id4.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout5DID5, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop5d_id5 = info.Crop5D_ID5;
                            if (crop5d_id5 != null)
                            {
                                info.Layout5D_ID5 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout5D_ID5.SetLayoutString(sbTmp.ToString(), crop5d_id5.BaseWidth, crop5d_id5.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout1ID0, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            // Layout1 follows the same rule as the four Layout5 groups, with ID0
                            // taking its size from Crop1_ID1.
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop1_id1 = info.Crop1_ID1;
                            if (crop1_id1 != null)
                            {
                                info.Layout1_ID0 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout1_ID0.SetLayoutString(sbTmp.ToString(), crop1_id1.BaseWidth, crop1_id1.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout1ID1, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop1_id1 = info.Crop1_ID1;
                            if (crop1_id1 != null)
                            {
                                info.Layout1_ID1 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout1_ID1.SetLayoutString(sbTmp.ToString(), crop1_id1.BaseWidth, crop1_id1.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout1ID2, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop1_id2 = info.Crop1_ID2;
                            if (crop1_id2 != null)
                            {
                                info.Layout1_ID2 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout1_ID2.SetLayoutString(sbTmp.ToString(), crop1_id2.BaseWidth, crop1_id2.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout1ID3, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop1_id3 = info.Crop1_ID3;
                            if (crop1_id3 != null)
                            {
                                info.Layout1_ID3 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout1_ID3.SetLayoutString(sbTmp.ToString(), crop1_id3.BaseWidth, crop1_id3.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout1ID4, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop1_id4 = info.Crop1_ID4;
                            if (crop1_id4 != null)
                            {
                                info.Layout1_ID4 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout1_ID4.SetLayoutString(sbTmp.ToString(), crop1_id4.BaseWidth, crop1_id4.BaseHeight);
                            }
                        }
                        lRtnRead = IniFileHandler.GetPrivateProfileString(
                            sectionName, IniKeyLayout1ID5, String.Empty, sbTmp, (uint)sbTmp.Capacity, this.filePath
                            );
                        if (lRtnRead > 0)
                        {
                            CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo crop1_id5 = info.Crop1_ID5;
                            if (crop1_id5 != null)
                            {
                                info.Layout1_ID5 = new CALRIVEX.Lib.RemoteTransObject.ClsCroppingBaseInfo();
                                info.Layout1_ID5.SetLayoutString(sbTmp.ToString(), crop1_id5.BaseWidth, crop1_id5.BaseHeight);
                            }
                        }

                        // add dictionary
                        Infos.Add(sectionName, info);
                    }
                }

                // 設定に欠損がある場合は修正
                if (saveflag == true)
                {
                    // This rewrites every section in Infos with all keys, not just the faulty
                    // ones, so defaults applied during the load are saved. Crops and layouts are
                    // written back through GetString and GetLayoutString, so their stored text
                    // takes the form those methods produce. Save's return code is not used here,
                    // so Load still returns 0 even if the repair write failed.
                    Save(string.Empty, string.Empty, SaveTargetType.All);
                }
            }
            catch (Exception exception)
            {
                // Errors are only traced. The caller sees -1, and Infos holds whatever it held
                // when the exception was thrown.
                Trace.WriteLine(exception.ToString());
                rtn = -1;
            }

            return rtn;
        }

        /// <summary>
        /// クロッピング設定を保存する
        /// </summary>
        public int Save(string ipa, string ch, SaveTargetType target)
        {
            // The method returns 0 unless an exception reaches the outer catch. The results of the
            // individual profile write calls are not checked and never change it.
            int rtn = 0;

            // Directory and file creation come first, so that the profile writes below have an
            // existing file to work on.
            try
            {

                //***************************************************
                // ini file create.

                if (!System.IO.Directory.Exists(this.dirPath))
                {
                    // A failure to create the directory is traced and swallowed here. If the
                    // directory is still missing, opening the StreamWriter below throws and the
                    // method returns -1.
                    try
                    {
                        // create directory
                        System.IO.Directory.CreateDirectory(this.dirPath);
                    }
                    catch (Exception exception)
                    {
                        Trace.WriteLine(exception.ToString());
                    }
                }

                // A missing file is first created empty, before any profile write. The existing
                // content of a file that is already there is never touched by this step.
                if (!File.Exists(this.filePath))
                {
                    // 書き込みファイルの準備
                    System.Text.UnicodeEncoding encode = new System.Text.UnicodeEncoding(false, true);
                    // The encoding is little-endian UTF-16 with a byte order mark. The writer is
                    // closed at once without any text, so its only effect is a new file that
                    // begins with that mark.
                    StreamWriter writer = new System.IO.StreamWriter(this.filePath, false, encode);

                    // close
                    writer.Close();
                }

                // An empty strWriteSection means every section. Otherwise it is built as "ipa ch"
                // with one space, the same shape Load accepts; for example, ipa "cam" and ch "3"
                // select only the section "cam 3".
                string strWriteSection;

                // If either part is null or empty, the filter is dropped, so a call such as
                // Save("cam", "", target) writes all sections rather than none.
                if (string.IsNullOrEmpty(ipa) || string.IsNullOrEmpty(ch))
                {
                    strWriteSection = string.Empty;
                }
                else
                {
                    // The section name is compared exactly, including case and spacing, against
                    // the Infos keys.
                    strWriteSection = string.Format("{0} {1}", ipa, ch);
                }

                // Infos is only read here; Save never adds or removes entries. Entries a caller
                // has put into Infos are written under their key even if Load would reject that
                // name on the next read.
                foreach (string section in Infos.Keys)
                {
                    // A named section that is not in Infos matches nothing, and Save then returns
                    // 0 without writing anything.
                    if (string.IsNullOrEmpty(strWriteSection) || section == strWriteSection)
                    {
                        CALRIVEX.Lib.RemoteTransObject.ClsCroppingInfo info = Infos[section];

                        // A null entry is skipped. Load never adds one, but Infos is public and
                        // may be filled elsewhere.
                        if(info != null)
                        {
                            string sectionName = section;

                            // other
                            if (target == SaveTargetType.All || target == SaveTargetType.Ohter)
                            {
                                // CropMode is written as its plain text and CropFlag as 1 or 0,
                                // the only flag values Load accepts without repair.
                                IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCropMode, info.CropMode.ToString(), this.filePath);
                                int nCropFlag;
                                if(info.CropFlag == true)
                                {
                                    nCropFlag = 1;
                                }
                                else
                                {
                                    nCropFlag = 0;
                                }
                                IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCropFlag, nCropFlag.ToString(), this.filePath);
                            }

                            // crop5a
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5A_All || target ==  SaveTargetType.Crop5A_ID1)
                            {
                                // Null crops are skipped, so any key already in the file for that
                                // slot keeps its old value.
                                if (info.Crop5A_ID1 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5AID1, info.Crop5A_ID1.GetString(), this.filePath);
                                }
                            }
                            // Each crop is written when the target is All, its group's _All value,
                            // or its own ID value; no other target writes it. With Crop5A_ID2, for
                            // example, only this block writes, and only for Crop5A_ID2.
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5A_All || target == SaveTargetType.Crop5A_ID2)
                            {
                                if (info.Crop5A_ID2 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5AID2, info.Crop5A_ID2.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5A_All || target == SaveTargetType.Crop5A_ID3)
                            {
                                if (info.Crop5A_ID3 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5AID3, info.Crop5A_ID3.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5A_All || target == SaveTargetType.Crop5A_ID4)
                            {
                                if (info.Crop5A_ID4 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5AID4, info.Crop5A_ID4.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5A_All || target == SaveTargetType.Crop5A_ID5)
                            {
                                if (info.Crop5A_ID5 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5AID5, info.Crop5A_ID5.GetString(), this.filePath);
                                }
                            }

                            // crop5b
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5B_All || target == SaveTargetType.Crop5B_ID1)
                            {
                                // The 5B crops use the same three-way target test with Crop5B_All.
                                if (info.Crop5B_ID1 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5BID1, info.Crop5B_ID1.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5B_All || target == SaveTargetType.Crop5B_ID2)
                            {
                                if (info.Crop5B_ID2 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5BID2, info.Crop5B_ID2.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5B_All || target == SaveTargetType.Crop5B_ID3)
                            {
                                if (info.Crop5B_ID3 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5BID3, info.Crop5B_ID3.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5B_All || target == SaveTargetType.Crop5B_ID4)
                            {
                                if (info.Crop5B_ID4 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5BID4, info.Crop5B_ID4.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5B_All || target == SaveTargetType.Crop5B_ID5)
                            {
                                if (info.Crop5B_ID5 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5BID5, info.Crop5B_ID5.GetString(), this.filePath);
                                }
                            }

                            // crop5c
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5C_All || target == SaveTargetType.Crop5C_ID1)
                            {
                                // The 5C crops use the same test with Crop5C_All. Changing the
                                // enum order does not affect these checks, which compare names and
                                // not ranges.
                                if (info.Crop5C_ID1 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5CID1, info.Crop5C_ID1.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5C_All || target == SaveTargetType.Crop5C_ID2)
                            {
                                if (info.Crop5C_ID2 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5CID2, info.Crop5C_ID2.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5C_All || target == SaveTargetType.Crop5C_ID3)
                            {
                                if (info.Crop5C_ID3 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5CID3, info.Crop5C_ID3.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5C_All || target == SaveTargetType.Crop5C_ID4)
                            {
                                if (info.Crop5C_ID4 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5CID4, info.Crop5C_ID4.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5C_All || target == SaveTargetType.Crop5C_ID5)
                            {
                                if (info.Crop5C_ID5 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5CID5, info.Crop5C_ID5.GetString(), this.filePath);
                                }
                            }

                            // crop5d
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5D_All || target == SaveTargetType.Crop5D_ID1)
                            {
                                // The 5D crops use the same test with Crop5D_All.
                                if (info.Crop5D_ID1 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5DID1, info.Crop5D_ID1.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5D_All || target == SaveTargetType.Crop5D_ID2)
                            {
                                if (info.Crop5D_ID2 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5DID2, info.Crop5D_ID2.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5D_All || target == SaveTargetType.Crop5D_ID3)
                            {
                                if (info.Crop5D_ID3 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5DID3, info.Crop5D_ID3.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5D_All || target == SaveTargetType.Crop5D_ID4)
                            {
                                if (info.Crop5D_ID4 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5DID4, info.Crop5D_ID4.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop5D_All || target == SaveTargetType.Crop5D_ID5)
                            {
                                if (info.Crop5D_ID5 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop5DID5, info.Crop5D_ID5.GetString(), this.filePath);
                                }
                            }

                            // crop1
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop1_All || target == SaveTargetType.Crop1_ID1)
                            {
                                // The Crop1 group is written by All, Crop1_All or its own ID
                                // member, exactly like the Crop5 groups.
                                if (info.Crop1_ID1 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop1ID1, info.Crop1_ID1.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop1_All || target == SaveTargetType.Crop1_ID2)
                            {
                                if (info.Crop1_ID2 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop1ID2, info.Crop1_ID2.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop1_All || target == SaveTargetType.Crop1_ID3)
                            {
                                if (info.Crop1_ID3 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop1ID3, info.Crop1_ID3.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop1_All || target == SaveTargetType.Crop1_ID4)
                            {
                                if (info.Crop1_ID4 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop1ID4, info.Crop1_ID4.GetString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Crop1_All || target == SaveTargetType.Crop1_ID5)
                            {
                                if (info.Crop1_ID5 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyCrop1ID5, info.Crop1_ID5.GetString(), this.filePath);
                                }
                            }

                            // layout5a
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5A_All || target == SaveTargetType.Layout5A_ID0)
                            {
                                // Layouts are stored through GetLayoutString, which takes no base
                                // size, whereas Load needs the matching crop's base size to read
                                // them back. A layout saved while its group's crop is null is
                                // skipped on the next Load.
                                if (info.Layout5A_ID0 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5AID0, info.Layout5A_ID0.GetLayoutString(), this.filePath);
                                }
                            }
                            // Layout5A_ID1 shares its load-time base with Layout5A_ID0, since both
                            // use Crop5A_ID1. Saving one of them does not save the other.
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5A_All || target == SaveTargetType.Layout5A_ID1)
                            {
                                if (info.Layout5A_ID1 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5AID1, info.Layout5A_ID1.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5A_All || target == SaveTargetType.Layout5A_ID2)
                            {
                                if (info.Layout5A_ID2 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5AID2, info.Layout5A_ID2.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5A_All || target == SaveTargetType.Layout5A_ID3)
                            {
                                if (info.Layout5A_ID3 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5AID3, info.Layout5A_ID3.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5A_All || target == SaveTargetType.Layout5A_ID4)
                            {
                                if (info.Layout5A_ID4 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5AID4, info.Layout5A_ID4.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5A_All || target == SaveTargetType.Layout5A_ID5)
                            {
                                if (info.Layout5A_ID5 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5AID5, info.Layout5A_ID5.GetLayoutString(), this.filePath);
                                }
                            }

                            // layout5b
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5B_All || target == SaveTargetType.Layout5B_ID0)
                            {
                                // The 5B layouts are written under the same All, Layout5B_All or
                                // single-ID rule as the 5A layouts.
                                if (info.Layout5B_ID0 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5BID0, info.Layout5B_ID0.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5B_All || target == SaveTargetType.Layout5B_ID1)
                            {
                                if (info.Layout5B_ID1 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5BID1, info.Layout5B_ID1.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5B_All || target == SaveTargetType.Layout5B_ID2)
                            {
                                if (info.Layout5B_ID2 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5BID2, info.Layout5B_ID2.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5B_All || target == SaveTargetType.Layout5B_ID3)
                            {
                                if (info.Layout5B_ID3 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5BID3, info.Layout5B_ID3.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5B_All || target == SaveTargetType.Layout5B_ID4)
                            {
                                if (info.Layout5B_ID4 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5BID4, info.Layout5B_ID4.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5B_All || target == SaveTargetType.Layout5B_ID5)
                            {
                                if (info.Layout5B_ID5 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5BID5, info.Layout5B_ID5.GetLayoutString(), this.filePath);
                                }
                            }

                            // layout5c
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5C_All || target == SaveTargetType.Layout5C_ID0)
                            {
                                // The 5C layouts follow the same rule with Layout5C_All.
                                if (info.Layout5C_ID0 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5CID0, info.Layout5C_ID0.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5C_All || target == SaveTargetType.Layout5C_ID1)
                            {
                                if (info.Layout5C_ID1 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5CID1, info.Layout5C_ID1.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5C_All || target == SaveTargetType.Layout5C_ID2)
                            {
                                if (info.Layout5C_ID2 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5CID2, info.Layout5C_ID2.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5C_All || target == SaveTargetType.Layout5C_ID3)
                            {
                                if (info.Layout5C_ID3 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5CID3, info.Layout5C_ID3.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5C_All || target == SaveTargetType.Layout5C_ID4)
                            {
                                if (info.Layout5C_ID4 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5CID4, info.Layout5C_ID4.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5C_All || target == SaveTargetType.Layout5C_ID5)
                            {
                                if (info.Layout5C_ID5 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5CID5, info.Layout5C_ID5.GetLayoutString(), this.filePath);
                                }
                            }

                            // layout5d
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5D_All || target == SaveTargetType.Layout5D_ID0)
                            {
                                // The 5D layouts follow the same rule with Layout5D_All.
                                if (info.Layout5D_ID0 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5DID0, info.Layout5D_ID0.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5D_All || target == SaveTargetType.Layout5D_ID1)
                            {
                                if (info.Layout5D_ID1 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5DID1, info.Layout5D_ID1.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5D_All || target == SaveTargetType.Layout5D_ID2)
                            {
                                if (info.Layout5D_ID2 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5DID2, info.Layout5D_ID2.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5D_All || target == SaveTargetType.Layout5D_ID3)
                            {
                                if (info.Layout5D_ID3 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5DID3, info.Layout5D_ID3.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5D_All || target == SaveTargetType.Layout5D_ID4)
                            {
                                if (info.Layout5D_ID4 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5DID4, info.Layout5D_ID4.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout5D_All || target == SaveTargetType.Layout5D_ID5)
                            {
                                if (info.Layout5D_ID5 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout5DID5, info.Layout5D_ID5.GetLayoutString(), this.filePath);
                                }
                            }

                            // layout1
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout1_All || target == SaveTargetType.Layout1_ID0)
                            {
                                // Layout1 is the last group written. With the target All, a
                                // section receives at most 57 keys: 2 settings, 25 crops and 30
                                // layouts.
                                if (info.Layout1_ID0 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout1ID0, info.Layout1_ID0.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout1_All || target == SaveTargetType.Layout1_ID1)
                            {
                                if (info.Layout1_ID1 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout1ID1, info.Layout1_ID1.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout1_All || target == SaveTargetType.Layout1_ID2)
                            {
                                if (info.Layout1_ID2 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout1ID2, info.Layout1_ID2.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout1_All || target == SaveTargetType.Layout1_ID3)
                            {
                                if (info.Layout1_ID3 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout1ID3, info.Layout1_ID3.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout1_All || target == SaveTargetType.Layout1_ID4)
                            {
                                if (info.Layout1_ID4 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout1ID4, info.Layout1_ID4.GetLayoutString(), this.filePath);
                                }
                            }
                            if (target == SaveTargetType.All || target == SaveTargetType.Layout1_All || target == SaveTargetType.Layout1_ID5)
                            {
                                if (info.Layout1_ID5 != null)
                                {
                                    IniFileHandler.WritePrivateProfileString(sectionName, IniKeyLayout1ID5, info.Layout1_ID5.GetLayoutString(), this.filePath);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The error is only traced. Keys written before the failure stay in the file, so a
                // failed Save can leave a section partly updated.
                Trace.WriteLine(exception.ToString());
                rtn = -1;
            }

            // Callers can only tell success (0) from an exception (-1). They cannot tell whether
            // any section matched.
            return rtn;
        }

    }
}
