/*
 * A list-row control that shows one camera or TV entry, opens its web page, and starts
 * drag-and-drop of its ID. SetupItem fills the display and device fields from a camera-list
 * DataRow; the IPA and iPROSetup setters enable or disable the "Open Window" button. The menu
 * handler reads a cached per-unit recorder XML, may swap in the backup recorder address, resolves
 * a host name and opens the page in a browser. The mouse handlers share one DragStart record:
 * press, move, drag and release. Subscribers to RequireGetImage can supply a preview image through
 * SetDraggingImage while the drag is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using CALRIVEX.Lib.ipropsapi;
using CALRIVEX.Lib.EvApi;
using CALRIVEX.Lib.VIApi;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using System.Collections.Concurrent;
using CALRIVEX.Lib.ResolveHost;
using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.XML;
using CALRIVEX.Lib.OperationLog;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// カメラ項目を表示させる
    /// </summary>
    public partial class CameraItem : System.Windows.Controls.UserControl
    {
        private const string  STR_IPRO = "NW port";
        private const string STR_NO_GROUP_NAME = "---------";	// グループ名なし
        /// <summary>
        /// Passed as the timeout to ResolveHostName in MenuItem_Click.
        /// </summary>
        private const int TIMER_RESOLVEHOST_VAL = 5000;        // DNS解決(ms)

		/// <summary>
		/// Raised by Button_Click, and only when a handler is attached; the operation log entry is
		/// written only in that case.
		/// </summary>
		public event RoutedEventHandler Clicked;
		/// <summary>
		/// Raised after the drag window is shown and before DoDragDrop blocks, so a handler can
		/// call SetDraggingImage while draggingWindow is still set.
		/// </summary>
		public event EventHandler RequireGetImage;
#region メンバー変数
		/// <summary>
        /// グループ名
        /// </summary>
        private string groupName;
        /// <summary>
        /// グループID
        /// </summary>
        private string groupID;
		/// <summary>
		/// ユニット名
		/// </summary>
		private string unitName;
		/// <summary>
		/// ユニットID－レコーダーID
		/// </summary>
		private string unitID;
        /// <summary>
        /// カメラID
        /// </summary>
        private int cameraLID;

        /// <summary>
        /// Resolves the recorder address before the browser opens; if it were null, MenuItem_Click
        /// would leave the host empty and open nothing.
        /// </summary>
        private CALRIVEX.Lib.ResolveHost.ClsResolveHostName libResolveHost = new Lib.ResolveHost.ClsResolveHostName();

		/// <summary>
		/// Drag state shared by the PreviewMouseDown, PreviewMouseMove, PreviewMouseUp and
		/// QueryContinueDrag handlers and by SetDraggingImage.
		/// </summary>
		private DragStart _DragStart = new DragStart();
		/// <summary>
		/// Optional; when null, drags use full opacity and a 320-pixel preview width.
		/// </summary>
		public ClsMonitorControlCustomizeSetting MonitorControlCustomizeSetting { get; set;}

        /// <summary>
        /// カメラのIPアドレス
        /// </summary>
        private string _IPA;
        /// <summary>
        /// ポート番号
        /// </summary>
        public int Port;
        /// <summary>
        /// username
        /// </summary>
        public string Username;
        /// <summary>
        /// Password
        /// </summary>
        public string Password;
        /// <summary>
        /// iPROのセットアップ情報
        /// </summary>
        private string _iPROSetup;
#endregion
		
        #region プロパティー

		public CameraItem()
		{
			InitializeComponent();
		}

        /// <summary>
        /// グループ化表示（左側）
        /// </summary>
        public string ItemLeft {
            get
            {
                // SetupItem stores the zero-padded numeric ID here, and Button_Click,
                // MenuItem_Click and the drag code parse it back as the camera ID.
                return this.CameraID.Text;
            }

            set
            {
                this.CameraID.Text = value;
            }
        }
        /// <summary>
        /// グループ化表示（右側）
        /// </summary>
        public string ItemRight
        {
            get
            {
                return this.CameraTitle.Text;
            }

            set
            {
                this.CameraTitle.Text = value;
            }
        }
        /// <summary>
        /// グループ名
        /// </summary>
        public string GroupName
        {
            get
            {
                return this.groupName;
            }
            set
            {
                this.groupName = value;
            }
        }
        /// <summary>
        /// グループID
        /// </summary>
        public string GroupID
        {
            get
            {
                return this.groupID;
            }
            set
            {
                this.groupID = value;
            }
        }
		/// <summary>
		/// ユニット名
		/// </summary>
		public string UnitName
		{
			get
			{
				return this.unitName;
			}
			set
			{
				this.unitName = value;
			}
		}
		/// <summary>
		/// ユニットID－レコーダーID
		/// </summary>
		public string UnitID
		{
			get
			{
				return this.unitID;
			}
			set
			{
				this.unitID = value;
			}
		}
        /// <summary>
        /// カメラID
        /// </summary>
        public int CameraLID
        {
            get
            {
                return this.cameraLID;
            }
            set
            {
                this.cameraLID = value;
            }
		}

        /// <summary>
        /// カメラIP
        /// </summary>
        public string IPA
        {
            get
            {
                return this._IPA;
            }
            set
            {
                //If the IP is empty, then disable the "Open Window" button
                if (string.IsNullOrEmpty(value))
                {
                    this.opeWindow.IsEnabled = false;
                }
                else if (!value.Equals("0.0.0.0"))
                {
                    //enable the "Open Window" button
                    if (this.EncModel != null && !EncModel.Equals("WV-ASR500") && !EncModel.Equals("VideoInsight IP Server"))
                    {
                        this.opeWindow.IsEnabled = true;
                    }
                    //Disable the launch WebPage for WebPs limit case
                    else
                    {
                        this.opeWindow.IsEnabled = false;
                    }
                }
                else
                {
                    this.opeWindow.IsEnabled = false;
                }

                this._IPA = value;
            }
        }

        /// <summary>
        /// iPROのセットアップ情報
        /// </summary>
        public string iPROSetup
        {
            get
            {
                return this._iPROSetup;
            }
            set
            {
                //If the setup information is empty, then disable the "Open Window" button
                if (string.IsNullOrEmpty(value))
                {
                    this.opeWindow.IsEnabled = false;
                }
                else if (value.Equals("1"))
                {
                    //disable the "Open Window" button
                    this.opeWindow.IsEnabled = false;
                }

                this._iPROSetup = value;
            }
        }

        /// <summary>
        /// 機器識別情報「enc_model」
        /// </summary>
        public string EncModel { set; get; }

        /// <summary>
        /// 機器チャンネル情報「enc_ch」
        /// </summary>
        public int EncCh { set; get; }

        /// <summary>
        /// セットアップ情報「model」
        /// </summary>
        public string Model { set; get; }
        #endregion
        #region イベント

		public void UpdateDispHlsStatus(int iHlsSts)
		{
			try
			{
				// Permit draws the ID and title in white; any other status draws them in orange.
				// The comparison skips reassigning a brush that is already in place.
				if (iHlsSts == (int)HlsStatus.Permit)
				{
					if (this.CameraTitle.Foreground != Brushes.White)
					{
						this.CameraTitle.Foreground = Brushes.White;
						this.CameraID.Foreground = Brushes.White;
					}
				}
				else
				{
					if (this.CameraTitle.Foreground != Brushes.Orange)
					{
						this.CameraTitle.Foreground = Brushes.Orange;
						this.CameraID.Foreground = Brushes.Orange;
					}
				}
			}
			catch (Exception)
			{
				//ignore
			}
		}

#endregion
        #region メソッド

        /// <summary>
        /// アイテム情報にカメラリストの行表示項目をセットする
        /// </summary>
        /// <param name="dtrow"></param>
        public void SetupItem(System.Data.DataRow dtrow, int tType, string strIPROSetup)
        {
            // Casts throw when a column has a different type: UnitID must be Int16, and LogicalID,
            // Port and EncCh must be Int32. HlsStatus must parse as an int. These exceptions reach
            // the caller.
            Int16 iUnitID = (Int16)dtrow["UnitID"];
            int logicalID = (Int32)dtrow["LogicalID"];

            // カメラ
            if (tType == 0)	// ControlModeType.Camera
            {
                // (ユニットIDを2桁で表示＋カメラIDを5桁で表示)
                ItemLeft = iUnitID.ToString("D" + 2) + logicalID.ToString("D" + 5);
            }
            // TV
            else
            {
                // (カメラIDを7桁で表示)
                ItemLeft = logicalID.ToString("D" + 7);
            }

            ItemRight = dtrow["Title"].ToString().Trim();
            // A group ID of -1 means the camera is in no group; the placeholder name is shown and
            // GroupID is kept as the string "-1".
            if (dtrow["CamGroupID"].Equals(-1))
            {
                GroupName = STR_NO_GROUP_NAME;
                GroupID = "-1";
            }
            else
            {
                GroupName = dtrow["CamGroupName"].ToString();
                GroupID = dtrow["CamGroupID"].ToString();
            }
            UnitID = iUnitID.ToString();
            UnitName = dtrow["UnitName"].ToString();
            CameraLID = logicalID;

            // 機器情報はカメラ(CMO)のみ定義されており
            // それ以外は機器情報、カメラ情報なし。
            this.EncModel = dtrow["EncModel"].ToString();
            // EncModel must be assigned before IPA, because the IPA setter reads it to decide
            // whether the button is enabled.
            this.IPA = dtrow["IPA"].ToString();
            this.Port = (Int32)dtrow["Port"];
            this.Username = dtrow["Username"].ToString();
            this.Password = dtrow["Password"].ToString();
            this.EncCh = (Int32)dtrow["EncCh"];
            this.Model = dtrow["Model"].ToString();
            // Assigned last among the button-related properties, so its disabling cases win over
            // IPA.
            this.iPROSetup = strIPROSetup;
            this.UpdateDispHlsStatus(int.Parse(dtrow["HlsStatus"].ToString()));
        }

        /// <summary>
        /// Reads the whole file as UTF-8. It returns null when the file is missing or when any read
        /// error occurs, so the caller only has to check for null or empty.
        /// </summary>
        string readLatestRecorderFile(string path, string fname)
        {
            string ss = null;
            try
            {
                if (System.IO.File.Exists(path + fname))
                {
                    using (StreamReader wkSR = new StreamReader(path + fname, System.Text.Encoding.GetEncoding("utf-8")))
                    {
                        ss = wkSR.ReadToEnd();
                        wkSR.Close();
                    }
                }
                else
                {
                    ss = null;
                }
            }
            catch (Exception)
            {
                ss = null;
            }
            return ss;
        }

        /// <summary>
        /// The result comes back through the two ref arguments, which are left as given when the
        /// XML does not parse or no MainRecorder entry matches this item's IPA; the return value is
        /// an empty string in every path.
        /// </summary>
        string checkLatestRecorderIPA(string argXmlString, ref string argLatestIPA, ref string argLatestPort)
        {
            XElement root;
            IEnumerable<XElement> node1;
            int rStatus;
            string x2IPA, x2Port, x3IPA, x3Port, retmsg;

            try
            {
                root = XElement.Parse(argXmlString);

                node1 = from n in root.Descendants("MainRecorder")
                        select n;
                foreach (XElement ele in node1)
                {
                    try
                    {
                        // An element with a missing or non-numeric RedundantStatus throws here;
                        // the inner catch skips that element and goes on to the next.
                        rStatus = (int)ele.Attribute("RedundantStatus");
                        x2IPA = (string)ele.Attribute("MainIPA");
                        x2Port = (string)ele.Attribute("MainPort");
                        x3IPA = (string)ele.Attribute("BackupIPA");
                        if (String.IsNullOrEmpty(x3IPA)) { x3IPA = "0.0.0.0"; }
                        x3Port = (string)ele.Attribute("BackupPort");
                        if (String.IsNullOrEmpty(x3Port)) { x3Port = "80"; }
                        if (!String.IsNullOrEmpty(IPA) && IPA.CompareTo(x2IPA) == 0)
                        {
                            if (rStatus == 0)
                            {
                                argLatestIPA = x2IPA;
                                argLatestPort = x2Port;
                            }
                            else
                            {
                                argLatestIPA = x3IPA;
                                argLatestPort = x3Port;
                            }
                            break;
                        }
                    }
                    catch { }
                }
                root = null;
                node1 = null;
                retmsg = "";
            }
            catch (Exception)
            {
                retmsg = "";
            }
            return retmsg;
        }

        #endregion

        #region CameraItem_Clicked

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // リスニングパネルからの「オープンウインドウ」実行 
            if (Clicked != null)
            {
                int CamID = 0;
                // For example, ItemLeft "0300042" parses to 300042 for the log. A failed log write
                // is swallowed so the click still reaches Clicked.
                if (Int32.TryParse(ItemLeft, out CamID))
                {
                    try
                    {
                        clsCtrlOpeLog.CamTree.CamPanel.Write(clsCtrlOpeLog.CamTree.CamPanel.OpeType.OpenWindow, CamID, false);
                    }
                    catch
                    {
                    }
                }	
                Clicked(this, e);	
            }
            e = null;
        }

        #endregion
        #region メニューの展開処理

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

            XMLServerInfo wkServerInfo;
            try
            {
                wkServerInfo = new XMLServerInfo();
                string latestrecorderXMLstring;
                string latestrecorderIP,latestrecorderPort;
                string returnhostIP;


                // "latestrecorder.xml"を参照して、リンク先IPAを取込む。
                latestrecorderXMLstring = readLatestRecorderFile(wkServerInfo.CacheFilePath + "cache\\", this.UnitID + "_latestrecorder.xml");
                latestrecorderIP = this.IPA;
                latestrecorderPort = this.Port.ToString();
                if (!String.IsNullOrEmpty(latestrecorderXMLstring))
                {
                    checkLatestRecorderIPA(latestrecorderXMLstring, ref latestrecorderIP, ref latestrecorderPort);
                }

                returnhostIP = "";
                if (libResolveHost != null)
                {
                    // When resolution fails within the timeout, the address itself is used as the
                    // host.
                    if (!libResolveHost.ResolveHostName(latestrecorderIP, TIMER_RESOLVEHOST_VAL, ref returnhostIP))
                    {
                        returnhostIP = latestrecorderIP;
                    }
                }

                // An empty host, from an empty address or a null resolver, skips both the browser
                // launch and the OpenPage log entry.
                if (!String.IsNullOrEmpty(returnhostIP))
                {
                    Process.Start("iexplore.exe", "http://" + returnhostIP + ":" + latestrecorderPort);
                
                    int CamID = 0;
                    if (Int32.TryParse(ItemLeft, out CamID))
                    {
                        try
                        {
                            clsCtrlOpeLog.CamTree.CamPanel.Write(clsCtrlOpeLog.CamTree.CamPanel.OpeType.OpenPage, CamID, false);
                        }
                        catch
                        {
                        }
                    }
                }
                wkServerInfo = null;
            }
            catch
            {
                wkServerInfo = null;
            }
        }

        private void opeWindow_SubmenuOpened(object sender, RoutedEventArgs e)
        {
        }
        #endregion
		
		#region カメラアイテムのドラッグ
		
		private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
    			// Records where the press happened; PreviewMouseMove measures the drag distance
    			// from this point.
    			_DragStart.origin = e.GetPosition(this);
    			_DragStart.isButtonDown = true;
		}

		/// <summary>
		/// ドラッグ開始
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				// 左ボタンでドラッグでない場合終了
				return;
			}
			if (_DragStart.isButtonDown == false)
			{
				// ドラッグ開始操作ボタンでなければ終了
				return;
			}
			Point position = e.GetPosition(this);
			
			// The drag starts only once CheckDistance accepts the distance moved from the press
			// point.
			if (_DragStart.CheckDistance(position, _DragStart.origin) == true)
			{
				// 連続して入らないように制御
				if (_DragStart.isDragging == true)
				{
					return;
				}
				// ドラッグ処理開始
				_DragStart.isDragging = true;
				MonitorControlItemDataDragInfo info = new MonitorControlItemDataDragInfo();
				info.data = new MonitorControlItemData();
				int CamID = 0;
				// Falls back to CameraLID when ItemLeft is not numeric.
				if (Int32.TryParse(ItemLeft, out CamID) == false)
				{
					CamID = CameraLID;
				}
				info.data.CamID = CamID;
                _DragStart.draggingWindow = new TransparentWindow();
				double imageWidth = 320;
				if (MonitorControlCustomizeSetting != null)
				{
					// The setting is a percentage; for example, 80 becomes an opacity of 0.8.
					double opacity = MonitorControlCustomizeSetting.DragWndOpacity / 100.0;
					_DragStart.draggingWindow.Opacity = opacity;
                    imageWidth = MonitorControlCustomizeSetting.DragWndWid_Cam;
				}
				_DragStart.draggingWindow.SetString(CamID.ToString("D7"), imageWidth);
				// Places the preview 10 pixels right of and below the cursor in screen
				// coordinates; QueryContinueDrag keeps that offset while dragging.
				_DragStart.draggingWindow.Left = (double)System.Windows.Forms.Cursor.Position.X + 10;
				_DragStart.draggingWindow.Top = (double)System.Windows.Forms.Cursor.Position.Y + 10;
				_DragStart.draggingWindow.Show();
				
				_DragStart.dragData = info;
				if(RequireGetImage != null)
				{
					RequireGetImage(this, new EventArgs());
				}
				try
				{
					// Blocks until the drop ends or is cancelled. A failure is only traced, so the
					// cleanup below always runs.
					DragDrop.DoDragDrop(this, info, DragDropEffects.Move);
				}
				catch(Exception ex)
				{
					Trace.WriteLine(ex.ToString());
				}
				// Closes the preview and resets every drag flag so the next press starts a fresh
				// drag.
				if (_DragStart.draggingWindow != null)
				{
					_DragStart.draggingWindow.Close();
					_DragStart.draggingWindow = null;
				}
				_DragStart.isButtonDown = false;
				_DragStart.isDragging = false;
				info = null;
				_DragStart.dragData = null;
				e.Handled = true;
			}
		}

		/// <summary>
		/// ドラッグ終了
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UserControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Clearing the flag here stops a later move with the button held, but without a new
			// press, from starting a drag.
			_DragStart.isButtonDown = false;
		}

		private void UserControl_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
		    if (_DragStart.draggingWindow != null)
		    {
				//Update Drag Window Position
		        Point absolutePosition = CursorInfo.GetNowScreenPos();
		        this.PointFromScreen(
		            absolutePosition);

		        _DragStart.draggingWindow.Left = absolutePosition.X + 10;
		        _DragStart.draggingWindow.Top = absolutePosition.Y + 10;
		    }
		}
		public void SetDraggingImage(System.Drawing.Image img)
		{
			// Does nothing unless a drag preview is open; outside a drag the image is dropped.
			if (_DragStart.draggingWindow != null && img != null)
			{
                double imageWidth = 320;
                if (MonitorControlCustomizeSetting != null)
                {
                    imageWidth = MonitorControlCustomizeSetting.DragWndWid_Cam;
                }
		            // The same resized image goes to the preview window and to the drag payload,
		            // so the drop target can receive it through dragInfo.img.
		            var resizeImg = ResizeImage(img, (int)imageWidth);
		            _DragStart.draggingWindow.SetImage(resizeImg, double.NaN);
		            MonitorControlItemDataDragInfo dragInfo = _DragStart.dragData as MonitorControlItemDataDragInfo;
		            if (dragInfo != null) dragInfo.img = resizeImg;
			}
                    
		}
		System.Drawing.Image ResizeImage(System.Drawing.Image src, int width)
		{
		    if (src == null) return null;
		    try
		    {
		        int maxx = width;
		        // Keeps the aspect ratio; for example, a 640x480 source at width 320 gives 320 x
		        // (480 x 0.5) = 240.
		        int maxy = (int) (src.Height*((double) width/src.Width));
		        System.Drawing.Image dst = new System.Drawing.Bitmap(maxx, maxy);
		        using (System.Drawing.Graphics grp = System.Drawing.Graphics.FromImage(dst))
		        {
		            // Nearest-neighbour sampling favours speed over smoothness for this temporary
		            // preview.
		            grp.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    grp.DrawImage(src, 0, 0, maxx, maxy);
		        }
		        return dst;
		    }
		    catch (Exception ex)
		    {
                Trace.WriteLine(ex.ToString());
                return null;
		    }
		
		}
		
		#endregion
    }


}
