/*
 * Builds and manages one collapsible tree section of the left panel: a title bar with a toggle
 * image, and a stack panel filled with camera groups, camera items or recorder items made from
 * DataTable rows. addGroup, addItem and addRecorder create the child controls, subscribe this
 * control's private handlers to their events and append them to stkPanel. Those handlers re-raise
 * the events through this control's public events, so one subscriber hears clicks and image
 * requests from every child. RemoveItem detaches those subscriptions before clearing the panel.
 * Resize should follow any fill or clear, because it sets Height explicitly from the children's
 * rendered heights.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace CALRIVEX.control.GUI.LPanel
{
    public partial class CameraUnitGroup : UserControl
    {
        // 画像ファイルパス
        private const string btn_open_img  = "..\\Resources\\screen\\asm970_tree_open.png";
        private const string btn_close_img = "..\\Resources\\screen\\asm970_tree_close.png";
        /// <summary>
        /// Title given to the group built for ID -1, the cameras that belong to no camera group.
        /// </summary>
        private const string STR_NO_GROUP_NAME  = "---------";
        
        // カメラ接続台数の定義
        private const int   MAX_CAM_NUM         = 2048;
        private const int   MAX_CAM_RECORDER_NUM = 64;
        
        // トグルボタンの動作状態
        public bool isOpened;

        // クリックハンドラ
        public event RoutedEventHandler onCamItemClicked;
        /// <summary>
        /// onCamItemClicked, onRecItemClicked and RequireGetImage pass the originating child
        /// control as sender. onToggleClicked is raised both for this control's own toggle (sender
        /// is this control) and for any child CameraGroup toggle (sender is that group).
        /// </summary>
        public event RoutedEventHandler onRecItemClicked;
    	public event RoutedEventHandler onTitleClicked;
        public event RoutedEventHandler onToggleClicked;	
    	public event EventHandler RequireGetImage;

    	public string UnitName;

        // 機器アイコンのテーブル（ファイル名を設定）
        private Hashtable hs_dvrImgPath = new Hashtable(){
                                                         { "HD3",           "..\\Resources\\device\\HD300.png"},
                                                         { "HD6",           "..\\Resources\\device\\HD716.png"},
                                                         { "ND2",           "..\\Resources\\device\\ND200.png"},
                                                         { "ND3",           "..\\Resources\\device\\ND300.png"},
                                                         { "ND4",           "..\\Resources\\device\\ND400.png"},
                                                         { "RT4",           "..\\Resources\\device\\RT416.png"},
                                                         { "HD7",           "..\\Resources\\device\\HD716.png"},
                                                         { "NV2",           "..\\Resources\\device\\NV200.png"},
                                                         { "ASR5",          "..\\Resources\\device\\ASR500.png"},
                                                         { "NV3",           "..\\Resources\\device\\NV200.png"},
                                                         { "VideoInsight",  "..\\Resources\\device\\ASR500.png"}
        };

        public CameraUnitGroup()
        {
            InitializeComponent();
            // The section starts expanded; RemoveItem returns a collapsed section to this value.
            isOpened = true;
        }

        /// <summary>
        /// ツリーグループ名
        /// <para>テキスト表示のみ（プロパティで設定のみ）</para>
        /// </summary>
        public string GroupName
        {
            get{return this.CamGroupName.Text;}
            set{this.CamGroupName.Text = value;}
        }

        /// <summary>
        /// ツリーグループの機器ID
        /// </summary>
        public short UnitID { get; set; }
        
        /// <summary>
        /// ツリーグループの要素を表示する際に、
        /// カメラグループID単位で要素を表示するメソッド
        /// </summary>
        /// <param name="CamGroupIDList">カメラグループIDリスト</param>
        /// <param name="CameraDataTable">CameraDataTable</param>
        /// <param name="iPROSetup">iPROセットアップ実行状態</param>
        internal void addGroup(List<int> CamGroupIDList, DataTable CameraDataTable, string iPROSetup)
        {
            // DefaultView is shared with anyone else using the table; RowFilter is set for each
            // group and reset to null after it, so the view is unfiltered once the loop completes.
            DataView view = CameraDataTable.DefaultView;
            int i;
            // count is shared across all groups, so MAX_CAM_NUM caps the total number of cameras
            // in the section, not the number per group. Once the cap is reached, later groups are
            // still added to the panel but get no items, and their toggle button is never made
            // visible here.
            int count = 0;
            // クラスのよって生成するカメラグループの条件
            CameraGroup cGroup;
            CameraItem cItem;
            // 有効なグループ名を取得するための変数
            string groupName;
            // 個々のカメラのデータ条件
            CameraItem item;

            foreach (int groupid in CamGroupIDList)
            {
                cGroup = new CameraGroup();
                cGroup.onToggleClicked += new RoutedEventHandler(cam_grp_onToggleClicked);

                // 「---------」のグループを作る場合
                if (groupid == -1)
                {
                    // ID -1 gets the placeholder title instead of a name read from the rows.
                    cGroup.GroupName = STR_NO_GROUP_NAME;
                    this.stkPanel.Children.Add(cGroup);

                    // カメラグループIDでフィールドしてリストを作る
                    view.RowFilter = "CamGroupID = " + groupid;

                    // Example: with 2047 cameras already added and 3 rows in this group, one item
                    // is created and then the loop breaks.
                    for (i = 0; i < view.Count; i++)
                    {
                        if (count >= MAX_CAM_NUM)
                        {
                            break;
                        }

                        cItem = new CameraItem();

                        cItem.SetupItem(view[i].Row, 0, iPROSetup);
                        cItem.Clicked += new RoutedEventHandler(lCam_Clicked);
                        cItem.RequireGetImage += new EventHandler(lCam_RequireGetImage);
                        // Each item receives whatever settings object this property holds at
                        // creation time, so it must be assigned before the add methods run.
                        cItem.MonitorControlCustomizeSetting = MonitorControlCustomizeSetting;
                        cGroup.stkPanel.Children.Add(cItem);
                        // The group's toggle button is shown only after the group holds at least
                        // one camera.
                        cGroup.togBut.Visibility = Visibility.Visible;
                        cItem = null;
                        count += 1;
                    }
                    cGroup = null;
                }
                else
                {
                    // The filter is built from an int, so it is always a numeric comparison on the
                    // CamGroupID column.
                    view.RowFilter = "CamGroupID = " + groupid;
                    // The group name comes from the first matching row. A DBNull or non-string
                    // value yields null and falls back to the bare ID. Example: ID 4 with name "
                    // Entrance " gives "4_Entrance".
                    groupName = view[0]["CamGroupName"] as string;
                    if (!string.IsNullOrEmpty(groupName))
                    {
                        cGroup.GroupName = groupid.ToString() + "_" + groupName.Trim();
                    }
                    else
                    {
                        cGroup.GroupName = groupid.ToString();
                    }

                    this.stkPanel.Children.Add(cGroup);

                    for (i = 0; i < view.Count; i++)
                    {
                        if (count >= MAX_CAM_NUM)
                        {
                            break;
                        }

                        item = new CameraItem();

                        item.SetupItem(view[i].Row, 0, iPROSetup);
                        item.Clicked += new RoutedEventHandler(lCam_Clicked);
                        item.RequireGetImage += new EventHandler(lCam_RequireGetImage);
                        item.MonitorControlCustomizeSetting = MonitorControlCustomizeSetting;
                        cGroup.stkPanel.Children.Add(item);
                        cGroup.togBut.Visibility = Visibility.Visible;
                        item = null;
                        count += 1;
                    }
                    cGroup = null;
                }
                
                // 通常の表示に戻す（フィルターリング解除）
                view.RowFilter = null;
            }

            view = null;
        }

        /// <summary>
        /// カメラグループ内のトグルボタンが押下された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cam_grp_onToggleClicked(object sender, RoutedEventArgs e)
        {
            if (this.onToggleClicked != null)
            {
                // Passing the CameraGroup as sender lets subscribers tell which group was toggled.
                this.onToggleClicked(sender, e);
            }
        }

        /// <summary>
        /// CameraItemを登録するメソッド
        /// </summary>
        /// <param name="cameraDataTable"></param>
        /// <param name="iPROSetup"></param>
        internal void addItem(DataTable cameraDataTable, string iPROSetup)
        {
            // 個々のカメラのデータ条件
            CameraItem item;
            int count = 0;

            // Unlike addGroup, items go straight into this control's panel with no group level,
            // and the count starts again at zero on every call.
            foreach (DataRow dtrow in cameraDataTable.Rows)
             {
                 if (count >= MAX_CAM_NUM)
                {
                    break;
                }

                item = new CameraItem();
                item.SetupItem(dtrow, 0, iPROSetup);
                item.Clicked += new RoutedEventHandler(lCam_Clicked);
                item.RequireGetImage += new EventHandler(lCam_RequireGetImage);
                item.MonitorControlCustomizeSetting = MonitorControlCustomizeSetting;

                this.stkPanel.Children.Add(item);
                item = null;
                count += 1;
            }
        }

        /// <summary>
        /// カメラアイテムがクリックされた時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lCam_Clicked(object sender, RoutedEventArgs e)
        {
            if (this.onCamItemClicked != null)
            {
                this.onCamItemClicked(sender, e);
            }
        }

        /// <summary>
        /// レコーダグループにレコーダを追加するメソッド
        /// </summary>
        /// <param name="RecorderDataTable"></param>
        internal void addRecorder(DataTable RecorderDataTable, string iPROSetup)
        {
            // レコーダアイテム
            RecorderItem item;
            int count = 0;

            foreach (DataRow dtrow in RecorderDataTable.Rows)
            {
                // Recorders have their own, smaller cap; rows after the 64th are skipped.
                if (count >= MAX_CAM_RECORDER_NUM)
                {
                    break;
                }

                item = new RecorderItem();

                item.onItemClicked += new RoutedEventHandler(rec_grp_onItemClicked);
                // Argument 1 makes RecorderItem name itself from LogicalID and Title only, without
                // unit ID or unit name. The icon table is matched by substring, so every key must
                // occur inside the model text it applies to.
                item.SetupItem(dtrow, 1, iPROSetup, hs_dvrImgPath);
                this.stkPanel.Children.Add(item);
                item = null;
                count  += 1;

            }
        }

        /// <summary>
        /// レコーダテム内のクリックイベントが発生した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rec_grp_onItemClicked(object sender, RoutedEventArgs e)
        {
            if (this.onRecItemClicked != null)
            {
                this.onRecItemClicked(sender, e);
            }
        }

        /// <summary>
        /// 表示されているすべての要素をクリアするメソッド
        /// </summary>
        internal void RemoveItem()
        {
            // すべての要素を削除するまでループさせる
            while (this.stkPanel.Children.Count > 0)
            {
                // カメラグループの場合は、カメラグループ内の要素も削除する
                if (this.stkPanel.Children[0] is CameraGroup)
                {
                    // Index 0 is examined on every pass because RemoveAt(0) at the end of the pass
                    // moves the next child into that slot; the loop ends when the panel is empty.
                    CameraGroup temGrp = this.stkPanel.Children[0] as CameraGroup;
                    // Removing with a new delegate instance works because delegates are equal when
                    // their target and method match, so this detaches the handler added in
                    // addGroup.
                    temGrp.onToggleClicked -= new RoutedEventHandler(cam_grp_onToggleClicked);
                    // The foreach casts each group child to CameraItem; addGroup fills group
                    // panels only with CameraItem.
                    foreach (CameraItem itm in temGrp.stkPanel.Children)
                    {
                        itm.Clicked -= new RoutedEventHandler(lCam_Clicked);
                        itm.RequireGetImage -= new EventHandler(lCam_RequireGetImage);
                    }
                }
                // レコーダグループの場合
                else if (this.stkPanel.Children[0] is RecorderItem)
                {
                    (this.stkPanel.Children[0] as RecorderItem).onItemClicked -= new RoutedEventHandler(rec_grp_onItemClicked);
                }
                else if (this.stkPanel.Children[0] is CameraItem)
                {
                    (this.stkPanel.Children[0] as CameraItem).Clicked -= new RoutedEventHandler(lCam_Clicked);
                    (this.stkPanel.Children[0] as CameraItem).RequireGetImage -= new EventHandler(lCam_RequireGetImage);
                }
                // 要素を削除する
                this.stkPanel.Children.RemoveAt(0);
            }

            // トグルボタンが閉じられている状態であれば初期状態にする
            if(!isOpened)
            {
                //トグルボタンの画像を開いている状態にする
                btn_img.BeginInit();
                // Swaps the toggle image to btn_close_img. BeginInit/EndInit bracket the change on
                // the image element.
                btn_img.Source = new BitmapImage(new Uri(btn_close_img, UriKind.RelativeOrAbsolute));
                btn_img.EndInit();

                // This line runs only when isOpened is false, so the flip always leaves it true,
                // the same value the constructor sets.
                isOpened =!isOpened;
            }
        }

        /// <summary>
        /// 表示されている要素の縦幅を計算するメソッド
        /// <para>0から順に表示サイズをつながりで計算する</para>
        /// </summary>
        internal void Resize()
        {
            // Forcing a layout pass first makes each child's ActualHeight reflect items that were
            // just added or removed.
            this.UpdateLayout();
            // 25 is the allowance for the title row. Example: one CameraGroup rendered at 120 and
            // two items at 30 each give 25 + 120 + 60 = 205.
            double groupHeight = 25;
            for (int i = 0; i < this.stkPanel.Children.Count; i++)
            {
                // Children of any other type add nothing to the height.
                if (this.stkPanel.Children[i] is CameraGroup)
                {
                    groupHeight += (this.stkPanel.Children[i] as CameraGroup).ActualHeight;
                }
                else if (this.stkPanel.Children[i] is CameraItem)
                {
                    groupHeight += (this.stkPanel.Children[i] as CameraItem).ActualHeight;
                }
                else if (this.stkPanel.Children[i] is RecorderItem)
                {
                    groupHeight += (this.stkPanel.Children[i] as RecorderItem).ActualHeight;
                }
            }
            // Height stays fixed at this value until the next Resize call, even if the children
            // later change size.
            this.Height = groupHeight;
        }

        private void btnTitlePanel_Click(object sender, RoutedEventArgs e)
        {
            if (onTitleClicked != null)
            {
                // The sender is this section, not the button, so handlers can read its UnitID and
                // GroupName.
                onTitleClicked(this, e);
            }
        }

        /// <summary>
        /// 項目表示トグルボタンがクリックされた時の処理
        /// <para>画像ボタンを入れ替える</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {            
            // isOpened is a public field and is not changed in this handler, so the image chosen
            // depends on the value that RemoveItem or outside code last set.
            if (isOpened)
            {	
                //トグルボタンの画像を開いている状態にする
                btn_img.BeginInit();
                btn_img.Source = new BitmapImage(new Uri(btn_open_img, UriKind.RelativeOrAbsolute));
                btn_img.EndInit();
            }
            else
            {
                btn_img.BeginInit();
                btn_img.Source = new BitmapImage(new Uri(btn_close_img, UriKind.RelativeOrAbsolute));
                btn_img.EndInit();
            }

            // The toggle event fires after the image swap, with this section as sender.
            if (onToggleClicked != null)
            {
                onToggleClicked(this, e);
            }
        }

    	private void lCam_RequireGetImage(object sender, EventArgs e)
        {     
            if (RequireGetImage != null)
            {
                // The CameraItem is forwarded as sender so the subscriber knows which camera needs
                // an image.
                RequireGetImage(sender, e);
            }
    	 }

        /// <summary>
        /// Assigned to each CameraItem at creation; replacing this property afterwards does not
        /// reach items already built.
        /// </summary>
        public ClsMonitorControlCustomizeSetting MonitorControlCustomizeSetting { get; set; }
    }

}
