/*
 * Takes mouse events from the EvApi and VIApi device libraries and from ipropsapi, and handles
 * them for one video view. EvApi and VIApi events are first marshalled onto the UI dispatcher and
 * converted into ipropsapi argument types. They then feed shared handlers: mouse-up defers a
 * single click through doubleClickTimer, double-click and wheel raise this view's own events, and
 * mouse-move draws a drag-zoom box. opeGetPositoion turns MouseDownPoint and the release point
 * into a ClsDragZoom rectangle scaled to StdResX and a vertical resolution chosen by aspect ratio.
 * Resizing relays out the hosted controls and redraws three OSD title lines, with per-line
 * DispatcherTimers retrying a specific failure code.
 */
#region Using Directives
using System;
using System.Globalization;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using MouseEventHandler = CALRIVEX.Lib.EvApi.MouseEventHandler;
using MouseEventHandler1 = CALRIVEX.Lib.ipropsapi.MouseEventHandler;
using LogLevel = CALRIVEX.Lib.WriteLog.LogLevel;
#endregion

namespace CALRIVEX.monitor.ImageWindow
{
	/// <summary>
	/// 1) PictureAreaコントロール<br />
	/// PictureAreaの上部に画像不足領域を出力制御します。<br />
	/// PictureAreaの下部に映像トピックスを出力制御します。<br />
	/// </summary>
	public partial class UserView : System.Windows.Controls.UserControl, System.IDisposable
	{
		#region イベント_VIをもつもの
		#region ASR500_MouseDown
		/// <summary>
		/// Runs on the device callback thread or the UI thread. When off the UI thread it re-enters
		/// itself through Dispatcher.Invoke, which is synchronous, so the caller blocks until
		/// UserView_MouseDown has finished on the UI thread.
		/// </summary>
		private void ASR500_MouseDown(object sender, Lib.EvApi.MouseArgs e0)
		{
			if(this.Dispatcher.CheckAccess())
			{
				lOutLog.OutputLog("[EVENT]###viewNum:" + viewNum +  ":ASR500_MouseDown call UserView_MouseDown", LogLevel.Info);
				// Button and Shift are narrowed to short because that is what OnMouseArgs takes; X
				// and Y pass through unchanged.
				UserView_MouseDown(sender, new CALRIVEX.Lib.ipropsapi.OnMouseArgs((short)e0.Button, (short)e0.Shift, e0.X, e0.Y));
			}
			else
			{
				lOutLog.OutputLog("[EVENT]###Invoke ASR500_MouseDown", LogLevel.Debug);
				//Invoke
				this.Dispatcher.Invoke(new Action<object, CALRIVEX.Lib.EvApi.MouseArgs>(ASR500_MouseDown),sender, e0);
			}
		}
		#endregion
		
		#region VISVR_MouseDown
		/// <summary>
		/// Uses the same marshalling and conversion as ASR500_MouseDown, but for VIApi mouse
		/// arguments, and ends in the same UserView_MouseDown handler.
		/// </summary>
		private void VISVR_MouseDown(object sender, Lib.VIApi.MouseArgs e0)
		{
			if(this.Dispatcher.CheckAccess())
			{
				lOutLog.OutputLog("[EVENT]###viewNum:" + viewNum +  ":VISVR_MouseDown call UserView_MouseDown", LogLevel.Info);
				UserView_MouseDown(sender, new CALRIVEX.Lib.ipropsapi.OnMouseArgs((short)e0.Button, (short)e0.Shift, e0.X, e0.Y));
			}
			else
			{
				lOutLog.OutputLog("[EVENT]###Invoke VISVR_MouseDown", LogLevel.Debug);
				//Invoke
				this.Dispatcher.Invoke(new Action<object, CALRIVEX.Lib.VIApi.MouseArgs>(VISVR_MouseDown),sender, e0);
			}
		}
		#endregion
		#endregion
				
		#region イベント_PopupWindow_OnAction
		/// <summary>
		/// Handles a choice made in a PopupWindow. It detaches this view from the popup, closes it,
		/// and then asks MyPopupMenu to carry out the chosen action.
		/// </summary>
		public void popw_OnAction(object sender, EventArgs e)
		{
			Trace.WriteLine("[EVENT]### popw_OnAction:");
			PopupWindow popw = (PopupWindow)sender;
			// Both handlers are removed before Close so this popup instance can no longer call
			// back into this view, whatever Close triggers.
			popw.popupActionHandler -= new EventHandler(popw_OnAction);
			popw.popupCloseHandler -= new EventHandler(popw_OnClose);
			popw.Close();
			
			// The action type is still read after Close, so the popup must keep that value once
			// closed; -1 means no action was chosen and MyPopupMenu is skipped.
			int iActionType = popw.getActionType();
			popw = null;
			if (iActionType != -1)
			{
				Trace.WriteLine("### popw_OnAction: call MyPopupMenu");
				this.MyPopupMenu(this, iActionType);
			}
			sender = null;
			e = null;
		}
		#endregion

		#region イベント_PopupWindow_OnClose
		/// <summary>
		/// Only popupActionHandler is detached here; popupCloseHandler is left attached on this
		/// instance.
		/// </summary>
		private void popw_OnClose(object sender, EventArgs e)
		{
			// ポップアップウィンドウが閉じる場合
			Trace.WriteLine("[EVENT]### popw_OnClose:");
			PopupWindow popw = (PopupWindow)sender;
			popw.popupActionHandler -= new EventHandler(popw_OnAction);
			popw.Close();
			popw = null;		
		}
		#endregion
				
		#region イベント_MouseUp
		
		#region イベント_MouseUp_iPro
		/// <summary>
		/// This is the common single-click path for ipropsapi and for the ASR500 and VISVR
		/// wrappers. The click is not acted on immediately; it is deferred by starting
		/// doubleClickTimer.
		/// </summary>
		private void psapi_MouseUp(object sender, Lib.ipropsapi.OnMouseArgs e)
		{

			// シングルクリック(マウスアップ)イベントをフックした場合
			lOutLog.OutputLog("[EVENT][UserView]viewNum:" + viewNum + " psapi_MouseUp", LogLevel.Info);
			// A fresh copy is stored in eTemp so the button, shift and coordinates remain
			// available after this handler returns and e is dropped.
			eTemp = new Lib.ipropsapi.OnMouseArgs(e.button,
			                                      e.shift,
			                                      e.x,
			                                      e.y);
			doubleClickTimer.Start();	// シングル用スタート
			e = null;
		}
		#endregion
		
