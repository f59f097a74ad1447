/*
 * Loads and saves a fixed set of cropping display settings under one INI section, keeping them in
 * the public Info object. Load reads each key into a shared 256-character buffer. Numeric keys are
 * parsed with int.TryParse, and text keys are taken when the returned length is above zero;
 * otherwise the value from a freshly built default object is used. If any key fell back to its
 * default, Load calls Save, which creates the folder and an empty file if needed and then writes
 * every key back, so the file ends up holding all keys. StringToColor is a separate static helper
 * that turns an eight-hex-digit ARGB string into a Color.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// 切り取り共通設定のINIファイル読み書きクラス
    /// </summary>
    public class ClsCroppingCommonSettings : ClsIniFileSettingBase
    {
        #region INIファイルキー値定義
        /// <summary>
        /// Every key below lives in this one section, and Load and Save must use the same strings.
        /// If a key is renamed, existing files fall back to the default for it on the next Load,
        /// and Save does not remove the old key.
        /// </summary>
        private string IniSecCropping = "Cropping";
        private string IniKeyCropResizeStyle = "ResizeStyle";
        private string IniKeyCropResizeHandleSize = "ResizeHandleSize";
        private string IniKeyCropResizeHandleBackground = "ResizeHandleBackground";
        private string IniKeyCropResizeHandleBorderBrush = "ResizeHandleBorderBrush";
        private string IniKeyCropResizeHandleBorderThickness = "ResizeHandleBorderThickness";
        private string IniKeyCropBorderBrush = "CropBorderBrush";
        private string IniKeyCropBorderThickness = "CropBorderThickness";
        private string IniKeyCropWheelRate = "WheelRate";
        private string IniKeyCropDefaultWidth = "DefaultWidth";
        private string IniKeyCropMinWidth = "MinWidth";
        private string IniKeyCropMaxWidth = "MaxWidth";
        private string IniKeyCropImageDispWidth = "ImageDispWidth";
        private string IniKeyCropImageUpdateInterval = "ImageUpdateInterval";
        /// <summary>
        /// This is stored and parsed as an int, not a bool, so a file value such as "true" fails
        /// TryParse and falls back to the default.
        /// </summary>
        private string IniKeyCropIsCheckSupportModel = "IsCheckSupportModel";
        private string IniKeyCropSuportResolutionWidth = "SuportResolutionWidth";
        private string IniKeyCropSuportResolutionHeight = "SuportResolutionHeight";

        #endregion

        /// <summary>
        /// 共通設定情報格納領域
        /// </summary>
        public Lib.RemoteTransObject.ClsCroppingCommonSettingBase Info = new Lib.RemoteTransObject.ClsCroppingCommonSettingBase();

        /// <summary>
        /// ini⇒メモリロード
        /// </summary>
        /// <returns>0:正常 0以外:異常</returns>
        public int Load()
        {
            // Any exception in the reads makes Load return -1, possibly after Info has been partly
            // updated, because fields are assigned one at a time.
            try
            {
                int retval = 0;
                // One buffer is reused for every key, and each read overwrites it. Capacity is
                // passed as the size, so values longer than the buffer come back cut short rather
                // than failing.
                StringBuilder rtnstr = new StringBuilder(256);
                // Fallback values are whatever a new ClsCroppingCommonSettingBase holds after
                // construction, not values from any earlier Load.
                Lib.RemoteTransObject.ClsCroppingCommonSettingBase defaultClass = new Lib.RemoteTransObject.ClsCroppingCommonSettingBase();
                // Set when any key is missing or unreadable; it triggers a full Save at the end.
                bool isnochage = false;

                // Receives the count of characters copied. Only the text keys look at it; numeric
                // keys rely on TryParse instead.
                uint ret = 0;

                int conv;

                //リサイズ方法
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropResizeStyle, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                // The "" default returned for a missing key fails TryParse, so missing and
                // non-numeric values are handled alike. For example, "12" gives 12, while "" or
                // "12px" gives the default. TryParse also accepts surrounding spaces and a sign,
                // so " -3" gives -3; no range check follows.
                if (int.TryParse(rtnstr.ToString(), out conv))
                {
                    //リサイズ方法
                    this.Info.ResizeStyle = conv;
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.ResizeStyle = defaultClass.ResizeStyle;
                    isnochage = true;
                }

                //リサイズハンドルサイズ[px]
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropResizeHandleSize, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                if (int.TryParse(rtnstr.ToString(), out conv))
                {
                    //リサイズハンドルサイズ[px]
                    this.Info.ResizeHandleSize = conv;
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.ResizeHandleSize = defaultClass.ResizeHandleSize;
                    isnochage = true;
                }

                //リサイズハンドル塗りつぶし
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropResizeHandleBackground, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                // Text keys are tested by length, not content: any non-empty text, even one that
                // isn't a colour code, is stored as is. An empty or missing value returns 0 and
                // takes the default.
                if (ret > 0)
                {
                    //リサイズハンドル塗りつぶし
                    this.Info.ResizeHandleBackground = rtnstr.ToString();
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.ResizeHandleBackground = defaultClass.ResizeHandleBackground;
                    isnochage = true;
                }

                //リサイズハンドルの枠線ブラシ
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropResizeHandleBorderBrush, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                // Same length test as the handle background. The text is kept as a string here;
                // turning it into a colour happens elsewhere, for example through StringToColor.
                if (ret > 0)
                {
                    //リサイズハンドルの枠線ブラシ
                    this.Info.ResizeHandleBorderBrush = rtnstr.ToString();
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.ResizeHandleBorderBrush = defaultClass.ResizeHandleBorderBrush;
                    isnochage = true;
                }

                //リサイズハンドルの枠線幅
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropResizeHandleBorderThickness, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                if (int.TryParse(rtnstr.ToString(), out conv))
                {
                    //リサイズハンドルの枠線幅
                    this.Info.ResizeHandleBorderThickness = conv;
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.ResizeHandleBorderThickness = defaultClass.ResizeHandleBorderThickness;
                    isnochage = true;
                }

                //切り取り⇒の枠線ブラシ
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropBorderBrush, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                if (ret > 0)
                {
                    //切り取り⇒の枠線ブラシ
                    this.Info.CropBorderBrush = rtnstr.ToString();
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.CropBorderBrush = defaultClass.CropBorderBrush;
                    isnochage = true;
                }

                //切り取り⇒の枠線幅
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropBorderThickness, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                // Zero or negative thicknesses parse and are kept; only unparsable text falls
                // back.
                if (int.TryParse(rtnstr.ToString(), out conv))
                {
                    //切り取り⇒の枠線幅
                    this.Info.CropBorderThickness = conv;
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.CropBorderThickness = defaultClass.CropBorderThickness;
                    isnochage = true;
                }

                //マウスホイール感度
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropWheelRate, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                // Taken as any integer; Load doesn't check its sign or size.
                if (int.TryParse(rtnstr.ToString(), out conv))
                {
                    //マウスホイール感度
                    this.Info.WheelRate = conv;
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.WheelRate = defaultClass.WheelRate;
                    isnochage = true;
                }

                //切り取り⇒初期値［総画素数：横]
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropDefaultWidth, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                // DefaultWidth, MinWidth and MaxWidth are each read on their own. Nothing here
                // makes MinWidth ≤ DefaultWidth ≤ MaxWidth hold.
                if (int.TryParse(rtnstr.ToString(), out conv))
                {
                    //切り取り⇒初期値［総画素数：横]
                    this.Info.DefaultWidth = conv;
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.DefaultWidth = defaultClass.DefaultWidth;
                    isnochage = true;
                }

                //切り取り⇒最小値移動時の［総画素数：横]
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropMinWidth, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                if (int.TryParse(rtnstr.ToString(), out conv))
                {
                    //切り取り⇒最小値移動時の［総画素数：横]
                    this.Info.MinWidth = conv;
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.MinWidth = defaultClass.MinWidth;
                    isnochage = true;
                }

                //切り取り⇒最大値移動時の［総画素数：横]
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropMaxWidth, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                if (int.TryParse(rtnstr.ToString(), out conv))
                {
                    //切り取り⇒最大値移動時の［総画素数：横]
                    this.Info.MaxWidth = conv;
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.MaxWidth = defaultClass.MaxWidth;
                    isnochage = true;
                }

                //切り取り⇒画像エリアの幅定義
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropImageDispWidth, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                if (int.TryParse(rtnstr.ToString(), out conv))
                {
                    //切り取り⇒画像エリアの幅定義
                    this.Info.ImageDispWidth = conv;
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.ImageDispWidth = defaultClass.ImageDispWidth;
                    isnochage = true;
                }

                //切り取り⇒画像更新間隔
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropImageUpdateInterval, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                // Read as a plain integer; its unit is not set by this code.
                if (int.TryParse(rtnstr.ToString(), out conv))
                {
                    //切り取り⇒画像更新間隔
                    this.Info.ImageUpdateInterval = conv;
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.ImageUpdateInterval = defaultClass.ImageUpdateInterval;
                    isnochage = true;
                }

                //切り取り⇒サポートモデルチェック有無
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropIsCheckSupportModel, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                if (int.TryParse(rtnstr.ToString(), out conv))
                {
                    //切り取り⇒サポートモデルチェック有無
                    this.Info.IsCheckSupportModel = conv;
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.IsCheckSupportModel = defaultClass.IsCheckSupportModel;
                    isnochage = true;
                }
                //切り取り⇒異形解像度のサポート[横]
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropSuportResolutionWidth, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                // The width and height of this pair are read separately, so one can parse while
                // the other falls back to its default.
                if (int.TryParse(rtnstr.ToString(), out conv))
                {
                    //切り取り⇒異形解像度のサポート[横]
                    this.Info.SuportResolutionWidth = conv;
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.SuportResolutionWidth = defaultClass.SuportResolutionWidth;
                    isnochage = true;
                }
                //切り取り⇒異形解像度のサポート[縦]
                ret = IniFileHandler.GetPrivateProfileString(IniSecCropping, IniKeyCropSuportResolutionHeight, "", rtnstr, (uint)rtnstr.Capacity, this.filePath);
                if (int.TryParse(rtnstr.ToString(), out conv))
                {
                    //切り取り⇒異形解像度のサポート[縦]
                    this.Info.SuportResolutionHeight = conv;
                }
                else
                {
                    //取得できない場合は初期値を設定
                    this.Info.SuportResolutionHeight = defaultClass.SuportResolutionHeight;
                    isnochage = true;
                }
                //取得できない値があった場合は上書きセーブにて更新する
                if (isnochage == true)
                {
                    // Save rewrites all keys from Info, not just the missing ones. So a file
                    // holding "abc" for WheelRate ends up holding the default, written back as a
                    // number. Save's return value is not checked here, so Load can still return 0
                    // when that write failed.
                    this.Save();
                }


                // Only the catch below gives a non-zero result; this path always returns 0.
                return retval;
            }
            catch (Exception ex)
            {
                // The exception goes to the Trace listeners only, and the caller sees just -1.
                Trace.WriteLine(ex.ToString());
                return -1;
            }
        }

        /// <summary>
        /// iniファイルへのセーブ処理
        /// </summary>
        /// <returns>0:正常 0以外:異常</returns>
        public int Save()
        {
            try
            {
                // Stays 0; failure is reported only through the outer catch.
                int retval = 0;

                //格納フォルダのチェック
                if (!System.IO.Directory.Exists(this.dirPath))
                {
                    // A failure to create the folder is only traced here. The following file
                    // creation would then throw and end in the outer catch, which returns -1.
                    try
                    {
                        System.IO.Directory.CreateDirectory(this.dirPath);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                    }
                }

                //格納ファイルのチェック
                if (!System.IO.File.Exists(this.filePath))
                {
                    // UnicodeEncoding(false, true) means UTF-16 little-endian with a byte-order
                    // mark.
                    System.Text.Encoding utf8 = new UnicodeEncoding(false, true);
                    StreamWriter file;
                    // append is false, so this creates a new file; it only runs when no file
                    // exists, so existing settings are never truncated.
                    file = new StreamWriter(this.filePath, false, utf8);
                    // Closing the empty writer flushes only the byte-order mark. The profile
                    // writes that follow then go into a file that already starts as UTF-16, not
                    // one the API creates on its own.
                    file.Close();
                }

                //リサイズ方法
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropResizeStyle, this.Info.ResizeStyle.ToString(), this.filePath);
                //リサイズハンドルサイズ[px]
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropResizeHandleSize, this.Info.ResizeHandleSize.ToString(), this.filePath);
                //リサイズハンドル塗りつぶし
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropResizeHandleBackground, this.Info.ResizeHandleBackground, this.filePath);
                //リサイズハンドルの枠線ブラシ
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropResizeHandleBorderBrush, this.Info.ResizeHandleBorderBrush, this.filePath);
                //リサイズハンドルの枠線幅
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropResizeHandleBorderThickness, this.Info.ResizeHandleBorderThickness.ToString(), this.filePath);
                //切り取り⇒の枠線ブラシ
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropBorderBrush, this.Info.CropBorderBrush, this.filePath);
                //切り取り⇒の枠線幅
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropBorderThickness, this.Info.CropBorderThickness.ToString(), this.filePath);
                //マウスホイール感度
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropWheelRate, this.Info.WheelRate.ToString(), this.filePath);
                //切り取り⇒初期値［総画素数：横]
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropDefaultWidth, this.Info.DefaultWidth.ToString(), this.filePath);
                //切り取り⇒最小値移動時の［総画素数：横]
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropMinWidth, this.Info.MinWidth.ToString(), this.filePath);
                //切り取り⇒最大値移動時の［総画素数：横]
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropMaxWidth, this.Info.MaxWidth.ToString(), this.filePath);
                //切り取り⇒画像エリアの幅定義
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropImageDispWidth, this.Info.ImageDispWidth.ToString(), this.filePath);
                //切り取り⇒画像更新間隔
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropImageUpdateInterval, this.Info.ImageUpdateInterval.ToString(), this.filePath);
                //切り取り⇒サポートモデルチェック有無
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropIsCheckSupportModel, this.Info.IsCheckSupportModel.ToString(), this.filePath);
                //切り取り⇒異形解像度のサポート[横]
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropSuportResolutionWidth, this.Info.SuportResolutionWidth.ToString(), this.filePath);
                //切り取り⇒異形解像度のサポート[縦]
                IniFileHandler.WritePrivateProfileString(IniSecCropping, IniKeyCropSuportResolutionHeight, this.Info.SuportResolutionHeight.ToString(), this.filePath);



                // The results of the WritePrivateProfileString calls are not checked, so a write
                // that failed still leads to 0 here.
                return retval;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                // Only exceptions reach this path, such as a failure to create the file.
                return -1;
            }
        }

        /// <summary>
        /// 「FFFFFFFF」型式の文字列をColor型に変換
        /// </summary>
        /// <param name="colorcode"></param>
        /// <returns></returns>
        public static Color StringToColor(string colorcode)
        {
            // All four channels start at 0xFF, so a string shorter than eight characters gives
            // opaque white. For example, "FF0000" gives A=R=G=B=255, not red.
            byte a = 0xFF;
            byte r = 0xFF;
            byte g = 0xFF;
            byte b = 0xFF;
            // A null colorcode throws on .Length, and nothing here catches it. Only the first
            // eight characters are read: "FF00FF00AA" gives A=FF, R=00, G=FF, B=00, and the
            // trailing "AA" is ignored. A leading '#' shifts every pair, so "#FF0000FF" gives "#F"
            // for alpha, which fails and becomes 0.
            if (colorcode.Length >= 8)
            {
                try
                {
                    // Each pair is parsed in its own try block, so one bad pair zeroes only that
                    // channel. For example, "FFzz0000" gives A=255, R=0, G=0, B=0.
                    a = Convert.ToByte(colorcode.Substring(0, 2), 16);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    // A bad alpha pair gives alpha 0, so the resulting colour is fully transparent
                    // whatever the other channels hold.
                    a = 0x00;
                }
                try
                {
                    r = Convert.ToByte(colorcode.Substring(2, 2), 16);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    // Unlike the start value of 0xFF, a failed pair becomes 0, so the colour leans
                    // toward black in that channel.
                    r = 0x00;
                }
                try
                {
                    g = Convert.ToByte(colorcode.Substring(4, 2), 16);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    g = 0x00;
                }
                try
                {
                    b = Convert.ToByte(colorcode.Substring(6, 2), 16);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    b = 0x00;
                }
            }

            // Channels are passed alpha first, matching the AARRGGBB order in which the string was
            // read.
            return Color.FromArgb(a, r, g, b);
        }
    }
}
