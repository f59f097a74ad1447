/*
 * Exposes the live-view, multi-monitor and recorded-playback operations of a WinForms control that
 * pulls camera images through viServer and draws them. `#define TRACE` must come before every
 * other token in the file, and it keeps the `Trace.WriteLine` calls compiled in. Each public
 * method first re-enters itself on the UI thread through `Invoke`, so the shared fields run one
 * call at a time. Live start does these steps in order: stop the current streams, restart two
 * long-running display tasks, empty the frame buffers under a lock, then request the stream. The
 * monitor methods keep `MonitorInfoList`, which holds hooked window procedures, in step with the
 * set of camera IDs requested while live. `Play` picks a search window and hands the start to
 * `PlaySub`. `PlayControl` turns commands into pause, resume, speed and frame-step calls, driven
 * by `MyState`, `Speed`, `Direction` and `PlaybackFrameControled`.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;

using System.Threading;
using System.Threading.Tasks;

namespace CALRIVEX.Lib.VIApi
{
	public partial class UserVIAPI : UserControl
	{
		#region 画像保持/描画制御メソッド群
		//ライブ開始
		public int StartLive(uint CameraId)
		{
			// On a worker thread the call is replayed synchronously on the UI thread and its boxed
			// int is unboxed. Every public method below starts with the same pattern, so the body
			// itself always runs on the UI thread.
			if (InvokeRequired)
			{
				return (int)Invoke(new Func<uint, int>(StartLive), new object[] { CameraId });
			}
			Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.StartLive(" + CameraId.ToString() + ")");

			//サーバ未接続
			if (null == viServer)
			{
				// Nothing has been changed yet when this returns, and the error code from
				// `setEventError` becomes StartLive's result.
				return setEventError(ErrorType.NotOpenedYet, "[StartLive]", null);
			}

			// Narrows the camera IDs that events are raised for to just this one camera.
			EventTargetCameraID.Clear();
			EventTargetCameraID.Add(CameraId);

			// Both stream kinds are stopped before the state becomes LIVE. Pause-skip is cleared
			// so the first live frames are not dropped.
			StopLiveStream();
			StopPlaybackStream();
			SkipNewFrameForPause = false;
			PlaybackNeedSleep = true;
			myStateChange(MyStateType.LIVE);

			//ライブスレッドのタスクを生成
			//画像表示管理スレッド起動
			StopShowImage();
			// The lambda reads the field `ctsShowImageManageTask` when the task body runs, not a
			// captured copy. If the field were replaced before the task started, the task would
			// see the newer token.
			ctsShowImageManageTask = new CancellationTokenSource();
			// `LongRunning` gives the manager loop its own thread instead of a pool thread.
			// Exceptions are traced inside the body. The continuation uses
			// `CancellationToken.None`, so the "finished" line is written even when the task is
			// cancelled.
			Task.Factory.StartNew(() =>
			{
				try
				{
					ShowImageManageTask(ctsShowImageManageTask.Token, MyHWND);
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.ToString());
				}
			}, ctsShowImageManageTask.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default)
				.ContinueWith((t) => { Trace.WriteLine("UserVIAPI.ShowImageManageTask finished."); }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

			//画像表示スレッド起動
			ctsShowImageTask = new CancellationTokenSource();
			// The drawing task follows the same pattern as the manager task, with its own token
			// source that can be cancelled separately.
			Task.Factory.StartNew(() =>
			{
				try
				{
					ShowImageTask(ctsShowImageTask.Token, MyHWND);
				}
				catch (Exception ex)
				{
					// This uses the `Trace.WriteLine(object, string)` overload, with the control's
					// `ToString()` as the category.
					Trace.WriteLine(ex, this.ToString());
				}
			}, ctsShowImageTask.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default)
				.ContinueWith((t) => { Trace.WriteLine("UserVIAPI.ShowImageTask finished."); }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

			// The drawing task started just above may already be reading `FrameBuffers`, so the
			// texture release and clear must hold the same lock it uses.
			lock (lockObjFrameBuffersSwitch) //画像描画スレッドがFrameBufferを使っているかもしれないので排他する。
			{
				foreach (var lstFrames in FrameBuffers)
				{
					foreach (var frame in lstFrames) //Directxのテクスチャを削除（破棄）する。
					{
						// Each buffered frame's object is released before the list is emptied.
						// Clearing without this would drop the handles and leave them unreleased.
						UA.DeleteObject(frame.frame);
					}
					lstFrames.Clear();
				}
			}

			//ライブ画像受信
			int[] camids = new int[] { (int)CameraId };
			// Only a negative result counts as failure. It is reported as `LiveStartError`
			// together with the requested camera ID.
			if (viServer.StartLiveStream(camids) < 0)
			{
				return setEventError(ErrorType.LiveStartError, "[VIScr.StartLiveStream]", new uint[] { CameraId });
			}

			// Zero means the stream request was accepted.
			return 0;
		}

		//ライブ停止
		public int StopLive()
		{
			if (InvokeRequired)
			{
				return (int)Invoke(new Func<int>(StopLive));
			}
			Trace.WriteLine("Lib_VIAPI.UserVIAPI.StopLive()");
			// The speed argument of 1 is not read by the `LiveStop` branch. That branch only stops
			// the live stream and moves to `NO_OPERATION`.
			return PlayControl((int)CommandType.LiveStop, 1);   //ライブ停止
		}

		//マルチライブ開始（一覧に登録された表示領域に開始する）
		public int StartMultiLive()
		{
			if (InvokeRequired)
			{
				return (int)Invoke(new Func<int>(StartMultiLive));
			}
			Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.StartMultiLive()");

			//戻り値初期化
			int ret = 0;

			//サーバ未接続
			if (null == viServer)
			{
				return setEventError(ErrorType.NotOpenedYet, "[StartMultiLive]", null);
			}

			// Any running stream is stopped even if no monitors are registered. In that case the
			// method returns 0 and `MyState` is left as it was.
			StopLiveStream();
			StopPlaybackStream();

			//モニタ毎に格納されているカメラIDで、重複を覗いた状態の配列を作成
			if (MonitorInfoList.Count > 0)
			{
				// Collects the distinct camera IDs in first-seen order. For example, monitors
				// showing cameras 3, 5, 3 produce the request `[3, 5]`.
				List<int> camids = new List<int>();
				for (int i = 0; i < MonitorInfoList.Count; i++)
				{
					int camid = (int)MonitorInfoList[i].BaseInfo.CameraID;
					if (!camids.Contains(camid))
					{
						camids.Add(camid);
					}
				}

				// The state moves to LIVE only when there is at least one camera to request.
				if (camids.Count > 0) //並んだカメラIDで画像要求
				{
					myStateChange(MyStateType.LIVE);
					int[] camidsArray = camids.ToArray();
					// `ret` stays 0 whatever `StartLiveStream` returns.
					viServer.StartLiveStream(camidsArray);
				}
			}

			return ret;
		}

		//指定ウィンドウの取り込み開始
		public int AddMonitorInfo(IntPtr WindowHandle, uint CameraID)
		{
			if (InvokeRequired)
			{
				return (int)Invoke(new Func<IntPtr, uint, int>(AddMonitorInfo), new object[] { WindowHandle, CameraID });
			}
			Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.AddMonitorInfo(" + WindowHandle.ToString() + ", " + CameraID.ToString() + ")");

			//同じハンドルが登録済みの場合はCameraIDのみ変更
			for (int i = 0; i < MonitorInfoList.Count; i++)
			{
				// Registering a handle a second time only changes its camera ID and returns the
				// existing index. The window procedure is not hooked again and the live stream
				// request is not touched.
				if (MonitorInfoList[i].BaseInfo.WindowHandle == WindowHandle)
				{
					// The entry is copied, changed and stored back, so the update sticks even if
					// `MonitorInfoInternal` is a value type.
					MonitorInfoInternal temp = MonitorInfoList[i];
					temp.BaseInfo.CameraID = CameraID;
					MonitorInfoList[i] = temp;
					return i;
				}
			}

			//ライブ中に未受信CameraIDが追加されたら、受信開始する
			bool addnewliveimage = true;    //ライブ中の未登録でCameraIDなら、カメラライブ要求する
			// The scan runs before the new entry is added, so it only finds other monitors that
			// already show this camera. Outside LIVE the flag stays true but is not used.
			if (MyState == MyStateType.LIVE)
			{
				for (int i = 0; i < MonitorInfoList.Count; i++)
				{
					if (MonitorInfoList[i].BaseInfo.CameraID == CameraID)
					{
						addnewliveimage = false;    //既に登録済みのCameraIDならライブ要求しない
					}
				}
			}

			//外部描画用コールバック関数登録
			MonitorInfoInternal mii = new MonitorInfoInternal();

			mii.BaseInfo.WindowHandle = WindowHandle;
			mii.BaseInfo.CameraID = CameraID;

			// The delegate is kept in the list entry so it stays referenced for as long as native
			// code may call the function pointer made from it.
			mii.NewWndPorc = new UA.WndProcDelegate(RegisteredMonitorWndProc);
			// `SetWindowLong` with `GWL_WNDPROC` subclasses the external window and returns the
			// previous procedure. That procedure is saved so `DelMonitorInfo` and
			// `DelAllMonitorInfo` can put it back.
			mii.OriginalWndPorc = UA.SetWindowLong(mii.BaseInfo.WindowHandle, UA.GWL_WNDPROC, mii.NewWndPorc);
			mii.TitleOperationInfoTable = new Dictionary<int, TitleOperaionInfo>();


			MonitorInfoList.Add(mii);
			// The returned index is the new entry's position. For example, the third registration
			// returns 2. Indexes shift down when an earlier entry is deleted.
			int ret = (MonitorInfoList.Count) - 1;

			if (MyState == MyStateType.LIVE)
			{
				if (addnewliveimage)
				{
					/*
					 * ！注意！
					 * マルチライブ中だったらここで StartLiveStreamNonStopが呼ばれると、画像配列のサイズが１に変更されて２つ目以降は
					 * 受信しない。
					 */
					Trace.WriteLine("Add Live stream : " + CameraID.ToString());
					// The extra camera is requested only while LIVE and only when no other monitor
					// already shows it.
					LiveStreamAddCamera();
				}
				else
				{
					Trace.WriteLine("Specified CameraID is already existed.");
				}
			}

			//カレントモニタチェック
			CurrentMonitorCheck();

			return ret;
		}

		//指定ウィンドウの取り込み停止
		public int DelMonitorInfo(IntPtr WindowHandle)
		{
			if (InvokeRequired)
			{
				return (int)Invoke(new Func<IntPtr, int>(DelMonitorInfo), new object[] { WindowHandle });
			}
			Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.DelMonitorInfo(" + WindowHandle.ToString() + ")");

			int ret = 0;
			int del_index = -1;
			for (int i = 0; i < MonitorInfoList.Count; i++)
			{
				if (WindowHandle == MonitorInfoList[i].BaseInfo.WindowHandle)
				{
					del_index = i;
					break;
				}
			}

			//指定されたハンドルが登録されていない場合はエラー
			if (del_index < 0)
			{
				// An unknown handle is reported as `ParameterError`, and its error code is
				// returned without touching any state.
				return setEventError(ErrorType.ParameterError, "Specified WindowHandle is not registered.", null);
			}

			//消すモニタを確認
			uint CameraID = MonitorInfoList[del_index].BaseInfo.CameraID;

			//外部様描画ウィンドウプロシージャを開放
			UA.SetWindowLong(MonitorInfoList[del_index].BaseInfo.WindowHandle, UA.GWL_WNDPROC, MonitorInfoList[del_index].OriginalWndPorc);

			//モニタ情報を削除
			MonitorInfoList.RemoveAt(del_index);

			// While LIVE, the camera is dropped from the stream only if no remaining monitor still
			// shows it. The original window procedure is restored before `RemoveAt`, because
			// `OriginalWndPorc` lives in the entry being removed.
			if (MyState == MyStateType.LIVE)
			{
				//LIVE設定を解除するモニタが削除されても、対象"も"残っている場合は設定やめない
				bool delliveimage = false;
				// The local flag is set when a remaining monitor still uses the deleted camera ID.
				// `LiveStreamDelCamera` runs only when none does.
				for (int i = 0; i < MonitorInfoList.Count; i++)
				{
					if (MonitorInfoList[i].BaseInfo.CameraID == CameraID)
					{
						delliveimage = true;
						break;
					}
				}
				//残っていない場合はカメラライブ設定削除
				if (!delliveimage)
				{
					LiveStreamDelCamera();
				}

				//マルチライブの時で、モニタが一つも無くなったら「動作なし」にする
				if (MonitorInfoList.Count < 1)
				{
					// Deleting the last monitor while LIVE leaves nothing to show, so the state
					// returns to `NO_OPERATION`.
					myStateChange(MyStateType.NO_OPERATION);
				}
			}

			//カレントモニタチェック
			CurrentMonitorCheck();

			//テクスチャ削除（ここで削除する必要あり。）
			ReleaseDirectXGraphics(WindowHandle);

			// Success is 0. The index of the deleted entry is not returned.
			return ret;
		}

		//マルチライブ画像取り込み停止（登録モニタ情報クリア）
		public int DelAllMonitorInfo()
		{
			if (InvokeRequired)
			{
				return (int)Invoke(new Func<int>(DelAllMonitorInfo));
			}
			Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.DelAllMonitorInfo()");

			int ret = 0;

			//マルチライブ取り込みを停止
			if (MyState == MyStateType.LIVE)
			{
				// The stream is stopped before the windows are unhooked. `MyState` is still LIVE
				// here, and it is reset further down.
				StopLiveStream();
			}

			//外部様描画ウィンドウプロシージャを開放
			for (int i = 0; i < MonitorInfoList.Count; i++)
			{
				// Every hooked window gets its original procedure back, and its textures are
				// released.
				UA.SetWindowLong(MonitorInfoList[i].BaseInfo.WindowHandle, UA.GWL_WNDPROC, MonitorInfoList[i].OriginalWndPorc);
				ReleaseDirectXGraphics(MonitorInfoList[i].BaseInfo.WindowHandle);
			}

			//待機へ
			if (MyState == MyStateType.LIVE)
			{
				// Only the LIVE state is reset. Playback states are left as they are even though
				// every monitor is removed.
				myStateChange(MyStateType.NO_OPERATION);
			}

			//モニタ情報を削除
			MonitorInfoList.Clear();

			// Always returns 0, including when the list was already empty.
			return ret;
		}

		//カレントモニタ設定
		public int SetCurrentMonitor(IntPtr WindowHandle)
		{
			if (InvokeRequired)
			{
				return (int)Invoke(new Func<IntPtr, int>(SetCurrentMonitor), new object[] { WindowHandle });
			}
			Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.SetCurrentMonitor(" + WindowHandle.ToString() + ")");

			int ret = 0;
			int isCurrentIndex = -1;
			// The handle is validated before any flag is changed, so a failed call leaves the
			// current monitor as it was.
			for (int i = 0; i < MonitorInfoList.Count; i++)
			{
				if (MonitorInfoList[i].BaseInfo.WindowHandle == WindowHandle)
				{
					isCurrentIndex = i;
					break;
				}
			}
			//設定指定されたモニタが登録されていない場合はエラー
			if (isCurrentIndex < 0)
			{
				return setEventError(ErrorType.ParameterError, "Specified WindowHandle is not registered.", null);
			}

			// Because `AddMonitorInfo` never stores two entries for one handle, exactly one entry
			// ends up with `Current` set.
			for (int i = 0; i < MonitorInfoList.Count; i++)
			{
				MonitorInfoInternal temp = MonitorInfoList[i];
				if (temp.BaseInfo.WindowHandle == WindowHandle)
				{
					temp.BaseInfo.Current = true;
				}
				else
				{
					temp.BaseInfo.Current = false;
				}
				MonitorInfoList[i] = temp;
			}

			//カレントモニタチェック
			CurrentMonitorCheck();

			return ret;
		}

		//モニタ情報取得
		public MonitorInfo GetMonitorInfo(int Index)
		{
			if (InvokeRequired)
			{
				return (MonitorInfo)Invoke(new Func<int, MonitorInfo>(GetMonitorInfo), new object[] { Index });
			}
			Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.GetMonitorInfo(" + Index.ToString() + ")");

			// An out-of-range index returns a default `MonitorInfo` and raises `ParameterError`.
			// The caller can tell the cases apart only through the error event.
			MonitorInfo mi = default(MonitorInfo);
			if (0 <= Index && Index < MonitorInfoList.Count)
			{
				mi = MonitorInfoList[Index].BaseInfo;
			}
			else
			{
				setEventError(ErrorType.ParameterError, "index is out of range. (index:" + Index.ToString() + ")", null);
			}
			return mi;
		}

		//モニタ数取得
		public int GetMonitorInfoNum()
		{
			if (InvokeRequired)
			{
				return (int)Invoke(new Func<int>(GetMonitorInfoNum));
			}
			Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.GetMonitorInfoNum()");

			// Valid indexes for `GetMonitorInfo` run from 0 to this count minus 1.
			return MonitorInfoList.Count;
		}

		//再生開始
		/// <summary>
		/// 再生開始メソッド （カメラＩＤ指定）
		/// </summary>
		/// <param name="CameraID"></param>
		/// <param name="start">プレイ開始時刻文字列。空文字列またはnullの場合は最新画像付近から再生する。</param>
		/// <returns></returns>
		public int Play(uint CameraID, string start)
		{
			if (InvokeRequired)
			{
				return (int)Invoke(new Func<uint, string, int>(Play), new object[] { CameraID, start });
			}
			Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.Play(" + CameraID.ToString() + ", " + start + ")");

			int ret = 0;
			// Without a server connection nothing is stopped or reset.
			if (null == viServer)
			{
				return setEventError(ErrorType.NotOpenedYet, "[Play]", null);
			}

			// Events are narrowed to the camera being played, as `StartLive` does.
			EventTargetCameraID.Clear();
			EventTargetCameraID.Add(CameraID);

			StopLiveStream();
			StopPlaybackStream();

			//再生処理周りのフラグ初期化
			Direction = 0;
			Speed = 1;
			SkipNewFrameForPause = false;
			PlaybackNeedSleep = true;
			PlaybackFrameControled = false;

			//Playパブリックメソッドstart引数が空文字列の場合はGoToLastとする
			bool isGoToLast = false;
			// A null or empty start both mean "play near the newest recording".
			if (string.IsNullOrEmpty(start))
			{
				isGoToLast = true;
			}

			//再生位置 = GoToLastの場合は、現在時刻から指定秒数（GoToLastGoBackInterval）前
			//それ以外の場合は再生開始時刻
			DateTime PlayStartDT;
			DateTime SearchStartDT;
			DateTime SearchEndDT;
			if (isGoToLast)
			{
				// For example, if `GoToLastGoBackInterval` is 10 and the time is 12:00:00 UTC,
				// play starts at 11:59:50 and metadata is searched from 11:55:00 to 12:00:00.
				PlayStartDT = DateTime.UtcNow.AddSeconds(-GoToLastGoBackInterval);
				SearchEndDT = DateTime.UtcNow;
				SearchStartDT = SearchEndDT.AddMinutes(-5);                                //過去５分間
			}
			else
			{
				// The search window starts at the requested time and spans `GetSearchInterval(0,
				// 1, false)` seconds, since `Speed` was just set to 1.
				PlayStartDT = String2DateTimeUTC(start);
				SearchStartDT = PlayStartDT;
				SearchEndDT = SearchStartDT.AddSeconds(GetSearchInterval(0, Speed, false));
			}

			// The state stays `PLAY_SEARCHING` until `PlaySub` or `PlayControl` moves it on.
			myStateChange(MyStateType.PLAY_SEARCHING);

			// `PlayControl` reads `MetaDataSearchInfo.cameraID` later as the camera to restart or
			// step, so it must be set here before any control command arrives.
			MetaDataSearchInfo.cameraID = (int)CameraID;
			MetaDataSearchInfo.startTime = SearchStartDT;
			MetaDataSearchInfo.endTime = SearchEndDT;
			MetaDataSearchInfo.type = 260u;
			MetaDataSearchInfo.syncmode = 0;
			// Clears any pending sync-pause request so the first `PlayControl` call after a new
			// `Play` does not take the sync-resume branch.
			this.CalledMultiSyncPause = false;

			ClearImage();
			// `Play` returns 0 before playback really starts. After a 10 ms sleep on a pool
			// thread, `BeginInvoke` posts `PlaySub` to the UI thread once this call has finished.
			// Failures inside `PlaySub` cannot change this return value.
			Task.Factory.StartNew(() =>
			{
				try
				{
					Thread.Sleep(10);	//これがないと画像ストリームの停止中に
					this.BeginInvoke(new Action<uint, DateTime, DateTime, DateTime, bool>(PlaySub), CameraID, PlayStartDT, SearchStartDT, SearchEndDT, isGoToLast);
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.ToString());
				}

			});
			return 0;
		}

		//再生コントロール
		public int PlayControl(int CommandB, int speed)
		{
			if (InvokeRequired)
			{
				return (int)Invoke(new Func<int, int, int>(PlayControl), new object[] { CommandB, speed });
			}
			Trace.WriteLine("CALRIVEX.Lib.ViApi.UserViAPI.PlayControl(" + CommandB.ToString() + ", " + speed.ToString() + ")");

			int ret = 0;

			try
			{
				// The state, direction and frame-step flag are saved before any branch changes
				// them, because the resume paths choose between `StartPlaybackStream`,
				// `RestartPlaybackStream` and `Continue` based on the previous values.
				MyStateType MyState_backup = MyState;			//ステート覚えておく
				int Direction_backup = Direction;               //方向も覚えておく
				bool isAfterCalledMultiSyncPause = false;		//マルチ再生で再生待機中に同梱再生要求を受けて、受けた時点での映像ストリームを描画した後たったら同梱再生要求の再生に
																//受けた時点の映像ストリームがもうない場合は、待機へ遷移させるかどうかの分岐で使う
				if (this.CalledMultiSyncPause)
				{
					// The sync-pause request is used up by the first `PlayControl` call of any
					// command, even one that does not act on it.
					this.CalledMultiSyncPause = false;          //同梱で一時停止が要求されていれば、判定したときにfalseにする。
					isAfterCalledMultiSyncPause = true;         //判定フラグ
				}

				bool PlaybackFrameControled_backup = PlaybackFrameControled;	//フレーム送り状態を覚えておく


				//サーバ接続が無い場合は処理終了
				if (null == viServer)
				{
					// This return is inside the `try`, and `setEventError` still delivers its own
					// error code.
					return setEventError(ErrorType.NotOpenedYet, "[PlayControl]", null);
				}
				// An unrecognised command matches no case and returns 0 without changing anything.
				switch (CommandB)
				{
					case (int)CommandType.Stop:
						{
							StopPlaybackStream();
							myStateChange(MyStateType.NO_OPERATION);
							break;
						}

					case (int)CommandType.LiveStop:             //ライブ停止
						{
							StopLiveStream();
							myStateChange(MyStateType.NO_OPERATION);
							break;
						}

					case (int)CommandType.Pause:                //再生一時停止
						{
							// `Speed` 0 marks the paused state, so a later `XFowardP` raises it to
							// 1 instead of keeping the speed from before the pause.
							Speed = 0;
							viServer.Pause();
							myStateChange(MyStateType.PLAY_PAUSE);
							break;
						}

					// `Speed` and `Direction` are set in every state. The stream is only touched
					// in the four playback states, so in LIVE or `NO_OPERATION` this just stores
					// the values.
					case (int)CommandType.FowardP:              //早送り再生
						{
							Speed = speed;
							Direction = 0;
							if (MyState == MyStateType.PLAY_GOING ||
								MyState == MyStateType.PLAY_SEARCHING ||
								MyState == MyStateType.PLAY_PAUSE ||
								MyState == MyStateType.PLAY_END)
							{
								// `PAUSE` and `END` move to `PLAY_GOING` through `myStateChange`.
								// `GOING` and `SEARCHING` keep their state and only raise the
								// status event: `Play` for speed 1, `HiSpeedPlay` otherwise.
								if (MyState == MyStateType.PLAY_PAUSE)
								{
									myStateChange(MyStateType.PLAY_GOING);
								}
								else if (MyState == MyStateType.PLAY_END)
								{
									myStateChange(MyStateType.PLAY_GOING);
								}
								else if (Speed == 1)
								{
									setEventPlayStatus(PlayStatusArgs.statusValue.Play);
								}
								else
								{
									setEventPlayStatus(PlayStatusArgs.statusValue.HiSpeedPlay);
								}

								//以下の処理を追加して再生の安定性向上
								//出現予定時刻"NextPlayingEventTime": より過去の使われないタイムを削除
								//いんすう"PlayNow": 検索条件変更後に、直前の再生時刻"PlayNow"までに処理しきってしまう場合

								NextPlayingEventTime.isValid = false;
								RequireFirstGetNextRecordEventTimeStartEnd = -1;    //過去に遡る再生検索時刻情報  -1:未リセット 0:適用済み 1～:リセット残り回数
								PlaybackFrameControled = false;

								// On the sync-resume path, playback restarts from
								// `MultiSyncTimeDateTime` instead of `PlayNow`. A `MinValue` there
								// means no time was given, and then no stream call is made.
								if (isAfterCalledMultiSyncPause)
								{
									Trace.WriteLine("after MultiSyncPause process");
									if (MultiSyncTimeDateTime != DateTime.MinValue)
									{
										int CameraID = MetaDataSearchInfo.cameraID;
										DateTime time = MultiSyncTimeDateTime;

										//指定再生位置を見て、前後のイベントが無い場合は次の探索、見つからない場合は直前から再生継続
										ResultCheckAndNextSearch(CameraID, Direction, Speed, time, MetaDataList, MetaDataList_NoEndCut, false);

										myStateChange(MyStateType.PLAY_GOING);

										// After `END` the image stream has ended, so a new one is
										// started. Otherwise the running stream is restarted at
										// the sync time.
										if (MyState_backup == MyStateType.PLAY_END)
										{
											//画像ストリーム途切れている状態からの再開
											StartPlaybackStream(new int[] { CameraID }, time, SpeedToPlaySpeedVal(Speed));
										}
										else
										{
											//画像ストリーム続きの状態からの再開
											//停止中からの早送り再生
											RestartPlaybackStreamEx(new int[] { CameraID }, time, SpeedToPlaySpeedVal(Speed));
										}
									}
								}
								else
								{
									// When resuming from `END`, `PlayNow` falls back to the start
									// of the first listed event if the search finds nothing. The
									// `break` inside this block leaves the whole switch, so the
									// steps below are skipped.
									if (MyState_backup == MyStateType.PLAY_END)
									{
										//オテンツキの場合は、イベント検索チェックのみ行う
										//指定再生位置を見て、前後のイベントが無い場合は次の探索、見つからない場合は直前から再生継続
										if (ResultCheckAndNextSearch(MetaDataSearchInfo.cameraID, Direction, Speed, PlayNow, MetaDataList, MetaDataList_NoEndCut, false) == false)
										{
											//オテンツキ結果が見つからなかった場合は、再生停止位置最終を再生継続
											if (MetaDataList.Count > 0)
											{
												PlayNow = MetaDataList[0].StartTime;
											}
											myStateChange(MyStateType.PLAY_GOING);
										}


										int CameraID = MetaDataSearchInfo.cameraID;
										StartPlaybackStream(new int[] { CameraID }, PlayNow, SpeedToPlaySpeedVal(Speed));
										break;
									}

									//指定再生位置を見て、前後のイベントが無い場合は次の探索、見つからない場合は直前から再生継続
									ResultCheckAndNextSearch(MetaDataSearchInfo.cameraID, Direction, Speed, PlayNow, MetaDataList, MetaDataList_NoEndCut, false);

									//画像ストリーム続きの状態からの再開
									swFrameToFrame.Stop();							//前の師匠に処理待機しているかもしれないフレーム毎の表示間隔調整用を停止する。
									// Cancels any pending per-frame wait so that a delay from
									// earlier pacing does not hold back the resumed stream.
									if (ctsWatingFrameToFrame != null)
									{
										ctsWatingFrameToFrame.Cancel(true);         //混在再生時に強制同梱表示中（Task.Delay）のケースを考慮し中断する。
									}

									myStateChange(MyStateType.PLAY_GOING);
									// After frame stepping the server stream is halted at a frame,
									// so it is restarted at `PlayNow`. Otherwise the paused stream
									// is continued and then given the speed.
									if (PlaybackFrameControled_backup)
									{
										//フレーム送り中の場合は、停止状態から前向き一定速で起動するのでStartPlaybackに変更
										int CameraID = MetaDataSearchInfo.cameraID;
										RestartPlaybackStream(new int[] { CameraID }, PlayNow, SpeedToPlaySpeedVal(Speed));
									}
									else
									{
										viServer.Continue(true);

										SetPlaybackSpeedEx(SpeedToPlaySpeedVal(Speed));    //VIScr停止中でも高速再生は指示しておく。
									}
								}
							}
							break;
						}

					case (int)CommandType.FowardM:              //早送り逆再生
						{
							Speed = speed;
							// This mirrors `FowardP`. Reverse is expressed by negating the value
							// from `SpeedToPlaySpeedVal`.
							Direction = 1;
							if (MyState == MyStateType.PLAY_GOING ||
								MyState == MyStateType.PLAY_SEARCHING ||
								MyState == MyStateType.PLAY_PAUSE ||
								MyState == MyStateType.PLAY_END)
							{
								if (MyState == MyStateType.PLAY_PAUSE)
								{
									myStateChange(MyStateType.PLAY_GOING);
								}
								else if (MyState == MyStateType.PLAY_END)
								{
									myStateChange(MyStateType.PLAY_GOING);
								}
								else if (Speed == 1)
								{
									setEventPlayStatus(PlayStatusArgs.statusValue.PlayRev);
								}
								else
								{
									setEventPlayStatus(PlayStatusArgs.statusValue.HiSpeedPlayRev);
								}

								//以下の処理を追加して再生の安定性向上
								//出現予定時刻"NextPlayingEventTime": より過去の使われないタイムを削除
								//いんすう"PlayNow": 検索条件変更後に、直前の再生時刻"PlayNow"までに処理しきってしまう場合
								NextPlayingEventTime.isValid = false;
								RequireFirstGetNextRecordEventTimeStartEnd = -1;    //過去に遡る再生検索時刻情報  -1:未リセット 0:適用済み 1～:リセット残り回数
								PlaybackFrameControled = false;

								if (isAfterCalledMultiSyncPause)
								{
									Trace.WriteLine("after MultiSyncPause process");
									if (MultiSyncTimeDateTime != DateTime.MinValue)
									{
										int CameraID = MetaDataSearchInfo.cameraID;             //同梱再生時刻は、その前出のイベントの開始時刻になるので
										DateTime time = MultiSyncTimeDateTime;                  //イベント終了時刻を設定しなおす。

										//指定再生位置を見て、前後のイベントが無い場合は次の探索、見つからない場合は直前から再生継続
										ResultCheckAndNextSearch(CameraID, Direction, Speed, time, MetaDataList, MetaDataList_NoEndCut, false);

										myStateChange(MyStateType.PLAY_GOING);
										if (MyState_backup == MyStateType.PLAY_END)
										{
											//画像ストリーム途切れている状態からの再開

											if (MetaDataList.Count > 0)
											{
												// Scans from the last event backwards to the first
												// one that starts at or before `time`, and pulls
												// `time` back to that event's end if it lies past
												// it. For example, with events 10:00–10:05 and
												// 10:10–10:15 and `time` 10:07, reverse playback
												// starts at 10:05. A time before every event is left
												// unchanged.
												for (int i = MetaDataList.Count - 1; i >= 0; i--)
												{
													if (MetaDataList[i].StartTime <= time)
													{
														if (time <= MetaDataList[i].EndTime)
														{
														}
														else
														{
															time = MetaDataList[i].EndTime;
														}
														break;
													}
												}
											}

											StartPlaybackStream(new int[] { CameraID }, time, SpeedToPlaySpeedVal(Speed) * (-1));
										}
										else
										{
											//画像ストリーム続きの状態からの再開
											//停止中からの早送り再生
											RestartPlaybackStreamEx(new int[] { CameraID }, time, SpeedToPlaySpeedVal(Speed) * (-1));
										}
									}
								}
								else
								{
									if (MyState_backup == MyStateType.PLAY_END)
									{
										//オテンツキの場合は、イベント検索チェックのみ行う
										//指定再生位置を見て、前後のイベントが無い場合は次の探索、見つからない場合は直前から再生継続
										if (ResultCheckAndNextSearch(MetaDataSearchInfo.cameraID, Direction, Speed, PlayNow, MetaDataList, MetaDataList_NoEndCut, false) == false)
										{
											//指定再生位置を見て、前後のイベントが無い場合は次の探索、見つからない場合は直前から再生継続
											if (MetaDataList.Count > 0)
											{
												int LastIndex = MetaDataList.Count - 1;
												// On the reverse fallback, play resumes from the end
												// of the last listed event rather than the start of
												// the first.
												PlayNow = MetaDataList[LastIndex].EndTime;
											}

											myStateChange(MyStateType.PLAY_GOING);
										}


										int CameraID = MetaDataSearchInfo.cameraID;
										StartPlaybackStream(new int[] { CameraID }, PlayNow, SpeedToPlaySpeedVal(Speed) * -1);
										break;
									}
									//指定再生位置を見て、前後のイベントが無い場合は次の探索、見つからない場合は直前から再生継続
									ResultCheckAndNextSearch(MetaDataSearchInfo.cameraID, Direction, Speed, PlayNow, MetaDataList, MetaDataList_NoEndCut, false);


									swFrameToFrame.Stop();							//前の師匠に処理待機しているかもしれないフレーム毎の表示間隔調整用を停止する。
									if (ctsWatingFrameToFrame != null)
									{
										ctsWatingFrameToFrame.Cancel(true);         //混在再生時に強制同梱表示中（Task.Delay）のケースを考慮し中断する。
									}

									myStateChange(MyStateType.PLAY_GOING);
									if (PlaybackFrameControled_backup)
									{
										//フレーム送り中の場合は、停止状態から前向き一定速で起動するのでStartPlaybackに変更
										int CameraID = MetaDataSearchInfo.cameraID;
										RestartPlaybackStream(new int[] { CameraID }, PlayNow, SpeedToPlaySpeedVal(Speed) * -1);
									}
									else
									{
										viServer.Continue(true);

										SetPlaybackSpeedEx(SpeedToPlaySpeedVal(Speed) * -1);	//VIScr停止中でも高速再生は指示しておく。
									}
								}
							}
							break;
						}

					case (int)CommandType.FrameF:               //コマ送り順再生
						{
							if (MyState == MyStateType.PLAY_GOING ||
								MyState == MyStateType.PLAY_SEARCHING ||
								MyState == MyStateType.PLAY_PAUSE ||
								MyState == MyStateType.PLAY_END)
							{
								// Frame stepping leaves `Speed` at 0 and sets the forward
								// direction.
								Speed = 0;
								Direction = 0;
								//前の師匠に処理待機しているかもしれないフレーム毎の表示間隔調整用を停止する。
								if (ctsWatingFrameToFrame != null)
								{
									ctsWatingFrameToFrame.Cancel(true);         //混在再生時に強制同梱表示中（Task.Delay）のケースを考慮し中断する。
								}

								//以下の処理を追加して再生の安定性向上
								//出現予定時刻"NextPlayingEventTime": より過去の使われないタイムを削除
								//いんすう"PlayNow": 検索条件変更後に、直前の再生時刻"PlayNow"までに処理しきってしまう場合
								if (Direction != Direction_backup)
								{
									NextPlayingEventTime.isValid = false;
								}

								// From `END` the search passes true as its last argument. If
								// nothing is found and events exist, `PlayNow` goes back to the
								// end of the last listed event before the positioned step.
								if (MyState == MyStateType.PLAY_END)
								{
									//指定再生位置を見て、前後のイベントが無い場合は次の探索、見つからない場合は直前から再生継続
									if (ResultCheckAndNextSearch(MetaDataSearchInfo.cameraID, Direction, Speed, PlayNow, MetaDataList, MetaDataList_NoEndCut, true) == false)
									{
										//指定再生位置を見て、前後のイベントが無い場合は次の探索、見つからない場合は直前から再生継続
										if (MetaDataList.Count > 0)
										{
											//フレーム送りの結果時刻まで戻る
											int LastIndex = MetaDataList.Count - 1;
											PlayNow = MetaDataList[LastIndex].EndTime;
										}
									}

									myStateChange(MyStateType.PLAY_PAUSE);
									int CameraID = MetaDataSearchInfo.cameraID;

									//VIScr接続がTypeM(Fall188連携)の場合、VIScr.PlaybackNextFrame(CameraID);を線星すると、
									//Unhandled Exception: System.EntryPointNotFoundException: NextFrameWithPoint
									//が発生する。
									//VIScr内部で入力情報をUTCで渡していた不備があり、その対策として、メモ:VIScr.GetServerTimezone()
									//-720～+840までの値で返してくるので、それを補正してVIScr.PlaybackNextFrame(CameraID)のパラメータネ
									//して呼出し、再度接続しなおしても描画が行われなくなった不具合を修正した。
									double ServerTimeZone = GetServerTimeZone();
									// The server offset is in minutes. For example, a `PlayNow` of
									// 03:00 UTC with an offset of 540 becomes 12:00, which is the
									// time passed to the server.
									DateTime PlayNow_serverTimeZone = PlayNow.AddMinutes(ServerTimeZone);
									viServer.PlaybackNextFrame(new int[] { CameraID }, PlayNow_serverTimeZone);	//フレーム送りは進行方向のイベント開始位置
									PlaybackFrameControled = true;
								}
								else
								{
									// Playback is paused first so that each step advances exactly
									// one frame from a stopped stream.
									if (MyState != MyStateType.PLAY_PAUSE)		//フレーム送りを道路にするための動作
									{
										Speed = 0;
										viServer.Pause();
										myStateChange(MyStateType.PLAY_PAUSE);
									}

									// Once stepping has begun, the parameterless call steps from
									// the server's current frame. Before that, the step is
									// anchored at `PlayNow` converted to server time.
									if (PlaybackFrameControled)
									{
										viServer.PlaybackNextFrame();
									}
									else
									{
										//前後フレームの特定ができない状態 もしくは、オテンツキ中にTimeZoneが不明だった場合は以下を通る

										int CameraID = MetaDataSearchInfo.cameraID;
										//VIScr接続がTypeM(Fall188連携)の場合、VIScr.PlaybackNextFrame(CameraID);を線星すると、
										//Unhandled Exception: System.EntryPointNotFoundException: NextFrameWithPoint
										//が発生する。
										//VIScr内部で入力情報をUTCで渡していた不備があり、その対策として、メモ:VIScr.GetServerTimezone()
										//-720～+840までの値で返してくるので、それを補正してVIScr.PlaybackNextFrame(CameraID)のパラメータネ
										//して呼出し、再度接続しなおしても描画が行われなくなった不具合を修正した。
										double ServerTimeZone = GetServerTimeZone();
										DateTime PlayNow_serverTimeZone = PlayNow.AddMinutes(ServerTimeZone);
										viServer.PlaybackNextFrame(new int[] { CameraID }, PlayNow_serverTimeZone);
									}
									PlaybackFrameControled = true;
								}
							}
							break;
						}

					case (int)CommandType.FrameR:               //コマ送り逆再生
						{
							if (MyState == MyStateType.PLAY_GOING ||
								MyState == MyStateType.PLAY_SEARCHING ||
								MyState == MyStateType.PLAY_PAUSE ||
								MyState == MyStateType.PLAY_END)
							{
								Speed = 0;
								// This mirrors `FrameF` with direction 1 and `PlaybackPrevFrame`.
								// The `END` fallback also uses the end of the last listed event.
								Direction = 1;
								//前の師匠に処理待機しているかもしれないフレーム毎の表示間隔調整用を停止する。
								if (ctsWatingFrameToFrame != null)
								{
									ctsWatingFrameToFrame.Cancel(true);         //混在再生時に強制同梱表示中（Task.Delay）のケースを考慮し中断する。
								}

								//以下の処理を追加して再生の安定性向上
								//出現予定時刻"NextPlayingEventTime": より過去の使われないタイムを削除
								//いんすう"PlayNow": 検索条件変更後に、直前の再生時刻"PlayNow"までに処理しきってしまう場合
								if (Direction != Direction_backup)
								{
									NextPlayingEventTime.isValid = false;
								}

								if (MyState == MyStateType.PLAY_END)
								{
									//指定再生位置を見て、前後のイベントが無い場合は次の探索、見つからない場合は直前から再生継続
									if (ResultCheckAndNextSearch(MetaDataSearchInfo.cameraID, Direction, Speed, PlayNow, MetaDataList, MetaDataList_NoEndCut, true) == false)
									{
										//指定再生位置を見て、前後のイベントが無い場合は次の探索、見つからない場合は直前から再生継続
										if (MetaDataList.Count > 0)
										{
											//フレーム送りの結果時刻まで戻る
											int LastIndex = MetaDataList.Count - 1;
											PlayNow = MetaDataList[LastIndex].EndTime;
										}
									}

									myStateChange(MyStateType.PLAY_PAUSE);
									int CameraID = MetaDataSearchInfo.cameraID;

									//VIScr接続がTypeM(Fall188連携)の場合、VIScr.PlaybackNextFrame(CameraID);を線星すると、
									//Unhandled Exception: System.EntryPointNotFoundException: NextFrameWithPoint
									//が発生する。
									//VIScr内部で入力情報をUTCで渡していた不備があり、その対策として、メモ:VIScr.GetServerTimezone()
									//-720～+840までの値で返してくるので、それを補正してVIScr.PlaybackNextFrame(CameraID)のパラメータネ
									//して呼出し、再度接続しなおしても描画が行われなくなった不具合を修正した。
									double ServerTimeZone = GetServerTimeZone();
									DateTime PlayNow_serverTimeZone = PlayNow.AddMinutes(ServerTimeZone);
									// `PlaybackFrameControled` is set afterwards so the next
									// `FrameR` or `FrameF` call uses the parameterless step.
									viServer.PlaybackPrevFrame(new int[] { CameraID }, PlayNow_serverTimeZone);	//フレーム送りは進行方向のイベント開始位置
									PlaybackFrameControled = true;
								}
								else
								{
									if (MyState != MyStateType.PLAY_PAUSE)		//フレーム送りを道路にするための動作
									{
										Speed = 0;
										viServer.Pause();
										myStateChange(MyStateType.PLAY_PAUSE);
									}

									if (PlaybackFrameControled)
									{
										viServer.PlaybackPrevFrame();
									}
									else
									{
										//前後フレームの特定ができない状態 もしくは、オテンツキ中にTimeZoneが不明だった場合は以下を通る
										int CameraID = MetaDataSearchInfo.cameraID;

										//VIScr接続がTypeM(Fall188連携)の場合、VIScr.PlaybackNextFrame(CameraID);を線星すると、
										//Unhandled Exception: System.EntryPointNotFoundException: NextFrameWithPoint
										//が発生する。
										//VIScr内部で入力情報をUTCで渡していた不備があり、その対策として、メモ:VIScr.GetServerTimezone()
										//-720～+840までの値で返してくるので、それを補正してVIScr.PlaybackNextFrame(CameraID)のパラメータネ
										//して呼出し、再度接続しなおしても描画が行われなくなった不具合を修正した。
										double ServerTimeZone = GetServerTimeZone();
										DateTime PlayNow_serverTimeZone = PlayNow.AddMinutes(ServerTimeZone);
										viServer.PlaybackPrevFrame(new int[] { CameraID }, PlayNow_serverTimeZone);
									}
									PlaybackFrameControled = true;
								}
							}
							break;
						}

					case (int)CommandType.XFowardP:             //順再生の倍速
						{
							// `Speed` is clamped to 1..5 here. From a pause (0) it becomes 1, and
							// at 5 it stays 5. `Direction` is forced forward, so this also turns
							// reverse playback around.
							Speed++;
							Direction = 0;
							if (Speed > 5)
							{
								Speed = 5;
							}

							// In `PAUSE` or `END` only the stored speed and direction change, and
							// nothing is sent to the server until a resume command.
							if (MyState == MyStateType.PLAY_GOING ||
								MyState == MyStateType.PLAY_SEARCHING)
							{
								if (Speed == 1)
								{
									setEventPlayStatus(PlayStatusArgs.statusValue.Play);
								}
								else
								{
									setEventPlayStatus(PlayStatusArgs.statusValue.HiSpeedPlay);
								}

								if (isAfterCalledMultiSyncPause)
								{
									Trace.WriteLine("after MultiSyncPause process");
									if (MultiSyncTimeDateTime != DateTime.MinValue)
									{
										int CameraID = MetaDataSearchInfo.cameraID;
										DateTime time = MultiSyncTimeDateTime;

										//指定再生位置を見て、前後のイベントが無い場合は次の探索、見つからない場合は直前から再生継続
										ResultCheckAndNextSearch(CameraID, Direction, Speed, time, MetaDataList, MetaDataList_NoEndCut, false);

										// The next event time is recomputed from `PlayNow`, not
										// from the sync time. With no events found, playback gives
										// up and the state drops to `NO_OPERATION`.
										if (MetaDataList.Count > 0)
										{
											//同梱指定時刻は、Speedが変わっても次の待機対象にならないので、EventTimeを再検索してから確定する。
											NextPlayingEventTime = GetNextRecordEventTime(PlayNow, MetaDataList, Direction, -1);
											myStateChange(MyStateType.PLAY_GOING);

											RestartPlaybackStreamEx(new int[] { CameraID }, time, SpeedToPlaySpeedVal(Speed));
										}
										else
										{
											myStateChange(MyStateType.NO_OPERATION);
										}
									}
								}
								else
								{
									//イベントに分割して再生するのは順再生も逆再生も共通
									//スピードアップ時は初回データあり単位で再生する
									SetPlaybackSpeedEx(SpeedToPlaySpeedVal(Speed));
								}
							}
							break;
						}

					case (int)CommandType.XFowardM:             //逆再生の倍速
						{
							// `Speed` is shared between directions. For example, forward 3x
							// followed by `XFowardM` gives reverse 4x.
							Speed++;
							Direction = 1;
							if (Speed > 5)
							{
								Speed = 5;
							}

							if (MyState == MyStateType.PLAY_GOING ||
								MyState == MyStateType.PLAY_SEARCHING)
							{
								if (Speed == 1)
								{
									setEventPlayStatus(PlayStatusArgs.statusValue.PlayRev);
								}
								else
								{
									setEventPlayStatus(PlayStatusArgs.statusValue.HiSpeedPlayRev);
								}

								if (isAfterCalledMultiSyncPause)
								{
									Trace.WriteLine("after MultiSyncPause process");
									if (MultiSyncTimeDateTime != DateTime.MinValue)
									{
										int CameraID = MetaDataSearchInfo.cameraID;
										DateTime time = MultiSyncTimeDateTime;

										//指定再生位置を見て、前後のイベントが無い場合は次の探索、見つからない場合は直前から再生継続
										ResultCheckAndNextSearch(CameraID, Direction, Speed, time, MetaDataList, MetaDataList_NoEndCut, false);

										// This matches the forward branch except that the restart
										// uses the negated speed value.
										if (MetaDataList.Count > 0)
										{
											//同梱指定時刻は、Speedが変わっても次の待機対象にならないので、EventTimeを再検索してから確定する。
											NextPlayingEventTime = GetNextRecordEventTime(PlayNow, MetaDataList, Direction, -1);
											myStateChange(MyStateType.PLAY_GOING);
											RestartPlaybackStreamEx(new int[] { CameraID }, time, SpeedToPlaySpeedVal(Speed) * -1);
										}
										else
										{
											myStateChange(MyStateType.NO_OPERATION);
										}
									}
								}
								else
								{
									//イベントに分割して再生するのは順再生も逆再生も共通
									//スピードアップ時は初回データあり単位で再生する
									SetPlaybackSpeedEx(SpeedToPlaySpeedVal(Speed) * -1);
								}
							}
							break;
						}
				}
			}

			catch (Exception ex)
			{
				// Any exception from a branch is traced and swallowed, and the method still
				// returns 0.
				Trace.WriteLine(ex.ToString());
			}

			// `ret` is never changed, so the only non-zero result comes from the `NotOpenedYet`
			// error return.
			return ret;
		}
		#endregion

	}
}