		#region イベント_MouseUp_ASR
		/// <summary>
		/// Marshals to the UI thread with a synchronous Dispatcher.Invoke if needed, then converts
		/// EvApi arguments and feeds them into the shared single-click path.
		/// </summary>
		private void ASR500_MouseUp(object sender, Lib.EvApi.MouseArgs e)	
		{
			if(this.Dispatcher.CheckAccess())
			{
				lOutLog.OutputLog("[EVENT]###viewNum:" + viewNum +  ":ASR500_MouseUp call psapi_MouseUp", LogLevel.Info);
				psapi_MouseUp(sender, new CALRIVEX.Lib.ipropsapi.OnMouseArgs((short)e.Button, (short)e.Shift, e.X, e.Y));
			}
			else
			{
				//Invoke
				this.Dispatcher.Invoke(new Action<object, CALRIVEX.Lib.EvApi.MouseArgs>(ASR500_MouseUp),sender, e);
			}
		}
		#endregion
		
		#region イベント_MouseUp_VI
		/// <summary>
		/// VIApi counterpart of ASR500_MouseUp; it uses the same marshalling and conversion into
		/// psapi_MouseUp.
		/// </summary>
		private void VISVR_MouseUp(object sender, Lib.VIApi.MouseArgs e)	
		{
			if(this.Dispatcher.CheckAccess())
			{
				lOutLog.OutputLog("[EVENT]###viewNum:" + viewNum +  ":VISVR_MouseUp call psapi_MouseUp", LogLevel.Info);
				psapi_MouseUp(sender, new CALRIVEX.Lib.ipropsapi.OnMouseArgs((short)e.Button, (short)e.Shift, e.X, e.Y));
			}
			else
			{
				//Invoke
				this.Dispatcher.Invoke(new Action<object, CALRIVEX.Lib.VIApi.MouseArgs>(VISVR_MouseUp),sender, e);
			}
		}
		#endregion
				
