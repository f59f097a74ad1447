/*
 * Represents one recorder row in the tree. SetupItem copies a DataRow into the display name,
 * connection fields, icon and name colour, and the iPROSetup setter decides whether opeWindow is
 * enabled. The title button raises onItemClicked with this item as sender. MenuItem_Click opens
 * the recorder's web page: it prefers a main or backup address from a cached per-unit XML file,
 * resolves that host name with a timeout and starts a browser process. Model must be set before
 * iPROSetup, because the setter reads it.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using CALRIVEX.Lib.ResolveHost;
using System.Diagnostics;
using CALRIVEX.Lib.XML;

namespace CALRIVEX.control.GUI.LPanel
{
    public partial class RecorderItem : UserControl
    {
		public event RoutedEventHandler		     onItemClicked;
		private ClsResolveHostName 			libResolveHost = new ClsResolveHostName();
		/// <summary>
		/// Passed unchanged as the timeout argument of ResolveHostName in MenuItem_Click.
		/// </summary>
		private const int           TIMER_RESOLVEHOST_VAL 	= 5000; // 名前から物理IPを割り出すまでの時間
        /// <summary>
        /// Title keeps its previous value when a row's Title is blank, because SetupItem assigns it
        /// only for non-empty titles.
        /// </summary>
        public string Title;
        public string Model;
        public string IPA;
        public int Port;
        public string Username;
        public string Password;
        public int SWType;    //レコーダ記録方式(0:全体,1:分割)

        // iPROセットアップ実行状態
        private string _iPROSetup;
        public RecorderItem()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// ツリーレコーダグループ名
        /// <para>テキスト表示のみ（プロパティで設定のみ）</para>
        /// </summary>
        public string RecName
        {
            get { return this.RecorderName.Text; }
            set { this.RecorderName.Text = value; }
        }
        
        /// <summary>
        /// ツリーレコーダグループの機器ID
        /// </summary>
        public short UnitID { get; set; }

        /// <summary>
        /// ツリーレコーダグループのレコーダID
        /// </summary>
        public int  DvrID   { get; set; }

        /// <summary>
        /// このレコーダがsetupされたものか否かの
        /// プロパティ
        /// </summary>
        public string iPROSetup
        {
            get { return _iPROSetup; }
            set
            {
                // Null or empty disables opeWindow. Only the exact string "0" can enable it, and
                // only when Model is neither of the two listed names. Example: "1" always disables
                // it, and "0" with one of the listed models also disables it.
                if (String.IsNullOrEmpty(value))
                {
                    this.opeWindow.IsEnabled = false;
                }
                else if (value.Equals("0"))
                {
                   // Model is read here, so it must already hold the row's value; SetupItem
                   // assigns Model before it sets this property.
                   if (this.Model != null && (this.Model.Equals("WV-ASR500")
                                           || this.Model.Equals("VideoInsight IP Server")))
                    {
                       this.opeWindow.IsEnabled = false;
                   }
                   else
                   {
                       this.opeWindow.IsEnabled = true;
                   }
                }
                else
                {
                    this.opeWindow.IsEnabled = false;
                }
                // The raw value is stored whichever branch ran, null included.
                _iPROSetup = value;
            }
        }

        /// <summary>
        /// HLS状態に応じてレコーダ名の表示色を切り替える
        /// </summary>
        /// <param name="iHlsSts">HLS状態</param>
        public void UpdateDispHlsStatus(int iHlsSts)
        {
            try
            {
                // 0 shows the name in white and any other value, negatives included, in orange.
                // Comparing brush references first avoids reassigning Foreground when the colour
                // already matches.
                if (iHlsSts == 0)
                {
                    // 0の場合は白文字
                    if (RecorderName.Foreground != Brushes.White)
                    {
                        RecorderName.Foreground = Brushes.White;
                    }
                }
                else
                {
                    // それ以外の場合はオレンジ文字
                    if (RecorderName.Foreground != Brushes.Orange)
                    {
                        RecorderName.Foreground = Brushes.Orange;
                    }
                }
            }
            catch (Exception)
            {
            }
            return;
        }

        /// <summary>
        /// RecorderItemの項目を指定されたデータに設定させるメソッド
        /// <para>指定されたデータの値を検証してから行う</para>
        /// </summary>
        /// <param name="dtrow">RecorderItemの項目に設定する要素のデータ</param>
        /// <param name="tType">表示するフィールドを指定させる値</param>
        /// <param name="strIPROSetup">iPROセットアップ実行状態</param>
        public void SetupItem(DataRow dtrow, int tType, String strIPROSetup, Hashtable hs_dvrImgPath)
        {
            // These unboxing casts require UnitID to be stored as Int16 and LogicalID, Port and
            // SWType as Int32; any other column type throws InvalidCastException.
            short   unitid = (short)dtrow["UnitID"];
            int     logicalid = (int)dtrow["LogicalID"];
            string  model = dtrow["Model"].ToString();

            string  strTitle;
            string  strUntName;
            string  strUntName2;

            this.UnitID = unitid;
            this.DvrID = logicalid;
            // 表示名を変えるのフラグ
            if (tType == 0)
            {
                // Example with tType 0: UnitID 3, UnitName "East", LogicalID 12 and Title "Lobby"
                // give "3_East_12_Lobby". A blank part is dropped together with its separator, so
                // a row with neither name gives "3_12".
                strTitle = dtrow["Title"].ToString().Trim();
                strUntName = dtrow["UnitName"].ToString().Trim();
 
                if (!string.IsNullOrEmpty(strTitle))
                {
                    this.Title = strTitle;
                    if(!string.IsNullOrEmpty(strUntName))
                    {
                        this.RecName = unitid.ToString() + "_" + strUntName + "_" + logicalid.ToString() + "_" + strTitle;
                    }
                    else
                    {
                        this.RecName = unitid.ToString() + "_" + logicalid.ToString() + "_" + strTitle;
                    }
                }
                else
                {
                    if(!string.IsNullOrEmpty(strUntName))
                    {
                        this.RecName = unitid.ToString() + "_" + strUntName + "_" + logicalid.ToString();
                    }
                    else
                    {
                        this.RecName = unitid.ToString() + "_" + logicalid.ToString();
                    }
                }
            }
            else
            {
                // Any non-zero tType uses only LogicalID and Title, for example "12_Lobby", or
                // just "12" when Title is blank.
                strUntName2 = dtrow["Title"].ToString().Trim();
                if (!string.IsNullOrEmpty(strUntName2))
                {
                    this.RecName = logicalid.ToString() + "_" + strUntName2;
                    this.Title = strUntName2;
                }
                else
                {
                    this.RecName = logicalid.ToString();
                }
            }

            //-------------------------------------------------------------------
            //接続・瞬断動作設定用にDispItemを拡張
            //別ファイルから読まなくても、DispItemにてそのへん保持できれば
            //無駄な読み込みしなくてすむ
            //-------------------------------------------------------------------
            //機種名
            this.Model = dtrow["Model"].ToString();
            //IPアドレス
            this.IPA = dtrow["IPA"].ToString();
            //ポート番号
            this.Port = (int)dtrow["Port"];
            //ユーザー名
            this.Username = dtrow["Username"].ToString();
            //パスワード
            this.Password = dtrow["Password"].ToString();
            //記録方式(0:全体記録,1:分割記録)
            this.SWType = (int)dtrow["SWType"];

            // Assigned after Model so the setter's model check sees this row's value.
            this.iPROSetup = strIPROSetup;

            // Hashtable enumeration does not follow insertion order, so when a model contains
            // several keys the icon comes from whichever matching key is enumerated first. With no
            // match, imgarea is left as it was.
            foreach (string key in hs_dvrImgPath.Keys)
            {
                if (model.Contains(key))
                {
                    string str = (string)hs_dvrImgPath[key];
                    this.BeginInit();
                    this.imgarea.Source = new BitmapImage(new Uri(str, UriKind.RelativeOrAbsolute));
                    this.EndInit();
                    this.imgarea.Visibility = Visibility.Visible;
                    break;
                }
            }

            // hlsレコーダ接続・瞬断時動作対応
            this.UpdateDispHlsStatus(int.Parse(dtrow["HlsStatus"].ToString()));

        }

        /// <summary>
        /// タイトルボタンが押下されたときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTitlePanel_Click(object sender, RoutedEventArgs e)
        {
               if (onItemClicked != null)
               {
                   // The sender is this item, so subscribers can read UnitID, DvrID and the
                   // connection fields from it.
                   onItemClicked(this, e);
               }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Any exception while reading the cache file, resolving the name or starting the
            // process is swallowed, and the click then opens nothing.
            try
            {
                XMLServerInfo libEffectiveServerInfo = new XMLServerInfo();
                // The cache path is CacheFilePath plus a "cache" subfolder and
                // "<UnitID>_latestrecorder.xml". A missing or unreadable file yields null, and the
                // configured IPA and Port are used.
                string strXml = readLatestRecorderFile(libEffectiveServerInfo.CacheFilePath + "cache\\", this.UnitID + "_latestrecorder.xml");            //xmlがあったら中のデータを読み込む
                string strLatestIpa       = this.IPA;
                string strLatestPort      = this.Port.ToString();
                // The stored address can replace the defaults only when the file has content. The
                // return value is ignored because the results come back through the ref arguments.
                if (!String.IsNullOrEmpty(strXml))
                {  
                   checkLatestRecorderIPA(strXml, ref strLatestIpa, ref strLatestPort);    
                }

                string strLatestIp = "";            // 接続先のIPアドレス

                // 名前解決できない場合はそのままのアドレスを使用する
                if ((this.libResolveHost != null) && (!this.libResolveHost.ResolveHostName(strLatestIpa, TIMER_RESOLVEHOST_VAL, ref strLatestIp)))
                {
                    // When ResolveHostName reports failure, the unresolved text is used as the
                    // address.
                    strLatestIp = strLatestIpa;
                }

                // RT4以外はポートを付けて開く
                if (!this.Model.Contains("RT4"))
                {
                    if (!string.IsNullOrEmpty(strLatestIp))
                    {
                        Process.Start("iexplore.exe", "http://" + strLatestIp + ":" + strLatestPort);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(strLatestIp))
                    {
                        // RT4の場合はポートを付けない
                        Process.Start("iexplore.exe", "http://" + strLatestIp);
                    }
                }

                if (libEffectiveServerInfo != null)
                {
                    libEffectiveServerInfo = null;
                }
            }
            catch (Exception)
            {
                
            }
        }
        private String readLatestRecorderFile(String path, String fname)
        {
            String rtn;

            try
            {
                // Returns the whole file as UTF-8 text, or null when the file does not exist or
                // reading fails; the caller treats both cases the same.
                if (System.IO.File.Exists(path + fname))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(path + fname,
                        System.Text.Encoding.GetEncoding("utf-8")))
                    {
                        rtn = sr.ReadToEnd();
                        sr.Close();
                        return rtn;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                rtn = null;
                return rtn;             // 返却先に対してファイル不在で返却する
            }
        }

        /// <summary>
        /// 与えられたXML中のレコーダEXカレントIPAの値を返す
        /// <para>「保存ファイルチェック」の用途で使用する</para> 
        /// </summary>
        /// <param name="argXmlString"></param>
        /// <param name="argLatestIPA"></param>
        /// <param name="argLatestPort"></param>
        /// <returns></returns>
        private string checkLatestRecorderIPA(string argXmlString, 
                                                        ref string argLatestIPA,
                                                        ref string argLatestPort)
        {
            try
            {
                // If the whole document fails to parse, control lands in the outer catch and both
                // ref values stay untouched.
                XElement rootElement = XElement.Parse(argXmlString);

                // Every MainRecorder element at any depth is considered, in document order.
                var users = from node in rootElement.Descendants("MainRecorder")
                            select node;

                foreach (XElement element in users)
                {
                    // The explicit int conversion of RedundantStatus throws when the attribute is
                    // missing or not numeric; this inner catch then skips only that element.
                    try
                    {
                        // 冗長経路を示すタグと復旧タグ ----- START
                        int     rtStatus = (int)element.Attribute("RedundantStatus");
                        string  mIPA     = (string)element.Attribute("MainIPA");
                        string  mPort    = (string)element.Attribute("MainPort");
                        string bIPA     = (string)element.Attribute("BackupIPA");  
                        // A missing backup address or port falls back to a fixed default, so the
                        // backup route always yields a value.
                        if (string.IsNullOrEmpty(bIPA))
                        {
                            bIPA = "0.0.0.0";
                        }
                        string bPort    = (string)element.Attribute("BackupPort");
                        if (string.IsNullOrEmpty(bPort))
                        {
                            bPort = "80";
                        }
                        // 冗長経路を示すタグと復旧タグ ----- END

                        if (!string.IsNullOrEmpty(this.IPA) && 0 == this.IPA.CompareTo(mIPA))
                        {
                            // Only the first element whose MainIPA equals this item's IPA is used.
                            // Status 0 keeps the main address and port, and any other status
                            // switches to the backup pair. With no matching element, the caller's
                            // defaults remain.
                            if (rtStatus == 0)
                            {
                                argLatestIPA = mIPA;
                                argLatestPort = mPort;
                            }
                            else
                            {
                                argLatestIPA = bIPA;
                                argLatestPort = bPort;
                            }
                            break;  // already some value was found on the webex file
                        }
                    }
                    catch
                    {
                    }//--パースエラーの場合

                }//--forend
                if (rootElement != null)
                {
                    rootElement = null;
                }
                if (users != null)
                {
                    users = null;
                }
                // The return value is always empty; results travel only through the ref
                // parameters.
                return "";
            }//try
            catch (Exception)
            {
                return "";
            }//catch

        }//method
    }//class
}//namespace
