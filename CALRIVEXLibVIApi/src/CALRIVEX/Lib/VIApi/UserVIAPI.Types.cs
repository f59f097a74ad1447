/*
 * Declares the private records, enums and delegate shapes used inside the UserVIAPI control, and
 * its designer setup. It also holds the public EventArgs classes the control hands to event
 * handlers, and plain value classes for server, device, camera, audio and preset data, most with
 * default and copy constructors. A Base64 helper falls back to UTF-8 when the named encoding
 * cannot be loaded. VIDecodingSession stores stream parameters without building a decoder, creates
 * one in Init, builds it lazily on the first Decode whose size matches, and closes it on request
 * or in its finalizer. AsyncRequestObject pairs a cancellation source with a task and a socket for
 * one pending request.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Net.Sockets;
using System.Collections.Concurrent;
//for decoder
using Videoinsight.LIB;

namespace CALRIVEX.Lib.VIApi
{
    #region StructAndEnum

    public partial class UserVIAPI : UserControl
	{
        /// <summary>
        /// One title drawing request; MonitorInfoInternal keeps these in a table keyed by int. Both
        /// string fields start as String.Empty, so a new instance never holds a null text or font.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        private class TitleOperaionInfo
        {
            public int command;
            public String text = String.Empty;
            public int xPosition;
            public int yPosition;
            public int align;
            public String font = String.Empty;
            public int fontSize;
            public int foreColor;
            public int borderColor;
            public int style;
            public TitleOperaionInfo()
            {
            }
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        private class FrameInfo
        {
            /// <summary>
            /// Raw pointer to a frame, kept with its pixel size, the source camera and the time it
            /// belongs to; nothing in this class allocates or releases the pointer.
            /// </summary>
            public IntPtr frame;
            public int width;
            public int height;
            public int cameraID;
            public DateTime frameTime;
            public FrameInfo() 
            {
            }
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        private class StartEndDateTime
        {
            public DateTime start;
            public DateTime end;

            public StartEndDateTime() 
            {
            }
        };
        /// <summary>
        /// Time range with a recording type and two flags that mark whether the start and the end
        /// were adjusted.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        private class StartEndDateTimeAndRecType
        {
            public DateTime start;
            public DateTime end;
            public int rectype;
            public bool fAdjustStart;
            public bool fAdjustEnd;
            public StartEndDateTimeAndRecType()
            {
            }
        };

        /// <summary>
        /// Public start and end pair; the two delegate signatures below exchange lists of it.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
        public struct DataInfo
        {
            public DateTime start;
            public DateTime end;
        };

        /// <summary>
        /// Groups the Direct3D 9 related pointers, each starting as IntPtr.Zero, with the last
        /// width and height.
        /// </summary>
        private class D3D9Info
        {
            public IntPtr pD3D9 = IntPtr.Zero;
            public IntPtr pD3DPresent = IntPtr.Zero;
            public IntPtr pDevice = IntPtr.Zero;
            public IntPtr pOffScreen = IntPtr.Zero;
            public int lastWidth;
            public int lastHeight;
            public D3D9Info()
            {
            }
        };

#pragma warning disable 0169
        private enum EventEnable
        {
            Disable = 0,
            Enable = 1,
        };

        /// <summary>
        /// Takes a camera index, start and end as strings and a flag, fills a video list and an
        /// audio list through ref, and returns an int status.
        /// </summary>
        private delegate int DelegateSearchVideoAudioList(uint CameraIndex, string start, string end, uint flag, ref List<UserVIAPI.DataInfo> vList, ref List<UserVIAPI.DataInfo> aList);
        /// <summary>
        /// Takes two DataInfo lists and writes a combined result into the third list through ref,
        /// returning an int status.
        /// </summary>
        private delegate int DelegateIntersectVideoAudioList(List<UserVIAPI.DataInfo> list1, List<UserVIAPI.DataInfo> list2, ref List<UserVIAPI.DataInfo> listnew);

        private struct MetaData
        {
            public int CameraID;
            public int ServerID;
            public int FileID;
            public int TotalFrames;
            public DateTime StartTime;
            public DateTime EndTime;
            public int RecordingType;
            public bool Flag;
            public int FileManipulationStatus;
        };

        private enum DirectionType
        {
            Normal = 0,
            Reverse = 1,
        };

        /// <summary>
        /// Display back end choices; the values 0, 1 and 2 are explicit, so they remain stable if
        /// members are reordered.
        /// </summary>
        public enum DispModeType
        {
            GDI = 0,
            Direct3D9 = 1,
            GDIplus = 2
        };

        /// <summary>
        /// All codes are negative: -1 through -24 form a continuous run, and Exception sits apart
        /// at -100.
        /// </summary>
        public enum ErrorType
        {
            ParameterError = -1,
            DllNotFound = -2,
            OpenError = -3,
            AlreadyOpened = -4,
            NotOpenedYet = -5,
            APIError = -6,
            WindowError = -7,
            LoginFailed = -8,
            GetDeviceInfoError = -9,
            GetDeviceIDError = -10,
            GetCameraInfoError = -11,
            GetCameraIDError = -12,
            ServerDisconnect = -13,
            CameraDisconnect = -14,
            ServerStorageAlarm = -15,
            LiveStartError = -16,
            ServerConfigNotification = -17,
            DirectoryNotExist = -18,
            DownloadError = -19,
            GetAudioIDError = -20,
            GetAudioInfoError = -21,
            GetRecvStreamError = -22,
            GetAudioDataError = -23,
            SetAudioFrameError = -24,
            Exception = -100
        };

        private struct DownloadInfo
        {
            public int    camera;
            public DateTime start;
            public DateTime end;
            public string filepath;
        };

        /// <summary>
        /// Internal counterpart of MonitorInfo: it keeps the public record together with the last
        /// display time, a window procedure delegate and the previous procedure pointer, an image
        /// pointer, and the title table.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        private struct MonitorInfoInternal
        {
            public MonitorInfo BaseInfo;
            public DateTime LastDispTime;
            public UA.WndProcDelegate NewWndPorc;
            public IntPtr OriginalWndPorc;
            public IntPtr DispImage;
            public Dictionary<int, TitleOperaionInfo> TitleOperationInfoTable;
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public struct MonitorInfo
        {
            public IntPtr WindowHandle;
            public uint CameraID;
            public bool Current;
            public String FrameTime;
            public int ResolutionHeight;
            public int ResolutionWidth;
            public int PicturePosTopX;
            public int PicturePosTopY;
            public int PicturePosBottomX;
            public int PicturePosBottomY;
            public int FastLiveMode;
            public int AudioRcvEnable;
        };

        /// <summary>
        /// Control states grouped by operation prefix (LIVE, SEARCH_, DOWNLOAD_, PLAY_); values are
        /// implicit, starting at 0 with NO_OPERATION.
        /// </summary>
        private enum MyStateType
        {
            NO_OPERATION,
            LIVE,
            SEARCH_SEARCHING,
            SEARCH_COMPLETE,
            DOWNLOAD_SEARCHING,
            DOWNLOAD_DOWNLOADING,
            DOWNLOAD_COMPLETE,
            PLAY_SEARCHING,
            PLAY_GOING,
            PLAY_PAUSE,
            PLAY_END,
            PLAY_JUMPSEARCH,
            PLAY_NEXTFRAME_READY,
            PLAY_PREVFRAME_READY
        };

        /// <summary>
        /// PTZ command codes with explicit values 0 through 14; Stop is 0.
        /// </summary>
        public enum PTZControl
        {
          Stop=0                     
			,PanLeft=1        
			,PanRight=2       
			,TiltDown=3       
			,TiltUp=4         
			,LeftUp=5         
			,RightUp=6        
			,LeftDown=7       
			,RightDown=8      
			,ZoomOut=9        
			,ZoomIn=10        
			,ShutterOpen=11   
			,ShutterClose=12  
			,FocusFar=13      
			,FocusNear=14     
		};

        /// <summary>
        /// Playback commands with implicit values, from StopPlay = 0 to PRecord = 11.
        /// </summary>
        private enum PlayControlType
        {
            StopPlay
            ,StopLive
            ,StopFilePlay
            ,Pause
            ,Play
            , RevPlay
            ,NFrame
            ,PFrame
            ,HiSpeed
            ,HiSpeedRev
            ,NRecord
            ,PRecord
        };

        /// <summary>
        /// Speed steps are powers of two: Step n equals 2 to the power n-1, so Step1 = 1 and Step5
        /// = 16.
        /// </summary>
        private enum PlaySpeedState
        {
            Step1=1,
            Step2=2,
            Step3=4,
            Step4=8,
            Step5=16
        }

        private struct RecordSeparatedTime
        {
            public DateTime dt;
            public bool isStart;
            public bool isValid;
        }

        /// <summary>
        /// Parameters of one search; syncmode uses the same 0 and 1 values as SyncModeType.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        private struct SearchInfo
        {
            public int cameraID;
            public DateTime startTime;
            public DateTime endTime;
            public uint type;
            public int syncmode;//0:sync 1:async
        };

        /// <summary>
        /// Bit flags: MASK is 260 = 4 | 256, the union of SCH and VMD, so value &amp; MASK keeps
        /// only these two bits.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames")]
        [Flags]
        public enum SearchType : uint
        {
            SCH = 4u,
            VMD = 256u,
            MASK = 260u
        };

        public enum SyncModeType
        {
            Sync=0,
            Async=1
        }

#pragma warning restore 0169

        #endregion

        #region Initialize Component

        /// <summary>
        /// Designer setup: SuspendLayout and ResumeLayout(false) apply the property changes as one
        /// batch without forcing a layout pass at the end.
        /// </summary>
        private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// UserVIAPI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Purple;
			this.Name = "UserVIAPI";
			this.ResumeLayout(false);
		}
		
		#endregion
    }

	/// <summary>
	/// Error payload; the constructor wraps the server address and camera id array in a DetailCls.
	/// </summary>
	public class ErrorArgs : EventArgs
	{
		private int _ErrorCode;
		private String _Description;
		private DetailCls _Detail;

		/// <summary>
		/// The id array is stored by reference, so changing it later also changes what
		/// Detail.CameraID returns.
		/// </summary>
		public ErrorArgs(int errorCode, String description, String ipa, uint[] id)
		{
			_ErrorCode = errorCode;
			_Description = description;
			_Detail = new DetailCls(ipa, id);
		}
		public int ErrorCode
		{
			get { return _ErrorCode; }
		}
		public String Description
		{
			get { return _Description; }
		}
		public DetailCls Detail
		{
			get { return _Detail; }
		}

        public class DetailCls
        {
            public String ServerIPA;
            public uint[] CameraID;
            /// <summary>
            /// The default constructor chains to an empty address and a one-element array, so
            /// CameraID is never null after default construction.
            /// </summary>
            public DetailCls()
                : this("", new uint[1])
            {
            }
            public DetailCls(String ipa, uint[] id)
            {
                ServerIPA = ipa;
                CameraID = id;
            }
        }
	}

	/// <summary>
	/// Mouse payload; Button and Shift are plain ints whose values follow buttonVal and shiftVal.
	/// </summary>
	public class MouseArgs : EventArgs
	{
		/// <summary>
		/// Button values work as bits: LR = 3 is L | R, and M = 4 is a separate bit.
		/// </summary>
		public enum buttonVal : short
		{
			NONE = 0			// none of buttons
			,L = 1				// Left button
			,R = 2				// Right button
			,LR = 3				// Left and right button
			,M = 4				// middle button
		};
		/// <summary>
		/// SHIFT_CTRL = 3 is SHIFT | CTRL.
		/// </summary>
		public enum shiftVal : short
		{
			NONE = 0			// none of keys
			,SHIFT = 1          // shift key
			,CTRL = 2			// control key
			,SHIFT_CTRL = 3		// shift key and control key
		};

		private int _Button;
		private int _Shift;
		private int _Wheel;
		private int _X;
		private int _Y;

		public MouseArgs(int button, int shift, int wheel, int x, int y)
		{
			_Button = button;
			_Shift = shift;
			_Wheel = wheel;
			_X = x;
			_Y = y;
		}
		public int Button
		{
			get { return _Button; }
		}
		public int Shift
		{
			get { return _Shift; }
		}
		public int Wheel
		{
			get { return _Wheel; }
		}
		public int X
		{
			get { return _X; }
		}
		public int Y
		{
			get { return _Y; }
		}
	}

	/// <summary>
	/// Status holds an int taken from statusValue, which counts up from Stop = 0 to Pause = 5.
	/// </summary>
	public class PlayStatusArgs : EventArgs
	{
		public enum statusValue : int
		{
			Stop
			,Play
			,PlayRev
			,HiSpeedPlay
			,HiSpeedPlayRev
			,Pause
		};

		private int _Status;

		public PlayStatusArgs(int status)
		{
			_Status = status;
		}
		public int Status
		{
			get { return _Status; }
		}
	}

	/// <summary>
	/// Recording segment notice: the type is a long from recTypeValue, both times are strings, and
	/// each time has its own DST flag of type long.
	/// </summary>
	public class RecordStatus : EventArgs
	{
		public enum recTypeValue:long
		{
			start=1	// 開始セグメント
			,end=2	// 一部の途中のセグメント
        };

		private long _RecType;
		private String _RecTime;
		private long _IsDst;
		private String _NextRecTime;
		private long _IsDstNext;

		public RecordStatus(long recType, String recTime, long isDst, String nextRecTime, long isDstNext)
		{
			_RecType = recType;
			_RecTime = recTime;
			_IsDst = isDst;
			_NextRecTime = nextRecTime;
			_IsDstNext = isDstNext;
		}
		public long RecType
		{
			get { return _RecType; }
		}
		public String RecTime
		{
			get { return _RecTime; }
		}
		public long IsDst
		{
			get { return _IsDst; }
		}
		public String NextRecTime
		{
			get { return _NextRecTime; }
		}
		public long IsDstNext
		{
			get { return _IsDstNext; }
		}
	}

	/// <summary>
	/// Status follows statusValue (0 for no download, 1 for downloading); Audio is a separate int.
	/// </summary>
	public class DownloadStatus : EventArgs
	{
		public enum statusValue:int
		{
			NoDownload=0
			,Downloading=1
		};
		private int _Status;
		private int _Audio;

		public DownloadStatus(int status, int audio)
		{
			_Status = status;
			_Audio = audio;
		}
		public int Status
		{
			get { return _Status;}
		}
		public int Audio
		{
			get { return _Audio; }
		}
	}

	/// <summary>
	/// Alarm payload. The constructor stores the Camera and CameraIndex arrays by reference,
	/// without copying them.
	/// </summary>
	public class AlarmType : EventArgs
	{
		public enum UserAlarm:int
		{
			/// <summary>
			/// Every code is an offset from Invalid = 1000, so Motion = 1006 and EventLink = 1049;
			/// the search and cache markers start at 2000 (StartSearch) and run to 2003 (EndCache).
			/// </summary>
			Invalid					= 1000
			,Discover				= (Invalid+1)
			,Login					= (Invalid+2)
			,Config					= (Invalid+3)
			,Status					= (Invalid+4)
			,VideoLoss				= (Invalid+5)
			,Motion					= (Invalid+6)
			,Connected				= (Invalid+7)
			,LiveVideo				= (Invalid+8)
			,StoredVideo			= (Invalid+9)
			,SoftTrigger			= (Invalid+10)	//CS->PS only used in Alert
			,InputTrigger			= (Invalid+11)	//CS->PS only used in Alert
			,Display				= (Invalid+12)
			,SearchComplete			= (Invalid+13)
			,Temperature			= (Invalid+14)
			,License				= (Invalid+15)
			,DeviceFail				= (Invalid+16)
			,StorageAlarm			= (Invalid+17)
			,DeviceButton			= (Invalid+18)
			,LicensePacket			= (Invalid+19)
			,CoreThrottling			= (Invalid+20)
			,DeviceFanFail			= (Invalid+21)
			,SysMgmt				= (Invalid+22)
			,UpdateStatus			= (Invalid+23)
			,MetaDataSearch			= (Invalid+24)
			,SoftTriggerSearch		= (Invalid+25)
			,InputTriggerSearch		= (Invalid+26)
			,ArchiveAlarm			= (Invalid+27)
			,SensorAlarm			= (Invalid+28)
			,SensorChange			= (Invalid+29)
			,ArchiveChange			= (Invalid+30)
			,ArchiveTaskAlarm		= (Invalid+31)
			,LiveAudio				= (Invalid+32)
			,SearchResponse			= (Invalid+33)
			,StoredAudio			= (Invalid+34)
			,LiveSerial				= (Invalid+35)
			,SerialKeyword			= (Invalid+36)
			,ContentAgeAlarm		= (Invalid+37)
			,StoredSerial			= (Invalid+38)
			,SoftTriggerCreated		= (Invalid+39)
			,BinaryData				= (Invalid+40)
			,AuditData				= (Invalid+41)
			,TimeTrigger			= (Invalid+42)
			,TimeTriggerCreated		= (Invalid+43)
			,TimeTriggerUpdated		= (Invalid+44)
			,TimeTriggerDeleted		= (Invalid+45)
			,SettingsExport			= (Invalid+46)
			,SpaceLimitReached		= (Invalid+47)
			,StorageAge				= (Invalid+48)
			,EventLink				= (Invalid+49)

			,StartSearch			= (Invalid+1000)
			,EndSearch				= (Invalid+1001)
			,StartCache				= (Invalid+1002)
			,EndCache				= (Invalid+1003)
		}

		private int _Param;
		private int _Value;
		private uint _Length;
		private uint[] _Camera;
		private int _Time;
		private UInt16 _Ms;
		private byte _Type;
		private byte _Flags;
		private uint _Trigger;
		private int _TimeEnd;
		private UInt16 _MsEnd;
		private int[] _CameraIndex;

		public AlarmType(int Param, int Value, uint Length, uint[] Camera, int Time, UInt16 Ms, byte Type, byte Flags, uint Trigger, int TimeEnd, UInt16 MsEnd, int[] CameraIndex)
		{
			_Param = Param;
			_Value = Value;
			_Length = Length;
			_Camera = Camera;
			_Time = Time;
			_Ms = Ms;
			_Type = Type;
			_Flags = Flags;
			_Trigger = Trigger;
			_TimeEnd = TimeEnd;
			_MsEnd = MsEnd;
			_CameraIndex = CameraIndex;
		}
		public int Param
		{
			get { return _Param; }
		}
		public int Value
		{
			get { return _Value; }
		}
		public uint Length
		{
			get { return _Length; }
		}
		public uint[] Camera
		{
			get { return _Camera; }
		}
		public int Time
		{
			get { return _Time; }
		}
		public UInt16 Ms
		{
			get { return _Ms; }
		}
		public byte Type
		{
			get { return _Type; }
		}
		public byte Flags
		{
			get { return _Flags; }
		}
		public uint Trigger
		{
			get { return _Trigger; }
		}
		public int TimeEnd
		{
			get { return _TimeEnd; }
		}
		public UInt16 MsEnd
		{
			get { return _MsEnd; }
		}
		public int[] CameraIndex
		{
			get { return _CameraIndex; }
		}
	}

	/// <summary>
	/// Search state notice; values are -1 (not searching), 0 (searching) and 1 (complete).
	/// </summary>
	public class SearchStatus : EventArgs
	{
		public enum SearchStatusType : int
		{
			NotSearching = -1,
			Searching = 0,
			SearchComplete = 1 //result are already returned
		};

		/// <summary>
		/// The -1 initializer is always replaced, because the only constructor assigns st.
		/// </summary>
		private int _Status = -1;

		public SearchStatus(int st)
		{
			_Status = st;
		}
		public int Status
		{
			get { return _Status; }
		}
	}

	/// <summary>
	/// Converts between text and Base64 using one encoding chosen once at construction.
	/// </summary>
	public class MyBase64str
	{
		private Encoding enc;
		/// <summary>
		/// Any failure to resolve the encoding name, such as an unknown name, is caught and UTF-8
		/// is used instead, so enc is never left null.
		/// </summary>
		public MyBase64str(string encStr)
		{
			try
			{
				enc = Encoding.GetEncoding(encStr);
			}
            catch
			{
				enc = Encoding.UTF8;
			}
		}
		/// <summary>
		/// Gets the text's bytes in the chosen encoding and Base64-encodes them; with UTF-8, "AB"
		/// gives bytes 0x41 0x42 and the result "QUI=".
		/// </summary>
		public string Encode(string str)
		{
			try
			{
				return System.Convert.ToBase64String(enc.GetBytes(str));
			}
            catch (Exception e)
			{
                // On any failure, for example a null input, the exception is traced and "" is
                // returned, so callers cannot tell a failure from empty input.
                Trace.WriteLine("Lib_VIAPI.MyBase64str.Encode  Exception caught. [" + e.ToString() + "] ");
                return "";
			}
		}
		/// <summary>
		/// Inverse of Encode: Base64 to bytes, then bytes to text in the same encoding.
		/// </summary>
		public string Decode(string str)
		{
			try
			{
				return enc.GetString(System.Convert.FromBase64String(str));
			}
            catch (Exception e)
			{
                // Malformed Base64 throws FormatException, which lands here and yields "".
                Trace.WriteLine("Lib_VIAPI.MyBase64str.Decode  Exception caught. [" + e.ToString() + "] ");
                return "";
			}
		}
	}

    /// <summary>
    /// サーバのモデル情報
    /// </summary>
    public class ServerInfo
    {
        /// <summary>
        /// コンストラクタ（defalt）
        /// </summary>
        public ServerInfo()
        {
            // Strings start as "" and numbers as 0, so a default instance holds no null strings.
            ServerName = "";
            ServerSerial = "";
            TimeZone = "";
            IsServerDST = 0;
            Version = "";
            Model = "";
            PackageType = "";
            MemoryThrottle = 0;
            IsEnterpriseEx = 0;
            IsEnterprise = 0;
            IsRestricted = 0;
            LicenseExpiration = 0;
            LicensedMac = "";
        }

        /// <summary>
        /// Field-by-field copy; strings are immutable, so the copy does not change when the
        /// source's fields are reassigned. A null argument throws NullReferenceException.
        /// </summary>
        public ServerInfo(ServerInfo info)
        {
            ServerName = info.ServerName;
            ServerSerial = info.ServerSerial;
            TimeZone = info.TimeZone;
            IsServerDST = info.IsServerDST;
            Version = info.Version;
            Model = info.Model;
            PackageType = info.PackageType;
            MemoryThrottle = info.MemoryThrottle;
            IsEnterpriseEx = info.IsEnterpriseEx;
            IsEnterprise = info.IsEnterprise;
            IsRestricted = info.IsRestricted;
            LicenseExpiration = info.LicenseExpiration;
            LicensedMac = info.LicensedMac;
        }

        public String ServerName;
        public String ServerSerial;
        public String TimeZone;
        public int IsServerDST;
        public String Version;
        public String Model;
        public String PackageType;
        public int MemoryThrottle;
        public int IsEnterpriseEx;
        public int IsEnterprise;
        public int IsRestricted;
        public int LicenseExpiration;
        public String LicensedMac;
    }

    /// <summary>
    /// デバイス情報構造体
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// コンストラクタ（defalt）
        /// </summary>
        public DeviceInfo()
        {
            DeviceName = "";
            DeviceID = 0;
            IPA = "";
            // The default port is 80; all other text fields start as "".
            Port = 80;
            Serial = "";
            UserID = "";
            Password = "";
            Firmware = "";
        }
        /// <summary>
        /// コンストラクタ（copy）
        /// </summary>
        public DeviceInfo(DeviceInfo info)
        {
            DeviceName = info.DeviceName;
            DeviceID = info.DeviceID;
            IPA = info.IPA;
            Port = info.Port;
            Serial = info.Serial;
            UserID = info.UserID;
            Password = info.Password;
            Firmware = info.Firmware;
        }


        public String DeviceName;
        public int DeviceID;
        public String IPA;
        public uint Port;
        public String Serial;
        public String UserID;
        public String Password;
        public String Firmware;
    }

	public class CameraInfo
	{
        /// <summary>
        /// 画像圧縮フォーマットの列挙体
        /// </summary>
		public enum FormatType
		{
			JPEG	=0
			,MPEG1	=1
			,MPEG2	=2
			,H263	=3
			,MPEG4	=4
            ,H264	=5
		}

        /// <summary>
        /// コンストラクタ（defalt）
        /// </summary>
        public CameraInfo()
        {
            CameraName = "";
            CameraID = 0;
            DeviceID = 0;
            Format = 0;
            WidthResolution = 0;
            HeightResolution = 0;
            Quality = 0;
            PTZ = 0;
            Framerate = 0;
            Type = "";
            IsCameraEnabled = 0;
            Ch = 0;
        }

        /// <summary>
        /// コンストラクタ（copy）
        /// </summary>
        public CameraInfo(CameraInfo info)
        {
            CameraName = info.CameraName;
            CameraID = info.CameraID;
            DeviceID = info.DeviceID;
            Format = info.Format;
            WidthResolution = info.WidthResolution;
            HeightResolution = info.HeightResolution;
            Quality = info.Quality;
            PTZ = info.PTZ;
            Framerate = info.Framerate;
            Type = info.Type;
            IsCameraEnabled = info.IsCameraEnabled;
            Ch = info.Ch;
        }

		public String CameraName;
		public int CameraID;
		public int DeviceID;
		public int Format;
		public int WidthResolution;
		public int HeightResolution;
		public int Quality;
		public int PTZ;
		public int Framerate;
		public String Type;
		public int IsCameraEnabled;
		public uint Ch;
	}


    public class MultiStreamCameraInfo
    {
        /// <summary>
        /// コンストラクタ（defalt）
        /// </summary>
        public MultiStreamCameraInfo()
        {
            CameraID = 0;
            IsPrimary = 0;
            ParentCameraID = 0;
            IsCropped = 0;
        }

        /// <summary>
        /// コンストラクタ（copy）
        /// </summary>
        public MultiStreamCameraInfo(MultiStreamCameraInfo info)
        {
            CameraID = info.CameraID;
            IsPrimary = info.IsPrimary;
            ParentCameraID = info.ParentCameraID;
            IsCropped = info.IsCropped;
        }

        public uint CameraID;
        public uint ParentCameraID;
        public int IsPrimary;
        public int IsCropped;

        //stream params bellow

        public String CameraName;
        public uint DeviceID;
        public int Format;
        public int WidthResolution;
        public int HeightResolution;
        public int Quality;
        public int PTZ;
        public int Framerate;
        public String Type;
        public int IsCameraEnabled;
        public uint Ch;

    }

    public class AudioInfo
    {
        /// <summary>
        /// 音声圧縮フォーマットの列挙体
        /// </summary>
        public enum AudioFormat
        {
            AudioFormatNone = -1,
            AudioFormatPCM = 0,                	//!< Standard PCM format(WAVE_FORMAT_PCM)
            AudioFormatADPCM = 1,              	//!< Standard ADPCM format(WAVE_FORMAT_ADPCM)
            AudioFormatMP2 = 2,               	//!< MP2 format(WAVE_FORMAT_MPEG)
            AudioFormatMP3 = 3,               	//!< MP3 format(WAVE_FORMAT_MPEGLAYER3)
            AudioFormatAAC = 4,                	//!< AAC format
            AudioFormatG726 = 5                	//!< G726 format
        };
        /// <summary>
        /// 音声のタイプの列挙体
        /// </summary>
        [Flags]
        public enum AudioType
        {
            AudioTypeEnabled = 1,		//!< can transmit a captured data
            AudioTypeIN = 2,		//!< input device(microphone)
            AudioTypeOUT = 4		//!< output device(speaker)
        };

        /// <summary>
        /// コンストラクタ（defalt）
        /// </summary>
        public AudioInfo()
        {
            DeviceID = 0;
            AudioID = 0;
            Name = String.Empty;
            Type = 0;
            Format = 0;
            SamplesPerSecond = 0;
            BitsPerSecond = 0;
            SamplesPerBuffer = 0;
        }
        /// <summary>
        /// コンストラクタ（copy）
        /// </summary>
        public AudioInfo(AudioInfo info)
        {
            DeviceID = info.DeviceID;
            AudioID = info.AudioID;
            Name = info.Name;
            Type = info.Type;
            Format = info.Format;
            SamplesPerSecond = info.SamplesPerSecond;
            BitsPerSecond = info.BitsPerSecond;
            SamplesPerBuffer = info.SamplesPerBuffer;
        }

        public int DeviceID;
		public int AudioID;
		public String Name;
		public int Type;
		public int Format;
		public int SamplesPerSecond;
		public int BitsPerSecond;
		public int SamplesPerBuffer;
	}

	public class PresetInfo
	{
        /// <summary>
        /// Copies the name and id from an IPCPreset.
        /// </summary>
        public PresetInfo( IPCPreset info)
        {
            PresetName = info.PresetName;
            PresetID = info.PresetID;
        }

        /// <summary>
        /// Returns the name with surrounding whitespace removed; a null PresetName throws
        /// NullReferenceException.
        /// </summary>
        public override string ToString()
        {
            return PresetName.Trim();
        }

        public String PresetName;
		public int PresetID;
	}
}

// object for decoder
public class VIDecodingSession
{
    /// <summary>
    /// Stays null until Init succeeds, and is set back to null by CloseDecoder.
    /// </summary>
    private Videoinsight.LIB.VI_Decoder m_decoder = null;
    private int m_cameraID;
    private int m_width;
    private int m_height;
    private Videoinsight.LIB.VITypes.StreamingMode m_codec;
    private bool m_useHWCodec ;


    /// <summary>
    /// Exposes the current decoder, which may be null before Init or after CloseDecoder.
    /// </summary>
    public Videoinsight.LIB.VI_Decoder Decoder { 
        get { 
            return m_decoder; 
        } 
    }

    /// <summary>
    /// Only records the parameters and casts the byte codec to StreamingMode; no decoder is created
    /// until Init or Decode.
    /// </summary>
    public VIDecodingSession(int cameraID, int width, int height, byte codec, bool usehwcodec = false)
    {
        m_decoder = null;
        m_cameraID = cameraID;
        m_width = width;
        m_height = height;
        m_codec = (Videoinsight.LIB.VITypes.StreamingMode)codec;
        m_useHWCodec = usehwcodec;
    }

    /// <summary>
    /// The finalizer closes any decoder still open; calling CloseDecoder earlier makes this a
    /// no-op.
    /// </summary>
    ~VIDecodingSession()
    {
        CloseDecoder();
    }

    /// <summary>
    /// Safe to call more than once: after the first close the field is null and later calls do
    /// nothing.
    /// </summary>
    public void CloseDecoder()
    {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'VI_Decoder.Close()' is unsupported on: 'windows', 'windows'
        if (m_decoder != null)
        {
            m_decoder.Close();
            m_decoder = null;
        }
#pragma warning restore CA1416
    }

    /// <summary>
    /// Maps the stored codec to a FourCC value, closes any previous decoder so that only one
    /// exists, then asks MediaShare for a new one using the stored size and hardware flag.
    /// </summary>
    public bool Init()
    {
        Videoinsight.LIB.MediaShare.FourCCValue fourcc = Videoinsight.LIB.MediaShare.StreamingMode2Fourcc(m_codec);
        CloseDecoder();

        m_decoder = Videoinsight.LIB.MediaShare.GetDecoder(m_width, m_height, (Int16)24, (Int16)24, fourcc, Videoinsight.LIB.MediaShare.FourCCValue.FOURCC_DONT_USE, (Int16)25, (Int16)1,
            Videoinsight.LIB.VI_Decoder.CodecsType.VI_INTERNAL_CODEC, true,
            useHWCodec : m_useHWCodec
            );

        // Success means GetDecoder returned a non-null decoder.
        bool result = false;
        if (m_decoder != null)
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Stores the new size and codec first, so the following Init builds the decoder from them.
    /// </summary>
    public bool Init(int width, int height, byte codec)
    {
        m_width = width;
        m_height = height;
        m_codec = (Videoinsight.LIB.VITypes.StreamingMode)codec;

        return Init();
    }

    /// <summary>
    /// Returns true only when width, height and codec all equal the stored values; on a mismatch it
    /// traces both sets of values and returns false, leaving the decoder unchanged.
    /// </summary>
    public bool Check(int width, int height, byte codec)
    {
        if ((m_width == width) && (m_height == height) && (((Videoinsight.LIB.VITypes.StreamingMode)codec) == m_codec))
        {
            return true;
        }

        System.Diagnostics.Trace.WriteLine("DecodingSession info check failed. [width : " + m_width + "," + width + "]" +
                                                                      "[Height : " + m_height + "," + height + "]" +
                                                                      "[codec : " + m_codec + "," + ((Videoinsight.LIB.VITypes.StreamingMode)codec) + "] ");


        return false;
    }

    /// <summary>
    /// Decodes one compressed frame into an image buffer that the decoder returns through imageAddr
    /// and imageAddrLength.
    /// </summary>
    public int Decode(byte[] frame, int width, int height, byte keyFlag, ref IntPtr imageAddr, ref int imageAddrLength)
    {
        // Only a keyFlag of exactly 1 marks a key frame; any other byte means a non-key frame.
        bool keyFrame = 1 == keyFlag ? true : false;
        // A frame whose size differs from the stored size is not decoded, and the method then
        // returns the caller's incoming imageAddrLength unchanged.
        if (width == m_width && height == m_height)
        {
            if (m_decoder == null)
            {
                // Lazy creation: if Init fails, m_decoder stays null and the next check skips
                // decoding.
                Init();
            }

            if (m_decoder != null)
            {
                // width and height are passed as ref to the local copies, so any change the
                // decoder makes does not reach the caller.
                m_decoder.DecodingOneFrm(frame, frame.Length, out imageAddr, ref keyFrame, out imageAddrLength, width: ref width, height: ref height, isSplitMode: false, qualityMode: Videoinsight.LIB.MediaShare.ScalableQuality.Q_FULL_RESOLUTION);
            }
        }

        return imageAddrLength;
    }

    /// <summary>
    /// Computes a bitmap row length in bytes, rounded up to a multiple of 4.
    /// </summary>
    static public int GetStride(int width, System.Drawing.Imaging.PixelFormat pxFormat)
    {
        // ビット深度
        int bit_depth = (((int)pxFormat >> 8) & 0xFF);

        // Despite its name, this value counts bits, not bytes.
        int pixel_data_byte  = width * bit_depth;

        // 1行のピクセルデータのバイト数を4の倍数にしたものにする
        int stride = ((pixel_data_byte+31)/32) *4; 

        return stride;
    }
}


/// <summary>
/// Holds one pending request: a cancellation source created in the constructor, the task running
/// the request, and the socket it uses.
/// </summary>
public class AsyncRequestObject
{
    private CancellationTokenSource m_cancellationTokenSource;
    private Task m_task = null;

    /// <summary>
    /// Every read returns a token from the same source, so all holders are signalled together by
    /// Cancel.
    /// </summary>
    public CancellationToken cancellationToken
    {
        get { return m_cancellationTokenSource.Token; }
    }
    public Task task
    {
        get { return m_task; }
        set { m_task = value; }
    }
    public Socket socket;

    public AsyncRequestObject()
    {
        m_cancellationTokenSource = new CancellationTokenSource();
    }

    /// <summary>
    /// Only signals the token; it does not wait for the task or close the socket.
    /// </summary>
    public void Cancel()
    {
        m_cancellationTokenSource.Cancel();
    }
}
