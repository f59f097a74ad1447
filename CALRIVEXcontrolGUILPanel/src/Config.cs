/*
 * Loads and saves the monitor-operation add-on settings as an INI file in a MonitorWallOperation
 * subfolder of the base class's directory. Load reads three kinds of data. The MonitorControl
 * section goes into CommonInfo. Each section whose name starts with Area and ends in an integer
 * goes into AreaInfos. The Customize section goes into CustomInfo. When a key is missing or
 * unparsable, Load falls back to the field initializers of a fresh instance. If any fallback or
 * clamp happened, Load calls Save, which writes every in-memory value back so the file ends up
 * with all keys present.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using CALRIVEX.Lib.Common;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// モニタ操作アドオンのクラス設定を格納するクラス
    /// </summary>
    public class ClsMonitorControlSettings : ClsIniFileSettingBase
    {
        /// <summary>
        /// Ini読み込み処理の実行後にtrueにする
        /// </summary>
        public bool IsLoaded = false;

        //フォルダパス
        protected override string dirPath
        {
            // Appends the subfolder to the base directory on each access; Save creates this folder
            // when it is absent, and filePath is built on top of it.
            get
            {
                string path = base.dirPath;
                path += @"\" + "MonitorWallOperation";
                return path;
            }
        }
        //ファイルパス
        protected override string filePath
        {
            get 
            {
                // Built from dirPath, so changing dirPath moves the file too; every profile read
                // and write in Load and Save targets this path.
                string path = dirPath;
                path += @"\" + "MonitorControl.ini";
                return path;
            }
        }
        // Iniファイルセクション名・キー名定義
        string IniSecMonCtrl = "MonitorControl";
        /// <summary>
        /// Area sections are named by this prefix followed by the area id: Save writes Area03 for
        /// id 3, and Load strips the prefix and parses the remainder as the id.
        /// </summary>
        string IniSecArea = "Area";
        string IniSecCustom = "Customize";

        string IniKeyMonCtrlMaxColumn = "MaxColumn";
        string IniKeyMonCtrlPosition = "Position";
        string IniKeyMonCtrlSize = "Size";

        /// <summary>
        /// The value under this key is a comma-separated list of integer monitor ids.
        /// </summary>
        string IniKeyAreaMonitorLID = "MonitorID";

        string IniKeyCustomLayoutMaxNum = "LayoutMaxNum";
        string IniKeyCustomSelBdrThickness_Layout = "SelectBorderThicknessLayout";
        string IniKeyCustomSelBdrThickness_Item = "SelectBorderThicknessItem";
        string IniKeyCustomSelBdrColor_Layout = "SelectBorderColorLayout";
        string IniKeyCustomSelBdrColor_Item = "SelectBorderColorItem";
        string IniKeyCustomAlmBdrColor_Item = "AlarmBorderColorItem";
        string IniKeyCustomDragWndOpacity = "DragWndOpacity";
        string IniKeyCustomDragWndWid_MonGrp = "DragWindowWidthMonGrp";
        string IniKeyCustomDragWndWid_Cam = "DragWindowWidthCamera";
        string IniKeyCustomInfoUpdateInterval = "LayoutInfoUpdateInterval";
        string IniKeyCustomGetImgTimeoutInterval = "GetImageTimeoutInterval";
        string IniKeyCustomPSAPI_StreamFormat = "PSAPIStreamFormat";
        string IniKeyCustomPSAPI_StreamNumber = "PSAPIStreamNumber";
        string IniKeyCustomPSAPI_JPEGReso = "PSAPIJPEGResolution";
        string IniKeyCustomPSAPI_MPEG4Reso = "PSAPIMPEG4Resolution";
        string IniKeyCustomPSAPI_H264Reso = "PSAPIH264Resolution";
        string IniKeyCustomPSAPI_MulticastAutoConf = "PSAPIMulticastAutoConf";
        string IniKeyCustomPSAPI_DecResolutionMode = "PSAPIDecResolutionMode";
        string IniKeyCustomVIAPI_Use2ndStream = "VIAPIUse2ndStream";

        //設定値
        public ClsMointorControlCommonSetting CommonInfo = new ClsMointorControlCommonSetting();
        /// <summary>
        /// Keyed by the area id parsed from the section name; Load clears and rebuilds it, and Save
        /// writes one section per key.
        /// </summary>
        public Dictionary<int,ClsMointorControlAreaSetting> AreaInfos = new Dictionary<int,ClsMointorControlAreaSetting>();
        public ClsMonitorControlCustomizeSetting CustomInfo = new ClsMonitorControlCustomizeSetting();

        /// <summary>
        /// settingファイルからiniファイルを読み込むメソッド
        /// 戻り値：読み込みに失敗したかどうか
        /// </summary>
        /// <returns></returns>
        public int Load()
        {
            // 0 means the method ran to the end, even when some keys fell back to defaults; -1
            // only when an exception was caught, so partial fallbacks are not visible through the
            // return value.
            int ret = 0;
            try
            {
                //バッファ
                StringBuilder buf = new StringBuilder(256);
                // A fresh instance used only as the source of default values through its
                // CommonInfo and CustomInfo initializers; its own Load is never called.
                ClsMonitorControlSettings setting_default = new ClsMonitorControlSettings();

                // Set by any missing, unparsable or out-of-range value, and checked at the end to
                // decide on the write-back.
                bool isFailLoad = false;
                uint result = 0;
                string[] buf_array = null;

                int tmp_int = 0;
                int Reso_left = 0;
                int Reso_top = 0;
                int Size_width = 0;
                int Size_height = 0;
                
                //********************
                //設定値コモン部
                //********************
                //Max段数（横）
                result = IniFileHandler.GetPrivateProfileString(IniSecMonCtrl, IniKeyMonCtrlMaxColumn, string.Empty, buf, (uint)buf.Capacity, filePath);
                // A missing key leaves an empty string, which fails TryParse, so an absent key and
                // a non-numeric value are handled the same way.
                if (int.TryParse(buf.ToString(), out tmp_int))
                {
                    CommonInfo.MaxColumn = tmp_int;
                }
                else
                {
                    // The default of 4 comes from the fresh instance, not from the file.
                    CommonInfo.MaxColumn = setting_default.CommonInfo.MaxColumn;
                    isFailLoad = true;
                }

                //開始位置
                result = IniFileHandler.GetPrivateProfileString(IniSecMonCtrl, IniKeyMonCtrlPosition, string.Empty, buf, (uint)buf.Capacity, filePath);
                // Expected form is "x,y", so "100,200" gives the point (100,200);
                // RemoveEmptyEntries lets "100,,200" parse the same way, and any entries after the
                // second are ignored.
                buf_array = buf.ToString().Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
                if (buf_array != null && buf_array.Length >= 2 && int.TryParse(buf_array[0], out Reso_left) && int.TryParse(buf_array[1], out Reso_top))
                {
                    CommonInfo.WindowPos = new System.Windows.Point(Reso_left, Reso_top);
                    CommonInfo.IsValidPos = true;
                }
                else
                {
                    // IsValidPos false tells callers that the position is the default origin
                    // rather than a value read from the file.
                    CommonInfo.WindowPos = setting_default.CommonInfo.WindowPos;
                    CommonInfo.IsValidPos = false;
                    isFailLoad = true;
                }
                //サイズ
                result = IniFileHandler.GetPrivateProfileString(IniSecMonCtrl, IniKeyMonCtrlSize, string.Empty, buf, (uint)buf.Capacity, filePath);
                // Same two-integer format as the position, for example "648,572" for width and
                // height.
                buf_array = buf.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (buf_array != null && buf_array.Length >= 2 && int.TryParse(buf_array[0], out Size_width) && int.TryParse(buf_array[1], out Size_height))
                {
                    CommonInfo.WindowSize = new System.Windows.Size(Size_width, Size_height);
                    CommonInfo.IsValidSize = true;
                }
                else
                {
                    // IsValidSize false marks that the default 648x572 is being used instead of a
                    // stored size.
                    CommonInfo.WindowSize = setting_default.CommonInfo.WindowSize;
                    CommonInfo.IsValidSize = false;
                    isFailLoad = true;
                }

                //********************
                //設定値エリア部
                //********************
                //いったん削除
                AreaInfos.Clear();
                //ファイル内エリア情報一覧取得
                byte[] buffer = new byte[2046];
                // Passing null for both section and key asks the profile API for the names of all
                // sections as one null-separated run; the byte buffer limits how many names fit.
                result = IniFileHandler.GetPrivateProfileStringByByteArray(null, null, null, buffer, (uint)buffer.Length, filePath);
                // Trailing nulls are trimmed before splitting so the last entry is not empty; with
                // no sections the result is a single empty string, which the prefix test below
                // rejects.
                string[] Sections = System.Text.Encoding.Default.GetString(buffer, 0, (int)result).TrimEnd('\0').Split('\0');

                int areaid;
                ClsMointorControlAreaSetting current_area_setting;
                foreach (string Entry in Sections)
                {
                    // A section must start with the prefix and the remainder must be an integer:
                    // "Area03" gives 3, while "Area" or "AreaX" is skipped without marking a load
                    // failure.
                    if (Entry.IndexOf(IniSecArea) == 0 && int.TryParse(Entry.Replace(IniSecArea,string.Empty),out areaid))
                    {
                        //エリア情報リストに存在しない場合、新規作成する
                        if (!AreaInfos.ContainsKey(areaid))
                        {
                            // Both "Area3" and "Area03" parse to id 3, so a second section with
                            // the same id adds to the existing list instead of replacing it.
                            AreaInfos[areaid] = new ClsMointorControlAreaSetting();
                        }
                        //カレントのエリア情報取得
                        current_area_setting = AreaInfos[areaid];

                        //自他判断用モニターID
                        result = IniFileHandler.GetPrivateProfileString(Entry, IniKeyAreaMonitorLID, string.Empty, buf, (uint)buf.Capacity, filePath);
                        // Save writes a trailing comma ("1,2,"), which RemoveEmptyEntries drops;
                        // an area section without this key simply ends with an empty list.
                        buf_array = buf.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string ids in buf_array)
                        {
                            if (int.TryParse(ids, out tmp_int))
                            {
                                // Non-numeric ids are skipped without setting isFailLoad; valid
                                // ids are appended in file order, and duplicates are kept.
                                current_area_setting.LayoutHeadMonitorID.Add(tmp_int);
                            }
                        }
                    }
                }

                //********************
                //設定値カスタマイズ部
                //********************
                ////レイアウト最大数
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomLayoutMaxNum, string.Empty, buf, (uint)buf.Capacity, filePath);
                // The Customize integers follow the same parse-or-default pattern as MaxColumn; no
                // range check applies to this value or to the two border thicknesses.
                if (int.TryParse(buf.ToString(), out tmp_int))
                {
                    CustomInfo.LayoutMaxNum = tmp_int;
                }
                else
                {
                    CustomInfo.LayoutMaxNum = setting_default.CustomInfo.LayoutMaxNum;
                    isFailLoad = true;
                }

                ////モニタタブ範囲枠線幅
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomSelBdrThickness_Layout, string.Empty, buf, (uint)buf.Capacity, filePath);
                if (int.TryParse(buf.ToString(), out tmp_int))
                {
                    CustomInfo.SelBdrThickness_Layout = tmp_int;
                }
                else
                {
                    CustomInfo.SelBdrThickness_Layout = setting_default.CustomInfo.SelBdrThickness_Layout;
                    isFailLoad = true;
                }

                ////モニタ番号枠線幅
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomSelBdrThickness_Item, string.Empty, buf, (uint)buf.Capacity, filePath);
                if (int.TryParse(buf.ToString(), out tmp_int))
                {
                    CustomInfo.SelBdrThickness_Item = tmp_int;
                }
                else
                {
                    CustomInfo.SelBdrThickness_Item = setting_default.CustomInfo.SelBdrThickness_Item;
                    isFailLoad = true;
                }

                ////モニタタブ範囲枠線色
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomSelBdrColor_Layout, string.Empty, buf, (uint)buf.Capacity, filePath);
                // String values only need a non-zero returned length, so any non-empty text is
                // accepted as is with no format check; an empty or missing value takes the default
                // color.
                if(result>0)
                {
                    CustomInfo.SelBdrColor_Layout = buf.ToString();
                }
                else
                {
                    CustomInfo.SelBdrColor_Layout = setting_default.CustomInfo.SelBdrColor_Layout;
                    isFailLoad = true;
                }

                ////モニタ番号枠線色
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomSelBdrColor_Item, string.Empty, buf, (uint)buf.Capacity, filePath); 
                // Same non-empty rule as the layout border color.
                if (result > 0)
                {
                    CustomInfo.SelBdrColor_Item = buf.ToString();
                }
                else
                {
                    CustomInfo.SelBdrColor_Item = setting_default.CustomInfo.SelBdrColor_Item;
                    isFailLoad = true;
                }

                ////モニタ番号アラーム枠線色
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomAlmBdrColor_Item, string.Empty, buf, (uint)buf.Capacity, filePath); 
                if (result > 0)
                {
                    CustomInfo.AlmBdrColor_Item = buf.ToString();
                }
                else
                {
                    CustomInfo.AlmBdrColor_Item = setting_default.CustomInfo.AlmBdrColor_Item;
                    isFailLoad = true;
                }

                ////Dragウィンドウ不透明度
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomDragWndOpacity, string.Empty, buf, (uint)buf.Capacity, filePath);
                // Clamped to 0..100: -5 becomes 0 and 150 becomes 100, both flagged so the
                // write-back stores the clamped number; a non-number gives the default 80.
                if (int.TryParse(buf.ToString(), out tmp_int))
                {
                    if (tmp_int < 0)
                    {
                        CustomInfo.DragWndOpacity = 0;
                        isFailLoad = true;
                    }
                    else if (tmp_int > 100)
                    {
                        CustomInfo.DragWndOpacity = 100;
                        isFailLoad = true;
                    }
                    else
                    {
                        CustomInfo.DragWndOpacity = tmp_int;
                    }
                }
                else
                {
                    CustomInfo.DragWndOpacity = setting_default.CustomInfo.DragWndOpacity;
                    isFailLoad = true;
                }

                ////Dragウィンドウ横幅(モニタグループ)
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomDragWndWid_MonGrp, string.Empty, buf, (uint)buf.Capacity, filePath); 
                if (int.TryParse(buf.ToString(), out tmp_int))
                {
                    // Zero or negative widths are not clamped but replaced by the default 320, and
                    // the replacement is flagged.
                    if (tmp_int <= 0)
                    {
                        CustomInfo.DragWndWid_MonGrp = setting_default.CustomInfo.DragWndWid_MonGrp;
                        isFailLoad = true;
                    }
                    else
                    {
                        CustomInfo.DragWndWid_MonGrp = tmp_int;
                    }
                }
                else
                {
                    CustomInfo.DragWndWid_MonGrp = setting_default.CustomInfo.DragWndWid_MonGrp;
                    isFailLoad = true;
                }

                ////Dragウィンドウ横幅(カメラ)
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomDragWndWid_Cam, string.Empty, buf, (uint)buf.Capacity, filePath); 
                // Same rule as the monitor-group width: values of 0 or below revert to the default
                // 320.
                if (int.TryParse(buf.ToString(), out tmp_int))
                {
                    if (tmp_int <= 0)
                    {
                        CustomInfo.DragWndWid_Cam = setting_default.CustomInfo.DragWndWid_Cam;
                        isFailLoad = true;
                    }
                    else
                    {
                        CustomInfo.DragWndWid_Cam = tmp_int;
                    }
                }
                else
                {
                    CustomInfo.DragWndWid_Cam = setting_default.CustomInfo.DragWndWid_Cam;
                    isFailLoad = true;
                }

                ////レイアウト情報更新間隔
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomInfoUpdateInterval, string.Empty, buf, (uint)buf.Capacity, filePath); 
                // Any integer is accepted here, including zero or negative values.
                if (int.TryParse(buf.ToString(), out tmp_int))
                {
                    CustomInfo.InfoUpdateInterval = tmp_int;
                }
                else
                {
                    CustomInfo.InfoUpdateInterval = setting_default.CustomInfo.InfoUpdateInterval;
                    isFailLoad = true;
                }

                ////画像取得タイムアウト時間
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomGetImgTimeoutInterval, string.Empty, buf, (uint)buf.Capacity, filePath); 
                // Like the update interval, any integer passes, including 0.
                if (int.TryParse(buf.ToString(), out tmp_int))
                {
                    CustomInfo.GetImgTimeoutInterval = tmp_int;
                }
                else
                {
                    CustomInfo.GetImgTimeoutInterval = setting_default.CustomInfo.GetImgTimeoutInterval;
                    isFailLoad = true;
                }

                ////PSAPIストリーム形式
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_StreamFormat, string.Empty, buf, (uint)buf.Capacity, filePath); 
                // The PSAPI and VIAPI values are kept as raw strings; nothing here checks their
                // content, only that it is non-empty.
                if(result>0)
                {
                    CustomInfo.PSAPI_StreamFormat = buf.ToString();
                }
                else
                {
                    CustomInfo.PSAPI_StreamFormat = setting_default.CustomInfo.PSAPI_StreamFormat;
                    isFailLoad = true;
                }

                ////PSAPIストリーム番号
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_StreamNumber, string.Empty, buf, (uint)buf.Capacity, filePath); 
                if (result > 0)
                {
                    CustomInfo.PSAPI_StreamNumber = buf.ToString();
                }
                else
                {
                    CustomInfo.PSAPI_StreamNumber = setting_default.CustomInfo.PSAPI_StreamNumber;
                    isFailLoad = true;
                }

                ////PSAPI JPEG解像度
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_JPEGReso, string.Empty, buf, (uint)buf.Capacity, filePath);
                if (result > 0)
                {
                    CustomInfo.PSAPI_JPEGReso = buf.ToString();
                }
                else
                {
                    CustomInfo.PSAPI_JPEGReso = setting_default.CustomInfo.PSAPI_JPEGReso;
                    isFailLoad = true;
                }

                ////PSAPI MPEG4解像度
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_MPEG4Reso, string.Empty, buf, (uint)buf.Capacity, filePath); ;
                if (result > 0)
                {
                    CustomInfo.PSAPI_MPEG4Reso = buf.ToString();
                }
                else
                {
                    CustomInfo.PSAPI_MPEG4Reso = setting_default.CustomInfo.PSAPI_MPEG4Reso;
                    isFailLoad = true;
                }

                ////PSAPI H.264解像度
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_H264Reso, string.Empty, buf, (uint)buf.Capacity, filePath); ;
                if (result > 0)
                {
                    CustomInfo.PSAPI_H264Reso = buf.ToString();
                }
                else
                {
                    CustomInfo.PSAPI_H264Reso = setting_default.CustomInfo.PSAPI_H264Reso;
                    isFailLoad = true;
                }

                ////PSAPIマルチキャスト自動設定
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_MulticastAutoConf, string.Empty, buf, (uint)buf.Capacity, filePath); ;
                if (result > 0)
                {
                    CustomInfo.PSAPI_MulticastAutoConf = buf.ToString();
                }
                else
                {
                    CustomInfo.PSAPI_MulticastAutoConf = setting_default.CustomInfo.PSAPI_MulticastAutoConf;
                    isFailLoad = true;
                }

                ////PSAPIデコード解像度モード
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_DecResolutionMode, string.Empty, buf, (uint)buf.Capacity, filePath); ;
                if (result > 0)
                {
                    CustomInfo.PSAPI_DecResolutionMode = buf.ToString();
                }
                else
                {
                    CustomInfo.PSAPI_DecResolutionMode = setting_default.CustomInfo.PSAPI_DecResolutionMode;
                    isFailLoad = true;
                }

                ////VIAPI 2ndStream利用
                result = IniFileHandler.GetPrivateProfileString(IniSecCustom, IniKeyCustomVIAPI_Use2ndStream, string.Empty, buf, (uint)buf.Capacity, filePath); 
                if (result > 0)
                {
                    CustomInfo.VIAPI_Use2ndStream = buf.ToString();
                }
                else
                {
                    CustomInfo.VIAPI_Use2ndStream = setting_default.CustomInfo.VIAPI_Use2ndStream;
                    isFailLoad = true;
                }

                // Writes all current values, including the defaults just substituted, so missing
                // keys appear in the file afterwards; Save's return value is ignored here.
                if(isFailLoad)
                {
                    Save();
                }

            }
            catch (Exception ex)
            {
                // An exception ends reading partway; fields already assigned keep their new
                // values, and the rest keep whatever they held before the call.
                Trace.WriteLine(ex.ToString());
                ret = -1;
            }
            // Set even after an exception, so it records that a load was attempted, not that it
            // succeeded.
            IsLoaded = true;
            return ret;
        }

        /// <summary>
        /// iniファイルへ設定を書き込むメソッド
        /// 書き込みのみでメモリ上にある値の更新はしない
        /// 戻り値：書き込みに失敗したかどうか
        /// </summary>
        /// <returns></returns>
        public int Save()
        {
            // Same convention as Load: 0 when every write ran, -1 if an exception reached the
            // outer catch.
            int ret = 0;
            try
            {
                ret = 0;

                if (!Directory.Exists(dirPath))
                {
                    try
                    {
                        // A failure here is only traced and execution continues; a later file
                        // operation that then fails throws into the outer catch.
                        Directory.CreateDirectory(dirPath);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                    }
                }

                if (!File.Exists(filePath))
                {
                    // UTF-16 little-endian with a byte-order mark. The empty file is created in
                    // this encoding so that the Win32 profile writes store Unicode text, which
                    // they do only for a file that already starts with such a mark.
                    Encoding enc = new UnicodeEncoding(false, true);
                    StreamWriter sw = new StreamWriter(filePath, false, enc);
                    // Closed at once, so only the byte-order mark is written, and only when the
                    // file did not exist; an existing file keeps its content and encoding.
                    sw.Close();
                }

                string section, val;
                string buf;

                ////設定値コモン部
                ////Max段数（横）
                IniFileHandler.WritePrivateProfileString(IniSecMonCtrl, IniKeyMonCtrlMaxColumn, CommonInfo.MaxColumn.ToString(), filePath);

                ////開始位置
                buf = CommonInfo.WindowPos.X.ToString();
                // Position is joined as "x,y", the same format Load splits on.
                buf += ",";
                buf += CommonInfo.WindowPos.Y.ToString();

                // Written under MonitorControl even when IsValidPos is false, so the default
                // origin is stored after a failed load.
                IniFileHandler.WritePrivateProfileString(IniSecMonCtrl, IniKeyMonCtrlPosition, buf, filePath);

                ////サイズ
                buf = CommonInfo.WindowSize.Width.ToString();
                buf += ",";
                buf += CommonInfo.WindowSize.Height.ToString();
                
                IniFileHandler.WritePrivateProfileString(IniSecMonCtrl, IniKeyMonCtrlSize, buf, filePath);

                ////設定値エリア部
                ////エリア設定
                foreach (int aid in AreaInfos.Keys)
                {
                    // Two-digit zero padding: id 3 becomes Area03 and id 12 becomes Area12, and
                    // Load parses either back to the same id.
                    section = IniSecArea + aid.ToString("D2");
                    buf = string.Empty;

                    foreach (int mid in AreaInfos[aid].LayoutHeadMonitorID)
                    {
                        // Every id is followed by a comma, so the list [1,2] is written as "1,2,"
                        // and an empty list as an empty value.
                        buf += mid;
                        buf += ",";
                    }

                    val = buf;

                    // Only areas present in AreaInfos are written; Area sections already in the
                    // file for other ids are left unchanged.
                    IniFileHandler.WritePrivateProfileString(section, IniKeyAreaMonitorLID, val, filePath);
                }

                ////設定値カスタマイズ部
                ////レイアウト最大数　
                val = CustomInfo.LayoutMaxNum.ToString();
                // Each Customize key is written by name, so the order of these writes does not
                // affect how Load reads them back.
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomLayoutMaxNum, val, filePath);

                ////モニタタブ範囲枠線幅
                val = CustomInfo.SelBdrThickness_Layout.ToString();
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomSelBdrThickness_Layout, val, filePath);

                ////モニタ番号枠線幅
                val = CustomInfo.SelBdrThickness_Item.ToString();
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomSelBdrThickness_Item, val, filePath);

                ////モニタタブ範囲枠線色
                val = CustomInfo.SelBdrColor_Layout;
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomSelBdrColor_Layout, val, filePath);

                ////モニタ番号枠線色
                val = CustomInfo.SelBdrColor_Item;
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomSelBdrColor_Item, val, filePath);

                ////モニタ番号アラーム枠線色
                val = CustomInfo.AlmBdrColor_Item;
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomAlmBdrColor_Item, val, filePath);

                ////Dragウィンドウ不透明度
                val = CustomInfo.DragWndOpacity.ToString();
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomDragWndOpacity, val, filePath);

                ////Dragウィンドウ横幅(モニタグループ)
                val = CustomInfo.DragWndWid_MonGrp.ToString();
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomDragWndWid_MonGrp, val, filePath);

                ////Dragウィンドウ横幅(カメラ)
                val = CustomInfo.DragWndWid_Cam.ToString();
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomDragWndWid_Cam, val, filePath);

                ////レイアウト情報更新間隔
                val = CustomInfo.InfoUpdateInterval.ToString();
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomInfoUpdateInterval, val, filePath);

                ////画像取得タイムアウト時間
                val = CustomInfo.GetImgTimeoutInterval.ToString();
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomGetImgTimeoutInterval, val, filePath);

                ////PSAPIストリーム形式
                val = CustomInfo.PSAPI_StreamFormat;
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_StreamFormat, val, filePath);

                ////PSAPIストリーム番号
                val = CustomInfo.PSAPI_StreamNumber;
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_StreamNumber, val, filePath);

                ////PSAPI JPEG解像度
                val = CustomInfo.PSAPI_JPEGReso;
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_JPEGReso, val, filePath);

                ////PSAPI MPEG4解像度
                val = CustomInfo.PSAPI_MPEG4Reso;
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_MPEG4Reso, val, filePath);

                ////PSAPI H.264解像度
                val = CustomInfo.PSAPI_H264Reso;
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_H264Reso, val, filePath);

                ////PSAPIマルチキャスト自動設定
                val = CustomInfo.PSAPI_MulticastAutoConf;
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_MulticastAutoConf, val, filePath);

                ////PSAPIデコード解像度モード
                val = CustomInfo.PSAPI_DecResolutionMode;
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomPSAPI_DecResolutionMode, val, filePath);

                ////VIAPI 2ndStream利用
                val = CustomInfo.VIAPI_Use2ndStream;
                // Values are written even when they equal the defaults, so after one Save every
                // Customize key exists in the file.
                IniFileHandler.WritePrivateProfileString(IniSecCustom, IniKeyCustomVIAPI_Use2ndStream, val, filePath);                
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                ret = -1;
            }
            return ret;
        }

    }
    /// <summary>
    /// モニタ操作アドオンの画面位置/サイズ情報を保持するクラス
    /// </summary>
    public class ClsMointorControlCommonSetting
    {
        /// <summary>
        /// Set true by Load only when the Position key parsed as two integers; otherwise WindowPos
        /// holds the default origin.
        /// </summary>
        public bool IsValidPos = false;
        public bool IsValidSize = false;
        /// <summary>
        /// Default column count, used by Load when MaxColumn is missing or not an integer.
        /// </summary>
        public int MaxColumn = 4;
        public System.Windows.Point WindowPos = new System.Windows.Point();
        /// <summary>
        /// Default window size, also what Load falls back to when Size cannot be parsed.
        /// </summary>
        public System.Windows.Size WindowSize = new System.Windows.Size(648, 572);
    }

    /// <summary>
    /// Holds one area's monitor ids in the order they were read; Load appends to
    /// LayoutHeadMonitorID and Save joins it with commas.
    /// </summary>
    public class ClsMointorControlAreaSetting
    {
        public List<int> LayoutHeadMonitorID = new List<int>();
    }

    /// <summary>
    /// Defaults for the Customize section; Load copies each one from a fresh instance whenever the
    /// matching key is missing or invalid.
    /// </summary>
    public class ClsMonitorControlCustomizeSetting
    {
        /// <summary>
        /// true:モニタフィット表示 false:モニタフル表示
        /// </summary>
        public bool MonitorFitMode = false;

        public int LayoutMaxNum = 32;
        public int SelBdrThickness_Layout = 2;
        public int SelBdrThickness_Item = 2;
        /// <summary>
        /// Colors are kept as the text written in the file; Load does not validate their form.
        /// </summary>
        public string SelBdrColor_Layout = "0xFFC000";
        public string SelBdrColor_Item = "0x00B050";
        public string AlmBdrColor_Item = "0xFF0000";
        /// <summary>
        /// A percentage that Load keeps within 0..100 by clamping.
        /// </summary>
        public int DragWndOpacity = 80;
        public int DragWndWid_MonGrp = 320;
        public int DragWndWid_Cam = 320;
        public int InfoUpdateInterval = 30;
        public int GetImgTimeoutInterval = 5;
        /// <summary>
        /// Kept as strings; Load accepts any non-empty text for these keys.
        /// </summary>
        public string PSAPI_StreamFormat = "0";
        public string PSAPI_StreamNumber = "1";
        public string PSAPI_JPEGReso = "640";
        public string PSAPI_MPEG4Reso = "640";
        public string PSAPI_H264Reso = "640";
        public string PSAPI_MulticastAutoConf = "0";
        public string PSAPI_DecResolutionMode = "3";
        public string VIAPI_Use2ndStream = "false";
    }
}
