/*
 * Keeps a local XML cache of a monitoring server's configuration and answers the application from
 * it. isLatest points m_info at IpAddr and PortNo, reads the controller, operator and client
 * settings into properties, and adjusts the registry monitor count. It then downloads or refreshes
 * each unit's lists with DownloadXML and its map images with DownloadMap, raising percentchange on
 * the way. isDBupdate and isDBupdateMap compare update times in the cached unit list with fresh
 * values, and two DispatcherTimers repeat that check and raise onDBupdate. makePathXMLFiles must
 * run before cache access, since it turns m_XML_path into the per-server, per-user list folder;
 * many methods then share the scratch field m_UNIT_XML_path, and licence flags come from encrypted
 * registry values matched against a local MAC address.
 */
using System;

using System.Net.NetworkInformation;
using System.Collections;

using System.Collections.Generic;

using System.IO;
using System.Xml;
using System.Xml.Linq;

using System.Linq;
using System.Text;

using System.Data;
using System.Diagnostics;

using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Threading;

using System.Threading;
using Microsoft.Win32;

using CALRIVEX.Lib.ASC970ServerInfo;
using CALRIVEX.Lib.RemoteTransObject;

using CALRIVEX.Lib.ZipExpander;
using ERR970_CODE = CALRIVEX.Lib.ASC970ServerInfo.ERROR_CODE970;
using RGSTRY_ACC = CALRIVEX.Lib.RegistryAccess.ClsRegAccess;

using System.Security.Cryptography;

namespace CALRIVEX.Lib.XML
{
    /// <summary>
    /// 画像伝送範囲の設定を格納するクラス
    /// </summary>
    public partial class XMLServerInfo
    {
        //
        //
        //  変数定義           ============================================================================================================
        //
        //
        /// <summary>
        /// 前回選択情報のフォルダ
        /// </summary>
        private string m_SetFilePath;

        /// <summary>
        /// アクセス先IPアドレス
        /// </summary>
        public string IpAddr { get; set; }
        /// <summary>
        /// アクセス先ポート番号
        /// </summary>
        public uint PortNo { get; set; }
        /// <summary>
        /// 代表UnitID
        /// </summary>
        public short UnitID { get; set; }
        /// <summary>
        /// コントローラーＩＤ
        /// </summary>
        public int ControllerID { get; set; }
        /// <summary>
        /// DB更新チェックタイマーの有効／無効
        /// </summary>
        public bool DBChecker
        {
            // Reads and writes the hourly timer that checks the other units. Its ticks run on the
            // dispatcher of the thread that created this object.
            get { return m_DB_Check_Timer.IsEnabled; }
            set { m_DB_Check_Timer.IsEnabled = value; }
        }
        /// <summary>
        /// 自ユニットのDB更新チェックタイマーの有効／無効
        /// </summary>
        public bool DBCheckerLocal
        {
            // Reads and writes the one-minute timer that checks only the own unit.
            get { return m_DB_Check_Local_Timer.IsEnabled; }
            set { m_DB_Check_Local_Timer.IsEnabled = value; }
        }
        /// <summary>
        /// ユーザーＩＤ
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// メインサーバー（Controller-ModelNo:091）
        /// </summary>
        public string MainIPA { get; set; }
        /// <summary>
        /// バックアップサーバー（Controller-ModelNo:091）
        /// </summary>
        public string BackUpIPA { get; set; }
        /// <summary>
        /// ASM970セットアップ画面可
        /// </summary>
        public string ASM970Setup { get; set; }
        /// <summary>
        /// 日付のダウンロードモード
        /// </summary>
        public string Download { get; set; }
        /// <summary>
        /// エリアごとに画面遷移先（2*object3）の設定を可能にする
        /// </summary>
        public string AreaChange { get; set; }
        /// <summary>
        /// カメラグローバル番号モード
        /// </summary>
        public string GlobalCamNumbering { get; set; }