		#region 座標情報の取得
		/// <summary>
		/// Builds a ClsDragZoom from MouseDownPoint as the start and e as the end, scaled to the
		/// device grid. Both MouseDownPoint and e are changed in place by the clamping and offset
		/// steps below, so they no longer hold raw window coordinates after this call.
		/// </summary>
		private CALRIVEX.Lib.RemoteTransObject.ClsDragZoom opeGetPositoion(Lib.ipropsapi.OnMouseArgs e)
		{
			CALRIVEX.Lib.RemoteTransObject.ClsDragZoom opeDragZoomInfo = new CALRIVEX.Lib.RemoteTransObject.ClsDragZoom();
			// With a null e the returned ClsDragZoom keeps the positions its constructor gave it.
			if (e != null)
			{
				lOutLog.OutputLog("[CALL][UserView]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + " opeGetPositoion", LogLevel.Debug);

				#region 四分割時のSelectAreaを超えた箇所を指定された時、座標を補正する。
				// In quad mode the drag is confined to the selected quarter of the picture. Only
				// the two edges a quarter shares with the picture's centre are clamped here; the
				// outer edges are handled by the mode branches below.
				if( QuadPTZSelectAreaVisible && 0 <= QuadPTZSelectArea)
				{
					// 四分割モード
					int iWidth	= this.PicturePosBottomX - this.PicturePosTopX;
					int iHeight	= this.PicturePosBottomY - this.PicturePosTopY;
					
					int iPicturePosTopX		= this.PicturePosTopX;
					int iPicturePosBottomX	= this.PicturePosBottomX;
					int iPicturePosTopY		= this.PicturePosTopY;
					int iPicturePosBottomY	= this.PicturePosBottomY;
					
					// For example, with the picture spanning X 100..740 and quarter 0 selected,
					// the quarter's right edge is 100 + 640/2 = 420, so a release at x=600 becomes
					// 420. These narrowed bounds are local and are used only for this clamping.
					if( QuadPTZSelectArea == 0 )
					{
						//　左上
						iPicturePosBottomX	= iPicturePosTopX + (iWidth / 2);
						iPicturePosBottomY	= iPicturePosTopY + (iHeight / 2);
						
						// ドラッグ範囲内に収める
						if( iPicturePosBottomX < this.MouseDownPoint.PosX )
						{
							this.MouseDownPoint.PosX = iPicturePosBottomX;
						}
						if( iPicturePosBottomX < e.x )
						{
							e.x = iPicturePosBottomX;
						}
						if( iPicturePosBottomY < this.MouseDownPoint.PosY )
						{
							this.MouseDownPoint.PosY = iPicturePosBottomY;
						}
						if( iPicturePosBottomY < e.y )
						{
							e.y = iPicturePosBottomY;
						}
					}
					else if( QuadPTZSelectArea == 1 )
					{
						// 右上
						iPicturePosTopX		= iPicturePosTopX + (iWidth / 2);
						iPicturePosBottomY	= iPicturePosTopY + (iHeight / 2);
						
						// ドラッグ範囲内に収める
						if( this.MouseDownPoint.PosX < iPicturePosTopX )
						{
							this.MouseDownPoint.PosX = iPicturePosTopX;
						}
						if( e.x < iPicturePosTopX )
						{
							e.x = iPicturePosTopX;
						}
						if( iPicturePosBottomY < this.MouseDownPoint.PosY )
						{
							this.MouseDownPoint.PosY = iPicturePosBottomY;
						}
						if( iPicturePosBottomY < e.y )
						{
							e.y = iPicturePosBottomY;
						}
					}
					else if( QuadPTZSelectArea == 2 )
					{
						// 左下
						iPicturePosBottomX	= iPicturePosTopX + (iWidth / 2);
						iPicturePosTopY		= iPicturePosTopY + (iHeight / 2);
						
						// ドラッグ範囲内に収める
						if( iPicturePosBottomX < this.MouseDownPoint.PosX )
						{
							this.MouseDownPoint.PosX = iPicturePosBottomX;
						}
						if( iPicturePosBottomX < e.x )
						{
							e.x = iPicturePosBottomX;
						}
						if( this.MouseDownPoint.PosY < iPicturePosTopY )
						{
							this.MouseDownPoint.PosY = iPicturePosTopY;
						}
						if( e.y < iPicturePosTopY )
						{
							e.y = iPicturePosTopY;
						}
					}
					else if( QuadPTZSelectArea == 3 )
					{
						// 右下
						iPicturePosTopX		= iPicturePosTopX + (iWidth / 2);
						iPicturePosTopY		= iPicturePosTopY + (iHeight / 2);
						
						// ドラッグ範囲内に収める
						if( this.MouseDownPoint.PosX < iPicturePosTopX )
						{
							this.MouseDownPoint.PosX = iPicturePosTopX;
						}
						if( e.x < iPicturePosTopX )
						{
							e.x = iPicturePosTopX;
						}
						if( this.MouseDownPoint.PosY < iPicturePosTopY )
						{
							this.MouseDownPoint.PosY = iPicturePosTopY;
						}
						if( e.y < iPicturePosTopY )
						{
							e.y = iPicturePosTopY;
						}
					}
					Trace.WriteLine("### opeGetPositoion : correct position inside SelectArea Frame.  DownPoint[" + this.MouseDownPoint.PosX + ", " + this.MouseDownPoint.PosY + "]  UpPoint[" + e.x + ", " + e.y + "]");
				}
				#endregion

				// After this step, start always holds the smaller coordinate and end the larger on
				// each axis, whichever way the user dragged.
				CALRIVEX.Lib.RemoteTransObject.Position endPosition	 = new CALRIVEX.Lib.RemoteTransObject.Position();
				CALRIVEX.Lib.RemoteTransObject.Position startPosition	 = new CALRIVEX.Lib.RemoteTransObject.Position();
				
				//zoomモジュールに渡すposition情報は、pictureBox(Vector-SIP モジュール応用)に準拠しない。
				//よって、このメソッド内でモードを判断して、座標を補正する。
				if (this.PictureFitMode == 1)
				{	//FitStretch mode
					// In FitStretch mode the picture fills windowsFormsHost1, so the host's actual
					// size is the scaling reference and no offset is subtracted.
					if (MouseDownPoint.PosX < e.x)
					{
						startPosition.PosX = opeGetPositoionX(MouseDownPoint.PosX, (int)windowsFormsHost1.ActualWidth);
						endPosition.PosX = opeGetPositoionX(e.x, (int)windowsFormsHost1.ActualWidth);
					}
					else
					{
						startPosition.PosX = opeGetPositoionX(e.x, (int)windowsFormsHost1.ActualWidth);
						endPosition.PosX = opeGetPositoionX(MouseDownPoint.PosX, (int)windowsFormsHost1.ActualWidth);
					}
							
					if (MouseDownPoint.PosY < e.y)
					{
						startPosition.PosY = opeGetPositoionY(MouseDownPoint.PosY, (int)windowsFormsHost1.ActualHeight);
						endPosition.PosY = opeGetPositoionY(e.y, (int)windowsFormsHost1.ActualHeight);
					}
					else
					{
						startPosition.PosY = opeGetPositoionY(e.y, (int)windowsFormsHost1.ActualHeight);
						endPosition.PosY = opeGetPositoionY(MouseDownPoint.PosY, (int)windowsFormsHost1.ActualHeight);
					}
				}
				else
				{	//Maintain mode
					#region 　FitStretch以外
					// In the other mode the picture sits inside the host between PicturePosTop and
					// PicturePosBottom. Points are made relative to PicturePosTop and clamped to
					// 0..picture size before scaling.
					int pictureWidth = this.PicturePosBottomX - this.PicturePosTopX;
					int pictureHeight = this.PicturePosBottomY - this.PicturePosTopY;

					// Example: with the picture at X 100..740 (width 640), a drag from 50 to 800
					// gives a start of 0 and an end of 640. opeGetPositoionX then clamps the end
					// to StdResX - 1.
					if (MouseDownPoint.PosX < e.x) 
					{
						if (MouseDownPoint.PosX < PicturePosTopX) 
						{
							MouseDownPoint.PosX = 0;
						}
						else 
						{
							MouseDownPoint.PosX -= PicturePosTopX;
						}

						if (e.x > PicturePosBottomX) 
						{
							e.x = pictureWidth;
						}
						else 
						{
							e.x -= PicturePosTopX;
						}

						startPosition.PosX = opeGetPositoionX(MouseDownPoint.PosX, pictureWidth);
						endPosition.PosX = opeGetPositoionX(e.x, pictureWidth);
					}
					else 
					{
						// This is the mirror case for a right-to-left drag, where e is the left
						// edge and MouseDownPoint is the right edge.
						if (e.x <= PicturePosTopX) 
						{
							e.x = 0;
						}
						else 
						{
							e.x -= PicturePosTopX;
						}

						if (MouseDownPoint.PosX >= PicturePosBottomX) 
						{
							MouseDownPoint.PosX = pictureWidth;
						}
						else 
						{
							MouseDownPoint.PosX -= PicturePosTopX;
						}

						startPosition.PosX = opeGetPositoionX(e.x, pictureWidth);
						endPosition.PosX = opeGetPositoionX(MouseDownPoint.PosX, pictureWidth);
					}
					// Vertical handling follows the same pattern, using PicturePosTopY/BottomY and
					// pictureHeight.
					if (MouseDownPoint.PosY < e.y) 
					{
						if (MouseDownPoint.PosY <= PicturePosTopY) 
						{
							MouseDownPoint.PosY = 0;
						}
						else 
						{
							MouseDownPoint.PosY -= PicturePosTopY;
						}

						if (e.y >= PicturePosBottomY) 
						{
							e.y = pictureHeight;
						}
						else 
						{
							e.y -= PicturePosTopY;
						}

						startPosition.PosY = opeGetPositoionY(MouseDownPoint.PosY, pictureHeight);
						endPosition.PosY = opeGetPositoionY(e.y, pictureHeight);
					}
					else 
					{
						if (e.y <= PicturePosTopY) 
						{
							e.y = 0;
						}
						else 
						{
							e.y -= PicturePosTopY;
						}

						if (MouseDownPoint.PosY >= PicturePosBottomY) 
						{
							MouseDownPoint.PosY = pictureHeight;
						}
						else 
						{
							MouseDownPoint.PosY -= PicturePosTopY;
						}

						startPosition.PosY = opeGetPositoionY(e.y, pictureHeight);
						endPosition.PosY = opeGetPositoionY(MouseDownPoint.PosY, pictureHeight);
					}
					
					#endregion
				}
				
				// The rectangle is in device-grid units, not screen pixels.
				opeDragZoomInfo.StartPosition = startPosition;
				opeDragZoomInfo.EndPosition = endPosition;
			}
			return opeDragZoomInfo;
		}
		#endregion
					
		#region 座標情報のX座標の計算
		/// <summary>
		/// Maps a horizontal pixel offset within Width onto 0..StdResX - 1. Multiplying before
		/// dividing keeps precision; for example, PointX 320 with Width 640 gives StdResX / 2.
		/// </summary>
		private int opeGetPositoionX(int PointX, int Width)
		{
			// 幅が0の時は、判定処理を行わず、そのままの座標値を渡す。
			lOutLog.OutputLog("[CALL][UserView]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + " opeGetPositoionX PointX[" + PointX.ToString(CultureInfo.InvariantCulture) + "] Width[" + Width.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.Debug);
						
			// A zero width would divide by zero, so the pixel value is returned unscaled.
			if (Width == 0)
			{
				return PointX;
			}

			int i = PointX * StdResX / Width;
			if (i < 0)
			{
				i = 0;
			}
			// The right edge itself, where PointX equals Width, would map to StdResX, one past the
			// grid, so it is pulled back to the last column.
			if (i >= StdResX)
			{
				i = StdResX - 1;
			}
			
			lOutLog.OutputLog("[CALL][UserView]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + " opeGetPositoionX PointX[" + PointX.ToString(CultureInfo.InvariantCulture) + "] Width[" + Width.ToString(CultureInfo.InvariantCulture) + "] AfterPointX[" + i.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.Debug);

			return i;
		}
		#endregion
		
		#region 座標情報のY座標の処理
		/// <summary>
		/// Maps a vertical pixel offset within Height onto the rows of a normal or a wide image.
		/// The number of rows is StdResYWide when the resolution is 16:9 and StdResYNormal
		/// otherwise.
		/// </summary>
		private int opeGetPositoionY(int PointY, int Height)
		{
			// 高さが0の時は、判定処理を行わず、そのままの座標値を渡す。
			lOutLog.OutputLog("[CALL][UserView]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + " opeGetPositoionY PointY[" + PointY.ToString(CultureInfo.InvariantCulture) + "] Height[" + Height.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.Debug);

			if (Height == 0)
			{
				return PointY;
			}

			int i = StdResYNormal;
			// h is taken from the picture's X span and w from its Y span, with ImageWidth and
			// ImageHeight as fallbacks when a span is zero. Both are used only when the reported
			// resolution is missing.
			int h = PicturePosBottomX - PicturePosTopX;
			if( h == 0 )
			{
				h = (int)ImageWidth;
			}
			int w = PicturePosBottomY - PicturePosTopY;
			if( w == 0 )
			{
				w = (int)ImageHeight;
			}

			
			//--------------------
			// 画像解像度Format情報の取得
			//--------------------
			int strImageResolutionFormat = this.GetImageResolution;
			// Widthにて判定
			int iResolutionWidth = this.ImageResolutionWidth;
			int iResolutionHeight = this.ImageResolutionHeight;
			
			// A resolution of zero or below counts as unknown and is replaced by the
			// picture-derived values.
			if( iResolutionWidth <= 0 )
			{
				iResolutionWidth = h;
			}
			if( iResolutionHeight <= 0  )
			{
				iResolutionHeight = w;
			}
			
			// それぞれを16:9で割って、一致したらWideカメラ。
			if( iResolutionWidth / 16 == iResolutionHeight / 9 )
			{
				//--------------------------
				// WIDEカメラ
				//--------------------------
				i = StdResYWide;
			}
			
			// The 16:9 test uses integer division. For example, 1920x1080 gives 120 == 120 and
			// counts as wide, while 640x480 gives 40 vs 53 and stays normal. The result is then
			// clamped to 0..i - 1 in the same way as the X axis.
			int iRetY = PointY * i / Height;
			
			if (iRetY < 0)
			{
				iRetY = 0;
			}
			if (iRetY >= i)
			{
				iRetY = i - 1;
			}

			lOutLog.OutputLog("[CALL][UserView]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + " opeGetPositoionY PointY[" + PointY.ToString(CultureInfo.InvariantCulture) + "] Height[" + Height.ToString(CultureInfo.InvariantCulture) + "] AfterPointY[" + iRetY.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.Debug);

			return iRetY;
		}
		#endregion
		#endregion

		#region イベント_MouseMove
		/// <summary>
		/// While the left button is held during an allowed drag, draws a rubber-band box between
		/// MouseDownPoint and the current pointer.
		/// </summary>
		private void UserView_MouseMove(object sender, Lib.ipropsapi.OnMouseArgs e)
		{
			if (e != null)
			{
				// There is nothing to do without the drag-zoom model list and a model name;
				// Contains below would fail on a null list.
				if ( this.IproForDragzoom == null || string.IsNullOrEmpty(this.Model))
				{
					return;
				}
				// Boxes are drawn only in SelectState 1 or 3, and only between a button-down and
				// its release, which blnMouseBottunDown tracks.
				if (this.SelectState != 1 && this.SelectState != 3)  // Added for VisualOSD_R2
				{
					return;
				}

				if (!this.blnMouseBottunDown)
				{
					return;
				}

				// DragZoom/ FecthingCornerCutCamera 判定処理
				bool bDragZoom = false;
				// A drag box is drawn only when every one of these holds. The digital zoom must
				// equal MIN_TIMER_INTERVAL and the error mark must be hidden. In addition, either
				// the model is in IproForDragzoom with play icon state 0, or the view is in
				// fisheye mode with a nonzero crop style.
				if (this.DigitalZoom == MIN_TIMER_INTERVAL && this.ErrorMarkVisible != Visibility.Visible && this.getPlayIconState == 0  && this.IproForDragzoom.Contains(this.Model))
				{
					bDragZoom = true;
				}
				else if (this.DigitalZoom == MIN_TIMER_INTERVAL && this.ErrorMarkVisible != Visibility.Visible && IsFisheyeMode() && GetFCropStyle() != 0)  // Added for FisheyeSupport
				{
					bDragZoom = true;
				}

				if( bDragZoom )
				{
					// Only button value 1 draws a box; any other button is ignored.
					if (e.button == 1)
					{	// Left Think
						lOutLog.OutputLog("[EVENT][UserView]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + " UserView_MouseMove Button[" + e.button.ToString(CultureInfo.InvariantCulture) + "] Shift[" + e.shift.ToString(CultureInfo.InvariantCulture) + "] x[" + e.x.ToString(CultureInfo.InvariantCulture) + "] y[" + e.y.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.Info);
						// Make current mouse position
						CALRIVEX.Lib.RemoteTransObject.Position rightBottomPoint = this.MouseDownPoint;

						//UPする座標値を作成。
						CALRIVEX.Lib.RemoteTransObject.Position pointMouseDragUp = new CALRIVEX.Lib.RemoteTransObject.Position{	PosX = e.x, 
																	PosY = e.y};
						// Is DragZoom for FisheyeCamera ?
						if (!IsDragZoomForFisheyeCamera())
						{
							// When IsDragZoomForFisheyeCamera returns false, no box is drawn for
							// this move.
							return;
						}
						// These bounds start as the full picture and shrink to the selected
						// quarter in quad mode. Unlike in opeGetPositoion, all four edges then
						// come from the narrowed values.
						int iPicturePosTopX = this.PicturePosTopX;
						int iPicturePosBottomX = this.PicturePosBottomX;
						int iPicturePosTopY = this.PicturePosTopY;
						int iPicturePosBottomY = this.PicturePosBottomY;
						
						// 四分割時のSelectAreaを超えた箇所を指定された時、座標を補正する。
						if( QuadPTZSelectAreaVisible && 0 <= QuadPTZSelectArea)
						{
							// 四分割モード
							int iWidth	= this.PicturePosBottomX - this.PicturePosTopX;
							int iHeight	= this.PicturePosBottomY - this.PicturePosTopY;
							if( QuadPTZSelectArea == 0 )
							{
								//　左上
								iPicturePosBottomX	= iPicturePosTopX + (iWidth / 2);
								iPicturePosBottomY	= iPicturePosTopY + (iHeight / 2);
							}
							else if( QuadPTZSelectArea == 1 )
							{
								// 右上
								iPicturePosTopX		= iPicturePosTopX + (iWidth / 2);
								iPicturePosBottomY	= iPicturePosTopY + (iHeight / 2);
							}
							else if( QuadPTZSelectArea == 2 )
							{
								// 左下
								iPicturePosBottomX	= iPicturePosTopX + (iWidth / 2);
								iPicturePosTopY		= iPicturePosTopY + (iHeight / 2);
							}
							else if( QuadPTZSelectArea == 3 )
							{
								// 右下
								iPicturePosTopX		= iPicturePosTopX + (iWidth / 2);
								iPicturePosTopY		= iPicturePosTopY + (iHeight / 2);
							}
						}

						// Check Left-Top
						if (rightBottomPoint.PosX < iPicturePosTopX)	
						{
							// On each edge, if only one of the two points lies outside, that point
							// is moved onto the edge. If both lie on the same outside side,
							// neither is moved, and the bounds test before BoxOperation rejects
							// the box.
							if (pointMouseDragUp.PosX > iPicturePosTopX)	
							{
								rightBottomPoint.PosX = iPicturePosTopX;	
							}
						}
						else
						{
							if (pointMouseDragUp.PosX < iPicturePosTopX)	{	pointMouseDragUp.PosX = iPicturePosTopX;	}
						}
						
						// Check Right-Bottom
						if (rightBottomPoint.PosX > iPicturePosBottomX)	
						{
							if (pointMouseDragUp.PosX < iPicturePosBottomX)	
							{
								rightBottomPoint.PosX = iPicturePosBottomX;	
							}
						}
						else
						{
							if (pointMouseDragUp.PosX > iPicturePosBottomX)	
							{
								pointMouseDragUp.PosX = iPicturePosBottomX;	
							}
						}
						
						if (rightBottomPoint.PosY < iPicturePosTopY)	
						{
							if (pointMouseDragUp.PosY > iPicturePosTopY)	
							{
								rightBottomPoint.PosY = iPicturePosTopY;	
							}
						}
						else
						{
							if (pointMouseDragUp.PosY < iPicturePosTopY)	
							{	
								pointMouseDragUp.PosY = iPicturePosTopY;	
							}
						}
						
						if (rightBottomPoint.PosY > iPicturePosBottomY)	
						{
							if (pointMouseDragUp.PosY < iPicturePosBottomY)	
							{
								rightBottomPoint.PosY = iPicturePosBottomY;
							}
						}
						else
						{
							if (pointMouseDragUp.PosY > iPicturePosBottomY)	
							{
								pointMouseDragUp.PosY = iPicturePosBottomY;	
							}
						}

						// Corners are normalised so tempX/tempY is the top-left and iUpX/iUpY the
						// bottom-right. For example, a down point at (300,200) and a pointer at
						// (250,260) give width 50, tempX 250, iUpX 300, tempY 200, iUpY 260.
						int pictureWidth = pointMouseDragUp.PosX - rightBottomPoint.PosX;
						int pictureHeight = pointMouseDragUp.PosY - rightBottomPoint.PosY;
						int tempX = rightBottomPoint.PosX;
						int tempY = rightBottomPoint.PosY;
						int iUpX = pointMouseDragUp.PosX;
						int iUpY = pointMouseDragUp.PosY;
						if (pictureWidth < 0)	// Left-Top or Left-Bottom
						{
							pictureWidth *= -1;
							iUpX = tempX;
							tempX = pointMouseDragUp.PosX;
						}
						if (pictureHeight < 0)	// Left-Top or Right-Top
						{
							pictureHeight *= -1;
							iUpY = tempY;
							tempY = pointMouseDragUp.PosY;
						}
						// Boxes smaller than 5 pixels on either side are not drawn, and
						// Box1IsVisible is set only when BoxOperation returns 0.
						int retValue = -1;
						// 5ピクセル以上、かつ表示領域内でOperate
						if (pictureWidth >= 5 && pictureHeight >= 5 && tempX >= iPicturePosTopX && iUpX <= iPicturePosBottomX && tempY >= iPicturePosTopY && iUpY <= iPicturePosBottomY)
						{
							retValue = BoxOperation(1, 1, 0xFFFFFF, 3, tempX, tempY, iUpX, iUpY);
							if( retValue == 0 )
							{
								this.Box1IsVisible = true;
							}
						}
					}
				}
			}
		}
		#endregion

		#region イベント_DoubleClick
		
		#region イベント_DoubleClick_IPRO
		/// <summary>
		/// Sets isDoubleClick only when a MyUserDblClicked subscriber exists; with no subscriber
		/// the double-click is dropped and the flag is left unchanged.
		/// </summary>
		private void UserView_DblClick(object sender, CALRIVEX.Lib.ipropsapi.OnMouseArgs e)
		{
			if( this.MyUserDblClicked != null )
			{
				// The flag lets the deferred single-click handling started in psapi_MouseUp tell
				// that this click became a double-click.
				isDoubleClick = true;                                      //DoubleClickイベントの判定用
				
				//----------
				// この関数を呼び出した側にイベント処理を任せる
				//----------
				this.MyUserDblClicked(this, e);
			}
		}
		#endregion
		
		#region イベント_DoubleClick_ASR
		/// <summary>
		/// Marshals to the UI thread with a synchronous Dispatcher.Invoke, then converts EvApi
		/// arguments for UserView_DblClick.
		/// </summary>
		private void ASR500_DblClick(object sender, Lib.EvApi.MouseArgs e0)
		{
			if(this.Dispatcher.CheckAccess())
			{
				lOutLog.OutputLog("[EVENT}###viewNum:" + viewNum +  ":ASR500_DblClick call UserView_DblClick", LogLevel.Info);
				UserView_DblClick(sender, new Lib.ipropsapi.OnMouseArgs((short)e0.Button, (short)e0.Shift, e0.X, e0.Y));
			}
			else
			{
				//Invoke
				this.Dispatcher.Invoke(new Action<object, CALRIVEX.Lib.EvApi.MouseArgs>(ASR500_DblClick),sender, e0);
			}
		}
		#endregion
		
		#region イベント_DoubleClick_VI
		/// <summary>
		/// VIApi counterpart of ASR500_DblClick.
		/// </summary>
		private void VISVR_DblClick(object sender, Lib.VIApi.MouseArgs e0)
		{
			if(this.Dispatcher.CheckAccess())
			{
				lOutLog.OutputLog("[EVENT}###viewNum:" + viewNum +  ":VISVR_DblClick call UserView_DblClick", LogLevel.Info);
				UserView_DblClick(sender, new Lib.ipropsapi.OnMouseArgs((short)e0.Button, (short)e0.Shift, e0.X, e0.Y));
			}
			else
			{
				//Invoke
				this.Dispatcher.Invoke(new Action<object, CALRIVEX.Lib.VIApi.MouseArgs>(VISVR_DblClick),sender, e0);
			}
		}
		#endregion
		#endregion

		#region イベント_MouseWheel
		/// <summary>
		/// Forwards a wheel event to MyUserViewMouseWheel only when DigitalZoom equals
		/// MIN_TIMER_INTERVAL and the pointer lies strictly inside windowsFormsHost1.
		/// </summary>
		private void UserView_MouseWheel(object sender, Lib.ipropsapi.OnMouseWArgs e)
		{
			lOutLog.OutputLog("[EVENT][UserView]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + " UserView_MouseWheel Button[" + e.button.ToString(CultureInfo.InvariantCulture) + "] Shift[" + e.shift.ToString(CultureInfo.InvariantCulture) + "] wheel[" + e.wheel.ToString(CultureInfo.InvariantCulture) + "] x[" + e.x.ToString(CultureInfo.InvariantCulture) + "] y[" + e.y.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.Info);

			if (this.DigitalZoom == MIN_TIMER_INTERVAL)
			{
				Point mousePointTmp = new Point{	X = e.x, 
												Y = e.y};
				// e.x and e.y are treated as screen coordinates and converted into host-relative
				// coordinates for the bounds test. The unconverted e is what gets forwarded.
				Point mousePoint = this.windowsFormsHost1.PointFromScreen(mousePointTmp);
				// Strict comparisons leave out the host's outer edge, so a pointer exactly at 0 or
				// at ActualWidth/ActualHeight does not count as inside.
				if (0 < mousePoint.X && mousePoint.X < this.windowsFormsHost1.ActualWidth && 0 < mousePoint.Y && mousePoint.Y < this.windowsFormsHost1.ActualHeight)
				{
					// この関数を呼び出した側にイベント処理を任せる
					if (this.MyUserViewMouseWheel != null)
					{
						this.MyUserViewMouseWheel(this, e);
					}
				}
			}

			e = null;
		}
		#endregion
			
		#region イベント_MouseWheel_ASR
		/// <summary>
		/// Marshals to the UI thread, then converts EvApi arguments, including Wheel narrowed to
		/// short, into OnMouseWArgs.
		/// </summary>
		private void ASR500_MouseWheel(object sender, Lib.EvApi.MouseArgs e)
		{
			if(this.Dispatcher.CheckAccess())
			{
				// Invoke時の[MouseEventHandler]を[MouseEventHandler1]へ変換して呼び出す。
				lOutLog.OutputLog("[EVENT]###:ASR500_MouseWheel call UserView_MouseWheel", LogLevel.Info);
				UserView_MouseWheel(sender, new Lib.ipropsapi.OnMouseWArgs((short)e.Button, (short)e.Shift, (short)e.Wheel, e.X, e.Y));
			}
			else
			{
				//Invoke
				this.Dispatcher.Invoke(new Action<object, CALRIVEX.Lib.EvApi.MouseArgs>(ASR500_MouseWheel),sender, e);
			}
		}
		#endregion
		
		#region イベント_MouseWheel_VI
		/// <summary>
		/// VIApi counterpart of ASR500_MouseWheel.
		/// </summary>
		private void VISVR_MouseWheel(object sender, Lib.VIApi.MouseArgs e)
		{
			if(this.Dispatcher.CheckAccess())
			{
				// Invoke時の[MouseEventHandler2]を[MouseEventHandler1]へ変換して呼び出す。
				lOutLog.OutputLog("[EVENT]###:VISVR_MouseWheel call UserView_MouseWheel", LogLevel.Info);
				UserView_MouseWheel(sender, new Lib.ipropsapi.OnMouseWArgs((short)e.Button, (short)e.Shift, (short)e.Wheel, e.X, e.Y));
			}
			else
			{
				//Invoke
				this.Dispatcher.Invoke(new Action<object, CALRIVEX.Lib.VIApi.MouseArgs>(VISVR_MouseWheel),sender, e);
			}
		}
		#endregion

		#region メソッド_BGW
		#region ■ BackgroundWorker 
		/// *********************************************************
		/// * Description:負荷を考えて、BackWorker Threadから、一回スリープを入れて、実行する。
		/// *********************************************************
		public void bgw_start()
		{
			// BackgroundWorker.RunWorkerAsync throws InvalidOperationException if bgw is still
			// busy, so this must not be called again before RunWorkerCompleted.
			lOutLog.OutputLog("[UserView]ViewNum:" + viewNum.ToString ()+ " bgw_start", LogLevel.Debug);
			bgw.RunWorkerAsync();
		}
		
		/// <summary>
		/// Raised after bgw_DoWork returns. It passes the completion arguments on to OnStopLive
		/// subscribers.
		/// </summary>
		private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// 非同期処理終了(bgw_DoWorkの処理が終わったとき)に呼ばれるメソッド
			lOutLog.OutputLog("[EVENT][UserView]ViewNum:" + viewNum.ToString ()+ " bgw_RunWorkerCompleted", LogLevel.Debug);

			// この関数を呼び出した側にイベント処理を任せる
			if (this.OnStopLive != null)
			{
				this.OnStopLive(this, e);
			}
		}
		
		/// <summary>
		/// Sleeps on the worker thread so the delay does not block the UI. The sleep happens only
		/// when the sender is this view's own bgw.
		/// </summary>
		private void bgw_DoWork(object sender, DoWorkEventArgs e)
		{
			// 非同期処理(時間がかかることを行う)中に呼ばれるメソッド        
			// ここで実行に時間がかかることを実行する。
			System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
			if (worker != null)
			{
				// The sleep length in milliseconds is DeviceType_ASR500 cast to int.
				if (worker.Equals(this.bgw))
				{
					// 負荷を考慮して、sleepを入れる。bgwスレッド内のみ。
					// イベントハンドラ内で待つのは、この場合UIに影響出るため上記処理をしている。
					System.Threading.Thread.Sleep((int)DeviceType_ASR500);	
				}
			}

		}
		
		#endregion

		#region Window_SizeChanged
		/// <summary>
		/// Resizes the borders and the three WinForms hosts to the new size. Each host is 8 pixels
		/// narrower and 25 pixels shorter than the view. The OSD title lines are then redrawn at
		/// positions based on the new host height.
		/// </summary>
		private void UsrView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// 下記の処理は、エスケープ操作を行うと画面高、画面幅に０で入ってくる。よって、サイズ変更を行う。
			lOutLog.OutputLog("[EVENT][UserView]viewNum:" + this.viewNum.ToString () + " UsrView_SizeChanged e.NewSize.Width:[" + e.NewSize.Width.ToString () + "] e.NewSize.Height:[" + e.NewSize.Height.ToString() + "]", LogLevel.Debug);

			// サイズチェンジにあわせてエリアを調整する処理
			viewBorder.Height = e.NewSize.Height;
			// The 4-pixel insets leave room for the border lines around AlarmBorder and the hosts.
			viewBorder.Width = e.NewSize.Width;
			AlarmBorder.Height = e.NewSize.Height - 4;
			AlarmBorder.Width = e.NewSize.Width - 4;
			UsrViewTitle.Width = e.NewSize.Width - 4 - 4;	// Lupeの関係で、Dock.Centerをしているので、幅を以下のように設定
			this.windowsFormsHost1.Height = e.NewSize.Height - 21 - 4;      // 最下部のダミーRECT分考慮
			this.windowsFormsHost1.Width = e.NewSize.Width - 4 - 4;
			Dummy_Button.Height = (e.NewSize.Width - 4 - 4);
			Dummy_Button.Width = e.NewSize.Width - 4 - 4;
			
			this.windowsFormsHost2.Height =  e.NewSize.Height - 21 - 4; // 最下部のダミーRECT分考慮
			this.windowsFormsHost2.Width = e.NewSize.Width - 4 - 4;
			windowsFormsHost3.Height = e.NewSize.Height - 21 - 4;       // 最下部のダミーRECT分考慮
			windowsFormsHost3.Width = e.NewSize.Width - 4 - 4;

			//-----------------------------------
			// [VisualOSD] Added for VisualOSD_R1
			//-----------------------------------
			if( this.DeviceType != DeviceType_ASR500 && this.windowsFormsHost1.Child != null )
			{
				// Indices 1 to 3 are TextInfo, ScreenID and CameraTitle, in the same order the
				// switch below and the three retry timers use. Titles that are null or empty are
				// skipped.
				for( int iIndex = 1; iIndex < 4; iIndex ++ )
				{
					string strTitle = this.GetTitle(iIndex);
				
					if (!string.IsNullOrEmpty(strTitle))
					{
						lOutLog.OutputLog("[Call][UserView]viewNum:" + viewNum.ToString () + " UsrView_SizeChanged this.windowsFormsHost1.Height:[" + this.windowsFormsHost1.Height.ToString () + "]", LogLevel.Debug);
		                // Lines are stacked upward from the host's bottom edge, 5 + osdFontSize
		                // pixels apart. With a host height of 400 and a font size of 12, indices
		                // 1, 2 and 3 go to y 349, 366 and 383.
		                int iDuringCell = (int)(this.windowsFormsHost1.Height) - ((5 + osdFontSize) * (4 - iIndex));
		            	int ret = TitleOperation(iIndex, 1, strTitle, 0, iDuringCell, 0, "Arial", osdFontSize, 0xFFFFFF, 0, 0);
		            	if( ret != 0 )
		            	{
			            	// エラー処理？
			            	int retTmp = ret / 10000000 * 1000 + ret % 1000;
			            	// The code keeps the top digits times 1000 plus the last three digits.
			            	// For example, -10001003 gives -1 * 1000 + -3 = -1003, since C#
			            	// division truncates and the remainder keeps the sign. Only that
			            	// result starts a retry; other failures are not retried.
			            	if(retTmp == -1003 )
			            	{
			            		// The timer's Tag carries the text and Y position, so the tick
			            		// handler can redraw the same line without the size event.
			            		OSDInfo oInfo = new OSDInfo();
			            		oInfo.yPos = iDuringCell;
			            		oInfo.text = strTitle;
			            		switch( iIndex )
			            		{
			            			case 1:	// TextInfo
					            		// The counter starts at 1, so each timer gets at most
					            		// MIN_TIMER_INTERVAL ticks before it gives up.
					            		nTextInfoRetryCount = 1;	// 初回時のみ１
						            	TextInfoOSDTimer.Tag = oInfo;
						            	TextInfoOSDTimer.Start();
					            		break;
					            		
					            	case 2:	// ScreenID
					            		nScreenIDRetryCount = 1;	// 初回時のみ１
						            	ScreenIDOSDTimer.Tag = oInfo;
						            	ScreenIDOSDTimer.Start();
					            		break;
					            		
					            	default:// CameraTitle
					            		nCameraTitleRetryCount = 1;	// 初回時のみ１
						            	CameraTitleOSDTimer.Tag = oInfo;
						            	CameraTitleOSDTimer.Start();
			            				break;
			            		}
			            		oInfo = null;
			            	}
		            	}
		            	else
		            	{
	            			// A successful draw clears that line's retry counter.
	            			switch( iIndex )
		            		{
	        					case 1:	// TextInfo
				            		nTextInfoRetryCount = 0;
				            		break;
				            		
				            	case 2:	// ScreenID
				            		nScreenIDRetryCount = 0;
				            		break;
				            		
				            	default:// CameraTitle
				            		nCameraTitleRetryCount = 0;
		            				break;
		            		}
		            	}
	                }
	            }
	        }
		}
		#endregion
		#region TextInfo描画 OSDリトライ機能
		/// <summary>
		/// Retries drawing the TextInfo line (index 1) from the OSDInfo saved in the timer's Tag.
		/// </summary>
		private void TextInfoOSDTimer_Tick(object sender, System.EventArgs e)
		{
			DispatcherTimer dt = sender as DispatcherTimer;
			if( dt != null )
			{
				// Stopping first makes each Start produce a single tick; the timer runs again only
				// if this attempt fails with the retryable code.
				dt.Stop();
				
		        if( dt.Tag is OSDInfo )
		        {
		        	OSDInfo oInfo = (dt.Tag as OSDInfo);
					int ret = TitleOperation(1, 1, oInfo.text, 0, oInfo.yPos, 0, "Arial", osdFontSize, 0xFFFFFF, 0, 0);

	            	// エラー処理
			        if( ret != 0 )
			        {
						// This is the same failure-code reduction as in UsrView_SizeChanged.
						int retTmp = ret / 10000000 * 1000 + ret % 1000;
						if(retTmp == -1003 )
						{
							// FATALエラーをリトライする
							nTextInfoRetryCount++;
							// The counter is incremented before the check, so after
							// MIN_TIMER_INTERVAL ticks the retries stop and the counter is reset
							// to 0. A successful tick leaves the counter as it was.
							if( nTextInfoRetryCount <= MIN_TIMER_INTERVAL )
							{
								dt.Start();
								return;
							}
							nTextInfoRetryCount = 0;
						}
	            	}
		        }
			}
		}
		#endregion
		
		#region ScreenID描画 OSDリトライ機能
		/// <summary>
		/// Retries drawing the ScreenID line (index 2) with its own counter, using the same stop,
		/// check and restart logic as TextInfoOSDTimer_Tick.
		/// </summary>
		private void ScreenIDOSDTimer_Tick(object sender, System.EventArgs e)
		{
			DispatcherTimer dt = sender as DispatcherTimer;
			if( dt != null )
			{
				dt.Stop();
				
		        if( dt.Tag is OSDInfo )
		        {
		        	OSDInfo oInfo = (dt.Tag as OSDInfo);
					int ret = TitleOperation(2, 1, oInfo.text, 0, oInfo.yPos, 0, "Arial", osdFontSize, 0xFFFFFF, 0, 0);
			        if( ret != 0 )
			        {
						int retTmp = ret / 10000000 * 1000 + ret % 1000;
						if(retTmp == -1003 )
						{
							// FATALエラーをリトライする
							nScreenIDRetryCount++;
							if( nScreenIDRetryCount <= MIN_TIMER_INTERVAL )
							{
								dt.Start();
								return;
							}
							nScreenIDRetryCount = 0;
						}
	            	}
		        }
			}
		}
		#endregion
		#region CameraTitle描画 OSDリトライ機能
		/// <summary>
		/// Retries drawing the CameraTitle line (index 3) with nCameraTitleRetryCount, using the
		/// same logic as the other two tick handlers.
		/// </summary>
		private void CameraTitleOSDTimer_Tick(object sender, System.EventArgs e)
		{
			DispatcherTimer dt = sender as DispatcherTimer;
			if( dt != null )
			{
				dt.Stop();
				
		        if( dt.Tag is OSDInfo )
		        {
		        	OSDInfo oInfo = (dt.Tag as OSDInfo);
					int ret = TitleOperation(3, 1, oInfo.text, 0, oInfo.yPos, 0, "Arial", osdFontSize, 0xFFFFFF, 0, 0);

			        if( ret != 0 )
			        {
						int retTmp = ret / 10000000 * 1000 + ret % 1000;
						if(retTmp == -1003 )
						{
							// FATALエラーをリトライする
							nCameraTitleRetryCount++;
							if( nCameraTitleRetryCount <= MIN_TIMER_INTERVAL )
							{
								dt.Start();
								return;
							}
							nCameraTitleRetryCount = 0;
						}
	            	}
		        }
			}
		}
		#endregion
		
		#endregion
	}
}
