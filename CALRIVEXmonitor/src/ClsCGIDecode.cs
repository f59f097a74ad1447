/*
 * Decodes HTTP-style CGI request lines that a ClsCGIReception server receives and turns them into
 * monitor events. Each received line passes through opeStringMain, which holds a static lock, and
 * divString cuts out the '/cgi-bin/...' part. The message name then picks the Live, Play, AVMD or
 * Sync handler. Each handler splits the query into name/value pairs with deciphermentCGI, checks
 * the names against its parameter table with chkCGI, and maps each parameter by its table
 * position. The Live and Play handlers gather per-view settings, display, audio and tour data
 * under 0-based view indexes limited to 0..15, taken from 1-based numbers in the keys. Results are
 * raised as events only after the whole query has been read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.monitor.ImageWindow;

namespace CALRIVEX.monitor
{
	/// <summary>
	/// One instance wraps the receiver built in its constructor. After CGIServerStop that reference
	/// is null, so the properties, setPlayState, getPlayState and a second CGIServerStart would all
	/// dereference null on this instance.
	/// </summary>
	public class ClsCGIDecode
	{
		#region ****Attribute****
		/// <summary>CGIParam(Live)</summary>
		private static string[] LiveParam =
		{"SCREEN", "PATTERN", "POS", "PORT", "VCODEC", "RESOLUTION",
		 "FRATE", "CATEGORY", "USR", "PASSWD", "TITLE", 
		 "SRN_ID", "DISPINFO", "ALARM", "AUDIO", "MODEL", "HEALTH", "INETMODE", "STREAM", "PAGE", "TOUR"};
		/// <summary>CGIParam(Play)</summary>
		private static string[] PlayParam =
		{"PB_POS", "PORT", "PLAYCMD", "TIMEF", "TIME", "BASECH", 
			"RATE", "STEP", "SDBACKUP", "SRN_ID", "TITLE", 
			"DISPINFO", "USR", "PASSWD", "ALARM", "AUDIO", "MODEL", "PAGE", "TOUR"};
		/// <summary>(AVMD)</summary>
		private static string[] AVMDParam = { "ch","det1","det2","det3","det4","det5", "PAGE" };
		/// <summary>(MonSync)</summary>
		private static string[] SyncParam = { "targetmon", "SYNCPLAY", "PAGE" };
		/// <summary>Play State</summary>
		public string[] CGIPLAYStatus =
			{ "LIVE", "PLAYBACK", "REVERSE", "PAUSE", "FF", "REW" ,"STOP"};

		/// <summary>very important(split)</summary>
		private string CGISTART { get { return "/cgi-bin/"; } }
		/// <summary>Event</summary>
		public event MyErrorHandler CGIErrorEvent;
		/// <summary>
		/// These events are called synchronously while the static decoding lock is held. The Live
		/// and Play handlers pass null as the sender, and the AVMD and Sync handlers pass this
		/// decoder.
		/// </summary>
		public event MyPSAPISetHandler PSAPISettingEvent;
		public event MyMonitorSetHandler MonDivEvent;
		public event MyMonitorInfoHandler MonInfoEvent;
		public event MySyncPlayInfoHandler SyncPlayInfoEvent;
        public event MyAVMDInfoHandler AVMDInfoEvent;
        public event MyMonitorOffHandler MonitorOffEvent;
        public event MyAudioHandler AudioEvent;
        public event MyTourStatusHandler TourStatusEvent;

		/// <summary>Object For Reception</summary>
		private ClsCGIReception myCGIRecp;
		/// <summary>CGIServerConfiguration（PortNumber)</summary>
		public int CGIServerPortNum
		{
			get
			{
				// Reads straight through to the receiver. This property and the three after it go
				// through the same reference.
				return myCGIRecp.PortNum;
			}
			set
			{
				myCGIRecp.PortNum = value;
			}
		}
		/// <summary>CGIServer IP Address</summary>
		public string CGIServerIPAddress
		{
			get
			{
				return myCGIRecp.IPAddr;
			}
			set
			{
				myCGIRecp.IPAddr = value;
			}
		}
		/// <summary>CGIServerLocalIPAddress</summary>
		public string CGIServerLocalIPA
		{
			get { return myCGIRecp.localAddr; }
			set { myCGIRecp.localAddr = value; }
		}

		/// <summary>Screen DispInformation</summary>
		public clsCGIParts MonDivInfo
		{
			get { return myCGIRecp.MonDivInfo; }
			set { myCGIRecp.MonDivInfo = value; }
		}

		/// <summary>ログ出力クラス</summary>
		private WriteLog.ClsOutputLog OutputLog;
        
		#endregion
        
        /// <summary>
        /// getDeviceType tests these model lists in this order: encoders, recorders, NDR/NVR, HD3,
        /// then the EXACQ and VIDEO INSIGHT names. Matching is a case-sensitive substring test, so
        /// a model string that holds entries from two lists gets the type of the earlier list.
        /// </summary>
        private string[] Encorder = { "GXE5", "NT3" };
        private string[] Recorder = { "HD6", "HD7" };
        private string[] NDR = { "ND", "NV" };            // "NDR" ⇔ "NDR-xxx", "NVR" ⇔ "NVR-xxx"
        private string[] HD3xxNW = { "HD3" };

        /// <summary>
        /// VCODEC values must match these spellings exactly. They map to StreamFormat 0, 1 and 3,
        /// and any other value assigns nothing.
        /// </summary>
        private const string STR_JPEG = "JPEG";
        private const string STR_MPEG4 = "MPEG-4";
        private const string STR_H264 = "H264";

        // EXACQ
        public const string Asr500Name = "ASR500";
        private string[] EXACQs = { Asr500Name };
        /// <summary>
        /// The vendor device types lie outside the 0 to 4 range that the other model lists yield,
        /// and opePlay names them explicitly among the types it accepts.
        /// </summary>
        private const int DEVICE_TYPE_ASR500 = 500;

        // VIDEO INSIGHT
        public const string VISvrName = "VideoInsight";
        private string[] VISVR = { VISvrName };
        private const int DEVICE_TYPE_VISVR = 600;
        
        /// <summary>Constracter</summary>
		public ClsCGIDecode(int monitorWindowNumber = 0)
		{
			// The log writer and the receiver get the same window number. The receive and error
			// handlers are subscribed here, so requests are decoded as soon as CGIServerStart
			// runs.
			OutputLog = new WriteLog.ClsOutputLog(monitorWindowNumber);
            myCGIRecp = new ClsCGIReception(monitorWindowNumber);
            myCGIRecp.MyRecved += new MyRecvHandler(myCGIRecp_MyRecved);
            myCGIRecp.OnError += new MyErrorHandler(myCGIRecp_OnError);
        }
        
		#region ****Method****
		#region ****EventHandler****
		/// <summary>Handler(Reception error)</summary>
		/// <param name="sender">sender object</param>
		/// <param name="sendMes">Error Data</param>
		private void myCGIRecp_OnError(object sender, EventObj sendMes)
		{
			// Reception errors are passed on unchanged with the receiver's sender, and are dropped
			// when nobody subscribes.
			if (CGIErrorEvent!=null)
				CGIErrorEvent(sender, sendMes);
		}

		/// <summary>Handler(Received CGI)</summary>
		/// <param name="sender">sender object</param>
		/// <param name="RecvCGI">Recieving Data</param>
        private void myCGIRecp_MyRecved(object sender, string RecvCGI)
        {
			writeLog("[CALL-CGIDecode]myCGIRecp_MyRecved", LogLevel.Debug);
            // Runs on whichever thread the receiver raises MyRecved on. The lock taken in
            // opeStringMain keeps decoding to one request at a time.
            opeStringMain(RecvCGI);
        }
        
		#endregion

		/// <summary>CGIReception Server Start</summary>
        public void CGIServerStart()
        {
			writeLog("[CALL-CGIDecode]CGIServerStart", LogLevel.Debug);
            myCGIRecp.Start();
		}
		/// <summary>CGIReception Server Stop</summary>
		public void CGIServerStop()
		{
			writeLog("[CALL-CGIDecode]CGIServerStop", LogLevel.Debug);
			// Removing with a freshly created delegate works because delegates compare equal by
			// target and method.
			myCGIRecp.MyRecved -= new MyRecvHandler(myCGIRecp_MyRecved);
			myCGIRecp.OnError -= new MyErrorHandler(myCGIRecp_OnError);
			myCGIRecp.stop();
			myCGIRecp = null;
		}
		/// <summary>CGIReception Play State</summary>
        public void setPlayState(int viewNum, string State)
        {
            // viewNum indexes the receiver's MonStatus directly with no range check in this class,
            // so callers must pass a valid view index.
            myCGIRecp.MonStatus[viewNum] = State;
        }

		public string getPlayState(int viewNum)
        {
            return myCGIRecp.MonStatus[viewNum];
		}

		/// <summary>first CGI(To divide)</summary>
		/// <param name="strCGI">CGI</param>
		/// <returns></returns>
		private void opeStringMain(string strCGI)
		{
			writeLog("[CALL-CGIDecode]opeStringMain", LogLevel.Debug);
			// syncObject is static, so this lock serializes decoding across every ClsCGIDecode
			// instance. Event subscribers also run while it is held.
			lock (syncObject) { opeStringMainProc(strCGI); }
		}
		/// <summary>CGI Control Process</summary>
		/// <param name="strCGI">CGI</param>
        private void opeStringMainProc(string strCGI)
        {
			writeLog("[CALL-CGIDecode]opeStringMainProc", LogLevel.Debug);
			string strCGIAfter;

			// CGI→[CGIMES]+"?"+[OptionalParts]
			// e.g.CGI 'GET /cgi-bin/LIVE?SCREEN=11' -->LIVE?SCREEN=11
			if (divString(strCGI, out strCGIAfter) == -1)
			{
				// divString reports failure only when '/cgi-bin/' is absent from the line.
				writeLog("[Error-CGIDecode]Wrong CGI...", LogLevel.Debug);
			}
			else if (strCGIAfter.Contains(myCGIRecp.LIVEMES))
			{
				// The message names are tested in this order, and the first one found anywhere in
				// the cut request wins. That name and its '?' are then removed before the rest is
				// handed on as the query.
				strCGIAfter = strCGIAfter.Replace(myCGIRecp.LIVEMES + "?", "");
				opeLive(strCGIAfter);
			}
			else if (strCGIAfter.Contains(myCGIRecp.PLAYMES))
			{
				strCGIAfter = strCGIAfter.Replace(myCGIRecp.PLAYMES + "?", "");
				opePlay(strCGIAfter);
			}
			else if (strCGIAfter.Contains(myCGIRecp.AVMDMES))
			{
				strCGIAfter = strCGIAfter.Replace(myCGIRecp.AVMDMES + "?", "");
				opeAVMD(strCGIAfter);
			}
			else if (strCGIAfter.Contains(myCGIRecp.ASMCTRLMES))
			{
				strCGIAfter = strCGIAfter.Replace(myCGIRecp.ASMCTRLMES + "?", "");
				opeSyncPlay(strCGIAfter);
			}
			else
			{
				// Requests that contain none of the four message names are only logged.
				writeLog("[Error-CGIDecode]Wrong CGI...", LogLevel.Debug);
			}
			writeLog("[EXIT-CGIDecode]opeStringMainProc", LogLevel.Debug);
		}

		/// <summary>CGI parameter check</summary>
		/// <param name="strCGI">CGI parameters</param>
		/// <param name="state">Live/Play/AVMD/Sync</param>
		/// <returns></returns>
		private bool chkCGI(string[][] strCGI, State state)
		{
			int i,j;
			string strLoopCGI;
			// The flag is reset for each pair, so the result reflects only the last pair examined.
			bool okParamFlag = false;
			writeLog("[CALL]chkCGI", LogLevel.Debug);

			for (i=0;i<strCGI.Length;i++)
			{
				strLoopCGI = strCGI[i][0];
				okParamFlag = false;
				// A pair without '=' stops the loop after the flag was reset, so any such pair
				// makes the result false and later pairs are not examined. For example,
				// 'SCREEN=4&X' fails here.
				if (strCGI[i].Length == 1)
					break;

				// Each state compares the key with its own table by substring, so 'POS3' passes
				// under Live because it contains 'POS'. A key that contains no name from the table
				// makes the whole query fail, as 'SCREEN=4&FOO=1' does at 'FOO'.
				switch (state)
				{
					case State.Live:
						for (j = 0; j < LiveParam.Length; j++)
						{
							if (strLoopCGI.Contains(LiveParam[j]))
							{
								okParamFlag = true;
								break;
							}
						}
						if (j == LiveParam.Length)
						{
							return false;
						}
						break;
					case State.Play:
						for (j = 0; j < PlayParam.Length; j++)
						{
							if (strLoopCGI.Contains(PlayParam[j]))
							{
								okParamFlag = true;
								break;
							}
						}
						if (j == PlayParam.Length)
						{
							return false;
						}
						break;
					case State.AVMD:
						for (j = 0; j < AVMDParam.Length; j++)
						{
							if (strLoopCGI.Contains(AVMDParam[j]))
							{
								okParamFlag = true;
								break;
							}
						}
						if (j == AVMDParam.Length)
						{
							return false;
						}
						break;
					case State.Sync:
						for (j = 0; j < SyncParam.Length; j++)
						{
							if (strLoopCGI.Contains(SyncParam[j]))
							{
								okParamFlag = true;
								break;
							}
						}
						if (j == SyncParam.Length)
						{
							return false;
						}
						break;
					default:
						return false;
				}
			}
			// True only when every pair has a value and every key contains a table name. An empty
			// query splits into one empty pair and so returns false.
			return okParamFlag;
		}

		/// <summary>Live CGI process</summary>
		/// <param name="strCGI">CGI</param>
		/// <returns></returns>
		private void opeLive(string strCGI)
		{
			int i,j;
			string[][] strCGIP;
			bool okLive;
			int viewNum = 0;
            // Set when a POS key carries 'IP4', and consumed by case 2 for the same pair.
            bool isIP4 = false;

			writeLog("[CALL-CGIDecode]opeLive Start", LogLevel.Debug);

			strCGIP = deciphermentCGI(strCGI);
			okLive = chkCGI(strCGIP, State.Live);

			if (okLive)
			{
				string IPs;
				int chNum=0;
				// Results are collected per view index across the whole query and raised only
				// after the loop. Pairs for the same view, such as POS2, PORT2 and USR2, therefore
				// end up in one ClsPSAPISetting.
				Dictionary<int, ClsPSAPISetting> MonSetInf = new Dictionary<int, ClsPSAPISetting>();
				clsCGIParts CGIPSet = new clsCGIParts();
				Dictionary<int, clsMonDisp> MonDispInfo = new Dictionary<int, clsMonDisp>();
				// Views named by a POS key without 'IP4'; they are reported through
				// MonitorOffEvent.
				List<int> MonOffUpdate = new List<int>();
				// There is one audio object for the whole query, so when several AUDIO pairs
				// arrive only the last one's view and value are raised.
				clsAudio CGIAudio = new clsAudio();
                Dictionary<int, string> MonTourUpdate = new Dictionary<int, string>();

				for (i = 0; i < strCGIP.Length; i++)
				{
					string strCGIP_ = strCGIP[i][0];

					// The index j of the first table name the key contains selects the case below,
					// so the case numbers follow LiveParam: 2 POS, 3 PORT, 4 VCODEC, 8 USR, 9
					// PASSWD, 10 TITLE, 12 DISPINFO, 13 ALARM, 14 AUDIO, 15 MODEL, 16 HEALTH, 17
					// INETMODE and 20 TOUR. Matched names without a case are read and ignored.
					for (j = 0; j < LiveParam.Length; j++)
					{
						if (strCGIP_.Contains(LiveParam[j]))
						{
							// Fresh holders are made for each matched pair. When the view already
							// has an entry, only the relevant field is copied onto it; otherwise
							// the holder itself becomes the entry, so fields from earlier pairs
							// are kept.
							ClsPSAPISetting MonSetInfTem = new ClsPSAPISetting();
							clsMonDisp MonDispInfoTmp = new clsMonDisp();

							// SCREEN and PATTERN apply to the whole screen rather than one view.
							// They are stored before any view number is read, and the break leaves
							// the table loop.
							if (j <= 1)
							{
								switch (j)
								{
									case 0:
										CGIPSet.SCREEN = strCGIP[i][1];
										break;
									case 1:
										CGIPSet.PATTERN = strCGIP[i][1];
										break;
								}
								break;
							}

							// Without this step the '4' in 'IP4' would be read as a view digit.
							// 'IP4POS3' becomes 'IPPOS3', giving view 3 and index 2, whereas the
							// digits '43' would give index 42 and be rejected.
							if (j == 2 && strCGIP_.Contains("IP4"))
							{
								isIP4 = true;
								strCGIP_ = strCGIP_.Replace("IP4", "IP");
							}
							// getNumInString joins every digit in the key, so 'PORT12' gives index
							// 11. A key with no digits gives -1, and any index outside 0..15
							// leaves the pair unused.
							viewNum = getNumInString(strCGIP_) - 1;
							if (viewNum < 0 || viewNum > 15) break; // Index out of range

                            switch (j)
							{
								// A POS pair is treated as a connection target only when its key
								// carried 'IP4'; otherwise its view is queued as switched off.
								case 2:
									if (isIP4)
									{
										isIP4 = false;
										int index;
										string subString;
										// A value of the form 'address/chN' is split at the first
										// '/'. The part before it becomes the address and the
										// digits after it become the channel, so 'cam/ch2' gives
										// channel 2; with no '/', channel 1 and device type 2 are
										// used.
										if (strCGIP[i][1].Contains("/"))
										{
											index = strCGIP[i][1].IndexOf("/");
											IPs = strCGIP[i][1].Substring(0, index);
											subString = strCGIP[i][1].Substring(index + 1);
											strCGIP[i][1] = IPs;
											chNum = getNumInString(subString);
											MonSetInfTem.CHNo = chNum;
										}
										else
										{
											MonSetInfTem.CHNo = 1;
											MonSetInfTem.DeviceType = 2; // Xユニット
										}
                                        MonSetInfTem.IPAddress = strCGIP[i][1];
										// The device type is copied too, so a POS pair that
										// follows MODEL for the same view replaces the type that
										// MODEL chose.
										if (MonSetInf.ContainsKey(viewNum))
										{
											MonSetInf[viewNum].CHNo = MonSetInfTem.CHNo;
											MonSetInf[viewNum].DeviceType = MonSetInfTem.DeviceType;
                                            MonSetInf[viewNum].IPAddress = MonSetInfTem.IPAddress;
										}
										else
										{
                                            MonSetInf.Add(viewNum, MonSetInfTem);
										}
									}
									else
									{
										MonOffUpdate.Add(viewNum);
									}
									break;
								case 3:
									int portTem;
									// A PORT value that is not an integer is skipped, and no entry
									// is created for the view.
									if (int.TryParse(strCGIP[i][1], out portTem))
									{
										MonSetInfTem.PortNo = portTem;
										if (MonSetInf.ContainsKey(viewNum))
										{
											MonSetInf[viewNum].PortNo = MonSetInfTem.PortNo;
										}
										else
										{
											MonSetInf.Add(viewNum, MonSetInfTem);
										}
									}
									break;
								case 4:
									// Codec names are compared exactly and case-sensitively, and
									// 'H264' maps to 3, so format 2 is never produced here.
									switch (strCGIP[i][1])
									{
										case STR_JPEG:
											MonSetInfTem.StreamFormat = 0;
											break;
										case STR_MPEG4:
											MonSetInfTem.StreamFormat = 1;
											break;
										case STR_H264:
											MonSetInfTem.StreamFormat = 3;
											break;
										default:
											break;
									}
									// The holder's StreamFormat is copied even when the codec name
									// matched none of the three strings.
									if (MonSetInf.ContainsKey(viewNum))
									{
										MonSetInf[viewNum].StreamFormat = MonSetInfTem.StreamFormat;
									}
									else
									{
										MonSetInf.Add(viewNum, MonSetInfTem);
									}
									break;
								case 8:
									MonSetInfTem.USRName = strCGIP[i][1];
									if (MonSetInf.ContainsKey(viewNum))
									{
										MonSetInf[viewNum].USRName = MonSetInfTem.USRName;
									}
									else
									{
										MonSetInf.Add(viewNum, MonSetInfTem);
									}
									break;
								case 9:
									MonSetInfTem.PassWD = strCGIP[i][1];
									if (MonSetInf.ContainsKey(viewNum))
									{
										MonSetInf[viewNum].PassWD = MonSetInfTem.PassWD;
									}
									else
									{
										MonSetInf.Add(viewNum, MonSetInfTem);
									}
									break;
								case 10:
									string monTitleTem = HttpUtility.UrlDecode(strCGIP[i][1]);
									MonDispInfoTmp.TITLE = monTitleTem.Trim();
                                    if (MonDispInfo.ContainsKey(viewNum))
									{
										MonDispInfo[viewNum].TITLE = MonDispInfoTmp.TITLE;
									}
									else
									{
										MonDispInfo.Add(viewNum, MonDispInfoTmp);
									}
                                    break;
								case 12:
									// opeDispInfo leaves the holder untouched when the value lacks
									// the encoded CR LF separator. An existing entry then receives
									// whatever a new clsMonDisp holds for ScreenID and
									// CameraTitle.
									opeDispInfo(strCGIP[i][1], ref MonDispInfoTmp);
									if (MonDispInfo.ContainsKey(viewNum))
									{
										MonDispInfo[viewNum].ScreenID = MonDispInfoTmp.ScreenID;
										MonDispInfo[viewNum].CameraTitle = MonDispInfoTmp.CameraTitle;
									}
									else
									{
										MonDispInfo.Add(viewNum, MonDispInfoTmp);
									}
									break;
								case 13:
									if (MonDispInfo.ContainsKey(viewNum))
									{
										MonDispInfo[viewNum].ALARM = strCGIP[i][1];
									}
									else
									{
										MonDispInfoTmp.ALARM = strCGIP[i][1];
										MonDispInfo.Add(viewNum, MonDispInfoTmp);
									}
									break;
								case 14:
									CGIAudio.chnl = viewNum;
									CGIAudio.AudioOnOff = strCGIP[i][1];
									break;
								case 15:
									// NDR-HD3 : HD3<Model of Rec>, NDR-NT3 : NT3<Model of Enc>
									string tmpModel = HttpUtility.UrlDecode(strCGIP[i][1]);
									// hasSetting records whether the view had an entry before this
									// pair, which decides the fallback type below.
									bool hasSetting = MonSetInf.ContainsKey(viewNum);
									if (!hasSetting)
									{
										MonSetInf.Add(viewNum, MonSetInfTem);
									}
									MonSetInf[viewNum].MODEL = tmpModel;
									int deviceType = getDeviceType(tmpModel);
									// This is the fallback for an unrecognised model: an entry
									// built from earlier pairs keeps its device type unless that
									// type is -1, and a new entry gets 2. For example, 'NDR-NT3'
									// counts as an encoder (3) because 'NT3' is tested before
									// 'ND'.
									if (deviceType != -1)
									{
										MonSetInf[viewNum].DeviceType = deviceType;
									}
									else if (hasSetting)
									{
										if (MonSetInf[viewNum].DeviceType == -1)
                                        {
                                            MonSetInf[viewNum].DeviceType = 2;
                                        }
                                    }
                                    else
                                    {
                                        MonSetInf[viewNum].DeviceType = 2; // Xユニット
                                    }
                                    break;
                                case 16:
                                    MonSetInfTem.HlsState = 0;
									// Any HEALTH value other than exactly 'OK' counts as
									// disconnected, so case matters.
									if (strCGIP[i][1] == "OK")
									{
										MonSetInfTem.HlsState = 0;    // connected
									}
									else
									{
										MonSetInfTem.HlsState = 1;    // disconnected
									}
									if (MonSetInf.ContainsKey(viewNum))
									{
										MonSetInf[viewNum].HlsState = MonSetInfTem.HlsState;
									}
									else
									{
										MonSetInf.Add(viewNum, MonSetInfTem);
									}
									break;
								case 17:
									MonSetInfTem.INetMode = 0;
									// Only the exact lowercase 'on' turns the I-net mode on; any
									// other value, including 'ON', sets 0.
									if (strCGIP[i][1] == "on")
									{
										MonSetInfTem.INetMode = 1;    // I-net switch on
									}
									else
									{
										MonSetInfTem.INetMode = 0;    // I-net switch off
									}
									if(MonSetInf.ContainsKey(viewNum))
									{
										MonSetInf[viewNum].INetMode = MonSetInfTem.INetMode;
									}
									else
									{
										MonSetInf.Add(viewNum, MonSetInfTem);
									}
									break;
                                case 20:
                                    // A later TOUR pair for the same view replaces the earlier
                                    // value.
                                    if (MonTourUpdate.ContainsKey(viewNum))
                                    {
                                        MonTourUpdate[viewNum] = strCGIP[i][1];
                                    }
                                    else
                                    {
                                        MonTourUpdate.Add(viewNum, strCGIP[i][1]);
                                    }
                                    break;
								default:
									break;
							}

							MonSetInfTem = null;
							MonDispInfoTmp = null;
							// This break ends the table scan, so each pair is handled under one
							// table name only.
							break;
						}
					}
				}

                // Events are raised in a fixed order: tour, monitor off, audio, screen division,
                // display info and finally connection settings. The dictionaries and the list are
                // cleared right after their events, so subscribers must copy whatever they need to
                // keep.
                if (MonTourUpdate.Count > 0)
                {
                	if (TourStatusEvent != null)
					{
                		TourStatusEvent(null, MonTourUpdate);
					}
					MonTourUpdate.Clear();
                }
			    MonTourUpdate = null;

				if (MonOffUpdate.Count > 0)
				{
					if (MonitorOffEvent != null)
					{
						MonitorOffEvent(null, MonOffUpdate);
					}
					MonOffUpdate.Clear();
				}
			    MonOffUpdate = null;

				// The audio event fires only when chnl differs from -1, and the AUDIO case always
				// sets it to an index in 0..15.
				if (CGIAudio.chnl != -1) // ->UpdateAudio
				{
					if(AudioEvent != null)
						AudioEvent(null, CGIAudio);
				}
				CGIAudio = null;

				// Screen division is raised only when a SCREEN value was given; PATTERN alone does
				// not raise it.
				if (!string.IsNullOrEmpty(CGIPSet.SCREEN))
				{
					if (MonDivEvent != null)
					{
						MonDivEvent(null, CGIPSet);
					}
				}
				CGIPSet = null;
				
				if (MonDispInfo.Count > 0)
				{
					if (MonInfoEvent != null)
					{
						MonInfoEvent(null, MonDispInfo);
					}
					MonDispInfo.Clear();
				}
				MonDispInfo = null;

				if (MonSetInf.Count > 0)
				{
					if (PSAPISettingEvent != null)
					{
						PSAPISettingEvent(null, MonSetInf);
					}
					MonSetInf.Clear();
				}
				MonSetInf = null;
			}
			writeLog("[CALL-CGIDecode]opeLive End", LogLevel.Debug);

			strCGIP = null;
		}

        /// <summary>Screen ID、Title</summary>
		/// <param name="strDispInfo">DispInfoParts</param>
		/// <returns></returns>
		private void opeDispInfo(string strDispInfo, ref clsMonDisp lMonDisp)
		{
			// The value holds the screen ID and the camera title separated by the six-character
			// encoded CR LF '%0D%0A'. The split happens before URL decoding, while the separator
			// can still be found. For example, 'A%0D%0ACam' gives ScreenID 'A' and CameraTitle
			// 'Cam'.
			int CutNum = strDispInfo.IndexOf("%0D%0A");
			// Without the separator, both fields of the holder stay as they were.
			if (CutNum == -1) return;

			string lScreenID = strDispInfo.Substring(0, CutNum);
			string lCameraTitle = strDispInfo.Substring(CutNum + 6, strDispInfo.Length - (CutNum + 6));

            // decode ex.->%e3%80%80 into ' '
			lScreenID = HttpUtility.UrlDecode(lScreenID);
			lCameraTitle = HttpUtility.UrlDecode(lCameraTitle);

			lMonDisp.ScreenID = lScreenID.Trim();
			lMonDisp.CameraTitle = lCameraTitle.Trim();
		}

		/// <summary>Device Type Acquisition</summary>
		/// <param name="model"></param>
		/// <returns></returns>
		private int getDeviceType(string model) {
			int deviceType = -1;                              //デバイスタイプ(未判別時は-1)
			// Null or empty models return -1 without any list test.
			if (!string.IsNullOrEmpty(model)) {
				// 機種名が「エンコーダー」の場合
				for (int i = 0; i < Encorder.Length; i++) {
					if (model.Contains(Encorder[i])) {
						deviceType = 3;                       // 🅴デバイス
						return deviceType;
					}
				}
				// 機種名が「レコーダー」の場合
				for (int i = 0; i < Recorder.Length; i++) {
					if (model.Contains(Recorder[i])) {
						deviceType = 4;                       // 🆁デバイス
						return deviceType;
					}
				}
				// 機種名がNDR/NVRの場合
				for (int i = 0; i < NDR.Length; i++) {
					// 'ND' also matches names such as 'NDR-HD3', so these are classed as type 1
					// before the HD3 test is reached. 'NDR-HD6' meets the recorder test first and
					// gives 4.
					if (model.Contains(NDR[i])) {
						deviceType = 1;                       // 🅰🆅デバイス
						return deviceType;
					}
				}
				// 機種名がHD3xxNWの場合
				for (int i = 0; i < HD3xxNW.Length; i++) {
					if (model.Contains(HD3xxNW[i])) {
						deviceType = 0;                       // 🆇デバイス
						return deviceType;
					}
				}
				// 機種名がEXACQの場合
				for (int i = 0; i < EXACQs.Length; i++) {
					if (model.Contains(EXACQs[i])) {
						deviceType = DEVICE_TYPE_ASR500;                       // ASR500
						return deviceType;
					}
				}
                // 機種名がVISVRの場合
                for (int i = 0; i < VISVR.Length; i++)
                {
                    if (model.Contains(VISVR[i]))
                    {
                        deviceType = DEVICE_TYPE_VISVR;                       // VIDEO INSIGHT
                        return deviceType;
                    }
                }
                
            }
			return deviceType;                                // 未判別
		}

		/// <summary>Playback CGI process</summary>
		/// <param name="strCGI">CGI</param>
		/// <returns></returns>
		private void opePlay(string strCGI)
		{
			int i,j;
			string[][] strCGIP;
			bool okPlay;
			int viewNum = 0;

			writeLog("[CALL-CGIDecode]opePlay Start", LogLevel.Debug);

			strCGIP = deciphermentCGI(strCGI);
			okPlay = chkCGI(strCGIP, State.Play);

			if (okPlay)
			{
				
				string IPs;
				int chNum=0;
				Dictionary<int, ClsPSAPISetting> MonSetInf = new Dictionary<int, ClsPSAPISetting>();
				Dictionary<int, clsMonDisp> MonDispInfo = new Dictionary<int, clsMonDisp>();
				clsAudio CGIAudio = new clsAudio();
                Dictionary<int, string> MonTourUpdate = new Dictionary<int, string>();

				// As in opeLive, results are gathered per view index and raised after the loop.
				for (i = 0; i < strCGIP.Length; i++)
				{
					string strCGIP_ = strCGIP[i][0];
					// Case numbers follow PlayParam: 0 PB_POS, 1 PORT, 2 PLAYCMD, 4 TIME, 7 STEP,
					// 10 TITLE, 11 DISPINFO, 12 USR, 13 PASSWD, 14 ALARM, 15 AUDIO, 16 MODEL and
					// 18 TOUR. 'TIMEF' is listed before 'TIME', so a TIMEF key stops at index 3
					// and is ignored instead of being read as TIME.
					for (j = 0; j < PlayParam.Length; j++)
					{
						if (strCGIP_.Contains(PlayParam[j]))
						{
							ClsPSAPISetting MonSetInfTem = new ClsPSAPISetting();
							clsMonDisp MonDispInfoTmp = new clsMonDisp();
							if (j <= 1) {  // PB_POS/Port
								// The 'IP4' in the key becomes 'IP' so that its digit is not
								// joined to the view digits.
								if (strCGIP_.Contains("IP4")) {
									strCGIP_ = strCGIP_.Replace("IP4", "IP");
								}
								viewNum = getNumInString(strCGIP_) - 1;
								if (viewNum < 0 || viewNum > 15) break; // Index out of range
								switch (j) {
									case 0:
										int index;
										string subString;
										// Unlike Live, a PB_POS value always sets the address,
										// with the channel taken after a '/' or set to 1 when
										// there is none. The device type is not changed here.
										if (strCGIP[i][1].Contains("/")) {
											index = strCGIP[i][1].IndexOf("/");
											IPs = strCGIP[i][1].Substring(0, index);
											subString = strCGIP[i][1].Substring(index + 1);
											chNum = getNumInString(subString);
											MonSetInfTem.IPAddress = IPs;
											MonSetInfTem.CHNo = chNum;
										}
										else {
											MonSetInfTem.IPAddress = strCGIP[i][1];
											MonSetInfTem.CHNo = 1;
										}
										if (MonSetInf.ContainsKey(viewNum)) {
                                            MonSetInf[viewNum].IPAddress = MonSetInfTem.IPAddress;
											MonSetInf[viewNum].CHNo = MonSetInfTem.CHNo;
										}
										else {
											MonSetInf.Add(viewNum, MonSetInfTem);
										}
										break;
									case 1:
										int portTem;
										// A non-numeric PORT value leaves the view without an
										// entry from this pair.
										if (!int.TryParse(strCGIP[i][1], out portTem)) break;
										MonSetInfTem.PortNo = portTem;
										if (MonSetInf.ContainsKey(viewNum)) {
											MonSetInf[viewNum].PortNo = MonSetInfTem.PortNo;
										}
										else {
											MonSetInf.Add(viewNum, MonSetInfTem);
										}
										break;
								}
								// This break leaves the table scan after PB_POS or PORT, so these
								// two never reach the switch below.
								break;
							}

							switch (j)
							{
								// PLAYCMD, TIME and STEP carry no view number and are copied onto
								// every view already collected. They therefore reach only views
								// from earlier PB_POS or PORT pairs, and they are dropped when no
								// view exists yet.
								case 2:
									MonSetInfTem.PLAYCMD = strCGIP[i][1];
									if (MonSetInf.Count > 0)
									{
										foreach (int key in MonSetInf.Keys)
										{
											MonSetInf[key].PLAYCMD = MonSetInfTem.PLAYCMD;
										}
									}
									break;
								case 4:
									MonSetInfTem.TIME = strCGIP[i][1];
									if (MonSetInf.Count > 0)
									{
										foreach (int key in MonSetInf.Keys)
										{
											MonSetInf[key].TIME = MonSetInfTem.TIME;
										}
									}
									break;
								case 7:
									int stepTem;
									if (int.TryParse(strCGIP[i][1], out stepTem))
									{
										MonSetInfTem.STEP = stepTem;
										if (MonSetInf.Count > 0)
										{
											foreach (int key in MonSetInf.Keys)
											{
												MonSetInf[key].STEP = MonSetInfTem.STEP;
											}
										}
									}
									break;
								case 10:
									// The remaining per-view parameters read the view number from
									// their own key, because viewNum may still hold the index from
									// an earlier pair.
									viewNum = getNumInString(strCGIP_) - 1;
									if (viewNum < 0 || viewNum > 15) break; // Index out of range
									string monTitleTem = HttpUtility.UrlDecode(strCGIP[i][1]);
									MonDispInfoTmp.TITLE = monTitleTem.Trim();
                                    if (MonDispInfo.ContainsKey(viewNum))
									{
										MonDispInfo[viewNum].TITLE = MonDispInfoTmp.TITLE;
									}
									else
									{
										MonDispInfo.Add(viewNum, MonDispInfoTmp);
									}
									break;
								case 11:
									viewNum = getNumInString(strCGIP_) - 1;
									if (viewNum < 0 || viewNum > 15) break; // Index out of range
									opeDispInfo(strCGIP[i][1], ref MonDispInfoTmp);
									if (MonDispInfo.ContainsKey(viewNum))
									{
										MonDispInfo[viewNum].ScreenID = MonDispInfoTmp.ScreenID;
										MonDispInfo[viewNum].CameraTitle = MonDispInfoTmp.CameraTitle;
									}
									else
									{
										MonDispInfo.Add(viewNum, MonDispInfoTmp);
									}
									break;
								case 12:
									viewNum = getNumInString(strCGIP_) - 1;
									if (viewNum < 0 || viewNum > 15) break; // Index out of range
									MonSetInfTem.USRName = strCGIP[i][1];
									if (MonSetInf.ContainsKey(viewNum))
									{
										MonSetInf[viewNum].USRName = MonSetInfTem.USRName;
									}
									else
									{
										MonSetInf.Add(viewNum, MonSetInfTem);
									}
									break;
								case 13:
									viewNum = getNumInString(strCGIP_) - 1;
									if (viewNum < 0 || viewNum > 15) break; // Index out of range
									MonSetInfTem.PassWD = strCGIP[i][1];
									if (MonSetInf.ContainsKey(viewNum))
									{
										MonSetInf[viewNum].PassWD = MonSetInfTem.PassWD;
									}
									else
									{
										MonSetInf.Add(viewNum, MonSetInfTem);
									}
									break;
								case 14:
									viewNum = getNumInString(strCGIP_) - 1;
									if (viewNum < 0 || viewNum > 15) break; // Index out of range
									if (MonDispInfo.ContainsKey(viewNum))
									{
										MonDispInfo[viewNum].ALARM = strCGIP[i][1];
									}
									else
									{
										MonDispInfoTmp.ALARM = strCGIP[i][1];
										MonDispInfo.Add(viewNum, MonDispInfoTmp);
									}
									break;
								case 15:
									viewNum = getNumInString(strCGIP_) - 1;
									if (viewNum < 0 || viewNum > 15) break; // Index out of range
									CGIAudio.chnl = viewNum;
									CGIAudio.AudioOnOff = strCGIP[i][1];
									break;
								case 16:
									// NDR-HD3 : HD3<Model of Rec>, NDR-NT3 : NT3<Model of Enc>
									viewNum = getNumInString(strCGIP_) - 1;
									if (viewNum < 0 || viewNum > 15) break;
									string tmpModel = HttpUtility.UrlDecode(strCGIP[i][1]);
									if (!MonSetInf.ContainsKey(viewNum))
									{
										MonSetInf.Add(viewNum, MonSetInfTem);
									}
									MonSetInf[viewNum].MODEL = tmpModel;
									// MODEL stores the URL-decoded value, but the type is chosen
									// from the raw value. Only types 0, 1, 4 and the two vendor
									// types are applied, so an encoder model (3) or an unknown
									// model leaves DeviceType as it was.
									int deviceType = getDeviceType(strCGIP[i][1]);
									if (deviceType == 4 || deviceType == 1 || deviceType == 0 || deviceType == DEVICE_TYPE_ASR500 || deviceType == DEVICE_TYPE_VISVR)
									{
										MonSetInf[viewNum].DeviceType = deviceType;
									}
									break;
								case 18:
									viewNum = getNumInString(strCGIP_) - 1;
									if (viewNum < 0 || viewNum > 15) break; // Index out of range
									// The indexer adds or replaces, so a later TOUR pair for the
									// same view wins.
									MonTourUpdate[viewNum] = strCGIP[i][1];
									break;
								default:
									break;
							}

							MonSetInfTem = null;
							MonDispInfoTmp = null;
							break;
						}
					}
				}

                // Play raises tour, audio, display info and settings events in that order, with no
                // monitor-off or screen-division event.
                if (MonTourUpdate.Count > 0)
                {
                	if (TourStatusEvent != null)
					{
                		TourStatusEvent(null, MonTourUpdate);
					}
					MonTourUpdate.Clear();
                }
			    MonTourUpdate = null;
                
                if (CGIAudio.chnl != -1)
				{
					if (AudioEvent != null)
						AudioEvent(null, CGIAudio);
				}
				CGIAudio = null;

				// Unlike opeLive, the display and setting collections are not cleared after their
				// events.
				if (MonDispInfo.Count > 0)
				{
					if (MonInfoEvent != null)
					{
						MonInfoEvent(null, MonDispInfo);
					}
				}

				if (MonSetInf.Count > 0 && PSAPISettingEvent != null)
				{
					PSAPISettingEvent(null, MonSetInf);
				}
			}
			writeLog("[CALL-CGIDecode]opePlay End", LogLevel.Debug);
			
			strCGIP = null;
		}

		/// <summary>AVMD CGI process</summary>
		/// <param name="strCGI"></param>
		/// <returns></returns>
		private void opeAVMD(string strCGI)
		{
			writeLog("[CALL-CGIDecode]opeAVMD Start", LogLevel.Debug);
			string[][] strCGIP = deciphermentCGI(strCGI);
			bool okAVMD = chkCGI(strCGIP, State.AVMD);
			if (okAVMD)
			{
				int i, j;
				// There is one object for the whole query, so when a parameter repeats, the last
				// one wins.
				clsAVMDInfo AVMDInfos = new clsAVMDInfo();

				for (i = 0; i < strCGIP.Length; i++)
				{
					string strCGIP_ = strCGIP[i][0];
					// Keys are matched by substring against 'ch', 'det1' to 'det5' and 'PAGE'. The
					// first match decides, and PAGE is ignored.
					for (j = 0; j < AVMDParam.Length; j++)
					{
						if (strCGIP_.Contains(AVMDParam[j]))
						{
							int iTmp;
							switch (j)
							{
								case 0:
									// The channel is 1-based in the query. A value that does not
									// parse leaves 0, which gives chnl -1.
									int.TryParse(strCGIP[i][1], out iTmp);
									AVMDInfos.chnl = iTmp - 1;
									break;
								// det1 to det5 fill det[0] to det[4] in order.
								case 1:
									AVMDInfos.det[0] = strCGIP[i][1];
									break;
								case 2:
									AVMDInfos.det[1] = strCGIP[i][1];
									break;
								case 3:
									AVMDInfos.det[2] = strCGIP[i][1];
									break;
								case 4:
									AVMDInfos.det[3] = strCGIP[i][1];
									break;
								case 5:
									AVMDInfos.det[4] = strCGIP[i][1];
									break;
								default:
									break;
							}
							break;
						}
					}
				}
				// The event fires whenever the query passes the check, even if no 'ch' pair was
				// present.
				if (AVMDInfoEvent != null)
				{
					AVMDInfoEvent(this, AVMDInfos);
				}
			}
			writeLog("[CALL-CGIDecode]opeAVMD End", LogLevel.Debug);
			strCGIP = null;
		}
        
		/// <summary>MonitorSync CGI process</summary>
		/// <param name="strCGI">CGI</param>
		/// <returns></returns>
		private void opeSyncPlay(string strCGI)
		{
			writeLog("[CALL-CGIDecode]opeSyncPlay Start", LogLevel.Debug);
			string[][] strCGIP = deciphermentCGI(strCGI);
			bool okSyncPlay = chkCGI(strCGIP, State.Sync);
			if (okSyncPlay)
			{
				int i, j;
				// Starts empty; only targetmon and SYNCPLAY are filled from the query.
				clsSyncPlayInfo syncInfo = new clsSyncPlayInfo();

				for (i = 0; i < strCGIP.Length; i++)
				{
					string strCGIP_ = strCGIP[i][0];
					for (j = 0; j < SyncParam.Length; j++)
					{
						// There is no break after a match, so a key is tested against every sync
						// name. targetmon and SYNCPLAY are stored as strings, and PAGE is ignored.
						if (strCGIP_.Contains(SyncParam[j]))
						{
							switch (j)
							{
								case 0:
									syncInfo.targetMon = strCGIP[i][1];
									break;
								case 1:
									syncInfo.SYNCPLAY = strCGIP[i][1];
									break;
								default:
									break;
							}
						}
					}
				}
				// Without a non-empty SYNCPLAY value nothing is raised, whatever targetmon holds.
				if (!string.IsNullOrEmpty(syncInfo.SYNCPLAY))
				{
					if (SyncPlayInfoEvent != null)
					{
						SyncPlayInfoEvent(this, syncInfo);
					}
				}
			}
			writeLog("[CALL-CGIDecode]opeSyncPlay End", LogLevel.Debug);
			strCGIP = null;
		}
        
		#region ****Compatible****
		/// <summary>Cut the CGI part out of the request line</summary>
		/// <param name="strCGI">CGIname</param>
		/// <param name="strCGIAfter">CGI after cutting</param>
		/// <returns></returns>
		private int divString(string strCGI, out string strCGIAfter)
		{
			int divPoint = 0;
			int endPoint = -1;
			
			// Only the first '/cgi-bin/' counts, and the cut runs from it to the next space. For
			// example, 'GET /cgi-bin/LIVE?SCREEN=11 HTTP/1.1' gives '/cgi-bin/LIVE?SCREEN=11',
			// which keeps the '/cgi-bin/' prefix.
			divPoint = strCGI.IndexOf(CGISTART);
			if (divPoint == -1)
			{
				// The whole input is passed out on failure, though the caller only logs the
				// failure.
				strCGIAfter = strCGI;
				return -1;
			}
			endPoint = strCGI.IndexOf(" ", divPoint);

			// With no space after the path, the rest of the line from '/cgi-bin/' is used. Both
			// branches yield the same text, because a line starting with '/cgi-bin/' has divPoint
			// 0.
			if(endPoint == -1)
			{
				if (!strCGI.StartsWith("/cgi-bin/"))
                {
                    strCGIAfter = strCGI.Substring(divPoint, strCGI.Length - divPoint);
                }
                else
                {
                    strCGIAfter = strCGI;
				}
			}
			else
			{
				strCGIAfter = strCGI.Substring(divPoint, endPoint - divPoint);
			}
   			return 0;
		}

		/// <summary>Split the Live&Play parameters into name/value pairs</summary>
		/// <param name="strCGI">CGIstring</param>
		/// <returns>Return=narrayCGIS</returns>
        private string[][] deciphermentCGI(string strCGI)
        {
            string[] strCGIPTem;
            string[][] strCGIP;
			
			int i = 0;
			int divPoint = -1;
			
			// An empty query still splits into one empty element, which becomes a single-item pair
			// that chkCGI rejects. A trailing '&' has the same effect.
			strCGIPTem = strCGI.Split('&');					// split by '&'
			if (strCGIPTem.Length == 0) return null;

			// The result has one slot per '&'-separated piece, filled in order, so the pairs keep
			// the query's order.
			strCGIP = new string[strCGIPTem.Length][];
			foreach (string strCGI_ in strCGIPTem)
			{
				string strFromBase64;
				string base64Strings;
				string changeStrings;
				// Keys beginning with 'USR' or 'PASSWD' carry Base64 values. The text after the
				// first '=' is decoded and put back in place of the encoded text. The pair is then
				// split at the first '=' only, so any '=' inside the decoded text stays in the
				// value.
				if (strCGI_.StartsWith(LiveParam[8]) || strCGI_.StartsWith(LiveParam[9]))
				{
					divPoint = strCGI_.IndexOf("=");
					if (divPoint != -1 && divPoint + 1 < strCGI_.Length)
					{
						base64Strings=strCGI_.Substring(divPoint+1,strCGI_.Length-(divPoint+1));
						try
						{
							strFromBase64 = fromBase64(base64Strings);
						}
						catch (FormatException)
						{
							// A value that is not valid Base64 turns the pair into a single
							// element, which makes chkCGI reject the whole query.
							strFromBase64 = null;
						}
						if (strFromBase64 != null)
						{
							changeStrings = strCGI_.Replace(base64Strings, strFromBase64);
							strCGIP[i] = changeStrings.Split(new char[] { '=' }, 2);    // split at the first '=', the value may hold more
						}
						else
						{
							strCGIP[i] = new string[] { strCGI_ };           // not a name/value pair
						}
					}
					else
					{
                        // A USR or PASSWD key with no '=', or with nothing after it, is split
                        // plainly, giving one element or an empty value.
                        strCGIP[i] = strCGI_.Split('=');                // split by '='
					}
				}
				else
				{
					// Other pairs are split at every '='. The handlers read only the first two
					// pieces, so any text after a second '=' in a value is dropped.
					strCGIP[i] = strCGI_.Split('=');                // split by '='
				}
				i++;
			}
			strCGIPTem = null;
			return strCGIP;
		}

		/// <summary>Base64 decode</summary>
		/// <param name="strOrigin">Base64 string</param>
		/// <returns></returns>
		private string fromBase64(string strOrigin)
		{
			byte[] output = Convert.FromBase64String(strOrigin);
			// The decoded bytes are read as ASCII, so any byte above 127 becomes '?'.
			// Convert.FromBase64String throws FormatException on bad input, which deciphermentCGI
			// catches.
			return Encoding.ASCII.GetString(output);
		}

		/// <summary>Get the number contained in a string</summary>
		private int getNumInString(string str)
		{
			int intNUm = 0;
			Regex r = new Regex("[0-9]", RegexOptions.IgnoreCase);
			// Every digit anywhere in the string is concatenated, so 'PORT12' gives 12 and 'A1B2'
			// also gives 12. No digits, or a digit run too long for an int, leaves 0.
			MatchCollection mc = r.Matches(str);
			if (mc.Count != 0)
			{
				string strNum = string.Empty;
				for (int i = 0; i < mc.Count; i++)
				{
					strNum += mc[i].Value;
				}
				int.TryParse(strNum, out intNUm);
			}
			return intNUm;
		}
		#endregion

		#region **Log Output**

		/// <summary>
		/// <para>ログ出力</para> 
		/// OutputLog()メソッドが呼び出されます<br />
		/// </summary>
		/// <param name="mes">ログに出力するメッセージ</param>
		/// <param name="loglevel">ログレベル</param>
		private void writeLog(string mes, LogLevel loglevel)
		{
			OutputLog.OutputLog(mes, loglevel);
        }
		#endregion

		#endregion
		private static object syncObject = new object();
    }
}