        /// <summary>
        /// True for any value other than "1". The constructor sets "1", and getUnitDateAttribute
        /// replaces it with the server's GlobalCAMNumbering when sent.
        /// </summary>
        public bool isGlobal
        {
            get
            {
                if (!GlobalCamNumbering.Equals("1"))
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// iPROセットアップ画面可
        /// </summary>
        public string iPROSetup { get; set; }
        /// <summary>
        /// プライバシーマスクセットアップ画面可
        /// </summary>
        public string PrivacyMaskSetup { get; set; }
        /// <summary>
        /// クライアントサーバー間通信のポート番号
        /// </summary>
        public string[] portNoOnXML { get; set; }
        /// <summary>
        /// マルチキャストオートスタート　（ユニットとしてのデフォ－ルト値）
        /// </summary>
        public int MultiCastAutoStart { get; set; }
        /// <summary>
        /// ユニットIDリスト
        /// </summary>
        private List<short> mUnitIdList;
        /// <summary>
        /// Returns the live list, which isLatest clears and refills: the own unit first, then every
        /// other unit found in the cached unit list.
        /// </summary>
        public List<short> UnitIdList
        {
            get { return this.mUnitIdList; }
        }
        /// <summary>
        /// 自動ログイン時に使用するＩＤ
        /// </summary>
        public string AutoLoginID { get; set; }
        /// <summary>
        /// 自動ログイン時に使用するパスワード
        /// </summary>
        public string AutoLoginPass { get; set; }
        /// <summary>
        /// 火災警報監視機能のインターバル
        /// </summary>
        public int HealthCheckInterval { get; set; }
        /// <summary>
        /// 火災警報監視機能の有無
        /// </summary>
        public bool IsFireAlarmControl { get; set; }
        /// <summary>
        /// 立ち上げ時プリセット番号
        /// </summary>
        public short startupGPresetID { get; set; }
        /// <summary>
        /// 立ち上げ時表示エリア番号
        /// </summary>
        public short startupGPAreaID { get; set; }
        /// <summary>
        /// モニタウインドウ番号
        /// </summary>
        public int MonitorWindowNumber { get; set; }
        /// <summary>
        /// コントロールセンター番号
        /// </summary>
        public int CCNumber { get; set; }

        /// <summary>
        /// Only a true result is kept: while the flag is false, every read of IsFaceMatchingControl
        /// runs the registry and MAC check again.
        /// </summary>
        private bool m_fFaceMatchingControl;
        /// <summary>
        /// 顔照合機能の有無　true=顔照合機能あり
        /// </summary>
        public bool IsFaceMatchingControl 
        {
            get
            {
                if (m_fFaceMatchingControl)
                    return m_fFaceMatchingControl;

                // A true value set through the setter, as getClientDateAttribute does for
                // FaceMatchingControl "0", skips this licence check.
                string strFaceKey = GetRegFaceMatch();
                m_fFaceMatchingControl = CheckRegLicenseKey(strFaceKey, "904=");

                return m_fFaceMatchingControl;
            }
            set
            {
                m_fFaceMatchingControl = value;
            }
        }

        private bool m_fFisheyeControl;
        /// <summary>
        /// 魚眼補正カメラの有無　true=魚眼補正あり
        /// </summary>
        public bool IsFisheyeControl
        {
            get
            {
                return true; //常にtrueを返す
            }
            set
            {
                m_fFisheyeControl = value;
            }
        }

        private bool m_fFourMonitor;
        /// <summary>
        /// ４分割モニタ機能の有無　true=４分割モニタあり
        /// </summary>
        public bool IsFourMonitor
        {
            get
            {
                // Checks the four-monitor entry ("905=") first. Only if that fails does it check
                // the crop-and-four-monitor entry ("907="); either one grants true, and true is
                // then kept.
                if (m_fFourMonitor)
                    return m_fFourMonitor;

                string strFourKey = GetRegFourMonitor();
                m_fFourMonitor = CheckRegLicenseKey(strFourKey, "905=");
                //4分割モニタ有機能がtrue=無ければクロップ＋4分割モニタ機能のキーを確認
                if (m_fFourMonitor == false)
                {
                    strFourKey = GetRegCropAnd4Monitor();
                    m_fFourMonitor = CheckRegLicenseKey(strFourKey, "907=");
                }

                return m_fFourMonitor;
            }
            set
            {
                m_fFourMonitor = value;
            }
        }

        private bool m_fVisibilityEnhancement;
        /// <summary>
        /// 視認性向上機能のライセンスの有無
        /// </summary>
        public bool IsVisibilityEnhancementLicense
        {
            // Read-only, with the same keep-only-true rule, using the "906=" entry.
            get
            {
                if (m_fVisibilityEnhancement)
                    return m_fVisibilityEnhancement;

                string strKey = GetRegVisibilityEnhancement();
                m_fVisibilityEnhancement = CheckRegLicenseKey(strKey, "906=");

                return m_fVisibilityEnhancement;
            }
        }

        /// <summary>
        /// 視認性向上機能の有効権限（管理ツールより設定）
        /// </summary>
        private string VisibilityEnhancementAuth { get; set; }

        /// <summary>
        /// 視認性向上機能の設定権限の有無
        /// </summary>
        public bool IsVisibilityEnhancementAuthority
        {
            // True only when the operator attribute VEDetailed is "0"; null or any other value
            // denies the setting.
            get
            {
                if ("0".Equals(VisibilityEnhancementAuth))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// MACアドレスとライセンスキーの照合
        /// </summary>
        /// <param name="macAddr"></param>
        /// <param name="str904Key"></param>
        private bool CheckMacAndKey(string macAddr, string str904Key)
        {
            // Takes the key characters at zero-based positions 5, 4, 7 and 0, in that order, and
            // compares them with the last four characters of the MAC text. A key shorter than 8
            // characters or a MAC shorter than 4 throws, and the catch leaves false.
            bool bRet = false;

            try
            {
                string strKeyCheckID = str904Key.Substring(5, 1);
                strKeyCheckID += str904Key.Substring(4, 1);
                strKeyCheckID += str904Key.Substring(7, 1);
                strKeyCheckID += str904Key.Substring(0, 1);

                if (strKeyCheckID == macAddr.Substring(macAddr.Length - 4, 4))
                    bRet = true;
                else
                    bRet = false;
            }
            catch (Exception)
            {
            }

            return bRet;
        }

        /// <summary>
        /// MACアドレス取得
        /// </summary>
        /// <param name="checkMAC">static方法でデータが必要する時、対象のMAC設定先（IOTARG側）</param>
        public string GetMyPCMACAddress(string checkMAC = "")
        {
            // Returns the first adapter's 12-digit MAC. When checkMAC is given, the adapter's last
            // four digits must also equal checkMAC's last four. The result is "" when adapters
            // exist but none qualify, and null when there are none or an exception occurs.
            string strMAC = null;
            try
            {
                // MAC下４桁をチェック用
                if (checkMAC.Length > 4)
                    checkMAC = checkMAC.Substring(checkMAC.Length - 4, 4);

                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                PhysicalAddress physical = null;
                foreach (NetworkInterface adapter in interfaces)
                {
                    physical = adapter.GetPhysicalAddress();
                    strMAC = physical.ToString();
                    // PhysicalAddress.ToString gives hex digits without separators, so 12
                    // characters means a six-byte address. Adapters with empty or other-length
                    // addresses are skipped.
                    if (strMAC.Length == 12)
                    {
                        if (checkMAC != "")
                        {
                            if (strMAC.Substring(8, 4) == checkMAC)
                                return strMAC;
                        }
                        else
                            return strMAC;
                    }
                    strMAC = "";
                }
                return strMAC;
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetMyPCMACAddress Error:" + e.Message);
                strMAC = null;
            }
            return strMAC;
        }

        /// <summary>
        /// 顔照合機能キーの取得
        /// </summary>
        /// <returns>レジストリから取得したキー</returns>
        private string GetRegFaceMatch()
        {
            // Reads the encrypted licence text for one feature through RGSTRY_ACC. A failure is
            // traced and gives null, which CheckRegLicenseKey treats as no licence.
            string strRegEditKey = null;
            try
            {
                RGSTRY_ACC lobjRegAccess = new RGSTRY_ACC();
                lobjRegAccess.getRegist(@"SOFTWARE\Lorvolin\ASM970\FaceMatching", "ASE231", out strRegEditKey);
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetRegFaceMatch Error:" + e.Message);
                strRegEditKey = null;
            }
            return strRegEditKey;
        }

        /// <summary>
        /// 魚眼機能キーの取得
        /// </summary>
        /// <returns>レジストリから取得したキー</returns>
        private string GetRegFisheye()
        {
            string strRegEditKey = null;
            try
            {
                RGSTRY_ACC lobjRegAccess = new RGSTRY_ACC();
                lobjRegAccess.getRegist(@"SOFTWARE\Lorvolin\ASM970\FaceMatching", "ASE999", out strRegEditKey);
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetRegFisheye Error:" + e.Message);
                strRegEditKey = null;
            }
            return strRegEditKey;
        }

        /// <summary>
        /// ４分割機能キーの取得
        /// </summary>
        /// <returns>レジストリから取得したキー</returns>
        private string GetRegFourMonitor()
        {
            // Licence text checked first by IsFourMonitor.
            string strRegEditKey = null;
            try
            {
                RGSTRY_ACC lobjRegAccess = new RGSTRY_ACC();
                lobjRegAccess.getRegist(@"SOFTWARE\Lorvolin\ASM970\FaceMatching", "ASE902", out strRegEditKey);
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetRegFourMonitor Error:" + e.Message);
                strRegEditKey = null;
            }
            return strRegEditKey;
        }

        private string GetRegVisibilityEnhancement()
        {
            // Licence text checked by IsVisibilityEnhancementLicense.
            string strRegEditKey = null;
            try
            {
                RGSTRY_ACC lobjRegAccess = new RGSTRY_ACC();
                lobjRegAccess.getRegist(@"SOFTWARE\Lorvolin\ASM970\FaceMatching", "ASE903", out strRegEditKey);
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetRegVisibilityEnhancement Error:" + e.Message);
                strRegEditKey = null;
            }
            return strRegEditKey;
        }

        /// <summary>
        /// クロップ＋４分割機能キーの取得
        /// </summary>
        /// <returns>レジストリから取得したキー</returns>
        private string GetRegCropAnd4Monitor()
        {
            // Licence text used by IsSimpleOperationWindow and as the second check in
            // IsFourMonitor.
            string strRegEditKey = null;
            try
            {
                RGSTRY_ACC lobjRegAccess = new RGSTRY_ACC();
                lobjRegAccess.getRegist(@"SOFTWARE\Lorvolin\ASM970\FaceMatching", "ASE905", out strRegEditKey);
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetRegCropAnd4Monitor Error:" + e.Message);
                strRegEditKey = null;
            }
            return strRegEditKey;
        }

        /// <summary>
        /// レジスト取得キーのチェック
        /// </summary>
        /// <param name="RegStr">レジスト取得キー</param>
        /// <param name="KeyStr">ライセンスキー管理のKey</param>
        /// <returns>true:ライセンス機能OK false:ライセンス機能NG</returns>
        private bool CheckRegLicenseKey(string RegStr, string KeyStr)
        {
            // Decrypts RegStr in place, then takes the text after "0=" as the licensed MAC and the
            // text after KeyStr as the feature key; for each, the last matching line wins. The
            // result is true only when both are present, this PC has an adapter with exactly that
            // MAC, and CheckMacAndKey accepts the key. A text that fails to decrypt becomes "" and
            // yields false.
            bool fRet = false;

            //DESで　復号化
            this.fromDESStr(ref RegStr, this.secretKey);

            if (RegStr != null)
            {
                // Lines are split on Environment.NewLine only, so text separated by bare line
                // feeds arrives as one line.
                string[] strKeyList = RegStr.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                string key904 = string.Empty;
                string strKey0 = string.Empty;
                //取得したライセンスキーファイルのKeyを取得
                foreach (string str in strKeyList)
                {
                    if (str != null)
                    {
                        if (str.StartsWith("0="))
                        {
                            strKey0 = str.Substring(2);
                        }
                        else if (str.StartsWith(KeyStr))
                        {
                            key904 = str.Substring(KeyStr.Length);
                        }
                    }
                }
                //有効Keyか、MACアドレスが有効かを確認
                if (strKey0 != string.Empty && key904 != string.Empty)
                {
                    // GetMyPCMACAddress narrows adapters by the last four digits, and this
                    // equality then requires the whole 12-digit value to match.
                    string strMac = this.GetMyPCMACAddress(strKey0);
                    if (strMac == strKey0)
                        fRet = this.CheckMacAndKey(strKey0, key904);
                }
            }
            return fRet;
        }
        /// <summary>
        /// DES复合
        /// </summary>
        /// <param name="str">要复合化的字符串</param>
        /// <returns>复合化结果</returns>
        public void fromDESStr(ref string strOrigin, byte[] Key)
        {
            // Base64-decodes, DES-decrypts with Key as both key and IV, and replaces strOrigin
            // with the UTF-8 text. Null or empty input is left unchanged. Any failure, such as bad
            // Base64, a wrong key length or bad padding, sets it to "".
            if (!String.IsNullOrEmpty(strOrigin))
            {
                try
                {
                    byte[] inputByteArray = Convert.FromBase64String(strOrigin);
                    DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                    des.Key = Key;
                    des.IV = Key;
                    using (ICryptoTransform decryptor = des.CreateDecryptor())
                    {
                        byte[] dstData = decryptor.TransformFinalBlock(inputByteArray, 0, inputByteArray.Length);
                        strOrigin = System.Text.Encoding.UTF8.GetString(dstData);
                    }
                }
                catch
                {
                    strOrigin = string.Empty;
                }
            }
        }
        /// <summary>
        /// DESによる暗号化
        /// </summary>
        /// <param name="str">暗号化する文字列</param>
        /// <returns>暗号化結果</returns>
        public void toDESStr(ref string strOrigin, byte[] Key)
        {
            // Inverse of fromDESStr: the UTF-8 bytes are DES-encrypted and Base64-encoded, so a
            // round trip with the same key restores the text. Null input is left unchanged, and a
            // failure sets it to "".
            if (strOrigin != null)
            {
                try
                {
                    DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                    des.Key = Key;
                    des.IV = Key;
                    byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(strOrigin);
                    using (ICryptoTransform encryptor = des.CreateEncryptor())
                    {
                        byte[] dstData = encryptor.TransformFinalBlock(inputByteArray, 0, inputByteArray.Length);
                        strOrigin = Convert.ToBase64String(dstData);
                    }
                }
                catch
                {
                    strOrigin = string.Empty;
                }
            }
        }

        /// <summary>
        /// 顔照合アラーム受信ポート番号
        /// </summary>
        public int FaceMatchingRTAlarmPort { get; set; }
        /// <summary>
        /// 実行ファイルフォルダ
        /// </summary>
        public string CacheFilePath { get; set; }
        /// <summary>
        /// 顔情報登録可
        /// </summary>
        public string FaceRegControl { get; set; }
        /// <summary>
        /// 顔照合用照合画像取得可
        /// </summary>
        public string FaceSearchControl { get; set; }

        /// <summary>
        /// Like the other Is* permission flags, "0" from the operator data means permitted.
        /// isLatest presets FaceRegControl, FaceSearchControl and OpeLogSearch to "0", so these
        /// stay permitted when the server omits them.
        /// </summary>
        public bool IsFaceRegControl
        {
            get
            {
                if ("0".Equals(FaceRegControl))
                    return true;
                else
                    return false;
            }
        }

        public bool IsFaceSearchControl
        {
            get
            {
                if ("0".Equals(FaceSearchControl))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Set from the client attribute CtrlName, trimmed; it stays empty until isLatest has read
        /// server data.
        /// </summary>
        private string m_strCtrlName = "";

        public string ControllerName
        {
            get
            {
                return m_strCtrlName;
            }
        }

        /// <summary>
        /// OperatorID and OpeName come from the operator data, trimmed, and keep the last values
        /// read.
        /// </summary>
        private string m_strOpeID = "";

        /// <summary>
        /// 操作者ID
        /// </summary>
        public string OperatorID
        {
            get
            {
                return m_strOpeID;
            }
        }


        private string m_strOpeName = "";
        /// <summary>
        /// オペレータ名
        /// </summary>
        public string OperatorName
        {
            get
            {
                return m_strOpeName;
            }
        }

        /// <summary>
        /// 操作履歴検索可
        /// </summary>
        public string OpeLogSearch { get; set; }
        public bool IsOpeLogSearch
        {
            get
            {
                if ("0".Equals(OpeLogSearch))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// _strFaceAlarmDelete starts empty and is not reset by isLatest, so it keeps the last
        /// FaceAlmDel value read; empty means not permitted.
        /// </summary>
        public bool IsFaceAlarmDelete
        {
            get
            {
                if ("0".Equals(_strFaceAlarmDelete))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// 顔認証結果HTML出力可
        /// </summary>
        public string FaceHtmlOut { get; set; }
        /// <summary>
        /// 手配顔検索可
        /// </summary>
        public string FaceKnowWhoSearch { get; set; }
        /// <summary>
        /// 手配顔検索結果HTML出力可
        /// </summary>
        public string FaceKnowWhoHtmlOut { get; set; }
        /// <summary>
        /// 顔認証結果HTML出力可の取得
        /// </summary>
        public bool IsFaceHtmlOut
        {
            get
            {
                // isLatest presets FaceHtmlOut and both FaceKnowWho flags to "1", so these stay
                // denied unless the operator data sends "0".
                if ("0".Equals(FaceHtmlOut))
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// 手配顔検索可の取得
        /// </summary>
        public bool IsFaceKnowWhoSearch
        {
            get
            {
                if ("0".Equals(FaceKnowWhoSearch))
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// 手配顔検索結果HTML出力可の取得
        /// </summary>
        public bool IsFaceKnowWhoHtmlOut
        {
            get
            {
                if ("0".Equals(FaceKnowWhoHtmlOut))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// 警報通知GPOの一括オン／オフ
        /// </summary>
        public string ALMArmDisAll { get; set; }
        /// <summary>
        /// 警報通知GPOのオン／オフ
        /// </summary>
        public string ALMArmDis { get; set; }
        /// <summary>
        /// 警報通知GPOの一括オン／オフの取得
        /// </summary>
        public bool IsALMArmDisAll
        {
            get
            {
                // The alarm GPO flags are not preset: they are null, meaning denied, until the
                // operator data sends a value.
                if ("0".Equals(ALMArmDisAll))
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// 警報通知GPOのオン／オフの取得
        /// </summary>
        public bool IsALMArmDis
        {
            get
            {
                if ("0".Equals(ALMArmDis))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// ASM 970可
        /// </summary>
        public bool IsASM970Setup
        {
            get
            {
                // ASM970Setup comes from the operator data; "0" permits the setup screen.
                if ("0".Equals(ASM970Setup))
                    return true;
                else
                    return false;
            }
        }

        private bool m_SimpleOperationWindow;

        /// <summary>
        /// クロップ＋４分割の暫定対応用のスイッチ
        /// </summary>
        public bool IsSimpleOperationWindow
        {
            // Checks only the crop-and-four-monitor entry ("907="), keeping a true result like the
            // other licence flags.
            get
            {
                if (m_SimpleOperationWindow)
                    return m_SimpleOperationWindow;

                string strFourKey = GetRegCropAnd4Monitor();
                m_SimpleOperationWindow = CheckRegLicenseKey(strFourKey, "907=");

                return m_SimpleOperationWindow;
            }
            set
            {
                m_SimpleOperationWindow = value;
            }
        }

        //
        //
        //  処理             ============================================================================================================
        //
        //
        //  定数定義 ====================================================================================
        //
        //
        /// <summary>
        /// ASR500サーバ名
        /// </summary>
        private const string ASR500_Name = "ASR500";
        /// <summary>
        /// ASR500デバイスタイプ
        /// </summary>
        private const int DEVICE_TYPE_ASR500 = 500;
        /// <summary>
        /// VISVRサーバ名
        /// </summary>
        private const string VISVR_Name = "VideoInsight";
        /// <summary>
        /// VISVRデバイスタイプ
        /// </summary>
        private const int DEVICE_TYPE_VISVR = 600;
        /// <summary>
        /// キャッシュ関連ディレクトリー
        /// </summary>
        private const string CACHE_PATH = "cache";
        /// <summary>
        /// キャッシュパス　リスト
        /// </summary>
        private const string CACHE_XML_PATH = "\\list";
        /// <summary>
        /// キャッシュパス　地図
        /// </summary>
        private const string CACHE_MAP_PATH = "\\map";
        /// <summary>
        /// キャッシュパス　アイコン
        /// </summary>
        private const string CACHE_ICON_PATH = "\\icon";
        /// <summary>
        /// コントローラ情報XMLファイル
        /// </summary>
        private const string controllerinfo_xml = "\\controllerinfo.xml";
        /// <summary>
        /// ユニット情報XMLファイル
        /// </summary>
        private const string unit_xml = "\\unitinfo.xml";
        /// <summary>
        /// エリア情報XMLファイル
        /// </summary>
        private const string area_xml = "\\areainfo.xml";
        /// <summary>
        /// 地図情報XMLファイル
        /// </summary>
        private const string map_xml = "\\mapinfo.xml";
        /// <summary>
        /// モニタ情報XMLファイル
        /// </summary>
        private const string monitor_xml = "\\monitorinfo.xml";
        /// <summary>
        /// カメラ情報XMLファイル
        /// </summary>
        private const string camera_xml = "\\camerainfo.xml";
        /// <summary>
        /// レコーダ情報XMLファイル
        /// </summary>
        private const string recorder_xml = "\\recorderinfo.xml";
        /// <summary>
        /// ツアーシーケンス情報XMLファイル
        /// </summary>
        private const string tourseq_xml = "\\tourseqinfo.xml";
        /// <summary>
        /// グループシーケンス情報XMLファイル
        /// </summary>
        private const string groupseq_xml = "\\groupseqinfo.xml";
        /// <summary>
        /// グループプリセット情報XMLファイル
        /// </summary>
        private const string grouppreset_xml = "\\grouppresetinfo.xml";
        /// <summary>
        /// アラーム情報XMLファイル
        /// </summary>
        private const string alarm_xml = "\\alarminfo.xml";
        /// <summary>
        /// iPROOption情報XMLファイル
        /// </summary>
        private const string iprosupportfunc_xml = "\\iprosupportfunc.xml";
        /// <summary>
        /// オペレーター情報XMLファイル
        /// </summary>
        private const string operatorinfo_xml = "\\operatorinfo.xml";
        /// <summary>
        /// ヘルスチェック情報XMLファイル
        /// </summary>
        private const string devicehealth_xml = "\\devicehealth.xml";
        /// <summary>
        /// ASC970健全性監視機能のバックアップレコーダ情報XMLファイル
        /// </summary>
        private const string backuprecorder_xml = "\\backuprecinfo.xml";
        /// <summary>
        /// ASC970健全性監視機能の最新レコーダ情報XMLファイル
        /// </summary>
        private const string latestrecorder_xml = "\\latestrecorder.xml";
        /// <summary>
        /// ASC970健全性監視機能の履歴レコーダ情報XMLファイル
        /// </summary>
        private const string recorderhistory_xml = "\\recorderhistory.xml";
        /// <summary>
        /// ASC970火災警報連動機能の火災警報器情報XMLファイル
        /// </summary>
        private const string firealarmunit_xml = "\\firealarmunit.xml";
        /// <summary>
        /// 顔照合登録情報XMLファイル
        /// </summary>
        private const string facematchingunit_xml = "\\facematchingunit.xml";
        /// <summary>
        /// クライアントリスト情報XMLファイル
        /// </summary>
        private const string clientlistinfo_xml = "\\clientlistinfo.xml";


        /// <summary>
        /// 地図アイコンフォルダ
        /// </summary>
        private const string map_cache = "\\map";
        /// <summary>
        /// アイコンパス
        /// </summary>
        private const string map_icon_folder = "MapIcon\\";
        /// <summary>
        /// 地図アイコンファイル
        /// </summary>
        private const string map_icon = "mapicon.png";

        /// <summary>
        /// ユニットID最小値
        /// </summary>
        private const int UNITID_MIN = 0;
        /// <summary>
        /// ユニットID最大値
        /// </summary>
        private const int UNITID_MAX = 64;

        /// <summary>
        /// cache/地図情報xmlファイル名
        /// </summary>
        private const string ZipFileName = "mapzip.zip";
        /// <summary>
        /// ドライブ容量制限　最低値
        /// </summary>
        private const int Minimize_Drive_Size = 104857600;
        /// <summary>
        /// ドライブ容量制限　警告値
        /// </summary>
        private const int Warning_Drive_Size = 524288000;
        /// <summary>
        /// 正常時
        /// </summary>
        private const int getResultOK = 0;
        /// <summary>
        /// サーバ情報取得エラー
        /// </summary>
        private const int getResultError = -5;
        /// <summary>
        /// リトライ回数
        /// </summary>
        private const int RetryCount = 2;
        /// <summary>
        /// リトライ時間
        /// </summary>
        private const int RetryTime = 1000;
        /// <summary>
        /// 処理完了
        /// </summary>
        private const int FinishPersent = 100;
        /// <summary>
        /// 前回選択情報パス
        /// </summary>
        private const string HISTORY_PATH = "\\history";
        /// <summary>
        /// 前回選択情報ファイル名
        /// </summary>
        private const string HISTORY_FILE_NAME = "\\history.xml";
        /// <summary>
        /// 左画面のスタイル
        /// </summary>
        private const string StrLeftTreeStyle = "left-tree-style";
        /// <summary>
        /// 右画面のスタイル
        /// </summary>
        private const string StrRightTreeStyle = "right-tree-style";
        /// <summary>
        /// 下画面のスタイル
        /// </summary>
        private const string StrUnderPanel = "under-panel";
        /// <summary>
        /// CCの画面スタイル
        /// </summary>
        private const string StrControllerStyle = "Controller-Style";

        /// <summary>
        /// Backup address value that CopyDataToPartner treats the same as no backup.
        /// </summary>
        private const string NO_BACKUP_IPA = "0.0.0.0";

        /// <summary>
        /// Sizes portNoOnXML and monitorStyle, bounds the window loops of the history settings, and
        /// is passed to the registry monitor-count read in isLatest.
        /// </summary>
        private const int MAX_MONITOR_WINDOW = 4;

        //
        //
        // ============================================================================================
        //
        /// <summary>
        /// XMLファイル群のフォルダ
        /// </summary>
        private string m_XML_path;
        /// <summary>
        /// XMLファイル群のフォルダ/ユニットIP
        /// </summary>
        private string m_UNIT_XML_path;
        /// <summary>
        /// XMLファイル群のフォルダ/地図
        /// </summary>
        private string m_MAP_path;
        /// <summary>
        /// アイコンのフォルダ
        /// </summary>
        private string m_Icon_path;
        /// <summary>
        /// オペレーター情報のフォルダ
        /// </summary>
        private string m_OPERATORINFO_path;
        /// <summary>
        /// タイムゾーン
        /// </summary>
        private string TimeZone;

        /// <summary>
        /// Created in the constructor: this hourly timer checks the other units, and the one below
        /// checks the own unit every minute.
        /// </summary>
        private DispatcherTimer m_DB_Check_Timer;
        private DispatcherTimer m_DB_Check_Local_Timer;

        private string[] SensorIconList = new string[] { "sensor_nm.png", "sensor_alm.png" };
        /// <summary>
        /// The extension order .bmp, .jpg, .png matches the index returned by getMapCacheExist.
        /// </summary>
        private string[] MapImageFormat = new string[] { ".bmp", ".jpg", ".png" };
        /// <summary>
        /// getStructureList and DeleteStructureList index this array with StructListName values, so
        /// its order follows that enumeration. FNList[0], the unit list, is also read directly as
        /// the source of unit IDs and update times.
        /// </summary>
        private string[] FNList = new string[] {	unit_xml,
                                                    area_xml,
                                                    map_xml,
                                                    monitor_xml,
                                                    camera_xml,
                                                    recorder_xml,
                                                    tourseq_xml,
                                                    alarm_xml,
                                                    iprosupportfunc_xml,
                                                    devicehealth_xml,
                                                    operatorinfo_xml,
                                                    backuprecorder_xml,
                                                    latestrecorder_xml,
                                                    recorderhistory_xml,
                                                    firealarmunit_xml,
                                                    facematchingunit_xml,
                                                    clientlistinfo_xml};
        /// <summary>
        /// Tour-sequence files selected by arg 0, 1 and 2: tour sequence, group sequence and group
        /// preset.
        /// </summary>
        private string[] FNList_seq = new string[] {tourseq_xml, groupseq_xml, grouppreset_xml};
        /// <summary>
        /// Indexed by icon state in getIconFilePath and getIconFileExit. The array holds three
        /// groups of 14 names, normal, alarm and error, so state 14 is the first alarm icon. Empty
        /// names mark states without a file, and a state outside 0..41 throws.
        /// </summary>
        private string[] FNList_icon = new string[] { "fixedcamera_nm_up.png",
                                                        "fixedcamera_nm_upperright.png",
                                                         "fixedcamera_nm_right.png",
                                                          "fixedcamera_nm_lowerright.png",
                                                           "fixedcamera_nm_down.png",
                                                            "fixedcamera_nm_lowerleft.png",
                                                             "fixedcamera_nm_left.png",
                                                              "fixedcamera_nm_upperleft.png",
                                                               "FIX_doom.png",
                                                                "PTZ_doom.png",
                                                                 "fishcamera_nm.png",
                                                                 "I-O.png",
                                                                 "RS232.png",
                                                                 "FIRE.png",
                                                                  "fixedcamera_alm_up.png",
                                                                   "fixedcamera_alm_upperright.png",
                                                                    "fixedcamera_alm_right.png",
                                                                     "fixedcamera_alm_lowerright.png",
                                                                      "fixedcamera_alm_down.png",
                                                                       "fixedcamera_alm_lowerleft.png",
                                                                        "fixedcamera_alm_left.png",
                                                                         "fixedcamera_alm_upperleft.png",
                                                                          "FIX_doom_alm.png",
                                                                           "PTZ_doom_alm.png",
                                                                            "fishcamera_alm.png",
                                                                            "I-O_alm.png",
                                                                            "RS232_alm.png",
                                                                            "FIRE_alm.png",
                                                                             "fixedcamera_err_up.png",
                                                                             "fixedcamera_err_upperright.png",
                                                                              "fixedcamera_err_right.png",
                                                                               "fixedcamera_err_lowerright.png",
                                                                                "fixedcamera_err_down.png",
                                                                                 "fixedcamera_err_lowerleft.png",
                                                                                  "fixedcamera_err_left.png",
                                                                                   "fixedcamera_err_upperleft.png",
                                                                                    "",
                                                                                     "",
                                                                                      "fishcamera_err.png",
                                                                                      "",
                                                                                      "",
                                                                                      "FIRE_prealarm.png"};

        /// <summary>
        /// Per-window style codes kept across makeFile(MonitorState) calls in this session. Each
        /// call sets only one slot, and every non-null slot is written.
        /// </summary>
        string[] monitorStyle = new string[MAX_MONITOR_WINDOW];

        /// <summary>
        /// 本クラスが使用する共通鍵
        /// </summary>
        public byte[] secretKey = System.Text.Encoding.UTF8.GetBytes("PLACEHLD");		//秘匿キー設定ファイル

        private string _strFaceAlarmDelete = "";

        /// <summary>
        /// Server connection for all live requests. It is created once here and retargeted by
        /// recoverServerInfo and isLatest.
        /// </summary>
        private ServerInfo m_info;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public XMLServerInfo()
        {
            m_info = new ServerInfo();

            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                m_XML_path	= System.Deployment.Application.ApplicationDeployment.CurrentDeployment.DataDirectory;
                m_XML_path	+= "\\";
            }
            else
            {
                m_XML_path = System.Windows.Forms.Application.UserAppDataPath;
                m_XML_path = m_XML_path.Remove(m_XML_path.IndexOf(System.Windows.Forms.Application.ProductVersion));
            }

            CacheFilePath = m_XML_path;
            m_Icon_path = m_XML_path;

            // Both timers start disabled, and callers switch them on through DBChecker and
            // DBCheckerLocal.
            m_DB_Check_Timer			= new DispatcherTimer();
            m_DB_Check_Timer.Interval	= TimeSpan.FromHours(1);      // 更改DB检查间隔 update by 20170119
            m_DB_Check_Timer.Tick		+= new EventHandler(m_DB_Check_Timer_Tick);
            m_DB_Check_Timer.IsEnabled	= false;

            m_DB_Check_Local_Timer = new DispatcherTimer();
            m_DB_Check_Local_Timer.Interval = TimeSpan.FromMinutes(1);
            m_DB_Check_Local_Timer.Tick += new EventHandler(m_DB_Check_Local_Timer_Tick);
            m_DB_Check_Local_Timer.IsEnabled = false;

            // BackUpIPA and TimeZone stay null, so CopyDataToPartner and getLocalTimeFromXMLs do
            // nothing until getUnitDateAttribute fills them.
            BackUpIPA = null;
            TimeZone = null;
            GlobalCamNumbering = "1";

            mUnitIdList = new List<short>();
            HealthCheckInterval = 30; //30秒間隔
            // Four empty port slots, filled from the client attributes port_1..port_4.
            portNoOnXML = new string[MAX_MONITOR_WINDOW];
        }

        /// <summary>
        /// アクセス先IpAddrのフォルダのパスを作る
        /// </summary>
        public void makePathXMLFiles()
        {
            // All paths are built from the current m_XML_path, which must still be the root, and
            // m_XML_path itself is reassigned last. For UserID 7 the paths are
            // <root>cache\<IpAddr>\00007\map, ...\history and ...\list, and <root>cache\<IpAddr>
            // for operatorinfo.xml.
            m_MAP_path = m_XML_path + CACHE_PATH + "\\" + IpAddr + "\\" + UserID.ToString("00000") + CACHE_MAP_PATH;

            m_SetFilePath = m_XML_path + CACHE_PATH + "\\" + IpAddr + "\\" + UserID.ToString("00000") + HISTORY_PATH;

            m_OPERATORINFO_path = m_XML_path + CACHE_PATH + "\\" + IpAddr;

            // A second call would extend the already extended path, which is why
            // recoverPathXMLFiles resets the root first.
            m_XML_path = m_XML_path + CACHE_PATH + "\\" + IpAddr + "\\" + UserID.ToString("00000") + CACHE_XML_PATH;
        }

        /// <summary>
        /// ログイン時に改めてサービスインスタンス作りなおす
        /// </summary>
        public void recoverServerInfo()
        {
            // Only retargets the existing ServerInfo to IpAddr; the port is applied later by
            // isLatest.
            m_info.SetIpAddress(IpAddr);
        }

        /// <summary>
        /// 切替元の情報に戻す
        /// </summary>
        public void recoverPathXMLFiles()
        {
            // Resets m_XML_path to the root exactly as the constructor does, then rebuilds the
            // per-server paths for the current IpAddr and UserID.
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                m_XML_path = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.DataDirectory;
                m_XML_path += "\\";
            }
            else
            {
                m_XML_path = System.Windows.Forms.Application.UserAppDataPath;
                m_XML_path = m_XML_path.Remove(m_XML_path.IndexOf(System.Windows.Forms.Application.ProductVersion));
            }
            makePathXMLFiles();
        }

        private void m_DB_Check_Timer_Tick(object sender, EventArgs e)
        {
            // The unit list is always cached in the own unit's folder, and it names every unit of
            // the system.
            m_UNIT_XML_path	= m_XML_path + "\\" + UnitID.ToString("00");
            string strXmlPath			= readLocalFile(m_UNIT_XML_path, FNList[0]);

            // No cached unit list means no check in this tick.
            if (strXmlPath != null)
            {
                XElement xe	= XElement.Parse(strXmlPath);
                var q = from a in xe.Descendants("Unit") select a;

                foreach(XElement element in q)
                {
                    string id = (string)element.Attribute("UnitID");
                    int l_UnitID;
                    // The own unit is left to m_DB_Check_Local_Timer_Tick. Each changed unit
                    // raises onDBupdate separately, so several changes give several events in one
                    // tick.
                    if(UnitID.ToString() != id && int.TryParse(id, out l_UnitID))
                    {
                        if (isDBupdate(l_UnitID) == 0)
                        {
							if( null != onDBupdate )
								onDBupdate( null, new EventArgs() );
                        }
                    }
                }
                q = null;
                xe = null;
            }
            strXmlPath = null;
        }

        private void m_DB_Check_Local_Timer_Tick(object sender, EventArgs e)
        {
            // Checks only the own unit. onDBupdate is raised with a null sender and empty
            // EventArgs.
            int UnitID = this.UnitID;
            if (isDBupdate(UnitID) == 0)
            {
				if( null != onDBupdate )
					onDBupdate( null, new EventArgs() );
            }
        }

        /// <summary>
        /// 最新情報取得
        /// </summary>
        /// <returns>０は成功</returns>
        public int isLatest()
        {
            try
            {
                ResultData resultObj = new ResultData();

                // m_info must point at the current server and port before any request; every retry
                // loop below reuses it.
                m_info.SetIpAddress( IpAddr );
                m_info.setPortNo( PortNo );

                // Per-login settings are reset here, so a server that omits them does not inherit
                // values from the previous one.
                AutoLoginID = null;
                AutoLoginPass = null;
                IsFireAlarmControl = false;
                startupGPresetID = 0;
                startupGPAreaID = 0;

                IsFaceMatchingControl = false;
                FaceRegControl = "0";
                FaceSearchControl = "0";
                OpeLogSearch = "0";

                FaceHtmlOut = "1";
                FaceKnowWhoSearch = "1";
                FaceKnowWhoHtmlOut = "1";

                //サーバ情報取得
                int retry = RetryCount;
                // Makes at most RetryCount + 1 = 3 attempts, sleeping RetryTime (1 s) after every
                // failure, the last one included. retry ends at -1 when all attempts fail, so the
                // calling thread can block for about 3 s plus request time.
                while (retry >= 0)
                {
                    resultObj = m_info.getServerInfomation(ControllerID, UserID, UnitID);
                    if (resultObj.ErrorCode == ERR970_CODE.ERR970_OK)
                        break;
                    retry--;
                    Thread.Sleep(RetryTime);
                }

                // Every early return first reports 100 percent. Here getResultError (-5) is
                // returned.
                if (retry < 0)
                {
					if( null != percentchange )
						percentchange( this, new persentChangeEventArgs { persent = FinishPersent } );
                    return getResultError;
                }

                // All three parsers read the same controller XML. getUnitDateAttribute also
                // replaces UnitID with the server's value, or 0, so every path below uses that
                // unit number.
                getUnitDateAttribute(resultObj.XmlData);
                getOperatorDateAttribute(resultObj.XmlData);
                getClientDateAttribute(resultObj.XmlData);

                //モニター分割数取得
                RGSTRY_ACC RegAccess = new RGSTRY_ACC();
                int count = RegAccess.getRegData(
                    @"SOFTWARE\Lorvolin\ASM970\System",
                    @"Monitor Enabled", 1, 0, MAX_MONITOR_WINDOW );


                // myPortCount counts the non-empty port_1..port_4 values from the client data,
                // e.g. ports for windows 1 and 2 only give 2.
                int myPortCount = 0;
                if( this.portNoOnXML != null )
                {
                    for( int num = 0; num < this.portNoOnXML.Length; ++num )
                    {
                        if( !string.IsNullOrEmpty( this.portNoOnXML[num] ) )
                        {
                            ++myPortCount;
                        }
                    }
                }
                // Without the four-monitor licence, the registry count is set to 1. Separately, a
                // count above myPortCount is lowered to myPortCount. With count 3, no licence and
                // two ports, 1 is written first and then 2, since the test uses the count read
                // earlier.
                if( count != 0 && !IsFourMonitor )
                {
                    RegAccess = new RGSTRY_ACC();
                    RegAccess.setRegData(
                        @"SOFTWARE\Lorvolin\ASM970\System",
                        @"Monitor Enabled", 1 );
                }
                if( count != 0 && count > myPortCount )
                {
                    RegAccess = new RGSTRY_ACC();
                    RegAccess.setRegData(
                        @"SOFTWARE\Lorvolin\ASM970\System",
                        @"Monitor Enabled", myPortCount );
                }

				// The list is rebuilt on every call, with the own unit first.
				if( this.mUnitIdList.Count > 0 )
				{
					this.mUnitIdList.Clear();
				}
				this.mUnitIdList.Add( this.UnitID );

                //ユニット情報取得
                int res = 0;
                int res_M = 0;
                bool isUpdated = false;
                // Complete cache: the own lists are downloaded again only when isDBupdate reports
                // a change. isUpdated then makes every other unit download too.
                if (getLocalCacheExist(UnitID) == true)
                {
                    if (isDBupdate(UnitID) == 0)
                    {
                        res = DownloadXML(UnitID);
                        isUpdated = true;
                    }
                    if (res != 0)
                    {
						if( null != percentchange )
							percentchange( this, new persentChangeEventArgs { persent = FinishPersent } );
                        return res;
                    }

					// Progress milestones are 25 after the own lists, 50 after its maps, 75 after
					// each other unit and 100 at the end.
					if( null != percentchange )
						percentchange( this, new persentChangeEventArgs { persent = getResultOK + 25 } );

                    // Maps are fetched only when isDBupdateMap finds the saved MapUpdateTime out
                    // of date.
                    if (isDBupdateMap(UnitID) == 0)
                    {
                        res_M = DownloadMap(UnitID);
                    }
                    if (res_M != 0)
                    {
						if( null != percentchange )
							percentchange( this, new persentChangeEventArgs { persent = FinishPersent } );
                        return res_M;
                    }

					if( null != percentchange )
						percentchange( this, new persentChangeEventArgs { persent = getResultOK + 100 / 2 } );

                    // The calls just above leave m_UNIT_XML_path at the own unit's folder, so this
                    // reads the own unit list.
                    string strXmlPath = readLocalFile( m_UNIT_XML_path, FNList[0] );
                    if( strXmlPath != null )
                    {
                        XElement xe = XElement.Parse( strXmlPath );
                        var q = from a in xe.Descendants( "Unit" ) select a;

                        foreach( XElement element in q )
                        {
                            string id = (string)element.Attribute( "UnitID" );
                            short l_UnitID;
                            // Every Unit entry with a numeric UnitID other than the own one is
                            // handled as another unit.
                            if (this.UnitID.ToString() != id && short.TryParse(id, out l_UnitID))
                            {
                                if( isUpdated )
                                {
                                    res = DownloadXML( l_UnitID );

									if( null != percentchange )
										percentchange( this, new persentChangeEventArgs { persent = 3 * FinishPersent / 4 } );
                                    if( res == 0 )
                                    {
                                        res_M = DownloadMap( l_UnitID );

                                    }
                                }
                                else if( getLocalCacheExist( l_UnitID ) == true )
                                {
                                    // A unit with a complete cache is refreshed only when its
                                    // update times differ from the server's.
                                    if( isDBupdate( l_UnitID ) == 0 )
                                    {
                                        // unitpath is the own unit's folder. The unit list written
                                        // there stores the server's current times, so the next
                                        // check for this unit finds no change. The loop keeps
                                        // using the copy it already parsed.
                                        string unitpath = m_XML_path + "\\" + UnitID.ToString( "00" );
                                        ResultData result3 = null;

                                        // This loop uses the retry counter left over from the
                                        // server-information loop, and the counter is not reset
                                        // between units.
                                        while( retry >= 0 )
                                        {
                                            result3 = m_info.getStructureList( (int)StructListName.Units, 0 );
                                            if( result3.ErrorCode == ERR970_CODE.ERR970_OK )
                                                break;
                                            retry--;
                                            Thread.Sleep( RetryTime );
                                        }
                                        if( retry >= 0 )
                                        {
                                            writeLocalFile( unitpath, unit_xml, result3.XmlData );
                                        }
                                        result3 = null;

                                        res = DownloadXML( l_UnitID );

										if( null != percentchange )
											percentchange( this, new persentChangeEventArgs { persent = 3 * FinishPersent / 4 } );
                                        if( res == 0 && isDBupdateMap( l_UnitID ) == 0 )
                                        {
                                            res_M = DownloadMap( l_UnitID );
                                        }
                                    }
                                }
                                else
                                {
                                    // No complete cache for this unit: its lists and maps are
                                    // downloaded without any check.
                                    res = DownloadXML( l_UnitID );

									if( null != percentchange )
										percentchange( this, new persentChangeEventArgs { persent = 3 * FinishPersent / 4 } );
                                    if( res == 0 )
                                    {
                                        res_M = DownloadMap( l_UnitID );
                                    }
                                }
                                // The unit is listed even when its download failed. Failures of
                                // other units do not change the return value; only the own unit's
                                // failures end isLatest early.
                                mUnitIdList.Add( l_UnitID );
                            }
                        }
                    }
                    else
                    {
						if( null != percentchange )
							percentchange( this, new persentChangeEventArgs { persent = FinishPersent } );
                        // -10 when the own unit list cannot be read.
                        return -10;
                    }
                }
                else
                {
                    // No complete cache for the own unit: everything is downloaded, and a failure
                    // of the own lists or maps is returned at once.
                    res = DownloadXML( UnitID );
                    if (res != 0)
                    {
						if( null != percentchange )
							percentchange( this, new persentChangeEventArgs { persent = FinishPersent } );
                        return res;
                    }

					if( null != percentchange )
						percentchange( this, new persentChangeEventArgs { persent = FinishPersent / 4 } );

                    res_M = DownloadMap(UnitID);
                    if (res_M != 0)
                    {
						if( null != percentchange )
							percentchange( this, new persentChangeEventArgs { persent = FinishPersent } );
                        return res_M;
                    }

					if( null != percentchange )
					{
						percentchange( this, new persentChangeEventArgs { persent = FinishPersent / 2 } );
					}

                    string strXmlPath = readLocalFile(m_UNIT_XML_path, FNList[0]);
                    if (strXmlPath != null)
                    {
                        XElement xe = XElement.Parse(strXmlPath);
                        var q = from a in xe.Descendants("Unit") select a;

                        foreach (XElement element in q)
                        {
                            string id = (string)element.Attribute("UnitID");
                            short l_UnitID;
                            if (UnitID.ToString() != id && short.TryParse(id, out l_UnitID))
                            {
                                res = DownloadXML(l_UnitID);

								if( null != percentchange )
									percentchange( this, new persentChangeEventArgs { persent = 3 * FinishPersent / 4 } );
                                if (res == 0)
                                {
                                    res_M = DownloadMap(l_UnitID);
                                }
                                mUnitIdList.Add(l_UnitID);
                            }
                        }
                        xe = null;
                        q = null;
                    }
                    else
                    {
						if( null != percentchange )
							percentchange( this, new persentChangeEventArgs { persent = FinishPersent } );
                        return -10;
                    }
                }
            }
            catch (System.Exception)
            {
				// Any exception, malformed cached XML included, reports 100 percent and returns
				// -10.
				if( null != percentchange )
					percentchange( this, new persentChangeEventArgs { persent = FinishPersent } );
                return -10;
            }

			if( null != percentchange )
				percentchange( this, new persentChangeEventArgs { persent = FinishPersent } );
            return (int)ERROR_CODE970.ERR970_OK;
        }

        /// <summary>
        /// ユニット情報に記載の属性値を取得します。
        /// </summary>
        /// <param name="XMLData">ユニット情報</param>
        private void getUnitDateAttribute(string XMLData)
        {
            if (string.IsNullOrEmpty(XMLData))
            {
                return;
            }
            try
            {
                XElement xe                 = XElement.Parse(XMLData);
                var q                       = from a in xe.Descendants("Unit") select a;
                string strUnitID            = null;
                string strMulticastAutoStart  = null;

                foreach (XElement element in q)
                {
                    // CreateReader walks the element and all its descendants, so the matching
                    // attributes of nested elements count too. When several values appear, the
                    // last one read wins.
                    XmlReader reader = element.CreateReader();
                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.Element)
                            continue;
                        while (reader.MoveToNextAttribute())
                        {
                            switch (reader.Name)
                            {
                                case "MainIPA":
                                    MainIPA = reader.Value;
                                    break;
                                case "BackupIPA":
                                    BackUpIPA = reader.Value;
                                    break;
                                case "UnitID":
                                    strUnitID = reader.Value;
                                    break;
                                case "TZ":
                                    TimeZone = reader.Value;
                                    break;
                                case "GlobalCAMNumbering":
                                    GlobalCamNumbering = reader.Value;
                                    break;
                                case "MulticastAutoStart":
                                    strMulticastAutoStart = reader.Value;
                                    break;
                                case "ASM970HealthCheckInterval":
                                    // A non-numeric interval leaves the previous value, 30 by
                                    // default.
                                    int checkTime = 0;
                                    if(int.TryParse(reader.Value, out checkTime))
                                        this.HealthCheckInterval = checkTime;
                                    break;
                            }
                        }
                    }
                    reader.Close();
                    reader = null;
                }
                //コントローラーID取得
                if (!string.IsNullOrEmpty(strUnitID))
                {
                    short l_unitID;
                    if (short.TryParse(strUnitID, out l_unitID))
                        UnitID = l_unitID;
                    else
                        UnitID = 0;
                }
                else
                {
                    UnitID = 0;
                }

                //マルチキャスト初期値を取得
                if (!string.IsNullOrEmpty(strMulticastAutoStart))
                {
                    // Each digit 1..4 found anywhere in the text sets bit n-1, e.g. "1,3" and "13"
                    // both give 1 | 4 = 5; other characters are ignored.
                    MultiCastAutoStart = 0;

                    if (strMulticastAutoStart.IndexOf("1") >= 0)
                        MultiCastAutoStart |= (int)Math.Pow(2, 0);
                    if (strMulticastAutoStart.IndexOf("2") >= 0)
                        MultiCastAutoStart |= (int)Math.Pow(2, 1);
                    if (strMulticastAutoStart.IndexOf("3") >= 0)
                        MultiCastAutoStart |= (int)Math.Pow(2, 2);
                    if (strMulticastAutoStart.IndexOf("4") >= 0)
                        MultiCastAutoStart |= (int)Math.Pow(2, 3);
                }
                else
                {
                    MultiCastAutoStart = 0;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// オペレーター情報に記載の属性値を取得します。
        /// </summary>
        /// <param name="XMLData">ユニット情報</param>
        private void getOperatorDateAttribute(string XMLData)
        {
            // Copies operator permissions into the matching properties. Attributes not sent keep
            // the values isLatest preset or earlier values.
            if (string.IsNullOrEmpty(XMLData))
            {
                return;
            }
            try
            {
                XElement xe = XElement.Parse(XMLData);
                var q = from a in xe.Descendants("Operator") select a;

                foreach (XElement element in q)
                {
                    XmlReader reader = element.CreateReader();
                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.Element)
                            continue;
                        while (reader.MoveToNextAttribute())
                        {
                            switch (reader.Name)
                            {
                                case "ASM970Setup":
                                    ASM970Setup = reader.Value;
                                    break;
                                case "AreaChange":
                                    AreaChange = reader.Value;
                                    break;
                                case "Download":
                                    Download = reader.Value;
                                    break;
                                case "iPROSetup":
                                    iPROSetup = reader.Value;
                                    break;
                                case "PrivacyMaskSetup":
                                    PrivacyMaskSetup = reader.Value;
                                    break;
                                case "FaceRegist":          // IIV2モード 顔情報登録可
                                    FaceRegControl = reader.Value;
                                    break;
                                case "FaceSearch":
                                    FaceSearchControl = reader.Value;
                                    break;
                                case "OperatorID":
                                    m_strOpeID = reader.Value.Trim();
                                    break;
                                case "OpeName":
                                    m_strOpeName = reader.Value.Trim();
                                    break;
                                case "OpeLogSearch":
                                    OpeLogSearch = reader.Value;
                                    break;
                                case "FaceAlmDel":          // 顔照合アラーム削除可
                                    _strFaceAlarmDelete = reader.Value;
                                    break;
                                case "FaceHTMLOut":               // 顔照合画像HTML出力可
                                    FaceHtmlOut = reader.Value;
                                    break;
                                case "FaceKnowWhoSearch":   // 手配顔検索可
                                    FaceKnowWhoSearch = reader.Value;
                                    break;
                                case "FaceKnowWhoHTMLOut":  // 手配顔検索結果HTML出力可
                                    FaceKnowWhoHtmlOut = reader.Value;
                                    break;
                                case "ALMArmDisAll":         // 警報通知GPO一括のオン／オフ
                                    ALMArmDisAll = reader.Value;
                                    break;
                                case "ALMArmDis":           // 警報通知GPOのオン／オフ
                                    ALMArmDis = reader.Value;
                                    break;
                                case "VEDetailed":          // 視認性向上機能の強化
                                    VisibilityEnhancementAuth = reader.Value;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    reader.Close();
                    reader = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// クライアント情報に記載の属性値を取得します。
        /// </summary>
        /// <param name="XMLData">クライアント情報</param>
        private void getClientDateAttribute(string XMLData)
        {
            if (string.IsNullOrEmpty(XMLData))
            {
                return;
            }
            try
            {
                XElement xe = XElement.Parse(XMLData);
                var q = from a in xe.Descendants("Client") select a;
                foreach (XElement element in q)
                {
                    XmlReader reader = element.CreateReader();
                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.Element)
                            continue;
                        while (reader.MoveToNextAttribute())
                        {
                            switch (reader.Name)
                            {
                                case "port_1":
                                    // port_1..port_4 fill portNoOnXML[0..3], which isLatest counts
                                    // to cap the monitor count. Slots not sent keep earlier
                                    // values.
                                    portNoOnXML[0] = reader.Value;
                                    break;
                                case "port_2":
                                    portNoOnXML[1] = reader.Value;
                                    break;
                                case "port_3":
                                    portNoOnXML[2] = reader.Value;
                                    break;
                                case "port_4":
                                    portNoOnXML[3] = reader.Value;
                                    break;
                                case "AutoLoginID":
                                    AutoLoginID = reader.Value;
                                    break;
                                case "AutoLoginPassword":
                                    AutoLoginPass = reader.Value;
                                    break;
                                case "FireAlarmControl":
                                    bool bIsFireAlarmControl = false;
                                    // "0" enables fire-alarm control, and any other value disables
                                    // it.
                                    if (reader.Value == "0")
                                    {
                                        bIsFireAlarmControl = true;
                                    }
                                    IsFireAlarmControl = bIsFireAlarmControl;
                                    break;
                                case "GPLogicalID":
                                    try
                                    {
                                        // A non-numeric preset or area number falls back to 0.
                                        startupGPresetID = Int16.Parse(reader.Value);
                                    }
                                    catch
                                    {
                                        startupGPresetID = 0;
                                    }
                                    break;
                                case "GPAreaID":
                                    try
                                    {
                                        startupGPAreaID = Int16.Parse(reader.Value);
                                    }
                                    catch
                                    {
                                        startupGPAreaID = 0;
                                    }
                                    break;
                                case "FaceMatchingControl": //「0」は「顔照合制御なし」なので、その時は逆に「顔照合制御あり」にする
                                    int bIsFaceMatching = (reader.Value == "0") ? (1) : (0);
                                    IsFaceMatchingControl = (bIsFaceMatching != 0) ? (true) : (false);
                                    break;
                                case "FaceMatchingRTAlarmPort":
                                    int alarmPort = 0;
                                    // An empty or non-numeric port gives 0, because alarmPort
                                    // starts at 0 and TryParse zeroes it on failure.
                                    if (reader.Value != string.Empty)
                                        Int32.TryParse(reader.Value, out alarmPort);

                                    FaceMatchingRTAlarmPort = alarmPort;
                                    break;
                                case "CtrlName":
                                    m_strCtrlName = reader.Value.Trim();
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    reader.Close();
                    reader = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// サーバーのDBが更新されているかチェック
        /// </summary>
        /// <returns>0更新あり 1更新なし</returns>
        private int isDBupdate(int l_UnitID)
        {
            // Returns 0 (changed) or 1 (unchanged) for l_UnitID. It compares DBUpdateTime and, if
            // those agree, GDBUpdateTime between the cached unit list and a fresh server list. A
            // missing cache counts as changed; a failed server request counts as unchanged.
            int resLocal	= 1;
            // The cached unit list lives in the own unit's folder, whichever unit is being
            // checked.
            m_UNIT_XML_path	= m_XML_path + "\\" + UnitID.ToString("00");
            string xmlPath	= readLocalFile(m_UNIT_XML_path, FNList[0]);
            System.String DBUpdateTimeLocal = null;
            System.String DBUpdateTimeServer = null;

            System.String GDBUpdateTimeLocal = null;
            System.String GDBUpdateTimeServer = null;

            ResultData result = new ResultData();

            if (!string.IsNullOrEmpty(xmlPath))
            {
                result = m_info.getStructureList(0, 0);

                if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                {
                    //ローカルにあるキャッシュ情報から更新日時取得
                    XElement xe = XElement.Parse(xmlPath);
                    var q = from a in xe.Descendants("Unit") select a;

                    foreach (XElement element in q)
                    {
                        // UnitID attributes are compared as text, so an attribute written as "03"
                        // never matches unit 3.
                        if (l_UnitID.ToString() == (string)element.Attribute("UnitID"))
                        {
                            DBUpdateTimeLocal = (string)element.Attribute("DBUpdateTime");
                            GDBUpdateTimeLocal = (string)element.Attribute("GDBUpdateTime");
                            break;
                        }
                    }
                    xe = null;
                    q = null;

                    //サーバーから更新日時取得
                    XElement xe1 = XElement.Parse(result.XmlData);
                    var q1 = from a in xe1.Descendants("Unit") select a;

                    foreach (XElement element in q1)
                    {
                        if (l_UnitID.ToString() == (string)element.Attribute("UnitID"))
                        {
                            DBUpdateTimeServer = (string)element.Attribute("DBUpdateTime");
                            GDBUpdateTimeServer = (string)element.Attribute("GDBUpdateTime");
                            break;
                        }
                    }
                    xe1 = null;
                    q1 = null;

                    // DB更新チェック判定処理
                    if (DBUpdateTimeLocal != DBUpdateTimeServer)
                    {
                        // E.g. local T1 against server T2 gives 0. A unit the server no longer
                        // lists (null) is not counted as a change.
                        if (DBUpdateTimeServer != null)
                        {
                            resLocal = 0;
                        }
                    }
                    else
                    {
                        // Equal DBUpdateTime values still give 0 when the GDBUpdateTime values
                        // differ.
                        if (GDBUpdateTimeLocal != GDBUpdateTimeServer)
                        {
                            resLocal = 0;
                        }
                    }
                }
            }
            else
            {
                resLocal = 0;
            }
            return resLocal;
        }


        /// <summary>
        /// サーバーのDBが更新されているかチェック
        /// </summary>
        /// <returns>0更新あり 1更新なし</returns>
        private int isDBupdateMap(int l_UnitID)
        {
            // Compares MapUpdateTime for l_UnitID in the current unit list with the unit list copy
            // that DownloadMap saved beside that unit's maps. This detects map changes since the
            // last successful map download: 0 means download, 1 means up to date.
            m_UNIT_XML_path	= m_XML_path + "\\" + UnitID.ToString("00");
            string xmlPath	= readLocalFile(m_UNIT_XML_path, FNList[0]);

            //ローカルにあるキャッシュ情報から更新日時取得
            System.String MapDBUpdateTimeLocal = null;
            System.String MapDBUpdateTimeServer = null;

            if (!string.IsNullOrEmpty(xmlPath))
            {
                XElement xe = XElement.Parse(xmlPath);
                var q = from a in xe.Descendants("Unit") select a;

                foreach (XElement element in q)
                {
                    if (l_UnitID.ToString() == (string)element.Attribute("UnitID"))
                    {
                        MapDBUpdateTimeLocal = (string)element.Attribute("MapUpdateTime");
                        break;
                    }
                }
                xe = null;
                q = null;

                //サーバーから更新日時地図情報から取得
                string l_MAP_path	= m_MAP_path + "\\" + l_UnitID.ToString("00");
                string xmlPath3	= readLocalFile(l_MAP_path, FNList[0]);
                if (!string.IsNullOrEmpty(xmlPath3))
                {
                    XElement xe3 = XElement.Parse(xmlPath3);
                    var q3 = from a in xe3.Descendants("Unit") select a;

                    foreach (XElement element in q3)
                    {
                        if (l_UnitID.ToString() == (string)element.Attribute("UnitID"))
                        {
                            MapDBUpdateTimeServer = (string)element.Attribute("MapUpdateTime");
                            break;
                        }
                    }
                    xe3 = null;
                    q3 = null;

                    if (MapDBUpdateTimeServer == MapDBUpdateTimeLocal)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    // No snapshot yet: download only if the current list has a MapUpdateTime for
                    // this unit.
                    if (!string.IsNullOrEmpty(MapDBUpdateTimeLocal))
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }
            else
            {
                // No unit list cached: always download.
                return 0;
            }
        }

        /// <summary>
        /// クラスが保持する情報を初期化する
        /// </summary>
        public void clearCacheFile()
        {
            // Deletes the list folder of the current server and user with all unit subfolders. The
            // map, history and operator files lie outside it and remain.
            if (Directory.Exists(m_XML_path))
            {
                Directory.Delete(m_XML_path, true);
            }
        }

        /// <summary>
        /// キャッシュ情報が存在しているかチェック
        /// </summary>
        /// <returns>キャッシュ情報が存在している:true　NG：false</returns>
        private bool getLocalCacheExist(int l_UnitID)
        {
            // True only when every required file exists. The own unit needs the controller, unit,
            // area, map, monitor, camera, recorder, backup-recorder, fire-alarm, three sequence,
            // alarm and support lists plus operatorinfo.xml; another unit needs map, camera,
            // recorder and backup recorder.
            bool res = false;
            if (Directory.Exists(m_XML_path))
            {
                // Leaves m_UNIT_XML_path at this unit's folder even when the result is false.
                m_UNIT_XML_path = m_XML_path + "\\" + l_UnitID.ToString("00");

                if (Directory.Exists(m_UNIT_XML_path))
                {
                    if (l_UnitID == UnitID)
                    {
                        if (File.Exists(m_UNIT_XML_path + controllerinfo_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + unit_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + area_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + map_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + monitor_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + camera_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + recorder_xml) == false)
                        {
                            return res;
                        }

                        if (File.Exists(m_UNIT_XML_path + backuprecorder_xml) == false)
                        {
                            return res;
                        }

                        if (File.Exists(m_UNIT_XML_path + firealarmunit_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + tourseq_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + groupseq_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + grouppreset_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + alarm_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + iprosupportfunc_xml) == false)
                        {
                            return res;
                        }
                        // The operator file is checked in the server-level folder, not the unit
                        // folder.
                        if (File.Exists(m_OPERATORINFO_path + operatorinfo_xml) == false)
                        {
                            return res;
                        }
                    }
                    else
                    {
                        if (File.Exists(m_UNIT_XML_path + map_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + camera_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + recorder_xml) == false)
                        {
                            return res;
                        }
                        if (File.Exists(m_UNIT_XML_path + backuprecorder_xml) == false)
                        {
                            return res;
                        }
                    }
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// キャッシュ情報の地図が存在しているかチェック
        /// </summary>
        /// <returns>0bmp 1jpg 2png</returns>
        private int getMapCacheExist(int id, string map_path)
        {
            // Looks for map plus the ID as three digits with .bmp, .jpg and .png, in that order,
            // and returns the index of the first found, e.g. only map007.jpg gives 1. -1 means the
            // folder or every file is missing.
            if (Directory.Exists(map_path) == false)
            {
                return -1;
            }

            if (File.Exists(map_path + "\\map" + id.ToString("000") + MapImageFormat[0]) == true)
            {
                return 0;
            }
            else if (File.Exists(map_path + "\\map" + id.ToString("000") + MapImageFormat[1]) == true)
            {
                return 1;
            }
            else if (File.Exists(map_path + "\\map" + id.ToString("000") + MapImageFormat[2]) == true)
            {
                return 2;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// キャッシュ情報をRead
        /// </summary>
        /// <param name="path">キャッシュ情報のパス</param>
        /// <param name="fname">キャッシュのファイル名</param>
        /// <returns>キャッシュファイルの中身または空白</returns>
        private string readLocalFile(string path, string fname)
        {
            // path and fname are joined as they are, so fname must begin with a backslash like the
            // *_xml constants. The file is read whole as UTF-8.
            string resLocal = null;

            try
            {
                if (File.Exists(path + fname))
                {
                    using (StreamReader stRead = new StreamReader(path + fname, System.Text.Encoding.GetEncoding("utf-8")))
                    {
                        resLocal = stRead.ReadToEnd();
                        stRead.Close();
                    }
                }
                else
                {
                    resLocal = null;
                }
            }
            catch (System.Exception)
            {
                resLocal = null;
            }

            return resLocal;
        }

        /// <summary>
        /// Local Cacheの容量チェック
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="fname">ファイル名</param>
        private int writeLocalFile(string path, string fname, string WriteData)
        {
            // Writes only when path starts with a drive root listed by DriveInfo, such as "C:\". A
            // path on no listed drive writes nothing and still returns 0.
            int resLocal = 0;

            try
            {
                //ドライブ情報記憶
                DriveInfo[] di = DriveInfo.GetDrives();
                foreach (DriveInfo Drvinfo in di)
                {
                    if (path.StartsWith(Drvinfo.Name))
                    {

                        //ドライブの空き容量が100MB未満の場合は、ファイル保存処理しない
                        if (Drvinfo.AvailableFreeSpace <= Minimize_Drive_Size)
                        {
                            // Refused when free space is at or below Minimize_Drive_Size,
                            // 104857600 bytes = 100 × 1024 × 1024.
                            resLocal = -3;
                        }
                        else
                        {
                            //ドライブの空き容量が500MB未満の場合
                            if (Drvinfo.AvailableFreeSpace <= Warning_Drive_Size)
                            {
                                // At or below Warning_Drive_Size (500 × 1024 × 1024 bytes) the
                                // file is still written; only a trace line is added.
                                Trace.WriteLine("writeLocalFile Warning: low drive space " + Drvinfo.Name);
                            }

                            Directory.CreateDirectory(path);

                            // Replaces the whole file (append false).
                            using (StreamWriter sw = new StreamWriter(path + fname, false, System.Text.Encoding.GetEncoding("utf-8")))
                            {
                                sw.Write(WriteData);
                            }
                        }
                    }
                }
                di = null;
            }
            catch (UnauthorizedAccessException)
            {
                // -2 for denied access and -1 for any other error. DownloadXML passes these codes
                // on unchanged.
                return -2;
            }
            catch (System.Exception)
            {
                resLocal = -1;
            }

            return resLocal;
        }

        /// <summary>
        /// ファイル削除
        /// </summary>
        /// <param name="path">削除ファイルが格納されているパス</param>
        /// <param name="fname">削除ファイル名</param>
        static private void deleteLocalFile(string path, string fileName)
        {
            // A missing file or a failed delete is ignored.
            try
            {
                //削除ファイル指定の場合削除する
                if (File.Exists(path + fileName))
                {
                    File.Delete(path + fileName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// XMLダウンロード処理
        /// </summary>
        /// <returns>０が成功</returns>
        private int DownloadXML(int l_UnitID)
        {
            // Fetches a unit's lists from the server and writes each to its cache file, stopping
            // at the first failure. Every step makes up to three attempts 1 s apart. A request
            // that still fails returns getResultError (-5), a write failure returns
            // writeLocalFile's code (-1, -2 or -3), and an exception returns -1.
            try
            {
                ResultData result	= null;
                int res				= 0;
                int retry;
                int retrytime		= RetryTime;

                // Every file below goes to this unit's folder, except operatorinfo.xml.
                m_UNIT_XML_path		= m_XML_path + "\\" + l_UnitID.ToString("00");

                // 自ユニットの場合
                if (l_UnitID == UnitID)
                {
                    // (1) ***** コントローラの情報のダウンロード ***** //////////////////////////
                    //サーバ情報取得
                    retry = RetryCount;
                    // The own unit downloads seventeen files, passing 0 as the list argument.
                    // Other units fetch only maps, cameras, recorders, backup recorders and
                    // alarms, passing their unit ID.
                    while (retry >= 0)
                    {
                        result = m_info.getServerInfomation(ControllerID, UserID, UnitID);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }

                    res = writeLocalFile(m_UNIT_XML_path, controllerinfo_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (2) ***** ユニットリストのダウンロード ***** //////////////////////////
                    //ユニット情報取得
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.Units, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }

					res = writeLocalFile(m_UNIT_XML_path, unit_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (3) ***** エリア情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.Areas, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    res = writeLocalFile(m_UNIT_XML_path, area_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (4) ***** 地図情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.Maps, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    res = writeLocalFile(m_UNIT_XML_path, map_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (5) ***** モニター情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.MonitorWindows, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    res = writeLocalFile(m_UNIT_XML_path, monitor_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (6) ***** カメラ情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.Cameras, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    // Camera, recorder and backup-recorder lists pass through EncryptUserAndPasswd
                    // before writing. getStructureList applies DecryptUserAndPasswd when reading
                    // them back.
                    m_info.EncryptUserAndPasswd(ref result, "Camera");
                    res = writeLocalFile(m_UNIT_XML_path, camera_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (7) ***** レコーダ情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.Recorders, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    m_info.EncryptUserAndPasswd(ref result, "Recorder");
                    res = writeLocalFile(m_UNIT_XML_path, recorder_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (8) ***** バックアップレコーダ情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.BackupRecorders, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    m_info.EncryptUserAndPasswd(ref result, "BackupRecorder");

                    res = writeLocalFile(m_UNIT_XML_path, backuprecorder_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (9) ***** ツアーシーケンス情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.TourSequence, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    res = writeLocalFile(m_UNIT_XML_path, tourseq_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (10) ***** グループシーケンス情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        // TourSequence with arg 1 and 2 gives the group sequence and group preset,
                        // matching the order of FNList_seq.
                        result = m_info.getStructureList((int)StructListName.TourSequence, 1);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    res = writeLocalFile(m_UNIT_XML_path, groupseq_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (11) ***** グループプリセット情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.TourSequence, 2);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    res = writeLocalFile(m_UNIT_XML_path, grouppreset_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (12) ***** アラーム情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.Alarms, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    res = writeLocalFile(m_UNIT_XML_path, alarm_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (13) ***** supportfunc情報（iPRO情報）のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.SupportFuncInfo, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    // Unlike the other steps, support or operator info that fails every attempt
                    // returns ERR970_OK and skips the remaining steps.
                    if (retry < 0)
                    {
                        return (int)ERROR_CODE970.ERR970_OK;
                    }
                    res = writeLocalFile(m_UNIT_XML_path, iprosupportfunc_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (14) ***** オペレーター情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.OperatorInfo, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return (int)ERROR_CODE970.ERR970_OK;
                    }
                    m_info.EncryptOpeInfo(ref result);
                    // Operator info is written to m_OPERATORINFO_path, which has no user segment,
                    // after EncryptOpeInfo.
                    res = writeLocalFile(m_OPERATORINFO_path, operatorinfo_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (15) ***** 火災警報器情報　***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.FireAlarmInfo, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    res = writeLocalFile(m_UNIT_XML_path, firealarmunit_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (15) ***** 顔照合登録情報　***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.FaceMatchingInfo, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    res = writeLocalFile(m_UNIT_XML_path, facematchingunit_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (16) ***** Webブラウザ情報（WCAST970）のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.ClientListInfo, 0);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    res = writeLocalFile(m_UNIT_XML_path, clientlistinfo_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }
                }
                // 自ユニット以外の場合
                else
                {
                    // (1) ***** 地図情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        // Other units pass l_UnitID as the list argument instead of 0.
                        result = m_info.getStructureList((int)StructListName.Maps, l_UnitID);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    res = writeLocalFile(m_UNIT_XML_path, map_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (2) ***** カメラ情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.Cameras, l_UnitID);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    m_info.EncryptUserAndPasswd(ref result, "Camera");
                    res = writeLocalFile(m_UNIT_XML_path, camera_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (3) ***** レコーダ情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.Recorders, l_UnitID);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    m_info.EncryptUserAndPasswd(ref result, "Recorder");

                    res = writeLocalFile(m_UNIT_XML_path, recorder_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (4) ***** バックアップレコーダ情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.BackupRecorders, l_UnitID);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    m_info.EncryptUserAndPasswd(ref result, "BackupRecorder");

                    res = writeLocalFile(m_UNIT_XML_path, backuprecorder_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }

                    // (5) ***** アラーム情報のダウンロード ***** //////////////////////////
                    retry = RetryCount;
                    while (retry >= 0)
                    {
                        result = m_info.getStructureList((int)StructListName.Alarms, l_UnitID);
                        if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                            break;
                        retry--;
                        Thread.Sleep(retrytime);
                    }
                    if (retry < 0)
                    {
                        return getResultError;
                    }
                    res = writeLocalFile(m_UNIT_XML_path, alarm_xml, result.XmlData);
                    if (res != 0)
                    {
                        return res;
                    }
                }
                return (int)ERROR_CODE970.ERR970_OK;
            }
            catch (System.Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// M/W用　モニター情報のダウンロード
        /// </summary>
        /// <param name="prm"></param>
        /// <returns></returns>
        public string GetMonDevInfo(int prm)
        {
            // Live request with the usual three attempts. The MonitorDevice list for prm is
            // returned without caching, or "" on failure.
            string strMonInfo = "";
            try
            {
                ResultData result	= null;
                int retry			= RetryCount;
                int retrytime		= RetryTime;

                while (retry >= 0)
                {
                    result = m_info.getStructureList((int)StructListName.MonitorDevice, prm);
                    if (result.ErrorCode == ERR970_CODE.ERR970_OK)
                        break;
                    retry--;
                    Thread.Sleep(retrytime);
                }
                if (retry < 0)
                {
                    return "";
                }

                strMonInfo = result.XmlData;
            }
            catch
            {
                strMonInfo = "";
            }

            return strMonInfo;
        }

        /// <summary>
        /// 地図画像のダウンロード
        /// </summary>
        /// <param name="l_UnitID">ユニットID</param>
        /// <returns>０は成功　それ以外は失敗</returns>
        private int DownloadMap(int l_UnitID)
        {
            // Downloads the unit's maps as a zip into <Temp>\<CompanyName>\<ProductName>\<unit as
            // two digits>\mapzip.zip. The zip is expanded into m_MAP_path\<unit> and deleted, and
            // a copy of the own unit list is stored beside the maps for isDBupdateMap.
            int res		= 0;
            string temp = System.IO.Path.GetTempPath();
            temp += System.Windows.Forms.Application.CompanyName + "\\" + System.Windows.Forms.Application.ProductName + "\\" + l_UnitID.ToString("00");

            if (!Directory.Exists(temp))
            {
                Directory.CreateDirectory(temp);
            }

            temp += "\\" + ZipFileName;

            try
            {
                int retry		= RetryCount;
                int retrytime	= RetryTime;

                while (retry >= 0)
                {
                    res = m_info.getMapImage( l_UnitID, temp );
                    // A result of 0 or more means success. On a negative result, chkMapXML counts
                    // the Map entries cached for the unit, and a count of 0 returns 0 at once, so
                    // a unit without maps counts as done.
                    if( res >= 0 )
                        break;
                    else		//マップを取得中に地図情報XMLファイルのDBが拡張された場合、地図番号と地図REF値が不整合になる
                    {
                        res = chkMapXML( l_UnitID );
                        if( res == 0 )
                            return res;
                    }
                    retry--;
                    Thread.Sleep( retrytime );
                }
                // Every map error code ends as getResultError (-5).
                if (retry < 0)
                {
                    switch (res)
                    {
                        case (int)ERROR_CODE970.ERR970_MAPFAILD:
                            res = getResultError;
                            break;
                        case (int)ERROR_CODE970.ERR970_MAPREADFAILD:
                            res = getResultError;
                            break;
                        case (int)ERROR_CODE970.ERR970_MAPWRITEFAILD:
                            res = getResultError;
                            break;
                        case (int)ERROR_CODE970.ERR970_MAPNOTFOUND:
                            res = getResultError;
                            break;
                        case (int)ERROR_CODE970.ERR970_MAPDATASIZEOVER:
                            res = getResultError;
                            break;
                        case (int)ERROR_CODE970.ERR970_MAPBITMAPSIZEOVER:
                            res = getResultError;
                            break;
                        case (int)ERROR_CODE970.ERR970_MAPLOCKED:
                            res = getResultError;
                            break;
                        case (int)ERROR_CODE970.ERR970_MAPDELETED:
                            res = getResultError;
                            break;
                        case (int)ERROR_CODE970.ERR970_MAPOTHERFAULT:
                            res = getResultError;
                            break;
                        default:
                            res = getResultError;
                            break;
                    }

                    return res;
                }

                string mapunitpath = m_MAP_path + "\\" + l_UnitID.ToString("00");
                ZipExpand zip = new ZipExpand();
                // A non-zero expand result is returned as it is, and the zip is left in the temp
                // folder.
                res = zip.ZipfileExpand(temp, mapunitpath);
                if (res != 0)
                {
                    return res;
                }
                File.Delete(temp);

                // Reads the own unit's list, whatever l_UnitID is, and saves it under the map
                // folder. isDBupdateMap later compares MapUpdateTime against this copy.
                m_UNIT_XML_path		= m_XML_path + "\\" + UnitID.ToString("00");
                string srcPath			= readLocalFile(m_UNIT_XML_path, FNList[0]);

                if (srcPath != null)
                {
                    writeLocalFile(mapunitpath, FNList[0], srcPath);
                }
                return (int)ERROR_CODE970.ERR970_OK;
            }
            catch (System.Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// 地図情報XMLファイル整合チェック
        /// </summary>
        /// <param name="l_UnitID"></param>
        /// <returns></returns>
        private int chkMapXML(int l_UnitID)
        {
            // Returns the number of Map elements in l_UnitID's cached map list, or -1 when
            // getStructureList reports -1.
            ResultDat result = getStructureList((int)StructListName.Maps, 0, l_UnitID);

            if (result.ErrorCode == -1)
                return -1;

            XElement xe	= XElement.Parse(result.XmlData);
            var q		= from a in xe.Descendants("Map") select a;
            int Cnt		= q.Count();

            q		= null;
            xe		= null;

            return Cnt;
        }

        public ResultDat getStructureList( int listname, int arg, int l_UnitID )
        {
            // Serves one cached list. ErrorCode becomes ERR970_OK only when data was read;
            // otherwise it stays as the new ResultData had it, except -1 for a bad sequence arg.
            ResultData resultObj	= new ResultData();
            ResultDat res			= new ResultDat();
            // Leaves m_UNIT_XML_path at l_UnitID's folder for any later code that reads it.
            m_UNIT_XML_path			= m_XML_path + "\\" + l_UnitID.ToString("00");

            switch (listname)
            {
                // 自ユニットのみ保持するファイル
                case (int)StructListName.Units:
                case (int)StructListName.Areas:
                case (int)StructListName.MonitorWindows:
                case (int)StructListName.SupportFuncInfo:
                    // Units, Areas, MonitorWindows and SupportFuncInfo are cached only in the own
                    // unit's folder, so other unit IDs get no data.
                    if (UnitID == l_UnitID)
                    {
                        resultObj.XmlData = readLocalFile(m_UNIT_XML_path, FNList[listname]);

                        if (resultObj.XmlData != null)
                            resultObj.ErrorCode = (int)ERROR_CODE970.ERR970_OK;
                    }
                    break;

                // ユニットIDが可変のファイル
                case (int)StructListName.Maps:
                case (int)StructListName.Cameras:
                case (int)StructListName.Recorders:
                case (int)StructListName.BackupRecorders:
                case (int)StructListName.Alarms:
                case (int)StructListName.HealthMonitor:
                case (int)StructListName.FireAlarmInfo:
                case (int)StructListName.FaceMatchingInfo:
                case (int)StructListName.ClientListInfo:
                    // Per-unit lists. Credentials in the camera, recorder and backup-recorder
                    // lists are decrypted through m_info before the result is returned.
                    resultObj.XmlData = readLocalFile(m_UNIT_XML_path, FNList[listname]);
                    if (m_info != null)
                    {
                        if (listname == (int)StructListName.Cameras)
                        {
                            m_info.DecryptUserAndPasswd(ref resultObj, "Camera");
                        }
                        else if (listname == (int)StructListName.Recorders)
                        {
                            m_info.DecryptUserAndPasswd(ref resultObj, "Recorder");
                        }
                        else if (listname == (int)StructListName.BackupRecorders)
                        {
                            m_info.DecryptUserAndPasswd(ref resultObj, "BackupRecorder");
                        }
                    }

                    if (!string.IsNullOrEmpty(resultObj.XmlData))
                        resultObj.ErrorCode = (int)ERROR_CODE970.ERR970_OK;
                    break;
				case (int)StructListName.TourSequence:
                    if (UnitID == l_UnitID)
                    {
                        // arg 0..2 picks the tour, group sequence or group preset file; any other
                        // value sets ErrorCode -1.
                        if (arg == 0 || arg == 1 || arg == 2)
                        {
                            resultObj.XmlData = readLocalFile(m_UNIT_XML_path, FNList_seq[arg]);
                            if (!string.IsNullOrEmpty(resultObj.XmlData))
                                resultObj.ErrorCode = (int)ERROR_CODE970.ERR970_OK;
                        }
                        else
                        {
                            resultObj.XmlData = null;
                            resultObj.ErrorCode = -1;
                        }
                    }
                    break;
                case (int)StructListName.OperatorInfo:
                    // Operator info comes from the server-level folder whatever l_UnitID is, and
                    // passes through DecryptOpeInfo.
                    resultObj.XmlData = readLocalFile(m_OPERATORINFO_path, FNList[listname]);
                    if (!string.IsNullOrEmpty(resultObj.XmlData))
                    {
                        resultObj.ErrorCode = (int)ERROR_CODE970.ERR970_OK;
                        m_info.DecryptOpeInfo(ref resultObj);
                    }
                    break;
            }
            res.XmlData = resultObj.XmlData;
            res.ErrorCode = resultObj.ErrorCode;

            return res;
        }

        public ResultDat getServerInfomation
        {
            get
            {
                // Returns the cached controllerinfo.xml of the own unit, not a server request;
                // ErrorCode is -1 when the file is missing.
                ResultDat res			= new ResultDat();
                m_UNIT_XML_path			= m_XML_path + "\\" + UnitID.ToString("00");
                string controllerInfo	= readLocalFile(m_UNIT_XML_path, controllerinfo_xml);

                if (controllerInfo != null)
                {
                    res.XmlData	= controllerInfo;
                    res.ErrorCode	= (int)ERROR_CODE970.ERR970_OK;
                }
                else
                {
                    res.ErrorCode = -1;
                }

                return res;
            }
        }

        public ResMap getMapImage(int unitID, int mapid)
        {
            // Each else-if test calls getMapCacheExist again, so the disk is checked again for
            // every branch.
            ResMap res				= new ResMap();
            ResultMap resultObj	= new ResultMap();
            string imgPath			= null;

            string l_Map_path = m_MAP_path + "\\" + unitID.ToString("00");

            //伝送失敗：カレントフォルダにある地図ファイルを取得する
            if (getMapCacheExist(mapid, l_Map_path) == 0)
            {
                // The map ID is formatted with three digits, e.g. 7 gives map007. The Bitmap copy
                // stays valid after srcimage is disposed. The file is then rewound and copied byte
                // by byte into a MemoryStream for biMap, so that image does not depend on the
                // FileStream closed below.
                try
                {
                    imgPath = l_Map_path + "\\map" + mapid.ToString("000") + MapImageFormat[(int)ResultMap.ImgDataFormat.JPG];
                    FileStream stream = new FileStream(imgPath, FileMode.Open, FileAccess.Read);
                    System.Drawing.Bitmap mapimage;
                    using (System.Drawing.Image srcimage = System.Drawing.Image.FromStream(stream))
                    {
                        mapimage = new System.Drawing.Bitmap(srcimage);
                    }

                    MemoryStream mem = new MemoryStream();
                    stream.Seek(0, SeekOrigin.Begin);
                    int bt;
                    while ((bt = stream.ReadByte()) != -1)
                    {
                        mem.WriteByte((byte)bt);
                    }
                    mem.Seek(0, SeekOrigin.Begin);

                    res.biMap.BeginInit();
                    res.biMap.StreamSource = mem;
                    res.biMap.EndInit();

                    stream.Close();
                    resultObj.MapData = mapimage;
                    resultObj.ErrorCode = (int)ERROR_CODE970.ERR970_OK;
                    resultObj.MapDataFormat = ResultMap.ImgDataFormat.JPG;

                    FileInfo info = new FileInfo(imgPath);
                    resultObj.MapDataSize = (int)info.Length;
                    info = null;
                }
                catch (System.Exception)
                {
                    resultObj.ErrorCode = -1;
                }
            }
            else if (1 == getMapCacheExist(mapid, l_Map_path))
            {
                try
                {
                    // Same loading steps as the first branch, for getMapCacheExist result 1.
                    imgPath = l_Map_path + "\\map" + mapid.ToString("000") + MapImageFormat[(int)ResultMap.ImgDataFormat.PNG];
                    FileStream stream = new FileStream(imgPath, FileMode.Open, FileAccess.Read);
                    System.Drawing.Bitmap mapimage;
                    using (System.Drawing.Image srcimage = System.Drawing.Image.FromStream(stream))
                    {
                        mapimage = new System.Drawing.Bitmap(srcimage);
                    }

                    MemoryStream mem = new MemoryStream();
                    stream.Seek(0, SeekOrigin.Begin);
                    int bt;
                    while ((bt = stream.ReadByte()) != -1)
                    {
                        mem.WriteByte((byte)bt);
                    }
                    mem.Seek(0, SeekOrigin.Begin);

                    res.biMap.BeginInit();
                    res.biMap.StreamSource = mem;
                    res.biMap.EndInit();

                    stream.Close();
                    resultObj.MapData = mapimage;
                    resultObj.ErrorCode = (int)ERROR_CODE970.ERR970_OK;
                    resultObj.MapDataFormat = ResultMap.ImgDataFormat.PNG;

                    FileInfo info = new FileInfo(imgPath);
                    resultObj.MapDataSize = (int)info.Length;
                    info = null;
                }
                catch (System.Exception)
                {
                    resultObj.ErrorCode = -1;
                }
            }
            else if (2 == getMapCacheExist(mapid, l_Map_path))
            {
                try
                {
                    // Same loading steps, for getMapCacheExist result 2.
                    imgPath = l_Map_path + "\\map" + mapid.ToString("000") + MapImageFormat[(int)ResultMap.ImgDataFormat.BMP];
                    FileStream stream = new FileStream(imgPath, FileMode.Open, FileAccess.Read);
                    System.Drawing.Bitmap mapimage;
                    using (System.Drawing.Image srcimage = System.Drawing.Image.FromStream(stream))
                    {
                        mapimage = new System.Drawing.Bitmap(srcimage);
                    }

                    MemoryStream mem = new MemoryStream();
                    stream.Seek(0, SeekOrigin.Begin);
                    int bt;
                    while ((bt = stream.ReadByte()) != -1)
                    {
                        mem.WriteByte((byte)bt);
                    }
                    mem.Seek(0, SeekOrigin.Begin);

                    res.biMap.BeginInit();
                    res.biMap.StreamSource = mem;
                    res.biMap.EndInit();

                    stream.Close();
                    resultObj.MapData = mapimage;
                    resultObj.ErrorCode = (int)ERROR_CODE970.ERR970_OK;
                    resultObj.MapDataFormat = ResultMap.ImgDataFormat.BMP;

                    FileInfo info = new FileInfo(imgPath);
                    resultObj.MapDataSize = (int)info.Length;
                    info = null;
                }
                catch (System.Exception)
                {
                    resultObj.ErrorCode = -1;
                }
            }
            else
            {
                // No cached image for this map: only ErrorCode -1 is set.
                resultObj.ErrorCode = -1;
            }

            res.ErrorCode			= resultObj.ErrorCode;
            res.MapData				= resultObj.MapData;
            res.MapDataFormat		= resultObj.MapDataFormat;
            res.MapDataSize			= resultObj.MapDataSize;

            return res;
        }


	// =================================================================================== //
	// ==========================================================  アイコンファイルパス  === //
	// =================================================================================== //

        /// <summary>
        /// M/Wのためにアイコンパス取得
        /// </summary>
        /// <param name="nState"></param>
        /// <returns></returns>
        public string getIconFilePath(int nState, bool blnFileExist)
        {
            // nState indexes FNList_icon. Cached icons are looked up under the application-data
            // root, not the per-server folder, so all servers and users share them; otherwise the
            // relative MapIcon\ path is returned.
            string l_icon_path = null;
            string imgFileName = FNList_icon[nState];			//ファイル名の取得

            // ファイルが存在する場合MapIconパス:CacheList
            if (blnFileExist)
            {
                l_icon_path = m_Icon_path + "\\map" + CACHE_ICON_PATH;
                return l_icon_path + "\\" + imgFileName;
            }
            // ファイルが存在しない場合MapIconパス:MapIconList
            else
            {
                return map_icon_folder + imgFileName;
            }
        }

        /// <summary>
        /// M/WのためMapIconパス取得
        /// </summary>
        /// <returns></returns>
        public string getMapIconFilePath(bool blnMapIconFileExist)
        {
            string l_map_icon_path = null;
            string imgFileName = map_icon;						// ファイル名の取得

            if (blnMapIconFileExist)
            // MapIconファイルが存在する場合
            {
                // MapIconパス:CacheList
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    // Rebuilds the application-data root the same way as the constructor does,
                    // instead of using m_Icon_path.
                    l_map_icon_path = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.DataDirectory;
                    l_map_icon_path += "\\";
                }
                else
                {
                    l_map_icon_path = System.Windows.Forms.Application.UserAppDataPath;
                    l_map_icon_path = l_map_icon_path.Remove(l_map_icon_path.IndexOf(System.Windows.Forms.Application.ProductVersion));
                }
                l_map_icon_path += "\\map" + CACHE_ICON_PATH;							// MAPアイコンフォルダを追加

                return l_map_icon_path + "\\" + imgFileName;
            }
            else
            // MapIconファイルが存在しない場合
            {
                // MapIconパス:MapIconList
                return map_icon_folder + imgFileName;
            }
        }

        /// <summary>
        /// アイコンファイルが存在するかチェック
        /// </summary>
        /// <returns>true：存在　false：なし</returns>
        public bool getIconFileExit(int nState)
        {
            string imgFolder		= null;
            string imgFileName	= null;

            // Same folder and name that getIconFilePath builds for a cached icon.
            imgFolder = m_Icon_path + "\\map" + CACHE_ICON_PATH;
            imgFileName = FNList_icon[nState];

            //フォルダが無い場合、falseを返す
            if (Directory.Exists(imgFolder) == false)
            {
                return false;
            }

            //ファイルが無い場合、falseを返す
            if (File.Exists(imgFolder + "\\" + imgFileName) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 地図に配置されたスポットにあるアイコンが存在するかチェック
        /// </summary>
        /// <returns>true：存在　false：なし</returns>
        public bool getMapIconFileExit
        {
            get
            {
                //ファイルの存在しているフォルダの取得
                string imgFolder;
                // Same root rebuild as getMapIconFilePath, checking for mapicon.png in the cached
                // icon folder.
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    imgFolder = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.DataDirectory;
                    imgFolder += "\\";
                }
                else
                {
                    imgFolder = System.Windows.Forms.Application.UserAppDataPath;
                    imgFolder = imgFolder.Remove(imgFolder.IndexOf(System.Windows.Forms.Application.ProductVersion));
                }
                imgFolder += "\\map" + CACHE_ICON_PATH;

                //ファイル名の取得
                string imgFileName = map_icon;

                //フォルダが無い場合、falseを返す
                if (Directory.Exists(imgFolder) == false)
                {
                    return false;
                }

                //ファイルが無い場合、falseを返す
                if (File.Exists(imgFolder + "\\" + imgFileName) == false)
                {
                    return false;
                }
                return true;
            }
        }

	// =================================================================================== //
	// ==================================================  為になるめんどくさい時刻方法  === //
	// =================================================================================== //

        /// <summary>
        /// タイムゾーンを基準としてシステムタイムゾーンに変更する
        /// </summary>
        /// <param name="src_Time">DMPADDTIME</param>
        /// <param name="localTime">ローカルタイム</param>
        /// <returns>true:成功　false:失敗</returns>
        public bool getLocalTimeFromXMLs(DateTime src_Time, out DateTime localTime)
        {
            // TimeZone is the server's TZ attribute: a sign, then two hour digits and two minute
            // digits. "+0900" adds 9 h, and "-0530" subtracts 5 h 30 min. The result is false when
            // TZ is unset, shorter than five characters or not numeric.
            bool res		= false;
            localTime	= new DateTime();

            try
            {
                if (string.IsNullOrEmpty(TimeZone) == false)
                {
                    string strHour		= null;
                    string strMin		= null;
                    double l_hour		= 0.0;
                    double l_min		= 0.0;
                    bool flag			= false;

                    //マイナスのチェック　true：マイナス
                    if (TimeZone.StartsWith("-", StringComparison.Ordinal))
                    {
                        flag = true;
                    }

                    // The first character is taken as the sign, and any sign other than '-' adds
                    // the offset.
                    strHour = TimeZone.Substring(1, 2);
                    strMin = TimeZone.Substring(3, 2);

                    if (double.TryParse(strHour, out l_hour) && double.TryParse(strMin, out l_min))
                    {
                        if (flag == true)
                        {
                            //マイナス
                            localTime = src_Time - (TimeSpan.FromHours(l_hour) + TimeSpan.FromMinutes(l_min));
                        }
                        else
                        {
                            //プラス
                            localTime = src_Time + TimeSpan.FromHours(l_hour) + TimeSpan.FromMinutes(l_min);
                        }

                        res = true;
                    }
                }
            }
            catch
            {
            }

            return res;
        }

        /// <summary>
        /// カメラグローバル番号からレコーダIDを取得
        /// </summary>
        /// <param name="Group">利用するXML</param>
        /// <param name="cameraNum">カメラグローバル番号</param>
        /// <returns>RecorderID</returns>
        public int getRecorderID(int Group, int cameraNum)
        {
            // Group is a unit ID. The method finds the first VideoChnl in that unit's recorder
            // list whose CameraLID equals cameraNum and returns the parent recorder's LogicalID.
            // The result is -1 when nothing is found, and 0 when LogicalID is not numeric, because
            // TryParse zeroes its output.
            int RecLID = -1;

            ResultDat result = new ResultDat();
            result = getStructureList( (int)StructListName.Recorders, 0, Group );

            if( result.ErrorCode == (int)ERROR_CODE970.ERR970_OK )
            {
                XElement xe = XElement.Parse( result.XmlData );
                var q =
                    from n in xe.Descendants( "VideoChnl" )
                    where (string)n.Attribute( "CameraLID" ) == cameraNum.ToString()
                    select n;

                if( q.Count() > 0 )
                {
                    XElement recChanne	= q.First();
                    string recParent	= (string)recChanne.Parent.Attribute( "LogicalID" );

                    int.TryParse( recParent, out RecLID );
                }
            }

            return RecLID;
        }


	// =================================================================================== //
	// ==================================================  モニター上の画像表示して保持する  === //
	// =================================================================================== //

        /// <summary>
        /// サーバ接続確認
        /// </summary>
        /// <returns>int：成否 0：正常</returns>
        public int getControllerDate
        {
            get
            {
                // Live server request. The raw ErrorCode is returned, and 0 (ERR970_OK) means the
                // server answered.
                int res				= -1;
                ResultData resultObj	= new ResultData();

                resultObj	= m_info.getServerInfomation(ControllerID, UserID, UnitID);
                res			= resultObj.ErrorCode;
                resultObj	= null;

                return res;
            }
        }

		// =================================================================================== //
		// ==============================================================  M/W用のセッティング  === //
		// =================================================================================== //

        /// <summary>
        /// フォルダがなければ作る
        /// </summary>
        public void makeFile(MonitorState Mstate)
        {
            // Saves the style of window MonitorWindowNumber, which is 1-based. Division 1 with
            // CH01..CH15 becomes "1B".."1P" and otherwise "1A"; division 4 with
            // Second/Third/Fourth becomes "4B".."4D" and otherwise "4A"; any other division is
            // stored as its number, e.g. 9 gives "9". getMonitorState decodes these codes.
            Directory.CreateDirectory(m_SetFilePath);

            // MonitorWindowNumber must be 1..MAX_MONITOR_WINDOW; the value 0 gives index -1, which
            // throws.
            int mnum = MonitorWindowNumber - 1;
            string value;

            if (Mstate.ViewDiv[mnum] == 1)
            {
                switch (Mstate.DispPatern[mnum])
                {
                    case (short)MonPanel.View1pnCmd.CH01:	value = "1B"; break;
                    case (short)MonPanel.View1pnCmd.CH02:	value = "1C"; break;
                    case (short)MonPanel.View1pnCmd.CH03:	value = "1D"; break;
                    case (short)MonPanel.View1pnCmd.CH04:	value = "1E"; break;
                    case (short)MonPanel.View1pnCmd.CH05:	value = "1F"; break;
                    case (short)MonPanel.View1pnCmd.CH06:	value = "1G"; break;
                    case (short)MonPanel.View1pnCmd.CH07:	value = "1H"; break;
                    case (short)MonPanel.View1pnCmd.CH08:	value = "1I"; break;
                    case (short)MonPanel.View1pnCmd.CH09:	value = "1J"; break;
                    case (short)MonPanel.View1pnCmd.CH10:	value = "1K"; break;
                    case (short)MonPanel.View1pnCmd.CH11:	value = "1L"; break;
                    case (short)MonPanel.View1pnCmd.CH12:	value = "1M"; break;
                    case (short)MonPanel.View1pnCmd.CH13:	value = "1N"; break;
                    case (short)MonPanel.View1pnCmd.CH14:	value = "1O"; break;
                    case (short)MonPanel.View1pnCmd.CH15:	value = "1P"; break;
                    default:								value = "1A"; break;
                }
            }
            else if (Mstate.ViewDiv[mnum] == 4)
            {
                switch (Mstate.DispPatern[mnum])
                {
                    case (short)MonPanel.View4pnCmd.Second: value = "4B"; break;
                    case (short)MonPanel.View4pnCmd.Third:  value = "4C"; break;
                    case (short)MonPanel.View4pnCmd.Fourth: value = "4D"; break;
                    default:                                value = "4A"; break;
                }
            }
            else
            {
                value = Mstate.ViewDiv[mnum].ToString();
            }
            // Only this window's slot changes. Monitor-style entries already in the file are not
            // carried over: the rewrite keeps the other keys but writes monitor-style only from
            // monitorStyle.
            monitorStyle[mnum] = value;

            // Settingsファイル名
            if (File.Exists(m_SetFilePath + HISTORY_FILE_NAME) == true)
            {
                try
                {
                    ReadState stateR = ReadState.Error;
                    int retry = 0;
                    // Goes ahead once the new reader reports ReadState.Initial; otherwise it waits
                    // 100 ms and tries again, stopping when retry reaches 20.
                    while (stateR != ReadState.Initial)
                    {

                        XmlTextReader xr = new XmlTextReader(m_SetFilePath + HISTORY_FILE_NAME);

                        stateR = xr.ReadState;
                        //ファイルが開いていなければ、処理を継続
                        if (stateR == ReadState.Initial)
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
                                        //リストに格納
                                        list_config.Add(conf);
                                    }
                                }
                            }
                            xr.Close();

                            // For the other keys the last value read wins.
                            Hashtable key_value_paires = new Hashtable();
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
                            }

                            string[] key = new string[key_value_paires.Count];
                            key_value_paires.Keys.CopyTo(key, 0);

                            string[] value_ary = new string[key_value_paires.Count];
                            key_value_paires.Values.CopyTo(value_ary, 0);

                            // The reader was closed just above, so the writer can open the same
                            // file again.
                            XmlTextWriter xw = new XmlTextWriter(m_SetFilePath + HISTORY_FILE_NAME, Encoding.UTF8);
                            xw.WriteStartDocument();
                            xw.WriteStartElement("config");

                            for (int i = 0; i < key_value_paires.Count; i++)
                            {
                                if (key[i] != "monitor-style")
                                {
                                    xw.WriteStartElement("param");
                                    xw.WriteStartAttribute("key", "");
                                    xw.WriteString(key[i]);
                                    xw.WriteStartAttribute("value", "");
                                    xw.WriteString(value_ary[i]);
                                    xw.WriteEndElement();
                                }
                            }

                            // Each non-null slot i is written with index i + 1, so window 3 alone
                            // gives one entry with index 3.
                            int count_value = 0;
                            for (int i = 0; i < MAX_MONITOR_WINDOW; i++)
                            {
                                if (monitorStyle[i] != null)
                                {
                                    count_value = i + 1;
                                    xw.WriteStartElement("param");
                                    xw.WriteStartAttribute("key", "");
                                    xw.WriteString("monitor-style");
                                    xw.WriteStartAttribute("value", "");
                                    xw.WriteString(monitorStyle[i]);
                                    xw.WriteStartAttribute("index", "");
                                    xw.WriteString(count_value.ToString());
                                    xw.WriteEndElement();
                                }
                            }

                            xw.WriteEndElement();
                            xw.WriteEndDocument();

                            xw.Close();

                            key_value_paires.Clear();
                            key_value_paires = null;
                            key = null;
                            value_ary = null;
                            list_config = null;

                            xr.Close();
                            break;
                        }
                        xr.Close();

                        if (retry == 20)
                            break;
                        System.Threading.Thread.Sleep(100);
                        retry++;
                    }
                }
                catch (System.Exception)
                {
                }
            }
            else
            {
                try
                {
                    WriteState stateW = WriteState.Error;
                    int retry = 0;
                    // New file: only the monitor-style entries are written, with the same indexing
                    // as above.
                    while (stateW != WriteState.Start)
                    {
                        XmlTextWriter xw_temp = new XmlTextWriter(m_SetFilePath + HISTORY_FILE_NAME, Encoding.UTF8);

                        stateW = xw_temp.WriteState;

                        //ファイルが開いていなければ、処理を継続
                        if (stateW == WriteState.Start)
                        {
                            xw_temp.WriteStartDocument();
                            xw_temp.WriteStartElement("config");
                            int count_value = 0;
                            for (int i = 0; i < monitorStyle.Length; i++)
                            {
                                if (monitorStyle[i] != null)
                                {
                                    count_value = i + 1;
                                    xw_temp.WriteStartElement("param");
                                    xw_temp.WriteStartAttribute("key", "");
                                    xw_temp.WriteString("monitor-style");
                                    xw_temp.WriteStartAttribute("value", "");
                                    xw_temp.WriteString(monitorStyle[i]);
                                    xw_temp.WriteStartAttribute("index", "");
                                    xw_temp.WriteString(count_value.ToString());
                                    xw_temp.WriteEndElement();
                                }
                            }
                            xw_temp.WriteEndElement();
                            xw_temp.WriteEndDocument();

                            xw_temp.Close();
                            break;
                        }
                        xw_temp.Close();
                        if (retry == 20)
                            break;
                        System.Threading.Thread.Sleep(100);
                        retry++;
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
    }
}
