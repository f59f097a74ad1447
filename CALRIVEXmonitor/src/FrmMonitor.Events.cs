/*
 * Handles the monitor window's events. Popup menu actions either run a local operation or become
 * an EventObj function number handed to mc.sendmessage, and some actions are then written to the
 * operation log. Playback controller actions are forwarded the same way. Error reports from a
 * UserView are routed by error code to audio marks, VE handling, cropping stop, or a disconnect
 * path that keeps per-IP connection counts in LiveHDRManageIPA and SyncPlayManageIPAddr. A small
 * helper pulls a two-digit method code out of a full error code.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Forms;
using CALRIVEX.monitor.RemoteTransObject;
using CALRIVEX.monitor.ImageWindow;
using CALRIVEX.monitor.WriteLog;
using CALRIVEX.Lib.XML;
using CALRIVEX.Lib.WriteLog;

namespace CALRIVEX.monitor
{
	/// <summary>
	/// FrmMonitor.xaml の相互作用ロジック
	/// </summary>
	public partial class FrmMonitor : System.Windows.Window
	{

		#region イベント処理 ==============================

		#region MyPopupMenuEvent
		/// <summary>
		/// The first switch decides between sending and acting locally: a FunctionNo other than -1
		/// is sent after the switch, and -1 means the case did its work here. Action types with no
		/// case, such as 19 to 27 or 33 to 38, leave FunctionNo at -1, so nothing is sent or
		/// logged.
		/// </summary>
		void View_MyPopupMenuEvent(object sender, int actionType)
		{
			CALRIVEX.Lib.RemoteTransObject.EventObj e = new CALRIVEX.Lib.RemoteTransObject.EventObj();
			e.FunctionNo = -1;		// nothing is sent unless the action sets a function number

			// Actions 5/6, 7/8, 9/10 and 13/14 come in pairs that share one function number and
			// differ only in OnOff. For example, 7 sends function 12 with ON and 8 sends function
			// 12 with OFF.
			switch (actionType)
			{
				case 5:
					e.FunctionNo = 11;		//表示モード
					e.OnOff = true;			//ON=true、OFF=false
					break;
				case 6:
					e.FunctionNo = 11;		//表示モード
					e.OnOff = false;		//ON=true、OFF=false
					break;
				case 7:
					e.FunctionNo = 12;		//解像度
					e.OnOff = true;		//ON=true、OFF=false
					break;
				case 8:
					e.FunctionNo = 12;		//解像度
					e.OnOff = false;		//ON=true、OFF=false
					break;
				case 9:
					e.FunctionNo = 13;		//ストリーム
					e.OnOff = true;		//ON=true、OFF=false
					break;
				case 10:
					e.FunctionNo = 13;		//ストリーム
					e.OnOff = false;		//ON=true、OFF=false
					break;
				case 13:
					e.FunctionNo = 19;		//幾何歪補正
					e.OnOff = true;		//ON=true、OFF=false
					break;
				case 14:
					e.FunctionNo = 19;		//幾何歪補正
					e.OnOff = false;		//ON=true、OFF=false
					break;
				case 15:
					e.FunctionNo = -1;
					// The click handlers are called with null EventArgs, so they must not read
					// their event argument on this path.
					BtnSnapShot_Click(sender, null);
					break;
				case 11:
					e.FunctionNo = -1;
					Btn_AudioSend_On_Click(sender, null);
					break;
				case 12:
					e.FunctionNo = -1;
					Btn_AudioSend_Off_Click(sender, null);
					break;

				// Actions 1 to 4 give zoom factors 1, 2, 4 and 8, that is 2 raised to (action -
				// 1). The log switch below records the same factor as text.
				case 1:
					e.FunctionNo = -1;
					zoom(1);
					break;
				case 2:
					e.FunctionNo = -1;
					zoom(2);
					break;
				case 3:
					e.FunctionNo = -1;
					zoom(4);
					break;
				case 4:
					e.FunctionNo = -1;
					zoom(8);
					break;
				case 16:
					e.FunctionNo = -1;
					SplitScreen_Click(sender, null);
					break;
				case 17:
					e.FunctionNo = -1;
					MaxScreen_Click_Pre(sender, null, 0);
					break;
				case 18:
					e.FunctionNo = -1;
					MaxScreen_Click_Pre(sender, null, 1);
					break;
				// Cases 29 and 28 cast sender directly to UserView, so here sender must be a
				// UserView. Its viewNum goes into MonViewNum.
				case 29: //カメラ操作
					e.FunctionNo = 29;
					UserView uv_ipt = (UserView)sender;
					e.MonViewNum = uv_ipt.viewNum;
					break;
				case 28: //カメラ操作
					e.FunctionNo = 28;
					UserView uv_nav = (UserView)sender;
					e.MonViewNum = uv_nav.viewNum;
					break;
				case 30:
					e.FunctionNo = 30;
					// Case 30 sends function 30 unless a view is selected (NowSelectViewNum is 0
					// or more) and that view shows a fisheye crop image. In that case the view is
					// zoomed locally with FCropZoom(10) and FunctionNo is reset to -1, so nothing
					// is sent.
					if (0 <= NowSelectViewNum)
					{
						UserView uv = UserViewCtrls[NowSelectViewNum];
						if (IsFisheyeCropImageDisplay(uv)) //Fisheye画像
						{
							uv.FCropZoom(10); //全体表示
							e.FunctionNo = -1;
						}
					}
					break;
				case 31:
					e.FunctionNo = -1;
					BtnLogout_Click(sender, null);
					break;
				case 32: //Playback Controller
					e.FunctionNo = -1;
					// playbackControllerStart lets only one controller be opened from this menu.
					// It stays true until playback_OnAction receives action 99, so choosing action
					// 32 again before that does nothing.
					if (!playbackControllerStart)
					{
						PlaybackController pc = new PlaybackController();
						if (pc != null)
						{
							try
							{
								// The window is placed at the screen cursor position. If reading
								// or parsing the position throws, the window opens at 0,0.
								String cursorX = System.Windows.Forms.Cursor.Position.X.ToString();
								String cursorY = System.Windows.Forms.Cursor.Position.Y.ToString();
								pc.Left = Int32.Parse(cursorX);
								pc.Top = Int32.Parse(cursorY);
							}
							catch
							{
								pc.Left = 0;
								pc.Top = 0;
							}
							// This subscription is removed again in playback_OnAction when the
							// controller reports action 99.
							pc.playbackActionHandler += new System.EventHandler(this.playback_OnAction);
							pc.Topmost = true;
							pc.Show();
						}
					}
					playbackControllerStart = true;
					break;
				// Face actions run only when _isFace is set. Otherwise FunctionNo becomes -1 and
				// nothing is sent.
				case 39:
					if (_isFace)
					{
						e.FunctionNo = 32;
						StartFaceTrack(1);
					}
					else
						e.FunctionNo = -1;
					break;
				case 40:
					e.FunctionNo = -1;
					ShowFisheyeControl();
					break;
				case 41:
					e.FunctionNo = -1;
					SelectFCropStyle(0);
					break;
				case 42:
					e.FunctionNo = -1;
					SelectFCropStyle(1);
					break;
				case 43:
					e.FunctionNo = -1;
					SelectFCropStyle(2);
					break;
				// Cases 44 to 48 repeat the same steps. They differ only in the mode passed to
				// both StartFaceTrack and View_FaceThumbOperateEventHandler: 2, 3, 5, 6 and 7. The
				// thumbnail and its x, y, w, h come back through the ref arguments.
				case 44: // Left Top
					if (_isFace)
					{
						Byte[] image = null;
						int x = 0;
						int y = 0;
						int w = 0;
						int h = 0;
						// Face-tracking actions always read the thumbnail from view 0. When
						// GetFaceTrack fails, nothing is sent.
						if (UserViewCtrls[0].GetFaceTrack(ref image, ref x, ref y, ref w, ref h))
						{
							StartFaceTrack(2);
							View_FaceThumbOperateEventHandler(image, 2, x, y, w, h);
							e.FunctionNo = 32;                
						}
					}
					else
						e.FunctionNo = -1;
					break;
				case 45: // Left Bottom
					if (_isFace)
					{
						Byte[] image = null;
						int x = 0;
						int y = 0;
						int w = 0;
						int h = 0;
						if (UserViewCtrls[0].GetFaceTrack(ref image, ref x, ref y, ref w, ref h))
						{
							StartFaceTrack(3);
							View_FaceThumbOperateEventHandler(image, 3, x, y, w, h);
							e.FunctionNo = 32;
						}
					}
					else
						e.FunctionNo = -1;
					break;
				case 46: // Right Top
					if (_isFace)
					{
						Byte[] image = null;
						int x = 0;
						int y = 0;
						int w = 0;
						int h = 0;
						if (UserViewCtrls[0].GetFaceTrack(ref image, ref x, ref y, ref w, ref h))
						{
							StartFaceTrack(5);
							View_FaceThumbOperateEventHandler(image, 5, x, y, w, h);
							e.FunctionNo = 32;
						}
					}
					else
						e.FunctionNo = -1;
					break;
				case 47: // Right Bottom
					if (_isFace)
					{
						Byte[] image = null;
						int x = 0;
						int y = 0;
						int w = 0;
						int h = 0;
						if (UserViewCtrls[0].GetFaceTrack(ref image, ref x, ref y, ref w, ref h))
						{
							StartFaceTrack(6);
							View_FaceThumbOperateEventHandler(image, 6, x, y, w, h);
							e.FunctionNo = 32;
						}
					}
					else
						e.FunctionNo = -1;
					break;
				case 48: // Undo
					if (_isFace)
					{
						Byte[] image = null;
						int x = 0;
						int y = 0;
						int w = 0;
						int h = 0;
						if (UserViewCtrls[0].GetFaceTrack(ref image, ref x, ref y, ref w, ref h))
						{
							StartFaceTrack(7);
							View_FaceThumbOperateEventHandler(image, 7, x, y, w, h);
							e.FunctionNo = 32;
						}
					}
					else
						e.FunctionNo = -1;
					break;
				case 49:
					// Cases 49 and 50 only open local windows.
					ShowVESelectWindow();
					e.FunctionNo = -1;
					break;
				case 50:
					ShowPrintWindow();
					e.FunctionNo = -1;
					break;
			}



			//送信処理
			if (e.FunctionNo != -1)
			{
				// MonitorWindowNumber is set only here, at send time, so no case above needs to
				// set it.
				e.MonitorWindowNumber = this.MonitorWindowNumber;		//モニタウィンドウ番号
				mc.sendmessage(e);
				e = null;
			}
			// This clears only the local parameter. The logging switch below does not use sender.
			sender = null;

			// Only the action types listed in this switch are logged. Others, such as 9, 10, 15,
			// 16 and the face actions, write nothing. Any exception from logging is swallowed, so
			// a logging failure cannot undo or interrupt the action already taken.
			try
			{
				switch (actionType)
				{
					case 5:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_type_equalize, false); break;
					case 6:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_type_quad, false); break;
					case 7:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_type_1, false); break;
					case 8:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_type_2, false); break;
					case 13:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_stream_1, false); break;
					case 14:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_stream_2, false); break;
					case 11:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_audio_send_on, false); break;
					case 12:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_audio_send_out, false); break;
					case 1:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_zoom, false, "1"); break;
					case 2:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_zoom, false, "2"); break;
					case 3:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_zoom, false, "4"); break;
					case 4:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_zoom, false, "8"); break;
					case 17:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_display, false); break;
					case 18:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_display_cancel, false); break;
					case 30:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_operation_entire, false); break;
					case 31:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_operation_close, false); break;
					case 32:
						CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write(CALRIVEX.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.fd_operation_playback_controller, false); break;
				}
			}
			catch { }

		}
		#endregion

		#region PlaybackControllerEvent
		/// <summary>
		/// Action type 99 from the controller means it is closing. The flag is cleared and this
		/// handler is detached, so menu action 32 can open a new controller. Removing with a new
		/// delegate works because delegates compare equal by target and method. Any other action
		/// type is sent as a function number with this window's number. All exceptions are
		/// swallowed, including the one a sender of another type would raise at the cast.
		/// </summary>
		void playback_OnAction(object sender, EventArgs e)
		{
			CALRIVEX.Lib.RemoteTransObject.EventObj eo = new CALRIVEX.Lib.RemoteTransObject.EventObj();

			try
			{
				PlaybackController pc = (PlaybackController)sender;

				if (pc != null)
				{
					int functionNo = pc.getActionType();
					if (functionNo == 99)
					{
						playbackControllerStart = false;
						pc.playbackActionHandler -= new System.EventHandler(playback_OnAction);
						pc = null;
					}
					else
					{
						// getActionType is read a second time, and its value is sent as the
						// function number unchanged.
						eo.FunctionNo = pc.getActionType();
						eo.MonitorWindowNumber = this.MonitorWindowNumber;
						mc.sendmessage(eo);
						eo = null;
					}
				}
			}
			catch
			{
			}
		}
		#endregion

		#region MyOnError
		/// <summary>
		/// MyErrorイベントハンドラ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void FrmMonitor_MyOnError(object sender, CALRIVEX.Lib.RemoteTransObject.EventObj e)
		{
			// The handler returns early if sender is not a UserView or if the event carries no
			// ErrorNotice. It stamps the view's number and IP onto the notice, logs it, and routes
			// on ErrorCode. The routes are: audio state codes, VE codes, cropping codes, the -2599
			// to -2500 range, and then a general case. Only the general case forwards the event
			// itself with mc.sendmessage.
			OutputLog.OutputLog("[EVENT]FrmMonitor_MyOnError", LogLevel.Api);
			UserView uv = sender as UserView;
			if(uv == null)
				return;

			if (e.ErrorNotice == null)
				return;
			var uvNum = uv.viewNum;

			// MonitorNo is overwritten with the view number before the log line, so No. and lView
			// in that line show the same value.
			e.ErrorNotice.MonitorNo = uvNum;
			e.ErrorNotice.IPAddress = uv.IPAddr;

			OutputLog.OutputLog("[ERROR]PS-API No." + e.ErrorNotice.MonitorNo.ToString()
				+ ",lView:" + uvNum.ToString()
				+ ",ErrorCode [" + e.ErrorNotice.ErrorCode + "] " + e.ErrorNotice.ErrorMes, LogLevel.Error);

			// When mc is null, the error is only logged. No marks change, no event is sent, and
			// OnErrorEnable is left as it was.
			if (mc != null)
			{
				int i = e.ErrorNotice.ErrorCode;
				// For these two device types, further OnError reports are held off while this
				// handler runs. The flag is set back to 1 after the branches below, and also
				// before the early return for the ignored decode, codec and display errors.
				if (uv.DeviceType == DeviceType_ASR500 || uv.DeviceType == DeviceType_VISVR)
					uv.OnErrorEnable = 0;   //OnErrorを抑止
				// Within AudioStateError, only -2319 (receive mark) and -2320 (send mark) cause an
				// action. Any other member of that set is accepted and ignored.
				if (AudioStateError.Contains(i))
				{
					switch (i)
					{
						case -2319:
							opeAudioRcvError(uv, true);
							break;
						case -2320:
							opeAudioSndErrorMark(uv, true);
							break;
					}
				}
				else if (VEErrorCode.Contains(i))
				{
					// These three codes return here. That skips the forward, the fisheye window
					// check and the OnErrorEnable reset at the end, which is why the flag is
					// re-enabled inside this block.
					if ((i == -2394) // 画像復号エラー
					 || (i == -2395) // コーデック変更エラー
					 || (i == -2396)) // 画面表示エラー
					{
						// VE用エラーは無視する (クライアントに来ても無視する場合はここで落とす)
						if (uv.DeviceType == DeviceType_ASR500 || uv.DeviceType == DeviceType_VISVR)
							uv.OnErrorEnable = 1;    //OnErrorを許可
						return;
					}

					// Any other VE code stops VE on the reporting view and closes the select
					// window before the detail code is read from the message text.
					VEStop(uv.viewNum);
					if (VESelectWindow != null) closeVESelectWindow();

					// 詳細エラーを取り出す
					int VEErrorCodeDetail = GetVEErrorDetailFromErrorDescriptionDialog(e.ErrorNotice.ErrorMes);

					// Only the first fatal error is kept, since VEFatalErrorOccurred must still be
					// 0. Code -2392 counts as fatal only when its detail code is in
					// VEFatalErrorCodeDetail. Any other code in VEFatalErrorCode is recorded
					// whatever its detail. The dialog below is shown for every VE code that
					// reaches this point, fatal or not.
					if (VEFatalErrorOccurred == 0 && VEFatalErrorCode.Contains(i))
					{
						if (i == -2392) // 表示画面拡張エラー詳細エラー1
						{
							if (VEFatalErrorCodeDetail.Contains(VEErrorCodeDetail))
							{
								VEFatalErrorOccurred = i;
								VEFatalErrorOccurredDetail = VEErrorCodeDetail;
							}
						}
						else
						{
							VEFatalErrorOccurred = i;
							VEFatalErrorOccurredDetail = VEErrorCodeDetail;
						}

					}

					ShowVEErrorDialog(i, VEErrorCodeDetail);
				}
				else if (CroppingErrorCode.Contains(i))
				{
					CroppingStopAndNotify(uv.viewNum);
				}
				else if (-2599 <= i && i <= -2500)
				{
					// In this range the error is handled on the audio marks only and is not
					// forwarded. The boolean passed to opeAudioRcvError and opeAudioSndErrorMark
					// differs by code. Where false is passed, the matching Btn_Audio*MarkVisible
					// button flag is also hidden.
					int PSAPIErrorNiumberCode = 0;
					switch (i)
					{
						case -2516://opeAudioRcvError
							opeAudioRcvError(uv, false);
							Btn_AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
							Btn_AudioSndMarkVisible = System.Windows.Visibility.Hidden;
							break;
						case -2518://opeAudioRcvError
							opeAudioRcvError(uv, false);
							Btn_AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
							break;
						case -2519:
						case -2517:
							opeAudioSndErrorMark(uv, false);
							Btn_AudioSndMarkVisible = System.Windows.Visibility.Hidden;
							break;
						case -2512:
						case -2511:
						case -2510:
						case -2501:
							// The full code decides the direction. Method code 43 marks the send
							// side, and any other method code marks the receive side.
							PSAPIErrorNiumberCode = getPSAPIErrorMethodCode(e.ErrorNotice.ErrorCodeFull);
							if (PSAPIErrorNiumberCode == 43)//opeSendAudioStart
							{
								opeAudioSndErrorMark(uv, true);
							}
							else//opeRecvAudioStart
							{
								opeAudioRcvError(uv, true);
							}
							break;
						case -2515:
							opeAudioSndErrorMark(uv, true);
							break;
						case -2514:
						case -2513:
						// -2514, -2513 and every unlisted code in the range land here. -2502
						// clears both sides. -2590 to -2583 clear one side chosen by method code
						// 43 as above. All other codes mark both sides with true.
						default:
							if (i == -2502)//音声通信：自ホスト外からの送信エラー
							{
								opeAudioRcvError(uv, false);
								Btn_AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
								opeAudioSndErrorMark(uv, false);
								Btn_AudioSndMarkVisible = System.Windows.Visibility.Hidden;
							}
							else if (i >= -2590 && i <= -2583)
							{
								PSAPIErrorNiumberCode = getPSAPIErrorMethodCode(e.ErrorNotice.ErrorCodeFull);
								if (PSAPIErrorNiumberCode == 43)//opeSendAudioStart
								{
									opeAudioSndErrorMark(uv, false);
									Btn_AudioSndMarkVisible = System.Windows.Visibility.Hidden;
								}
								else
								{
									opeAudioRcvError(uv, false);
									Btn_AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
								}
							}
							else
							{
								opeAudioRcvError(uv, true);
								opeAudioSndErrorMark(uv, true);
							}
							break;
					}
				}
				else
				{
					// General case: any visible audio mark is swapped for its error mark, with
					// receive also muted. Then the privacy mask and drag zoom are cleared, and the
					// rest depends on whether the view is playing live.
					if (uv.AudioRcvMarkVisible == System.Windows.Visibility.Visible)
					{
						uv.AudioRcvMute = 1;
						uv.AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
						uv.AudioRcvErrorMarkVisible = System.Windows.Visibility.Visible;
					}
					if (uv.AudioSndMarkVisible == System.Windows.Visibility.Visible)
					{
						uv.AudioSndMarkVisible = System.Windows.Visibility.Hidden;
						uv.AudioSndErrorMarkVisible = System.Windows.Visibility.Visible;
					}
					if (uv.MaskShow)
					{
						uv.OpeClearPrivacyMask(false);
					}
					uv.opeClearDragzoom();

					int iPlayState = uv.getPlayIconState;
					// In live mode, the error mark is shown. A connected view is paused and its
					// image cleared, and the snapshot button is disabled if this is the selected
					// view.
					if (iPlayState == (int)(PlayState.Live))
					{
						uv.ErrorMarkVisible = System.Windows.Visibility.Visible;
						//Liveモード
						OutputLog.OutputLog("lView.ConnectFlg["
							+ uv.ConnectFlg.ToString() + "]", LogLevel.Api);
						if (uv.ConnectFlg == true)
						{
							uv.PlayControl((int)(PlayCmd.Pause), (int)(CmdOption.Api), (int)(PlayCmdTarget.NONE));
							uv.ConnectFlg = false;
							uv.ClearImage();
                            if (uv.viewNum == NowSelectViewNum)
                                Btn_SnapshotIsEnable = false;
						}

						// For these device types, LiveHDRManageIPA counts the extra live
						// connections per IP. A count of 0 means this view is the last one, so it
						// is closed and the key removed. A count above 0 disconnects this view and
						// decrements the count. Then other visible live views on the same IP are
						// each disconnected and decremented until the count reaches 0, at which
						// point the next matching view is closed instead.
						if (uv.DeviceType == (int)DeviceType.VBXiR || uv.DeviceType == (int)DeviceType.VBXi || uv.DeviceType == (int)DeviceType.VBVi || uv.DeviceType == DeviceType_ASR500 || uv.DeviceType == DeviceType_VISVR)
						{
							if (LiveHDRManageUID.ContainsKey(uv.IPAddr))
							{
								OutputLog.OutputLog("LiveHDRManageUID key IPA["+ uv.IPAddr + "]", LogLevel.Api);

								// The UID entry is removed before the IPA count is examined,
								// whatever that count turns out to be.
								LiveHDRManageUID.Remove(uv.IPAddr);
								OutputLog.OutputLog("LiveHDRManageUID Remove IPA[" + uv.IPAddr + "]", LogLevel.Api);
								if (LiveHDRManageIPA.ContainsKey(uv.IPAddr))
								{
									//イベント元(IPAddr)の接続数を取得
									int dispCount = LiveHDRManageIPA[uv.IPAddr];
									OutputLog.OutputLog("###MyOnError LiveHDRManageIPA[" + uv.IPAddr + "] nConnect数[" + dispCount.ToString() + "]", LogLevel.Api);
									if (dispCount == 0)
									{
										//接続数0の場合、自ウィンドウの接続表示オブジェクトをクリア
										uv.Close();
										LiveHDRManageIPA.Remove(uv.IPAddr);
										OutputLog.OutputLog("LiveHDRManageIPA.Remove IPA[" + uv.IPAddr + "]", LogLevel.Api);
									}
									else if (dispCount > 0) //接続数1以上の場合
									{
										//自ウィンドウの接続数を-1
										uv.DisConnect();
										LiveHDRManageIPA[uv.IPAddr]--;
										//自ウィンドウ以外で同IPアドレスでライブ接続中のウィンドウのデータを非接続に変更
										foreach (UserView item in UserViewCtrls)
										{
											// Trace with a count of 2: uv disconnects and the
											// count becomes 1; the first other match sees 1 and
											// disconnects, making it 0; the second match sees 0,
											// so it is closed, the key is removed and the loop
											// breaks. The break is needed because the key no
											// longer exists for the next index read.
											if (!uv.Equals(item))
											{
												if (item.IPAddr.Equals(uv.IPAddr) && item.IsVisible == true && item.getPlayIconState == (int)PlayState.Live)
												{
													if (LiveHDRManageIPA[uv.IPAddr] == 0)
													{
														if (item.ConnectFlg == true)
														{
															item.PlayControl((int)(PlayCmd.Pause), (int)(CmdOption.Api), (int)(PlayCmdTarget.NONE));
															item.ConnectFlg = false;
															if (item.MaskShow)
															{
																item.OpeClearPrivacyMask(false);
															}
															item.ClearImage();
														}
														OutputLog.OutputLog("###MyOnError LiveHDRManageIPA[" + uv.IPAddr + "] nConnect数["
															+ LiveHDRManageIPA[uv.IPAddr].ToString() + "]", LogLevel.Api);
														//ライブ表示を止める
														item.Close();
														LiveHDRManageIPA.Remove(uv.IPAddr);
														OutputLog.OutputLog("LiveHDRManageIPA.Remove IPA[" + uv.IPAddr + "]", LogLevel.Api);
														if (item.ErrorMarkVisible != System.Windows.Visibility.Visible)
														{
															item.ErrorMarkVisible = System.Windows.Visibility.Visible;
														}
														break;
													} else {
														if (item.ConnectFlg == true)
														{
															item.PlayControl((int)(PlayCmd.Pause), (int)(CmdOption.Api), (int)(PlayCmdTarget.NONE));
															item.ConnectFlg = false;
															if (item.MaskShow)
															{
																item.OpeClearPrivacyMask(false);
															}
															item.ClearImage();
														}
														OutputLog.OutputLog("###MyOnError LiveHDRManageIPA[" + uv.IPAddr + "] nConnect数["
															+ LiveHDRManageIPA[uv.IPAddr].ToString() + "]", LogLevel.Api);
														item.DisConnect();
														LiveHDRManageIPA[uv.IPAddr]--;
														OutputLog.OutputLog("###LiveHDRManage Delete IPA[" + uv.IPAddr + "] Count["
															+ LiveHDRManageIPA[uv.IPAddr].ToString() + "]", LogLevel.Api);
														if (item.ErrorMarkVisible != System.Windows.Visibility.Visible)
														{
															item.ErrorMarkVisible = System.Windows.Visibility.Visible;
														}
													}
												}
											}
										}
									}
									else
									{
										// A negative count is treated like the last connection:
										// the view is closed and the key dropped.
										uv.Close();
										LiveHDRManageIPA.Remove(uv.IPAddr);
										OutputLog.OutputLog("###[Error]LiveHDRManageIPA.Remove IPA[" + uv.IPAddr + "]", LogLevel.Api);
									}
								} else {
									// There is a UID entry but no count entry for this IP, so the
									// view is just closed.
									uv.Close();
								}
							} else {
								OutputLog.OutputLog("LiveHDRManageUID no key IPA[" + uv.IPAddr + "]", LogLevel.Api);
							}
						}
					}
					else
					{
						//Liveモードでない
						OutputLog.OutputLog("###FrmMonitor_MyOnError: PlayState.Liveでない", LogLevel.Api);
						// Outside live mode, the sync mark separates single-view playback from
						// synchronised playback. Without sync, the view is stopped, closed and set
						// offline. If it has stored PSAPI settings, they are applied again in this
						// order before opeLiveLocal is called; if not, only the image is cleared.
						if (uv.getSyncMarkVisible != System.Windows.Visibility.Visible)
						{
                            //Sync停止時もクロップフレームを表示しないようにする
                            uv.playTimerEnabled(false);
							uv.PlayControl((int)(PlayCmd.Stop), (int)(CmdOption.Api), (int)(PlayCmdTarget.NONE));
							uv.Close();
							uv.ConnectFlg = false;

							if (uv.AudioRcvMarkVisible == System.Windows.Visibility.Visible)
							{
								uv.AudioRcvMute = 1;
								uv.AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
								uv.AudioRcvErrorMarkVisible = System.Windows.Visibility.Visible;
							}
							uv.setPlayIconState(0, (int)ConnState.Offline);

							this.CgiDecoeder.setPlayState(uv.viewNum, this.CgiDecoeder.CGIPLAYStatus[0]);

                            if (uv.ViewPSAPISet.IPAddress != null)
                            {
								// 解像度モードをResHで設定
								setResolutionALL(uv.viewNum);

								setStreamNum(Now_Div_Id, uv.viewNum, uv.ViewPSAPISet.StreamFormat, 
									uv.ViewPSAPISet.IPAddress, uv.ViewPSAPISet.CHNo);

								setDispMode(uv.viewNum);
                                setH264ColorRangeMode(uv.viewNum);

                                uv.setPSAPI(uv.ViewPSAPISet);

								setDecResolutionMode(uv.viewNum);
								setLiveRate(uv.viewNum);
								setMpeg4H264Port(uv.viewNum);
								// 音声初期化処理
								if (uv.viewNum == 0)
									opeAudioCheck(uv.viewNum);
								// プライバシーマスク
								usrViewWrap_opeSetPrivacyMask(uv, uv.IPAddr, uv.DispCH);
								
								opeLiveLocal(uv.viewNum);

							}
							else
                            {
                                uv.ClearImage();
                                
                            }
						}
						else
						{
							// Sync playback follows the same counting scheme as the live path,
							// using SyncPlayManageIPAddr. Matching views are those with a visible
							// sync mark, they are stopped rather than paused, and each view
							// touched gets HttpTimeout 5 and SkipRecordGap 1.
							if (uv.AudioRcvMarkVisible == System.Windows.Visibility.Visible)
							{
								uv.AudioRcvMute = 1;
								uv.AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
								uv.AudioRcvErrorMarkVisible = System.Windows.Visibility.Visible;
							}

							uv.setSyncMarkVisible(System.Windows.Visibility.Hidden);
							uv.playTimerEnabled(false);
							uv.PlayControl((int)(PlayCmd.Stop), (int)(CmdOption.Api), (int)(PlayCmdTarget.NONE));
							uv.ClearImage();
							uv.ConnectFlg = false;
							uv.setPlayIconState(0, (int)ConnState.Offline);
							CgiDecoeder.setPlayState(uv.viewNum, CgiDecoeder.CGIPLAYStatus[0]);
							string currentIPA = uv.IPAddr;
							if (SyncPlayManageIPAddr.ContainsKey(currentIPA))
							{
								// A count of 0 or less means no other sync view shares this IP, so
								// the view is closed and the key removed. An IP with no entry is
								// simply closed.
								if (SyncPlayManageIPAddr[currentIPA] > 0)
								{
									uv.DisConnect();
									SyncPlayManageIPAddr[currentIPA]--;
									foreach (UserView item in UserViewCtrls)
									{
										if (!item.Equals(uv))
										{
											if (item.IPAddr.Equals(currentIPA) && item.IsVisible == true && item.getSyncMarkVisible == System.Windows.Visibility.Visible)
											{
												if (SyncPlayManageIPAddr[currentIPA] == 0)
												{
													if (item.ConnectFlg == true)
													{
														item.PlayControl((int)(PlayCmd.Stop), (int)(CmdOption.Api), (int)(PlayCmdTarget.NONE));
														item.ConnectFlg = false;
														if (item.MaskShow)
														{
															item.OpeClearPrivacyMask(false);
														}
														item.ClearImage();
													}
													OutputLog.OutputLog("MyOnError SyncPlayManageIPAddr[" + currentIPA + "] nConnect数["
														+ SyncPlayManageIPAddr[uv.IPAddr].ToString() + "]", LogLevel.Api);
													item.Close();
													SyncPlayManageIPAddr.Remove(currentIPA);
													item.HttpTimeout = 5;
													item.SkipRecordGap = 1;
													OutputLog.OutputLog("SyncPlayManageIPAddr.Remove IPA[" + currentIPA + "]", LogLevel.Api);
													if (item.ErrorMarkVisible != System.Windows.Visibility.Visible)
													{
														item.ErrorMarkVisible = System.Windows.Visibility.Visible;
													}
													break;
												}
												else
												{
													if (item.ConnectFlg == true)
													{
														item.PlayControl((int)(PlayCmd.Stop), (int)(CmdOption.Api), (int)(PlayCmdTarget.NONE));
														item.ConnectFlg = false;
														if (item.MaskShow)
														{
															item.OpeClearPrivacyMask(false);
														}
														item.ClearImage();
													}
													OutputLog.OutputLog("MyOnError SyncPlayManageIPAddr[" + currentIPA + "] nConnect数["
														+ SyncPlayManageIPAddr[currentIPA].ToString() + "]", LogLevel.Api);
													item.DisConnect();
													item.HttpTimeout = 5;
													item.SkipRecordGap = 1;
													SyncPlayManageIPAddr[currentIPA]--;
													OutputLog.OutputLog("SyncPlayManageIPAddr Delete IPA[" + currentIPA + "] Count["
														+ SyncPlayManageIPAddr[currentIPA].ToString() + "]", LogLevel.Api);
													if (item.ErrorMarkVisible != System.Windows.Visibility.Visible)
													{
														item.ErrorMarkVisible = System.Windows.Visibility.Visible;
													}
												}
											}
										}
									}
								}
								else
								{
									uv.Close();
									SyncPlayManageIPAddr.Remove(currentIPA);
								}
							}
							else
							{
								uv.Close();
							}

							uv.HttpTimeout = 5;
							uv.SkipRecordGap = 1;

							//PlaybackController OFF
							CALRIVEX.Lib.RemoteTransObject.EventObj eoPC = new CALRIVEX.Lib.RemoteTransObject.EventObj();
							// After a sync error, a close message for the playback controller is
							// sent for this window.
							eoPC.FunctionNo = (int)PlaybackControllerButtonticular.PlayBackController_Close;
							eoPC.OnOff = false;
							eoPC.MonitorWindowNumber = this.MonitorWindowNumber;
							mc.sendmessage(eoPC);
							eoPC = null;
						}
					}

					// Only the general case forwards the original error event, with this window's
					// number added.
					e.MonitorWindowNumber = this.MonitorWindowNumber;			//モニタウィンドウ番号
					mc.sendmessage(e);
				}

				// OnErrorEnable is set back to 1 on every path that reached this point. The early
				// return for ignored VE codes sets it back on its own.
				if (uv.DeviceType == DeviceType_ASR500 || uv.DeviceType == DeviceType_VISVR)
					uv.OnErrorEnable = 1;    //OnErrorを許可

				// If the failing view is the selected one, an open fisheye control window is
				// closed.
				if (NowSelectViewNum == uv.viewNum && fisheyeControl != null)
				{
					if (fisheyeControl.Visible == true)//電子ズームウィンドウ表示中はウィンドウ閉じる
					{
						fisheyeControl.Close();
					}
				}
			}
			e = null;
		}
		#endregion

		#region getPSAPIErrorMethodCode
		/// <summary>
		/// Returns the ten-thousands and thousands digits of errorCode as a value from 0 to 99.
		/// Example: -1243567 gives -43567 for % 100000 and -567 for % 1000. Then (-43567 + 567) /
		/// 1000 = -43, which the sign flip turns into 43. C# % keeps the dividend's sign, which is
		/// why the sign is flipped when negative.
		/// </summary>
		private int getPSAPIErrorMethodCode(int errorCode)
		{
			int ret = errorCode % 100000;
			int ret2 = errorCode % 1000;
			int ret3 = (ret - ret2) / 1000;
			if (ret3 < 0) ret3 = ret3 * -1;
			return ret3;
		}
		#endregion

		#endregion
	}
}
