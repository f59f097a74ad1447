/*
 * Talks to a video server over TCP. The host is resolved once; short request connections fetch
 * metadata, presets, recording data and database rows, and long-lived connections carry live or
 * recorded video. Stream receive loops put framed packets into a double buffer.
 * SurveilReceivedFrame decodes them per camera on its own task, and CallOnNewFrame raises
 * OnNewFrame from a single-slot handoff. Playback pairs a data connection with a command
 * connection, whose socket later carries speed, pause, play and restart requests. Decoded playback
 * frames are also kept in a small time-ordered cache that frame-by-frame stepping reads and
 * refills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Xml.Serialization;
using Videoinsight.LIB;

/// <summary>
/// One instance holds one server session: the connection token, the shared cancellation source, the
/// DNS task that every request waits on, and at most one live or playback stream, because each
/// public Start method first stops both kinds. Events raised from worker tasks are posted to the
/// synchronization context captured in the constructor when there is one. OnNewFrame is the
/// exception: it is always raised directly on the frame-delivery task.
/// </summary>
public class VISvr
{
    /// <summary>
    /// This is the socket handler for live stream and recording sessions
    /// </summary>
    /// <param name="s"></param>
    /// <param name="ct"></param>
    public delegate void delegate_server_socket(System.Net.Sockets.Socket s, CancellationToken ct);

    public delegate void delegate_server_response(byte[] pkt, CancellationToken ct);

    /// <summary>
    /// For live video the timestamp is the receive time, interpolated between key frames; for
    /// playback it is the frame time from the server's video header. Handlers should copy the
    /// pixels they keep, because frames stepped from the playback cache are freed as soon as the
    /// handler returns (or after 10 s).
    /// </summary>
    public delegate void delegate_new_frame(IntPtr frame, int length, int width, int height, int cameraID, DateTime frameTime = default(DateTime));
    /// <summary>
    /// Raised on the CallOnNewFrame task and not through the captured synchronization context, so
    /// UI handlers must marshal to their own thread.
    /// </summary>
    public event delegate_new_frame OnNewFrame;

    public delegate void delegate_metadata_received();
    /// <summary>
    /// Raised after the non-blocking metadata request has deserialized a Server reply. It is not
    /// raised for a login failure, for an empty reply, or in the synchronous constructor mode.
    /// </summary>
    public event delegate_metadata_received OnMetadata;

    /// <summary>
    /// Tells OnServerDisconnect handlers why the stream ended. The first two values mean the live
    /// socket closed, or the playback loop ended without a FINISHED packet. The Timeout values mean
    /// no frame reached CallOnNewFrame for longer than WaitTimeout while playback was not paused.
    /// </summary>
    public enum DisconnectSituation
    {
        GetServerLiveStream,
        GetServerPlaybackStreamCmd,
        TimeoutGetServerLiveStream,
        TimeoutGetServerPlaybackStremCmd
    }

    public delegate void delegate_server_disconnect(DisconnectSituation ds);
    /// <summary>
    /// Not raised when the stream's own token was cancelled, so Stop calls do not produce it. In
    /// the timeout case the stream is also stopped after the handler runs.
    /// </summary>
    public event delegate_server_disconnect OnServerDisconnect;

    public delegate void delegate_playback_reached_end();
    /// <summary>
    /// Raised when the playback data stream reports FINISHED; for any other ending the playback
    /// loop raises OnServerDisconnect instead.
    /// </summary>
    public event delegate_playback_reached_end OnPlaybackReachedEnd;

    /// <summary>
    /// How many frames after a start or restart trigger another SetPlaybackSpeed with the current
    /// speed; GetServerPlaybackStreamCmd counts m_setplayspeedtimes down from this value.
    /// </summary>
    const int m_setplayspeedrepeattimes = 10;

    /// <summary>
    /// Raw memory copy used to move decoded images into and out of the playback cache's unmanaged
    /// buffers. It binds to kernel32, so this code needs Windows.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
    private static extern void CopyMemory(IntPtr dst, IntPtr src, int size);

    /// <summary>
    /// Per-camera preset lists fetched lazily by the two-argument RecallPreset. StartLiveStream
    /// recreates it empty; before that it is null, and that RecallPreset then does nothing.
    /// </summary>
    private Dictionary<int, ArrayList> m_presets;
    /// <summary>
    /// Validated camera IDs of the current stream. They are sent with every playback start or
    /// restart request and reused by frame stepping.
    /// </summary>
    private List<int> m_cameras;
    private string m_serverURL;
    /// <summary>
    /// Set by GetServerMetadata or RetrieveServerMetadataSync. It stays null after a login failure
    /// or a timeout, which makes both Start methods return -2.
    /// </summary>
    private Server m_metadata;
    /// <summary>
    /// True selects the blocking metadata request in the constructor; Metadata then returns
    /// m_metadata without checking a request task.
    /// </summary>
    private bool m_fsync;
    /// <summary>
    /// The speed the caller asked for; negative values play in reverse. m_sentspeed is the last
    /// speed actually sent, and it is set to 0 after a start or restart so that the first frame
    /// forces a resend.
    /// </summary>
    private float m_playspeed = 1.0f;
    private float m_sentspeed;
    /// <summary>
    /// Remaining repeat sends of the current speed, consumed one per received playback frame.
    /// </summary>
    private int m_setplayspeedtimes;
    /// <summary>
    /// Set by Pause and cleared by Continue, ReStartPlaybackStream and the Start methods unless a
    /// caller asks to keep it. While it is set, decoded playback frames are cached but not
    /// delivered, and CallOnNewFrame skips its timeout check.
    /// </summary>
    private bool m_paused;
    private ServerInformation m_svrinfo;
    private VIDownload m_download;
    /// <summary>
    /// True from StartClipping until progress reaches 100 or StopDownload terminates the clip;
    /// IsDownloading reports it.
    /// </summary>
    private bool m_IsStartClipping = false;
    /// <summary>
    /// Loop flag for the DownloadCheck thread. CancelDownload sets it, so that thread stops polling
    /// and calls StopDownload.
    /// </summary>
    private bool m_IsDownloadDone = false;
	
    /// <summary>
    /// Milliseconds used in three places: the first-read wait in ReadPktFromServer, the limit on
    /// every blocking request wait, and the no-frame interval after which CallOnNewFrame reports a
    /// timeout disconnect.
    /// </summary>
    private int m_waittimeout = 5000;
    /// <summary>
    /// Key-frame-only playback. When it is set, or the speed is not exactly 1, the key-only server
    /// request is chosen and sampling skip is disabled.
    /// </summary>
    private bool m_onlykeyframe;
    /// <summary>
    /// A random value drawn once per instance and sent with every request header, including the
    /// SOAP CookieID element.
    /// </summary>
    private int m_connToken;

    /// <summary>
    /// Shared source for short requests, metadata and the DNS lookup. Cancelling it, through
    /// CancelGetVideoFilesMetadata or the finalizer, stops all of them; streams use their own
    /// request objects' tokens instead.
    /// </summary>
    private CancellationTokenSource m_cancellationTokenSource;
    private CancellationToken m_cancellationToken;
    /// <summary>
    /// Started in the constructor. Every request method waits on it before connecting, so requests
    /// made right after construction block until the lookup ends.
    /// </summary>
    private Task<IPAddress> m_taskGetServerIP;
 
    /// <summary>
    /// One request object per long-running activity; the Stop methods cancel each one and set it to
    /// null. The stream handlers store their sockets in m_asrPlaybackStreamCmd and
    /// m_asrPlaybackStreamData so the other connection can use them.
    /// </summary>
    private AsyncRequestObject m_asrServerMetadata;
    private AsyncRequestObject m_asrLiveStream;
    private AsyncRequestObject m_asrPlaybackStreamData;
    private AsyncRequestObject m_asrPlaybackStreamCmd;
    private AsyncRequestObject m_asrSurveilReceivedFrame;
    private AsyncRequestObject m_asrCallOnNewFrame;

    private string m_user;
    private string m_pass;
    private short m_port;
    private DateTime m_playbackStart;

    /// <summary>
    /// Scheduler of the constructing thread's synchronization context, or null when there was none.
    /// It is used to raise OnMetadata, OnServerDisconnect and OnPlaybackReachedEnd on that thread.
    /// </summary>
    private TaskScheduler m_ts;

    /// <summary>
    /// Returns null until the asynchronous metadata request has finished without faulting, even
    /// when m_metadata is already set. In synchronous mode it returns m_metadata directly, which is
    /// null after a failed login.
    /// </summary>
    public Server Metadata { get { Server rtn = null; if (HaveServerMetadata() || m_fsync) rtn = m_metadata; return rtn; } }
    /// <summary>
    /// A completed, non-faulted request does not mean metadata exists: a login failure or an empty
    /// reply also completes the task and leaves m_metadata null.
    /// </summary>
    public bool HaveServerMetadata() { return m_asrServerMetadata != null && m_asrServerMetadata.task != null && m_asrServerMetadata.task.IsCompleted && (!m_asrServerMetadata.task.IsFaulted); }
    public ServerInformation ServerInfomation { get { ServerInformation rtn = null; rtn = m_svrinfo; return rtn; } }
    public int WaitTimeout { get { return m_waittimeout; } set { m_waittimeout = value; } }
    /// <summary>
    /// -1 when no download exists; otherwise the download's Progress, which DownloadCheck treats as
    /// finished at 100.
    /// </summary>
    public int DownLoadProgress { get { int rtn = -1; if (m_download != null) { rtn = m_download.Progress; } return rtn; } }
    public bool IsDownloading { get { return m_IsStartClipping; } }
    public DateTime LastFrameTime { get { return m_lastFrameTime; } set { m_lastFrameTime = value; } }
    DateTime m_lastFrameTime = DateTime.Now;
    public bool OnlyKeyFrame { get { return m_onlykeyframe; } set { m_onlykeyframe = value; } }

    #region 디버그 용도 코드
    public int DebuggingFrameRecvInterval = 0; // 수신 프레임간격 디버그 출력 주기, 0이면 디버그출력 안함
    int cntFrmRecv = 0; // 수신 프레임 카운터(int)
    string strFrmRecv = ""; // 수신 프레임 정보 (string)
    /// <summary>
    /// The stopwatch measures the gap between consecutive live frame bodies. The string collects
    /// one gap per frame, marked with * for key frames, and is traced and reset every
    /// DebuggingFrameRecvInterval frames.
    /// </summary>
    System.Diagnostics.Stopwatch swFrmRecv = new System.Diagnostics.Stopwatch(); // 수신 프레임 스톱워치
    public int DebuggingDurationKeyFrameToKeyFrame = 0; // 키프레임간 전송간격(KeyFrame to KeyFrame) 디버그 출력, 0이면 출력 안함
    /// <summary>
    /// These key-to-key values sit with the debug fields, but they also drive the frame-time
    /// interpolation in GetServerLiveStream. They change delivered timestamps whatever the debug
    /// settings are.
    /// </summary>
    DateTime lastReceivedKeyTime = DateTime.MinValue; // 마지막으로 수신한 키프레임의 수신시간
    TimeSpan durationKeyToKey = new TimeSpan(); // 키프레임간 시간차(KeyFrame to KeyFrame)
    int cntFrames = 0; // 키프레임간에 수신한 프레임수
    int cntFramesKeyToKey = 0; // 마지막 키프레임간에 수신한 프레임수
    #endregion

    /// <summary>
    /// Number of decoded frames dropped between two delivered ones; a value of 2 delivers one frame
    /// in three. It is ignored in live key-only mode, and for playback in key-only mode or at any
    /// speed other than 1.
    /// </summary>
    public int ImageSamplingSkip { get { return m_ImageSamplingSkip; } set { m_ImageSamplingSkip = value; } }
    /// <summary>
    /// UseHWCodec is passed to each new VIDecodingSession. EnableRecvFrmBuffering switches live
    /// reception from latest-key-frame dropping to whole-group buffering with timestamp spreading.
    /// Use2ndStream goes into the live request header. OnlyKeyFrameLive drops live delta frames
    /// once a key frame has been seen.
    /// </summary>
    public bool UseHWCodec { get { return m_UseHWCodec; } set { m_UseHWCodec = value; } }
    public bool EnableRecvFrmBuffering { get { return m_EnableRecvFrmBuffering; } set { m_EnableRecvFrmBuffering = value; } }
    public bool Use2ndStream { get { return m_Use2ndStream; } set { m_Use2ndStream = value; } }
    public bool OnlyKeyFrameLive { get { return m_OnlyKeyFrameLive; } set { m_OnlyKeyFrameLive = value; } }

    int m_ImageSamplingSkip = 0;
    /// <summary>
    /// Position within the current skip run. It is reset on every Start or restart, so with a skip
    /// of 2 the third frame of a new stream is the first one delivered.
    /// </summary>
    int m_ImageSamplingSkipCount = 0;
    bool m_UseHWCodec = true;
    bool m_EnableRecvFrmBuffering = false;
    bool m_Use2ndStream = false;
    bool m_OnlyKeyFrameLive = false;
    /// <summary>
    /// Starts the DNS lookup first, since every request waits on m_taskGetServerIP. Port,
    /// credentials and timeout are filled before the metadata request, which reads them. With fsync
    /// false the metadata arrives later through OnMetadata; with fsync true the constructor blocks
    /// for DNS and then up to timeout milliseconds for the reply.
    /// </summary>
    public VISvr(string serverURL, short port, string user, string pass, bool fsync = false, int timeout = 5000)
    {
        m_serverURL = serverURL;
        // The token is drawn once per instance and reused for every request it sends.
        m_connToken = (new Random(((int)DateTime.Now.Ticks))).Next();
        m_cancellationTokenSource = new CancellationTokenSource();
        m_cancellationToken = m_cancellationTokenSource.Token;

        // Must run before any ServerRequest call, because all request methods wait on this task.
        m_taskGetServerIP = GetServerIP(serverURL, m_cancellationToken);

        m_port = port;
        m_user = user;
        m_pass = pass;
        m_fsync = fsync;
        m_waittimeout = timeout;
        Trace.WriteLine("ViSVr: serverURL:" + serverURL + "Timeout:" + timeout);
        // Even on the non-blocking path, RetrieveServerMetadata waits for DNS before it returns.
        // The metadata reply itself is handled by GetServerMetadata on a worker task.
        if (!m_fsync) m_asrServerMetadata = RetrieveServerMetadata(); // non blocking
        else  m_metadata = RetrieveServerMetadataSync(); // for sync version
         try
        {
            // FromCurrentSynchronizationContext throws InvalidOperationException when the
            // constructing thread has no synchronization context. m_ts then stays null and events
            // are raised directly on worker threads.
            m_ts = TaskScheduler.FromCurrentSynchronizationContext();
        }
        catch(Exception ex)
        {
            ex.ToString();
        }
    }

    /// <summary>
    /// Runs on the finalizer thread. It cancels the shared source first, so pending short requests
    /// and the metadata read stop, and then stops any stream.
    /// </summary>
    ~VISvr()
    {
        Trace.WriteLine("Called Destructor");
        if (m_cancellationTokenSource != null)
        {
            m_cancellationTokenSource.Cancel();
        }
        if (m_asrServerMetadata != null)
        {
            m_asrServerMetadata.Cancel();
        }
        StopLiveStream();
        StopPlaybackStream();
    }

    #region Non blocking thread functions
    /// <summary>
    /// Sends the Established command and hands the open socket to GetServerMetadata on the request
    /// task. The returned object's task completes when that handler returns. If the DNS task
    /// faulted, aro.task is null and HaveServerMetadata never becomes true.
    /// </summary>
    private AsyncRequestObject RetrieveServerMetadata()
    {
        AsyncRequestObject aro = new AsyncRequestObject();
        aro.task = ServerRequest(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer,
                                                                                        VITypes.CommandCodes.Established,
                                                                                        m_user, m_pass, m_connToken, "NOLOGIN"), aro.cancellationToken, GetServerMetadata);
        return aro;
    }
    #endregion

    #region Support Functions

    /// <summary>
    /// Adds a local timestamp and a prefix; null messages are dropped.
    /// </summary>
    private void LogMessage(object obj)
    {
        if(obj != null)
        {
            Trace.WriteLine("--> VISvr: " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + " : " + obj.ToString());
        }
    }
    
    /// <summary>
    /// Resolves on a pool task so the constructor does not block, waiting on both the lookup and
    /// the token. Any error, including a cancellation after the task started, returns null. A
    /// failed lookup therefore shows up as a null result rather than as a faulted task.
    /// </summary>
    private Task<IPAddress> GetServerIP(string serverURL, CancellationToken ct)
    {
        return (Task.Factory.StartNew<IPAddress>(() =>
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                IPAddress ip = null;
                IAsyncResult ar = Dns.BeginGetHostAddresses(serverURL, null, null);
                using (System.Threading.WaitHandle wh = ar.AsyncWaitHandle)
                {
                    // WaitAny returns the index of the handle that fired: 0 for the lookup, 1 for
                    // the token.
                    switch (WaitHandle.WaitAny(new WaitHandle[] { ar.AsyncWaitHandle, ct.WaitHandle }))
                    {
                        case 0: // dns resolved
                            ip = VI.GetFirstIPv4(Dns.EndGetHostAddresses(ar));
                            break;
                        case 1: // cancellation received
                            ct.ThrowIfCancellationRequested();
                            break;
                    } // end switch
                } // end using
                return ip;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return null;
            }
        }, ct));
    }

    /// <summary>
    /// Connects with cancellation and returns the connected socket. It returns null when the token
    /// fires (the socket is closed first) or when connecting throws.
    /// </summary>
    private Task<System.Net.Sockets.Socket> ConnectToServer(IPAddress ip, short port, CancellationToken ct)
    {
        return (Task.Factory.StartNew<Socket>(() =>
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                System.Net.Sockets.Socket socket = null;
                IPEndPoint endpoint = new IPEndPoint(ip, (int)port);
                socket = new System.Net.Sockets.Socket(ip.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                IAsyncResult ar = socket.BeginConnect(endpoint, null, null);
                using (System.Threading.WaitHandle wh = ar.AsyncWaitHandle)
                {
                    switch (WaitHandle.WaitAny(new WaitHandle[] { ar.AsyncWaitHandle, ct.WaitHandle }))
                    {
                        case 0: // some event occurred on ar
                            socket.EndConnect(ar);
                            break;
                        case 1: // cancellation received
                            socket.Close();
                            ct.ThrowIfCancellationRequested();
                            break;
                    } // end switch
                } // end using
                return socket;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return null;
            }

        }, ct));
    }

    /// <summary>
    /// Sends one buffer with cancellation and returns the number of bytes sent, or 0 on error or
    /// cancellation. Cancellation also closes the socket.
    /// </summary>
    private Task<int> SendToServer(System.Net.Sockets.Socket socket, byte[] pkt, CancellationToken ct)
    {
        return Task.Factory.StartNew<int>(() =>
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                int ret = 0;
                IAsyncResult ar = socket.BeginSend(pkt, 0, pkt.Length, SocketFlags.None, null, null);
                using (System.Threading.WaitHandle wh = ar.AsyncWaitHandle)
                {
                    switch (WaitHandle.WaitAny(new WaitHandle[] { ar.AsyncWaitHandle, ct.WaitHandle }))
                    {
                        case 0: // some event occurred on ar
                            ret = socket.EndSend(ar);
                            break;
                        case 1: // cancellation received
                            socket.Close();
                            ct.ThrowIfCancellationRequested();
                            break;
                    } // end switch
                } // end using
                return ret;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return 0;
            }
        }, ct);
    }

    // This is used by GetMetadata, GetLiveStream, GetRecordedStream
    private byte[] ReadPktFromServer(Socket socket, CancellationToken ct, int waitMS = -1, int expectedSize = 0, bool firstWaitInfinit = false)
    {
        // Reads one reply into a growing buffer. The first wait is m_waittimeout (infinite when
        // firstWaitInfinit is set), and later waits use waitMS. With the default -1 it waits up to
        // the timeout for the first bytes, then without limit until the peer closes. With
        // expectedSize > 0 it stops at exactly that many bytes. A timeout or close returns the
        // trimmed bytes so far, so callers compare Length with what they asked for. Cancellation
        // throws OperationCanceledException.
        ct.ThrowIfCancellationRequested();
        // Negative sizes return an empty array, which callers that compare Length with the size
        // treat as a short read.
        if (expectedSize < 0)
        {
            return new byte[0];
        }
        int offset = 0;
        // Initial capacity is 8192 when the size is unknown, otherwise the size capped at 65536.
        // For example, expectedSize 100000 starts at 65536.
        int attempts = (expectedSize == 0 ? 8192 : Math.Min(expectedSize, 65536));
        byte[] buffer = new byte[attempts];
        int waitmSec = m_waittimeout;
        if(firstWaitInfinit) waitmSec = Timeout.Infinite;
        IAsyncResult ar = socket.BeginReceive(buffer, offset, buffer.Length - offset, SocketFlags.None, null, null);
        System.Threading.WaitHandle wh = ar.AsyncWaitHandle;
        try
        {
            for (; ; )
            {
                int bytesread = 0;
                switch (WaitHandle.WaitAny(new WaitHandle[] { ar.AsyncWaitHandle, ct.WaitHandle }, waitmSec))
                {
                    case 0: // operation on async socket signalled
                        bytesread = socket.EndReceive(ar);
                        wh.Close();
                        if (bytesread > 0)
                        {
                            offset += bytesread;
                            // Reaching the exact size ends the loop through the bytesread <= 0
                            // test below, without issuing another receive.
                            if (expectedSize != 0 && offset == expectedSize)
                            {
                                bytesread = 0; // need to exit this for loop!
                            }
                            else
                            {
                                if (offset == attempts)
                                {
                                    // A known size doubles toward the target: 65536, then
                                    // min(100000, 131072) = 100000. An unknown size grows by 8192
                                    // each time: 8192, 16384, 24576.
                                    attempts = (expectedSize > 0) ? (int)Math.Min((long)expectedSize, (long)attempts * 2) : attempts + 8192;
                                    Array.Resize(ref buffer, attempts);
                                }
                                ar = socket.BeginReceive(buffer, offset, buffer.Length - offset, SocketFlags.None, null, null);
                                wh = ar.AsyncWaitHandle;
                            }
                        }
                        break;
                    case 1: // cancellation signalled
                        ct.ThrowIfCancellationRequested();
                        break;
                    // A timeout ends the read with whatever has arrived. With waitMS 0 this
                    // happens as soon as the next chunk is not already complete.
                    case WaitHandle.WaitTimeout: // timeout
                        bytesread = 0;
                        break;
                } // end switch
                // After the first successful chunk the wait switches to waitMS.
                // GetServerPlaybackStreamCmd passes 0 together with firstWaitInfinit: it blocks
                // without limit for the start of a packet, then accepts only chunks that complete
                // without waiting.
                if (bytesread <= 0) // either connection is closed or we are done processing the received data - exit the for
                {
                    Array.Resize(ref buffer, offset);
                    break;
                }
                else
                    waitmSec = waitMS;
            } // end infinite for loop
        }
        finally
        {
            // a receive still pending after a timeout or cancel signals its handle when it ends
            if (ar.IsCompleted) wh.Close();
        }
        return buffer;
    }

    /// <summary>
    /// Sends length bytes from req as one asynchronous send, waiting without limit for either
    /// completion or the token. It throws when fewer bytes were sent, so callers treat a short send
    /// as a failure.
    /// </summary>
    private void Transmit(Socket socket, byte[] req, int length, CancellationToken ct)
    {
        int written = 0;
        IAsyncResult ar = socket.BeginSend(req, 0, length, SocketFlags.None, null, null);
        using (System.Threading.WaitHandle wh = ar.AsyncWaitHandle)
        {
            switch (WaitHandle.WaitAny(new WaitHandle[] { ar.AsyncWaitHandle, ct.WaitHandle }))
            {
                case 0: // event occurred on ar
                    written = socket.EndSend(ar);
                    break;
                case 1: // Cancellation received
                    // We close the socket because the send might or might not finish.
                    socket.Close();
                    ct.ThrowIfCancellationRequested();
                    break;
            }
        } // end using
        if (written != length)
            throw new Exception(String.Format("Failure sending data to server, bytes requested={0}, bytes sent={1}", req.Length, written));
    }

    // This is used by LiveStream and RecordedStream
    private Task ServerRequest(short port, byte[] req, CancellationToken ct, delegate_server_socket dss = null, TaskCreationOptions tco = TaskCreationOptions.None)
    {
        // Opens a fresh connection per call, sends req, optionally runs dss on the open socket,
        // then closes it. Returns null without starting anything when the DNS task faulted. Inside
        // the task every exception is traced, so the returned task completes normally even when
        // connect, send or the handler fails. tco lets stream callers ask for LongRunning, so
        // their blocking loops get a dedicated thread.
        Task task = null;

        try
        {
            // HostNotFound is only logged, and the method then returns null because the task is
            // faulted. Any other socket error, or any other inner exception, is rethrown to the
            // caller of the request method.
            m_taskGetServerIP.Wait(); // throws if dns failed - need to catch this
        }
        catch (AggregateException ae)
        {
            foreach (Exception inner in ae.InnerExceptions)
            {
                if (inner is SocketException)
                {
                    SocketException e = (SocketException)inner;
                    switch (e.SocketErrorCode)
                    {
                        case SocketError.HostNotFound:
                            LogMessage(String.Format("DNS failed to resolve: {0}", m_serverURL));
                            break;
                        default:
                            throw (e);
                    } // end switch
                }
                else
                {
                    throw inner;
                }
            } // end foreach
        } // end catch

        if (!m_taskGetServerIP.IsFaulted)
        {
            task = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        ct.ThrowIfCancellationRequested();
                        System.Net.Sockets.Socket s = null;
                        // Result is the address from the lookup. A null address makes the
                        // IPEndPoint constructor throw, and the outer catch traces it.
                        IPEndPoint endpoint = new IPEndPoint(m_taskGetServerIP.Result, (int)port);
                        s = new System.Net.Sockets.Socket(m_taskGetServerIP.Result.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                        IAsyncResult ar = s.BeginConnect(endpoint, null, null);
                        using (System.Threading.WaitHandle wh = ar.AsyncWaitHandle)
                        {
                            try
                            {
                                switch (WaitHandle.WaitAny(new WaitHandle[] { ar.AsyncWaitHandle, ct.WaitHandle }))
                                {
                                    case 0: // some event occurred on ar
                                        s.EndConnect(ar);
                                        break;
                                    case 1: // cancellation received
                                        s.Close();
                                        ct.ThrowIfCancellationRequested();
                                        break;
                                } // end switch
                            }
                            catch (Exception ex)
                            {
                                TaskScheduler.FromCurrentSynchronizationContext();
                                LogMessage(String.Format(ex.Message + ": {0} ", m_serverURL));
                            }
                        } // end using
                        // A connect error caught just above is only logged. The failure then
                        // surfaces here when Transmit throws, and the outer catch ends the task.
                        Transmit(s, req, req.Length, ct);
                        if (dss != null)
                        {
                            dss(s, ct);
                        }
                        // Closing here is why stream handlers must block for as long as they need
                        // the socket.
                        s.Close();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                    }
                }, ct, tco, TaskScheduler.Default);
        }
        return task;
    }

    // This is used by GETMETADATA, PTZ_PRESETS
    private Task<object> ServerRequest(short port, byte[] req, CancellationToken ct)
    {
        // Request/response variant for commands whose reply is one serialized object. It reads
        // until the server closes the connection, expecting the first bytes within m_waittimeout,
        // then deserializes with VISerialization. The result is null for an empty reply or any
        // error. The task itself is null when the DNS task faulted; callers that wrap Wait in try
        // also catch that case.
        Task<object> task = null;

        try
        {
            m_taskGetServerIP.Wait(); // throws if dns failed - need to catch this
        }
        catch (AggregateException ae)
        {
            foreach (Exception inner in ae.InnerExceptions)
            {
                if (inner is SocketException)
                {
                    SocketException e = (SocketException)inner;
                    switch (e.SocketErrorCode)
                    {
                        case SocketError.HostNotFound:
                            LogMessage(String.Format("DNS failed to resolve: {0}", m_serverURL));
                            break;
                        default:
                            throw (e);
                    } // end switch
                }
                else
                {
                    throw inner;
                }
            } // end foreach
        } // end catch

        if (!m_taskGetServerIP.IsFaulted)
        {
            task = Task.Factory.StartNew<Object>(() =>
            {
                try
                {
                    ct.ThrowIfCancellationRequested();
                    System.Net.Sockets.Socket s = null;
                    IPEndPoint endpoint = new IPEndPoint(m_taskGetServerIP.Result, (int)port);
                    s = new System.Net.Sockets.Socket(m_taskGetServerIP.Result.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    IAsyncResult ar = s.BeginConnect(endpoint, null, null);
                    using (System.Threading.WaitHandle wh = ar.AsyncWaitHandle)
                    {
                        switch (WaitHandle.WaitAny(new WaitHandle[] {ar.AsyncWaitHandle, ct.WaitHandle}))
                        {
                            case 0: // some event occurred on ar
                                s.EndConnect(ar);
                                break;
                            case 1: // cancellation received
                                s.Close();
                                ct.ThrowIfCancellationRequested();
                                break;
                        } // end switch
                    } // end using
                    Transmit(s, req, req.Length, ct);
                    byte[] rdbuffer = ReadPktFromServer(s, ct);
                    s.Close();
                    object r = null;
                    if (rdbuffer.Length > 0)
                    {
                        r = VISerialization.DeserializeObject(rdbuffer, 0, rdbuffer.Length);
                    }
                    return r;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    return null;
                }
            }, ct);
        }
        return task;
    }

    /// <summary>
    /// This is used for getting videopermintues. Have to retrieve exact number of bytes.
    /// </summary>
    /// <param name="port"></param>
    /// <param name="req"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    private Task<byte[]> ServerRequestNoDeserialize(short port, byte[] req, CancellationToken ct)
    {
        // Same connection flow as the object overload, but it returns the raw reply bytes, or null
        // on error, for callers that parse the layout themselves. The read still ends on
        // connection close or timeout rather than at a byte count.
        Task<byte[]> task = null;

        try
        {
            m_taskGetServerIP.Wait(); // throws if dns failed - need to catch this
        }
        catch (AggregateException ae)
        {
            foreach (Exception inner in ae.InnerExceptions)
            {
                if (inner is SocketException)
                {
                    SocketException e = (SocketException)inner;
                    switch (e.SocketErrorCode)
                    {
                        case SocketError.HostNotFound:
                            LogMessage(String.Format("DNS failed to resolve: {0}", m_serverURL));
                            break;
                        default:
                            throw (e);
                    } // end switch
                }
                else
                {
                    throw inner;
                }
            } // end foreach
        } // end catch

        if (!m_taskGetServerIP.IsFaulted)
        {
            task = Task.Factory.StartNew<byte[]>(() =>
            {
                try
                {
                    ct.ThrowIfCancellationRequested();
                    System.Net.Sockets.Socket s = null;
                    IPEndPoint endpoint = new IPEndPoint(m_taskGetServerIP.Result, (int)port);
                    s = new System.Net.Sockets.Socket(m_taskGetServerIP.Result.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    IAsyncResult ar = s.BeginConnect(endpoint, null, null);
                    using (System.Threading.WaitHandle wh = ar.AsyncWaitHandle)
                    {
                        switch (WaitHandle.WaitAny(new WaitHandle[] { ar.AsyncWaitHandle, ct.WaitHandle }))
                        {
                            case 0: // some event occurred on ar
                                s.EndConnect(ar);
                                break;
                            case 1: // cancellation received
                                s.Close();
                                ct.ThrowIfCancellationRequested();
                                break;
                        } // end switch
                    } // end using
                    Transmit(s, req, req.Length, ct);
                    byte[] rdbuffer = ReadPktFromServer(s, ct);
                    s.Close();
                    return rdbuffer;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    return null;
                }
            }, ct);
        }
        return task;
    }
    /// <summary>
    /// Blocking exact-length read used by the live stream. It loops on Receive until size bytes
    /// arrive, doubling the buffer up to size. It returns null when the peer closes (Receive
    /// returns 0), on any socket error, or for a negative size; size 0 returns an empty array at
    /// once. Example: size 200000 reads into 65536, then 131072, then 200000 bytes.
    /// </summary>
    public byte[] ReceivePacket(Socket s, int size)
    {
        // read server video packet header
        if (size < 0)
        {
            return null;
        }
        int off = 0;
        int read = 0;
        byte[] buf = new byte[Math.Min(size, 65536)];
        if (buf != null)
        {
            try
            {
                while (read != size)
                {
                    if (off == buf.Length)
                    {
                        Array.Resize(ref buf, (int)Math.Min((long)size, (long)buf.Length * 2));
                    }
                    int r = s.Receive(buf, off, buf.Length - off, SocketFlags.None);
                    if (r == 0)
                    {
                        buf = null;
                        break;
                    }
                    else
                    {
                        read += r;
                        off += r;
                    }
                }
            }
            catch
            {
                buf = null;
            }
        }
        return buf;
    }

    // GET_LIVE_VIDEO - this will return data to the socket until cancellation requested

    private void GetServerLiveStream(Socket s, CancellationToken ct)
    {
        // Handler for the live connection, run on its long-running request task. It starts a
        // SurveilReceivedFrame task to decode, then loops: read a DATA_FRAME_HEADER-sized packet,
        // marshal it, stamp the frame with an interpolated receive time, read the body, and place
        // the frame in the double buffer under lockObjReceivedFrame. A null read without
        // cancellation raises OnServerDisconnect. The decoder task is cancelled last.
        int[] sizes = { Marshal.SizeOf(typeof(DATA_FRAME_HEADER)) };

        // start up the async task that will parse received frames in the double buffer
        AsyncRequestObject aroSurveilReceivedFrame = new AsyncRequestObject();
        aroSurveilReceivedFrame.task = Task.Factory.StartNew(() =>
        {
            try
            {
                SurveilReceivedFrame(aroSurveilReceivedFrame.cancellationToken, true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }, aroSurveilReceivedFrame.cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        m_asrSurveilReceivedFrame = aroSurveilReceivedFrame;

        bool bStarted = false;
        byte prevStreamMode = 0;
        byte[] buf = null;
        // The token is checked only between frames, with a zero wait.
        while (!ct.WaitHandle.WaitOne(0))
        {
            // read server video packet header
            buf = ReceivePacket(s, sizes[0]);
            if (buf == null)
            {
                // the socket is closed. Due to timeout or any abnormal situation.
                break;
            }

            // the following are used for calculating key frame interval
            GCHandle hpbuf = GCHandle.Alloc(buf, GCHandleType.Pinned);
            // The header bytes are pinned just long enough to copy them into the struct; the
            // handle is freed on the next line.
            DATA_FRAME_HEADER dfh = (DATA_FRAME_HEADER)Marshal.PtrToStructure(hpbuf.AddrOfPinnedObject(), typeof(DATA_FRAME_HEADER));
            hpbuf.Free();
            DateTime frameTime = DateTime.UtcNow;
            // A key frame records the interval to the previous key frame and how many frames came
            // in between, counting the key frame itself. Example: a key at T, then 24 deltas, then
            // the next key at T+1000 ms gives durationKeyToKey 1000 ms and cntFramesKeyToKey 25.
            if (0 != dfh.KeyFlag)
            {
                if (lastReceivedKeyTime != DateTime.MinValue && frameTime > lastReceivedKeyTime && cntFrames > 0)
                {
                    durationKeyToKey = (frameTime - lastReceivedKeyTime);
                    cntFramesKeyToKey = cntFrames;
                }
                if (durationKeyToKey.Ticks < 0)
                {
                    durationKeyToKey = new TimeSpan();
                    cntFramesKeyToKey = 0;
                }
                if (DebuggingDurationKeyFrameToKeyFrame != 0)
                {
                    Trace.WriteLine("[DEBUG]KeyFrame to KeyFrame, Duration[" + durationKeyToKey.TotalMilliseconds + "], Frames[" + cntFramesKeyToKey + "]");
                }
                lastReceivedKeyTime = frameTime;
                cntFrames = 1;
            }
            else
            {
                // A delta frame gets the last key time plus an even share of the previous
                // key-to-key interval. With 1000 ms over 25 frames, the first delta after a key
                // gets +40 ms and the second +80 ms. Without a measured interval the real receive
                // time is kept.
                if (durationKeyToKey.TotalMilliseconds > 0 && cntFramesKeyToKey > 0)
                {
                    double frmIntv = durationKeyToKey.TotalMilliseconds * cntFrames / cntFramesKeyToKey;
                    frameTime = lastReceivedKeyTime.AddMilliseconds(frmIntv);
                }
                cntFrames++;
            }
            // The body length comes from the header, whose TotalLength includes the header itself.
            buf = ReceivePacket(s, dfh.TotalLength - sizes[0]);
            if (DebuggingFrameRecvInterval > 0)
            {
                swFrmRecv.Stop();
                strFrmRecv += swFrmRecv.ElapsedMilliseconds;
                if (dfh.KeyFlag == 1) { strFrmRecv += "*"; }
                strFrmRecv += ", ";
                cntFrmRecv++;
                if (cntFrmRecv >= DebuggingFrameRecvInterval)
                {
                    Trace.WriteLine("Receive live frame interval [ms](*:key) : " + strFrmRecv);
                    strFrmRecv = string.Empty;
                    cntFrmRecv = 0;
                }
                swFrmRecv.Restart();
            }
            if (buf == null)
            {
                break;
            }

            ReceivedFrameInfo rfi = new ReceivedFrameInfo();
            rfi.dfh = dfh;
            rfi.frame = buf;
            rfi.frameTime = frameTime;

            // prevStreamMode starts at 0, so the first frame with any other StreamingMode counts
            // as a mode switch.
            bool bSwitch = false;
            if (prevStreamMode != dfh.StreamingMode)
            {
                bSwitch = true;
            }
            prevStreamMode = dfh.StreamingMode;

            // In key-only mode, deltas are dropped once a key frame has been seen, and a mode
            // switch lets deltas through again until the next key frame. Deltas that arrive before
            // the first key frame also pass.
            if (m_OnlyKeyFrameLive)
            {
                if (bSwitch)
                {
                    bStarted = false;
                }
                if (dfh.KeyFlag == 0)
                {
                    if (bStarted)
                        continue;
                }
                else
                {
                    bStarted = true;
                }
            }

            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(lockObjReceivedFrame, ref lockWasTaken);
                // Unbuffered mode keeps latency low. A frame goes straight to the reader when the
                // reader is idle. A key frame flushes the pending frames to the reader and
                // discards whatever the reader had not yet taken, so decoding restarts at the
                // newest key frame.
                if (!m_EnableRecvFrmBuffering)
                {
                    if (receivedFrame.ReadSide.Count == 0)
                    {
                        receivedFrame.WriteSide.Add(rfi);
                        receivedFrame.SwitchBuffer();
                    }
                    else if (receivedFrame.WriteSide.Count > 0 && rfi.dfh.KeyFlag != 0)
                    {
                        receivedFrame.SwitchBuffer();
                        receivedFrame.WriteSide.Add(rfi);
                    }
                    else
                    {
                        receivedFrame.WriteSide.Add(rfi);
                    }
                }
                else
                {
                    // switch buffer always for a key frame.
                    if (rfi.dfh.KeyFlag != 0)
                    {
                        // Buffering mode hands over whole key-frame groups. When the pending group
                        // starts with an older key frame, its frame times are spread evenly
                        // between the two key times: 4 frames from T, with a new key at T+200 ms,
                        // become T, T+50, T+100 and T+150.
                        if (receivedFrame.WriteSide.Count > 0 && receivedFrame.WriteSide[0].dfh.KeyFlag != 0 && receivedFrame.WriteSide[0].frameTime < rfi.frameTime)
                        {
                            TimeSpan frmdelay = rfi.frameTime - receivedFrame.WriteSide[0].frameTime;
                            if (DebuggingDurationKeyFrameToKeyFrame != 0)
                            {
                                Trace.WriteLine("KeyFrame received, FrameTime recalc. Duration[" + frmdelay.TotalMilliseconds + "], Frames[" + receivedFrame.WriteSide.Count + "]");
                            }
                            for (int n = 0; n < receivedFrame.WriteSide.Count; n++)
                            {
                                double frmIntv = frmdelay.TotalMilliseconds * n / receivedFrame.WriteSide.Count;
                                receivedFrame.WriteSide[n].frameTime = receivedFrame.WriteSide[0].frameTime.AddMilliseconds(frmIntv);
                            }
                        }
                        // The switch discards any frames the reader had not taken yet, then this
                        // key frame starts the new pending group.
                        receivedFrame.SwitchBuffer();
                        receivedFrame.WriteSide.Add(rfi);
                    }
                    else
                    {
                        receivedFrame.WriteSide.Add(rfi);

                        // A pending run that does not start with a key frame is handed over when
                        // the reader is idle or has backed up to 128 frames. When the run does
                        // start with a key frame, only a mode switch forces the handover.
                        if (receivedFrame.WriteSide.Count > 0 && receivedFrame.WriteSide[0].dfh.KeyFlag == 0)
                        {
                            if (0 >= receivedFrame.ReadSide.Count || receivedFrame.ReadSide.Count >= 128)
                            {
                                receivedFrame.SwitchBuffer();
                            }
                        }
                        else if (bSwitch)
                        {
                            receivedFrame.SwitchBuffer();
                        }
                    }
                }
            }
            finally
            {
                // Ensure that the lock is released.
                if (lockWasTaken)
                {
                    Monitor.Exit(lockObjReceivedFrame);
                }
            }
        } // end while loop

        // A null buf means the socket closed or a read failed. When the loop ends by cancellation,
        // buf still holds the last frame and nothing is reported.
        if (buf == null)
        {
            if (ct.IsCancellationRequested)
            {
                LogMessage("Live stream canceled");
            }
            else if (OnServerDisconnect != null)
            {
                if (m_ts != null)
                {
                    // Posted to the captured context so UI handlers run on their own thread.
                    // Exceptions from handlers are traced instead of being lost in the task.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            OnServerDisconnect(DisconnectSituation.GetServerLiveStream);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.ToString());
                        }
                    }, CancellationToken.None, TaskCreationOptions.None, m_ts);
                }
                else
                {
                    OnServerDisconnect(DisconnectSituation.GetServerLiveStream);
                }
            }
        }

        // Stops the decoding task started at the top of this handler.
        if (aroSurveilReceivedFrame != null)
        {
            aroSurveilReceivedFrame.Cancel();
            aroSurveilReceivedFrame = null;
        }
    }

    /// <summary>
    /// Decodes one live frame with the camera's session and, when it yields an image, offers it to
    /// CallOnNewFrame through the single NextOnNewFrameInfo slot. An undelivered earlier image is
    /// overwritten and traced as lost. The decoder then waits up to 500 ms for CallOnNewFrame to
    /// finish the handler, which paces decoding to delivery without stalling long on a slow
    /// handler.
    /// </summary>
    private void DecodeFrame(VIDecodingSession decodingSession, DATA_FRAME_HEADER dfh, byte[] frame, DateTime frameTime)
    {
        IntPtr img = System.IntPtr.Zero;
        int length = 0;

        int ret = decodingSession.Decode(frame, dfh.FrameWidth, dfh.FrameHeight, dfh.KeyFlag, ref img, ref length);
        if (0 < ret)
        {
            OnNewFrameInfo onfi = new OnNewFrameInfo();
            onfi.frame = img;
            onfi.length = length;
            onfi.width = dfh.FrameWidth;
            onfi.height = dfh.FrameHeight;
            onfi.cameraID = dfh.CameraID;
            onfi.frameTime = frameTime;

            // Counts frames and delivers the one that follows every m_ImageSamplingSkip dropped
            // frames. With 2, counts 0 and 1 drop (the count becomes 1, then 2), and the third
            // frame resets the count to 0 and is delivered.
            if (0 < m_ImageSamplingSkip && !m_OnlyKeyFrameLive)
            {
                if (m_ImageSamplingSkipCount < m_ImageSamplingSkip)
                {
                    m_ImageSamplingSkipCount++;
                    return;
                }
                m_ImageSamplingSkipCount = 0;
            }

            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(lockObjOnNewFrameInfo, ref lockWasTaken);

                if (NextOnNewFrameInfo != null)
                {
                    Trace.WriteLine("lost one decoded frame.");
                }

                NextOnNewFrameInfo = onfi;
            }
            finally
            {
                // Ensure that the lock is released.
                if (lockWasTaken)
                {
                    Monitor.Exit(lockObjOnNewFrameInfo);
                }
            }
            // Reset before Set, so the wait below returns only for the handler run that consumes
            // this frame, not for a signal left from an earlier one.
            areOnNewFrameFinished.Reset();
            areOnNewFrame.Set();
            areOnNewFrameFinished.WaitOne(500);
        }
    }
    /// <summary>
    /// Playback counterpart of the live decoder. It decodes the frame, applies sampling only at
    /// normal speed, and stores a copy in the frame cache. It then either counts the frame toward a
    /// cache extension, re-sends Pause while paused, or delivers it the same way as the live path.
    /// </summary>
    private void DecodeFrame(VIDecodingSession decodingSession, VISPlayer.SPHeader_Video vh, byte[] frame, DateTime frameTime)
    {
        IntPtr img = System.IntPtr.Zero;
        int length = 0;

        int ret = decodingSession.Decode(frame, vh.FrameWidth, vh.FrameHeight, (vh.IsKey == true) ? ((byte)1) : ((byte)0), ref img, ref length);
        if (0 < ret)
        {
            OnNewFrameInfo onfi = new OnNewFrameInfo();
            onfi.frame = img;
            onfi.length = length;
            onfi.width = vh.FrameWidth;
            onfi.height = vh.FrameHeight;
            onfi.cameraID = vh.CameraID;
            onfi.frameTime = frameTime;

            bool lockWasTaken = false;
            // Sampling applies only at speed exactly 1 without key-only mode, so fast, reverse and
            // key-only playback deliver every decoded frame.
            if (0 < m_ImageSamplingSkip && !m_onlykeyframe && m_playspeed == 1.0)
            {
                if (m_ImageSamplingSkipCount < m_ImageSamplingSkip)
                {
                    m_ImageSamplingSkipCount++;
                    return;
                }
                m_ImageSamplingSkipCount = 0;
            }
            
            // playspeed > 1 || playspeed < 0, cacheing process
            if (m_playspeed > 1 || m_playspeed < 0)
            {
                // Outside a cache extension, fast-forward and reverse keep only the newest decoded
                // frame, because the cache is emptied before each add.
                if (CntPlaybackFrameExtending < 0)
                {
                    ClearPlaybackFrameCache();
                }
            }
            // to cache process
            if (m_playspeed > 0)
            {
                // Forward speeds insert at the newest end and trim the oldest; zero or negative
                // speeds insert at the oldest end and trim the newest. Either way, the cache keeps
                // the frames decoded most recently.
                AddPlaybackFrameCache(onfi, CacheEnd.Newest);
                CheckPlaybackFrameCacheCount(CacheEnd.Oldest, PlaybackFrameCacheMaxNum);
            }
            else
            {
                AddPlaybackFrameCache(onfi, CacheEnd.Oldest);
                CheckPlaybackFrameCacheCount(CacheEnd.Newest, PlaybackFrameCacheMaxNum);
            }

            // During an extension started by stepping, each decoded frame wakes the waiting step
            // task and is not delivered. After more than PlaybackFrameCacheMaxNum / 2 frames (6
            // with the default 10), playback is paused and the extension ends.
            if (CntPlaybackFrameExtending >= 0)
            {
                arePlaybackFrameExtend.Set();
                CntPlaybackFrameExtending++;
                if (CntPlaybackFrameExtending > PlaybackFrameCacheMaxNum / 2)
                {
                    Pause();
                    CntPlaybackFrameExtending = -1;
                }
                return;
            }
            
            // While paused, every frame that still arrives re-sends Pause and is only cached.
            if (m_paused)
            {
                Pause();
                return;
            }

            try
            {
                Monitor.Enter(lockObjOnNewFrameInfo, ref lockWasTaken);

                if (NextOnNewFrameInfo != null)
                {
                    Trace.WriteLine("lost one decoded frame.");
                }

                NextOnNewFrameInfo = onfi;
            }
            finally
            {
                // Ensure that the lock is released.
                if (lockWasTaken)
                {
                    Monitor.Exit(lockObjOnNewFrameInfo);
                }
            }
            areOnNewFrameFinished.Reset();
            areOnNewFrame.Set();
            areOnNewFrameFinished.WaitOne(500);
        }
    }

    // METADATA request non-blocking
    private void GetServerMetadata(Socket s, CancellationToken ct)
    {
        // read server metadata header
        byte[] rdbuffer = ReadPktFromServer(s, m_cancellationToken);

        // Reads the Established reply until the server closes it, using the instance-wide token so
        // CancelGetVideoFilesMetadata and the finalizer can stop it. A Server object becomes
        // m_metadata and raises OnMetadata. Any other object is logged as a login failure, and an
        // empty reply as a closed connection.
        if (rdbuffer.Length > 0)
        {
            // read server metadata
            Object obj = VISerialization.DeserializeObject(rdbuffer, 0, rdbuffer.Length);
            if (obj.GetType() == typeof(Server))
            {
                m_metadata = (Server)obj;
                LogMessage(String.Format("Server metadata retrieved for: {0}", m_serverURL));
                if (OnMetadata != null)
                {
                    if (m_ts != null)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                OnMetadata();
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.ToString());
                            }
                        }, CancellationToken.None, TaskCreationOptions.None, m_ts);
                    }
                    else
                    {
                        OnMetadata();
                    }
                }
            }
            else
            {
                LogMessage(String.Format("Login failure for: {0}", m_serverURL));
            }
        }
        else
        {
            LogMessage(String.Format("Server closed connection: {0}", m_serverURL));
        }
    }
    
    #endregion
    #region public functions
    /// <summary>
    /// Stops any running stream, filters cameras against the metadata and opens the live
    /// connection. Returns -1 for a null array, -2 before metadata exists, and -3 when no ID is
    /// known to the metadata. 0 means the request task was started, not that the server accepted
    /// it.
    /// </summary>
    public int StartLiveStream(int[] cameras)
    {
        StopLiveStream();
        StopPlaybackStream();

        Server m = m_metadata; // don't want race condition, so we take a copy.

        if (cameras == null)
        {
            LogMessage("StartLiveStream: No cameras selected");
            return -1;
        }

        if (m == null)
        {
            LogMessage("StartLiveStream: No camera metadata");
            return -2;
        }

        List<int> camList = new List<int>();
        for (int cnt = 0; cnt < cameras.Length; cnt++)
        {
            if (m.Cameras.GetCameraID(cameras[cnt]) != null) // we remove invalid cameraid
            {
                camList.Add(cameras[cnt]);
            }
            else
            {
                LogMessage(String.Format("StartLiveStream: {0} is not a valid camera", cameras[cnt]));
            }
        }
        if (camList.Count < 1) // no valid camera found, there is nothing to do
        {
            return -3;
        }

        // Resetting the skip position and presets before the request starts keeps the new stream
        // from inheriting the previous stream's state.
        m_ImageSamplingSkipCount = 0;
        m_cameras = camList;
        m_presets = new Dictionary<int, ArrayList>();
        DataRequestHeader drh = new DataRequestHeader();
        drh.StreamingMode = (VITypes.StreamingMode)255;
        drh.CameraList = camList.ToArray();
        drh.Use2ndStream = m_Use2ndStream;
        Trace.WriteLine("VISvr.StartLiveStream : [Use2ndStream:" + m_Use2ndStream + "]");

        m_asrLiveStream = new AsyncRequestObject();
        // Live video uses the metadata's DefaultPort, unlike the other requests, which use the
        // constructor's port. LongRunning gives the blocking receive loop its own thread.
        m_asrLiveStream.task = ServerRequest((short)m_metadata.DefaultPort, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer,
                                                                                        VITypes.CommandCodes.GET_LIVE_VIDEO,
                                                                                        m_user, m_pass, m_connToken, drh), m_asrLiveStream.cancellationToken, GetServerLiveStream, TaskCreationOptions.LongRunning);
        return 0;
    }

    /// <summary>
    /// Cancels the receive, decoding and delivery request objects in that order and drops them.
    /// Both stream kinds share the decoding and delivery fields, so this also stops playback's
    /// decoding and delivery.
    /// </summary>
    public void StopLiveStream()
    {
        if (m_asrLiveStream != null)
        {
            m_asrLiveStream.Cancel();
            m_asrLiveStream = null;
        }
        if (m_asrSurveilReceivedFrame != null)
        {
            m_asrSurveilReceivedFrame.Cancel();
            m_asrSurveilReceivedFrame = null;
        }
        if (m_asrCallOnNewFrame != null)
        {
            m_asrCallOnNewFrame.Cancel();
            m_asrCallOnNewFrame = null;
        }
    }

    /// <summary>
    /// BinaryFormatter serialization of a [Serializable] object into a new byte array.
    /// </summary>
    private byte[] SerializeObject(object o)
    {
        MemoryStream ms = new MemoryStream();
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        bf.Serialize(ms, o);
        ms.Seek(0, SeekOrigin.Begin);
        return ms.ToArray();
    }

    /// <summary>
    /// Fire-and-forget PTZ command: the request task is not awaited and failures are only traced.
    /// cmd travels as StrParameter2 and speed as IntParameter2.
    /// </summary>
    public void StartPTZOperation(int cameraID, string cmd, int speed)
    {
        CommonCMDHeader commonHeader = new CommonCMDHeader();
        commonHeader.IntParameter1 = cameraID;
        commonHeader.IntParameter2 = speed; // hold
        commonHeader.IntParameter3 = 0;
        commonHeader.StrParameter1 = "PTZAction";
        commonHeader.StrParameter2 = cmd;
        commonHeader.StrParameter3 = "";

        // fire and forget Session mngmt is a go no response needed
        Task task = ServerRequest(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer, VITypes.CommandCodes.VISCA_GROUP, m_user, m_pass, m_connToken, commonHeader), m_cancellationToken, null);
    }

    /// <summary>
    /// Blocking request for a camera's preset list. Returns null on timeout (m_waittimeout), on
    /// error, or for a reply that is not an ArrayList. A null task result makes GetType throw
    /// inside the try, which also yields null.
    /// </summary>
    public ArrayList GetPTZPresets(int cameraID)
    {
        ArrayList rtn = null;

        CommonCMDHeader commonHeader = new CommonCMDHeader();
        commonHeader.IntParameter1 = cameraID;
        commonHeader.IntParameter2 = 0; // hold
        commonHeader.IntParameter3 = 0;
        commonHeader.StrParameter1 = "GetPresets";
        commonHeader.StrParameter2 = "1";
        commonHeader.StrParameter3 = "";
        Task<object> task = ServerRequest(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer, VITypes.CommandCodes.VISCA_GROUP, m_user, m_pass, m_connToken, commonHeader), m_cancellationToken);
        try
        {
            if (task.Wait(m_waittimeout))
            {
                if (task.Result.GetType() == typeof(ArrayList))
                { // for IPC only
                    rtn = (ArrayList)task.Result;
                }
            }
        }
        catch (Exception ex)
        {
            ex.ToString();
        }
        return rtn;
    }

    private void GetPTZPresets(Socket s, CancellationToken ct)
    {
        byte[] rdbuffer = ReadPktFromServer(s, ct);
        Object r = VISerialization.DeserializeObject(rdbuffer, 0, rdbuffer.Length);
        if (r.GetType() == typeof(ArrayList))
        { // for IPC only
        }
        return;
    }

    #region Playback key only speed test
    /// <summary>
    /// Decides key-only playback from the number of selected cameras and the requested speed; the
    /// result is false before any stream has selected cameras. It takes effect with the next start,
    /// restart or speed request.
    /// </summary>
    public void SetOptimumKeyFrameOnly(float speed)
    {
        if(m_cameras != null)
        {
            m_onlykeyframe = VI.SPKeyFrameOnly(m_cameras.Count, speed);
        }
        else
        {
            m_onlykeyframe = false;
        }
    }
    #endregion

    /// <summary>
    /// This functions sets playback speed. Since we can also stop playback at the same time this function updates the async socket that is connected to
    /// the server.
    /// </summary>
    /// <param name="speed"></param>
    public void SetPlaybackSpeed(float speed)
    {
        // Sends SPCR_SET_PLAY_SPEED on the command socket stored by GetServerPlaybackStreamCmd and
        // records the speed as sent. It does nothing before the command connection exists, and
        // send errors are traced, not thrown. RequestObject is 0 only for full-frame playback at
        // exactly 1.0, and 1 otherwise.
        try
        {
            if (m_asrPlaybackStreamCmd == null)
            {
                return; // stream must be started;
            }
            m_playspeed = speed;
            m_sentspeed = m_playspeed;
            VISPlayer.SPCommandRequest scr = new VISPlayer.SPCommandRequest();
            scr.CommandRequestCode = VISPlayer.SPCommandRequestCode.SPCR_SET_PLAY_SPEED;
            scr.PlaySpeed = speed;
            if (!m_onlykeyframe && m_playspeed == 1.0f)
            {
                scr.RequestObject = 0;
            }
            else
            {
                scr.RequestObject = 1;
            }
            Byte[] rqstBuffer = VISerialization.SerializeToArray(scr);
            Byte[] sndBuffer = null;
            int length = 0;
            int offset = 0;
            GeneralPacker gp = new GeneralPacker();
            // The byte count passed to Transmit is the offset value that PackData returns through
            // its ref argument.
            gp.PackData(rqstBuffer, 0, rqstBuffer.Length, ref sndBuffer, ref length, ref offset);
            Transmit(m_asrPlaybackStreamCmd.socket, sndBuffer, offset, CancellationToken.None);
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }
    }

    // PAUSE playback
    public void Pause()
    {
        // Sends SPCR_PAUSE with the current speed. m_paused is set only after the send succeeds,
        // so a failed send leaves it unchanged.
        try
        {
            if (m_asrPlaybackStreamCmd == null)
            {
                return; // stream must be started;
            }
            VISPlayer.SPCommandRequest scr = new VISPlayer.SPCommandRequest();
            scr.CommandRequestCode = VISPlayer.SPCommandRequestCode.SPCR_PAUSE;
            scr.PlaySpeed = m_playspeed;
            if (!m_onlykeyframe && m_playspeed == 1.0f)
            {
                scr.RequestObject = 0;
            }
            else
            {
                scr.RequestObject = 1;
            }

            Byte[] rqstBuffer = VISerialization.SerializeToArray(scr);
            Byte[] sndBuffer = null;
            int length = 0;
            int offset = 0;
            GeneralPacker gp = new GeneralPacker();
            gp.PackData(rqstBuffer, 0, rqstBuffer.Length, ref sndBuffer, ref length, ref offset);
            Transmit(m_asrPlaybackStreamCmd.socket, sndBuffer, offset, CancellationToken.None);
            m_paused = true;
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }
    }

    // And you can call ChangeTime without being paused.
    // This function restart playback session with new start time
    public void ReStartPlaybackStream(int[] cameras, DateTime startTime, float speed, bool ClearPausingFlag = true)
    {
        // Restarts the server's playback at startTime over the existing connections, always at
        // speed 1.0, sending m_cameras as the camera list. The requested speed is applied
        // afterwards by the re-send routine in GetServerPlaybackStreamCmd, because m_sentspeed is
        // zeroed here.
        try
        {
            // With ClearPausingFlag set, an extension in progress is abandoned: playback is
            // paused, the cache emptied and both frame times reset, so stepping starts fresh.
            // Frame stepping passes false to keep its cache and paused state.
            if (ClearPausingFlag && CntPlaybackFrameExtending >= 0)
            {
                Pause();
                CntPlaybackFrameExtending = -1;
                ClearPlaybackFrameCache();
                LastOnNewFrameTime = DateTime.MinValue;
                LastCachedFrameTime = DateTime.MinValue;
            }

            if (m_asrPlaybackStreamCmd == null)
            {
                return; // stream must be started;
            }

            m_playspeed = speed;
            m_sentspeed = 0;
            m_setplayspeedtimes = m_setplayspeedrepeattimes;
            if (ClearPausingFlag)
            {
                m_paused = false;
            }
            m_ImageSamplingSkipCount = 0;
            // Key-only unless full frames were asked for at exactly speed 1; a restart at speed 2,
            // for example, asks for key frames only.
            bool bOnlykeyFrame = true;
            if (!m_onlykeyframe && m_playspeed == 1.0f)
            {
                bOnlykeyFrame = false;
            }

            VISPlayer.SPCommandRequest scr = new VISPlayer.SPCommandRequest();
            scr.CommandRequestCode = VISPlayer.SPCommandRequestCode.SPCR_RESTART_PLAYBACK_WITH_NEW_TIME;
            scr.PlaySpeed = 1.0f;
            VISPlayer.SPCommandRequest_ServerControl scr_Server = new VISPlayer.SPCommandRequest_ServerControl();
            scr_Server.StartTime = startTime;
            scr_Server.KeyOnly = bOnlykeyFrame;
            scr_Server.CameraList = m_cameras;
            scr.RequestObject = scr_Server;

            Byte[] rqstBuffer = VISerialization.SerializeToArray(scr);
            Byte[] sndBuffer = null;
            int length = 0;
            int offset = 0;
            GeneralPacker gp = new GeneralPacker();
            gp.PackData(rqstBuffer, 0, rqstBuffer.Length, ref sndBuffer, ref length, ref offset);
            Transmit(m_asrPlaybackStreamCmd.socket, sndBuffer, offset, CancellationToken.None);
        }
        catch(Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }
    }

    // call PLAY after Pause stopped
    public void Continue(bool ClearPausingFlag = true)
    {
        // Sends SPCR_PLAY with the current speed. Frame stepping passes false, so m_paused stays
        // set and, once its extension ends, later frames are cached without being delivered.
        try
        {
            if (m_asrPlaybackStreamCmd == null)
            {
                return;
            }
            VISPlayer.SPCommandRequest scr = new VISPlayer.SPCommandRequest();
            scr.CommandRequestCode = VISPlayer.SPCommandRequestCode.SPCR_PLAY;
            scr.PlaySpeed = m_playspeed;
            if (!m_onlykeyframe && m_playspeed == 1.0f)
            {
                scr.RequestObject = 0;
            }
            else
            {
                scr.RequestObject = 1;
            }

            Byte[] rqstBuffer = VISerialization.SerializeToArray(scr);
            Byte[] sndBuffer = null;
            int length = 0;
            int offset = 0;
            GeneralPacker gp = new GeneralPacker();
            gp.PackData(rqstBuffer, 0, rqstBuffer.Length, ref sndBuffer, ref length, ref offset);
            Transmit(m_asrPlaybackStreamCmd.socket, sndBuffer, offset, CancellationToken.None);
            if (ClearPausingFlag)
            {
                m_paused = false;
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }
    }

    /// <summary>
    /// Handler for the playback command connection. It stores this socket for the control methods,
    /// starts the decoding task, checks the server's GeneralResponse (401 means no playback rights)
    /// and sends the start request. It then reads frame packets from the data connection's socket
    /// until a terminating packet type, a zero infoLength or a disconnected data socket. Each
    /// packet is a PLAYER_FRAME_HEADER, a 2-byte PacketInfoType, type-specific info, then data.
    /// </summary>
    private void GetServerPlaybackStreamCmd(Socket s, CancellationToken ct)
    {
        // start up the async task that will parse received frames in the double buffer
        AsyncRequestObject aroSurveilReceivedFrame = new AsyncRequestObject();
        aroSurveilReceivedFrame.task = Task.Factory.StartNew(() =>
        {
            try
            {
                SurveilReceivedFrame(aroSurveilReceivedFrame.cancellationToken, false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }, aroSurveilReceivedFrame.cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        m_asrSurveilReceivedFrame = aroSurveilReceivedFrame;

        Dictionary<int, VIDecodingSession> decodingSessions = new Dictionary<int, VIDecodingSession>();

        DateTime lastFrameTime = DateTime.MinValue;
        // Must be set before any control call: SetPlaybackSpeed, Pause, Continue and
        // ReStartPlaybackStream all send through this socket.
        m_asrPlaybackStreamCmd.socket = s;
        // After the first chunk the response is read with 500 ms between chunks, so it ends when
        // the server pauses or closes.
        byte[] rdbuffer = ReadPktFromServer(s, m_cancellationToken, 500);
        Object obj = VISerialization.DeserializeObject(rdbuffer, 0, rdbuffer.Length);

        // Any reply other than a GeneralResponse ends the handler without sending a start request
        // or raising an event.
        if (obj.GetType() == typeof(GeneralResponse))
        {
            GeneralResponse r = (GeneralResponse)obj;
            if (r.ResponseCode == 401)
            {
                LogMessage("User does not have playback rights");
            }
            else
            {
                bool bOnlykeyFrame = true;
                if (!m_onlykeyframe && m_playspeed == 1.0f)
                {
                    bOnlykeyFrame = false;
                }

                PacketInfoType pit = PacketInfoType.Undefined;

                VISPlayer.SPCommandRequest scr = new VISPlayer.SPCommandRequest();
                scr.CommandRequestCode = VISPlayer.SPCommandRequestCode.SPCR_PLAYBACK_START_WITH_TIME;
                scr.PlaySpeed = 1.0f;
                VISPlayer.SPCommandRequest_ServerControl scr_Server = new VISPlayer.SPCommandRequest_ServerControl();
                scr_Server.StartTime = m_playbackStart;
                scr_Server.KeyOnly = bOnlykeyFrame;
                scr_Server.CameraList = m_cameras;
                scr.RequestObject = scr_Server;

                Byte[] rqstBuffer = VISerialization.SerializeToArray(scr);
                Byte[] sndBuffer = null;
                int length = 0;
                int offset = 0;
                GeneralPacker gp = new GeneralPacker();
                gp.PackData(rqstBuffer, 0, rqstBuffer.Length, ref sndBuffer, ref length, ref offset);
                // Sent on the command socket with this handler's token. Frames then arrive on the
                // data socket that GetServerPlaybackStreamData stored.
                Transmit(s, sndBuffer, offset, ct);

                bool flagExitLoop = false;
                while (!flagExitLoop)
                {
                    int length1 = Marshal.SizeOf(typeof(PLAYER_FRAME_HEADER));
                    // Blocks without limit for the start of each header, then accepts only bytes
                    // that are already available. A short header is traced, and the loop reads
                    // again unless the data socket has disconnected.
                    rdbuffer = ReadPktFromServer(m_asrPlaybackStreamData.socket, ct, 0, length1, true);
                    if (rdbuffer.Length == length1)
                    {
                        GCHandle hpbuf = GCHandle.Alloc(rdbuffer, GCHandleType.Pinned);
                        PLAYER_FRAME_HEADER pfh = (PLAYER_FRAME_HEADER)Marshal.PtrToStructure(hpbuf.AddrOfPinnedObject(), typeof(PLAYER_FRAME_HEADER));
                        hpbuf.Free();

                        // An infoLength of 0 ends the loop.
                        if (pfh.infoLength != 0)
                        {
                            // PacketInfoType
                            int length2 = 2;
                            rdbuffer = ReadPktFromServer(m_asrPlaybackStreamData.socket, ct, 0, length2, true);
                            if (rdbuffer.Length == length2)
                            {
                                // The first two bytes of the info section, read by BitConverter in
                                // machine byte order, select how the rest of the packet is read.
                                pit = (PacketInfoType)System.BitConverter.ToInt16(rdbuffer, 0);
                                switch (pit)
                                {
                                    case PacketInfoType.KeyAndDeltaInfo:
                                        // The info section, minus its 2 type bytes, holds an
                                        // SPHeader_Video.
                                        length2 = pfh.infoLength - 2;
                                        rdbuffer = ReadPktFromServer(m_asrPlaybackStreamData.socket, ct, 0, length2, true);
                                        if (rdbuffer.Length == length2)
                                        {
                                            {
                                                hpbuf = GCHandle.Alloc(rdbuffer, GCHandleType.Pinned);
                                                VISPlayer.SPHeader_Video videoHeader = (VISPlayer.SPHeader_Video)Marshal.PtrToStructure(hpbuf.AddrOfPinnedObject(), typeof(VISPlayer.SPHeader_Video));
                                                hpbuf.Free();

                                                // The frame bytes are what remains of dataLength.
                                                // For dataLength 5000 and infoLength 60 this reads
                                                // 5000 - 4 - 2 - 4 - 60 = 4930 bytes.
                                                length2 = pfh.dataLength - 4 - 2 - 4 - pfh.infoLength;
                                                rdbuffer = ReadPktFromServer(m_asrPlaybackStreamData.socket, ct, 0, length2, true);
                                                if (rdbuffer.Length == length2)
                                                {
                                                    ReceivedFrameInfo rfi = new ReceivedFrameInfo();
                                                    rfi.vh = videoHeader;
                                                    rfi.frame = rdbuffer;
                                                    rfi.frameTime = videoHeader.FrameTime;

                                                    bool lockWasTaken = false;
                                                    try
                                                    {
                                                        Monitor.Enter(lockObjReceivedFrame, ref lockWasTaken);
                                                        // Same handover rule as unbuffered live mode: an
                                                        // idle reader gets the frame at once, otherwise the
                                                        // frame waits on the write side.
                                                        if (receivedFrame.ReadSide.Count == 0)
                                                        {
                                                            receivedFrame.WriteSide.Add(rfi);
                                                            receivedFrame.SwitchBuffer();
                                                        }
                                                        else if (receivedFrame.WriteSide.Count > 0 && rfi.dfh.KeyFlag != 0)
                                                        {
                                                            receivedFrame.SwitchBuffer();
                                                            receivedFrame.WriteSide.Add(rfi);
                                                        }
                                                        else
                                                        {
                                                            receivedFrame.WriteSide.Add(rfi);
                                                        }
                                                    }
                                                    finally
                                                    {
                                                        // Ensure that the lock is released.
                                                        if (lockWasTaken)
                                                        {
                                                            Monitor.Exit(lockObjReceivedFrame);
                                                        }
                                                    }

                                                    #region SPCR_SET_PLAY_SPEED re-send routines
                                                    // After a start or restart m_sentspeed is 0, so the
                                                    // first frame sends the requested speed once; speed
                                                    // 1 is only marked as sent, since the start request
                                                    // already used 1.0. The next 10 frames each resend
                                                    // the speed on a pool task. After that, a frame time
                                                    // moving against the play direction triggers another
                                                    // resend, for example an earlier time at speed 4.
                                                    if (m_playspeed != m_sentspeed)
                                                    {
                                                        if (m_playspeed == 1.0f)
                                                        {
                                                            m_sentspeed = m_playspeed;
                                                        }
                                                        else
                                                        {
                                                            float speed = m_playspeed;
                                                            SetPlaybackSpeed(speed);
                                                        }
                                                    }
                                                    else if (m_setplayspeedtimes > 0)
                                                    {
                                                        Trace.WriteLine("### Repeat call SetPlaybackSpeed(" + m_playspeed.ToString() + ")");
                                                        m_setplayspeedtimes--;
                                                        Task.Factory.StartNew(() =>
                                                        {
                                                            try
                                                            {
                                                                SetPlaybackSpeed(m_playspeed);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Trace.WriteLine(ex.ToString());
                                                            }
                                                        }, ct);
                                                    }
                                                    else
                                                    {
                                                        if (lastFrameTime != DateTime.MinValue)
                                                        {
                                                            if (m_playspeed > 0 && lastFrameTime > videoHeader.FrameTime)
                                                            {
                                                                LogMessage("retry SetPlaybackSpeed(" + m_playspeed + ")");
                                                                SetPlaybackSpeed(m_playspeed);
                                                            }
                                                            else if (m_playspeed < 0 && lastFrameTime < videoHeader.FrameTime)
                                                            {
                                                                LogMessage("retry SetPlaybackSpeed(" + m_playspeed + ")");
                                                                SetPlaybackSpeed(m_playspeed);
                                                            }
                                                        }
                                                    }
                                                    lastFrameTime = videoHeader.FrameTime;
                                                    #endregion
                                                }
                                                else
                                                {
                                                    Trace.WriteLine("###  GetServerPlaybackStreamCmd : ReadPktFromServer Not received expected size(Frame data)");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Trace.WriteLine("###  GetServerPlaybackStreamCmd : ReadPktFromServer Not received expected size(SPHeader_Video)");
                                        }
                                        break;
                                    // DataConnectionError, CommandConnectionError, FINISHED and
                                    // FatalErrorAndCloseConnection end the loop; only FINISHED
                                    // leads to OnPlaybackReachedEnd.
                                    case PacketInfoType.DataConnectionError:
                                        Trace.WriteLine("### PacketInfoType.DataConnectionError");
                                        flagExitLoop = true;
                                        break;
                                    case PacketInfoType.CommandConnectionError:
                                        Trace.WriteLine("###  PacketInfoType.CommandConnectionError");
                                        flagExitLoop = true;
                                        break;
                                    case PacketInfoType.StreamConnectionEstablished:
                                        // StreamConnectionEstablished and SendDataAfterDisconnect
                                        // carry dataLength - 12 bytes that are read and discarded;
                                        // dataLength 40, for example, drains 28 bytes.
                                        length2 = pfh.dataLength - 12;
                                        rdbuffer = ReadPktFromServer(m_asrPlaybackStreamData.socket, ct, 0, length2, true);
                                        if (rdbuffer.Length == length2)
                                        {
                                            flagExitLoop = false;
                                        }
                                        break;
                                    case PacketInfoType.FINISHED:
                                        Trace.WriteLine("###  PacketInfoType.FINISHED");
                                        flagExitLoop = true;
                                        break;
                                    case PacketInfoType.SendDataAfterDisconnect:
                                        length2 = pfh.dataLength - 12;
                                        rdbuffer = ReadPktFromServer(m_asrPlaybackStreamData.socket, ct, 0, length2, true);
                                        if (rdbuffer.Length == length2)
                                        {
                                        }
                                        break;
                                    case PacketInfoType.FatalErrorAndCloseConnection:
                                        Trace.WriteLine("###  PacketInfoType.FatalError.");
                                        flagExitLoop = true;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                Trace.WriteLine("###  GetServerPlaybackStreamCmd : ReadPktFromServer Not received expected size(PacketInfoType)");
                            }

                        }
                        else
                        {
                            Trace.WriteLine("### ERROR: pfh.infoLength is zero. Close socket.");
                            flagExitLoop = true;
                        }

                    }
                    else
                    {
                        // for Debug
                        if (!m_asrPlaybackStreamData.socket.Connected)
                        {
                            // A short header on a disconnected data socket ends the loop; on a
                            // connected socket it is only traced.
                            Trace.WriteLine("Not received expected size packet and Socket is disconnected. Exit stream");
                            flagExitLoop = true;
                        }
                        else
                        Trace.WriteLine("###  GetServerPlaybackStreamCmd : ReadPktFromServer Not received expected size(PLAYER_FRAME_HEADER)");
                    }

                }
                if(pit == PacketInfoType.FINISHED)
                {
                    LogMessage("Video has reached the end");
                }

                if (pit == PacketInfoType.FINISHED)
                {
                    if (OnPlaybackReachedEnd != null)
                    {
                        if (m_ts != null)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    OnPlaybackReachedEnd();
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine(ex.ToString());
                                }
                            }, CancellationToken.None, TaskCreationOptions.None, m_ts);
                        }
                        else
                        {
                            OnPlaybackReachedEnd();
                        }
                    }
                }
                else
                {
                    // Only a loop that ended without FINISHED and without cancellation raises a
                    // disconnect; endings caused by Stop calls stay silent.
                    if (!ct.IsCancellationRequested && OnServerDisconnect != null)
                    {
                        if (m_ts != null)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    OnServerDisconnect(DisconnectSituation.GetServerPlaybackStreamCmd);
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine(ex.ToString());
                                }
                            }, CancellationToken.None, TaskCreationOptions.None, m_ts);
                        }
                        else
                        {
                            OnServerDisconnect(DisconnectSituation.GetServerPlaybackStreamCmd);
                        }
                    }
                }
            }
        }
        if (aroSurveilReceivedFrame != null)
        {
            aroSurveilReceivedFrame.Cancel();
            aroSurveilReceivedFrame = null;
        }
    }

    /// <summary>
    /// Handler for the playback data connection. It stores its socket so the command handler can
    /// read frames from it, opens the command connection with SPCR_CS_CHANNLE_REQUEST, and then
    /// blocks until cancelled.
    /// </summary>
    private void GetServerPlaybackStreamData(Socket s, CancellationToken ct)
    {
        // NOTE: No need to ask for a stream, when we write to the header socket we automatically receive data
        m_asrPlaybackStreamData.socket = s;
        VISPlayer.SPCommandRequest spCommandRequest = new VISPlayer.SPCommandRequest();
        spCommandRequest.CommandRequestCode = VISPlayer.SPCommandRequestCode.SPCR_CS_CHANNLE_REQUEST;
        spCommandRequest.RequestObject = m_cameras;
        // The request object exists before its task starts, so GetServerPlaybackStreamCmd can
        // store its socket in it.
        m_asrPlaybackStreamCmd = new AsyncRequestObject();
        m_asrPlaybackStreamCmd.task = ServerRequest(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer,
                                                                                        VITypes.CommandCodes.SPF_CMD,
                                                                                        m_user, m_pass, m_connToken, spCommandRequest), m_asrPlaybackStreamCmd.cancellationToken, GetServerPlaybackStreamCmd, TaskCreationOptions.LongRunning);
        // Blocking keeps this data socket open, because ServerRequest closes it as soon as the
        // handler returns.
        ct.WaitHandle.WaitOne();
    }
    
    /// <summary>
    /// Validates cameras the same way as StartLiveStream, with the same -1, -2 and -3 codes. It
    /// then opens the playback data connection, which in turn opens the command connection. Speed,
    /// sent speed, repeat count, pause and skip state are reset here, so the re-send routine
    /// applies the speed after the first frame.
    /// </summary>
    public int StartPlaybackStream(int[] cameras, DateTime startTime, float speed = 1)
    {
        StopLiveStream();
        StopPlaybackStream();

        m_playbackStart = startTime;

        Server m = m_metadata; // don't want race condition, so we take a copy.

        if (cameras == null)
        {
            LogMessage("StartPlaybackStream: No cameras selected");
            return -1;
        }

        if (m == null)
        {
            LogMessage("StartPlaybackStream: No camera metadata");
            return -2;
        }

        List<int> camList = new List<int>();
        for (int cnt = 0; cnt < cameras.Length; cnt++)
        {
            if (m.Cameras.GetCameraID(cameras[cnt]) != null) // we remove invalid cameraid
            {
                camList.Add(cameras[cnt]);
            }
            else
            {
                LogMessage(String.Format("StartPlaybackStream: {0} is not a valid camera", cameras[cnt]));
            }
        }
        if (camList.Count < 1) // no valid camera found, there is nothing to do
        {
            return -3;
        }

        m_cameras = camList;
        m_playspeed = speed;
        m_sentspeed = 0;
        m_setplayspeedtimes = m_setplayspeedrepeattimes;
        m_paused = false;
        m_ImageSamplingSkipCount = 0;

        VISPlayer.SPCommandRequest scr = new VISPlayer.SPCommandRequest();
        scr.CommandRequestCode = VISPlayer.SPCommandRequestCode.SPCR_CPP_CHANNLE_REQUEST;
        scr.PlaySpeed = 1.0f;
        scr.RequestObject = camList;

        m_asrPlaybackStreamData = new AsyncRequestObject();
        m_asrPlaybackStreamData.task = ServerRequest(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer,
                                                                                        VITypes.CommandCodes.SPF_CMD,
                                                                                        m_user, m_pass, m_connToken, scr), m_asrPlaybackStreamData.cancellationToken, GetServerPlaybackStreamData, TaskCreationOptions.LongRunning);
        return 0;
    }

    /// <summary>
    /// Restart used by frame stepping. It skips validation and calls StopPlaybackStreamSub, so the
    /// frame cache, LastOnNewFrameTime and m_paused survive. An empty camera list only stops the
    /// old connections.
    /// </summary>
    private void StartPlaybackStream_forFrameOperation(List<int> cams, DateTime startTime, float speed = 1)
    {
        StopLiveStream();
        StopPlaybackStreamSub();

        m_playbackStart = startTime;
        if (cams.Count > 0)
        {
            m_cameras = cams;
            m_playspeed = speed;
            m_sentspeed = 0;
            m_setplayspeedtimes = m_setplayspeedrepeattimes;
            m_ImageSamplingSkipCount = 0;

            VISPlayer.SPCommandRequest scr = new VISPlayer.SPCommandRequest();
            scr.CommandRequestCode = VISPlayer.SPCommandRequestCode.SPCR_CPP_CHANNLE_REQUEST;
            scr.PlaySpeed = 1.0f;
            scr.RequestObject = cams;

            m_asrPlaybackStreamData = new AsyncRequestObject();
            m_asrPlaybackStreamData.task = ServerRequest(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer,
                                                                                            VITypes.CommandCodes.SPF_CMD,
                                                                                            m_user, m_pass, m_connToken, scr), m_asrPlaybackStreamData.cancellationToken, GetServerPlaybackStreamData, TaskCreationOptions.LongRunning);
        }
    }
    
    // This function closes playback session
    public void StopPlaybackStream()
    {
        // Full stop: closes the connections and tasks, cancels a pending step, and drops all
        // stepping state, freeing the cached frames.
        StopPlaybackStreamSub();

        if (m_asrPlaybackFrameTask != null)
        {
            m_asrPlaybackFrameTask.Cancel();
            m_asrPlaybackFrameTask = null;
        }
        m_paused = false;
        ClearPlaybackFrameCache();
        LastOnNewFrameTime = DateTime.MinValue;
        LastCachedFrameTime = DateTime.MinValue;
        CntPlaybackFrameExtending = -1;
    }

    /// <summary>
    /// Cancels the data, command, decoding and delivery request objects. It is used on its own when
    /// stepping must keep its cache.
    /// </summary>
    void StopPlaybackStreamSub()
    {
        if (m_asrPlaybackStreamData != null)
        {
            m_asrPlaybackStreamData.Cancel();
            m_asrPlaybackStreamData = null;
        }
        if (m_asrPlaybackStreamCmd != null)
        {
            m_asrPlaybackStreamCmd.Cancel();
            m_asrPlaybackStreamCmd = null;
        }
        if (m_asrSurveilReceivedFrame != null)
        {
            m_asrSurveilReceivedFrame.Cancel();
            m_asrSurveilReceivedFrame = null;
        }
        if (m_asrCallOnNewFrame != null)
        {
            m_asrCallOnNewFrame.Cancel();
            m_asrCallOnNewFrame = null;
        }

    }

    /// <summary>
    /// Looks up presetID in the camera's preset list and sends RecallPreset for the first match.
    /// The list is fetched and cached on first use, with a blocking request of up to m_waittimeout.
    /// Unknown IDs send nothing, and a failed fetch is not cached, so the next call tries again.
    /// </summary>
    public void RecallPreset(int cameraID, int presetID)
    {
        if(m_presets != null)
        {
            ArrayList aPresets = null;
            if(!m_presets.ContainsKey(cameraID))
            {
                aPresets = GetPTZPresets(cameraID);
                if(aPresets != null) m_presets.Add(cameraID, aPresets);
            }
            else
            {
                aPresets = m_presets[cameraID];
            }
            if (aPresets != null)
            {
                foreach(IPCPreset preset in aPresets)
                {
                    if(preset.PresetID == presetID)
                    {
                        CommonCMDHeader commonHeader = new CommonCMDHeader();
                        commonHeader.IntParameter1 = cameraID;
                        commonHeader.IntParameter2 = 50; // hold
                        commonHeader.IntParameter3 = 0;
                        commonHeader.StrParameter1 = "RecallPreset";
                        commonHeader.StrParameter2 = preset.PresetID.ToString();
                        commonHeader.StrParameter3 = preset.PresetName;

                        // fire and forget Session mngmt is a go no response needed
                        Task task = ServerRequest(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer, VITypes.CommandCodes.VISCA_GROUP, m_user, m_pass, m_connToken, commonHeader), m_cancellationToken, null);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends RecallPreset directly with the given ID and name, without checking any preset list;
    /// fire-and-forget.
    /// </summary>
    public void RecallPreset(int cameraID, int presetID, string presetName)
    {
        CommonCMDHeader commonHeader = new CommonCMDHeader();
        commonHeader.IntParameter1 = cameraID;
        commonHeader.IntParameter2 = 0; // hold
        commonHeader.IntParameter3 = 0;
        commonHeader.StrParameter1 = "RecallPreset";
        commonHeader.StrParameter2 = presetID.ToString();
        commonHeader.StrParameter3 = presetName;

        // fire and forget Session mngmt is a go no response needed
        Task task = ServerRequest(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer, VITypes.CommandCodes.VISCA_GROUP, m_user, m_pass, m_connToken, commonHeader), m_cancellationToken, null);
    }

    /// <summary>
    /// Fire-and-forget; the server's answer is not read.
    /// </summary>
    public void DeletePreset(int cameraID, int presetID, string presetName)
    {
        CommonCMDHeader commonHeader = new CommonCMDHeader();
        commonHeader.IntParameter1 = cameraID;
        commonHeader.IntParameter2 = 0; // hold
        commonHeader.IntParameter3 = 0;
        commonHeader.StrParameter1 = "DeletePreset";
        commonHeader.StrParameter2 = presetID.ToString();
        commonHeader.StrParameter3 = presetName;

        // fire and forget Session mngmt is a go no response needed
        Task task = ServerRequest(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer, VITypes.CommandCodes.VISCA_GROUP, m_user, m_pass, m_connToken, commonHeader), m_cancellationToken, null);
    }

    /// <summary>
    /// Fire-and-forget; the server's answer is not read.
    /// </summary>
    public void SetPreset(int cameraID, int presetID, string presetName)
    {
        CommonCMDHeader commonHeader = new CommonCMDHeader();
        commonHeader.IntParameter1 = cameraID;
        commonHeader.IntParameter2 = 0; // hold
        commonHeader.IntParameter3 = 0;
        commonHeader.StrParameter1 = "SetPreset";
        commonHeader.StrParameter2 = presetID.ToString();
        commonHeader.StrParameter3 = presetName;

        // fire and forget Session mngmt is a go no response needed
        Task task = ServerRequest(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer, VITypes.CommandCodes.VISCA_GROUP, m_user, m_pass, m_connToken, commonHeader), m_cancellationToken, null);
    }

    /// <summary>
    /// One flag per minute of a day for one camera, telling whether video exists there. It is built
    /// either from the server's packed reply through DayMinuteTicker or from a ready-made array.
    /// </summary>
    [Serializable]
    public class VideoPerMinute
    {
        #region private members
        bool[] m_bMinutes;
        int m_iCameraID;
        string m_strDate;
        #endregion

        public int CameraID
        {
            get { return m_iCameraID; }
            set { m_iCameraID = value; }
        }

        public string DayOfVideo
        {
            get { return m_strDate; }
            set { m_strDate = value; }
        }

        public VideoPerMinute(byte[] byArry)
        {
            // A null array leaves m_bMinutes null, which DoesVideoExist reports as no video.
            if(byArry != null) m_bMinutes = DayMinuteTicker.ParseDayMinuteTickerToBooleanAry(byArry);
        }

        public VideoPerMinute(bool[] bMinutes)
        {
            m_bMinutes = bMinutes;
        }

        /// <summary>
        /// False when there is no array or the minute lies past its end.
        /// </summary>
        public bool DoesVideoExist(int iMinute)
        {
            return m_bMinutes != null && m_bMinutes.Length > iMinute && m_bMinutes[iMinute];
        }

        /// <summary>
        /// This function requires the asserted minute to exist otherwise will throw
        /// </summary>
        /// <param name="iMinute"></param>
        /// <returns></returns>
        public bool DoesVideoExistFast(int iMinute)
        {
            // Skips the null and length checks, for callers that loop over minutes they already
            // know are valid.
            return m_bMinutes[iMinute];
        }

        /// <summary>
        /// A day with no recorded minutes: every flag is false.
        /// </summary>
        public static VISvr.VideoPerMinute GetBlankVideoPerMinute()
        {
            bool[] minutes = new bool[24 * 60 - 1];
            VideoPerMinute vpm = new VideoPerMinute(minutes);
            return vpm;
        }
    }
    #endregion

    #region private variables for info
    /// <summary>
    /// Which end of the time-ordered PlaybackFrameCache an operation adds to or removes from; index
    /// 0 holds the oldest frame.
    /// </summary>
    enum CacheEnd { Oldest, Newest };

    // playback
    public class ReceivedFrameInfo
    {
        /// <summary>
        /// Live frames fill dfh and playback frames fill vh; the other field stays default.
        /// frameTime may be rewritten while the frame sits in the buffer.
        /// </summary>
        public DATA_FRAME_HEADER dfh;
        public VISPlayer.SPHeader_Video vh;
        public byte[] frame;
        public DateTime frameTime;
    }
    
    // for playback cache
    public int PlaybackFrameCacheMaxNum = 10;
    /// <summary>
    /// Decoded playback frames sorted by frameTime in ascending order, guarded by
    /// lockObjPlaybackFrameCache. Each entry owns an unmanaged copy of its image, which must be
    /// freed when the entry is removed. PlaybackFrameCacheMaxNum caps the size.
    /// </summary>
    List<OnNewFrameInfo> PlaybackFrameCache = new List<OnNewFrameInfo>();
    /// <summary>
    /// Time of the last frame handed to OnNewFrame, or set by a stepping overload; it anchors the
    /// next step.
    /// </summary>
    DateTime LastOnNewFrameTime = DateTime.MinValue;
    /// <summary>
    /// Time of the frame most recently added to the cache. When it differs from LastOnNewFrameTime,
    /// a step restarts the server at LastOnNewFrameTime instead of resuming.
    /// </summary>
    DateTime LastCachedFrameTime = DateTime.MinValue;
    object lockObjPlaybackFrameCache = new object();
    /// <summary>
    /// -1 when no extension runs; from 0 upward it counts the frames decoded during the current
    /// extension.
    /// </summary>
    int CntPlaybackFrameExtending = -1;
    /// <summary>
    /// Set by DecodeFrame for each frame added during an extension; the step task waits on it.
    /// </summary>
    AutoResetEvent arePlaybackFrameExtend = new AutoResetEvent(false);

    object lockObjReceivedFrame = new object();
    DoubleBuffer receivedFrame = new DoubleBuffer();
    /// <summary>
    /// lockObjReceivedFrame guards the double buffer. areOnNewFrame wakes CallOnNewFrame when
    /// NextOnNewFrameInfo has been filled, and areOnNewFrameFinished tells the producer that the
    /// handler has finished.
    /// </summary>
    AutoResetEvent areOnNewFrame = new AutoResetEvent(false);
    AutoResetEvent areOnNewFrameFinished = new AutoResetEvent(false);
    object lockObjOnNewFrameInfo = new object();

    /// <summary>
    /// Two frame lists: the receiver appends to WriteSide, the decoder removes from ReadSide, and
    /// SwitchBuffer swaps their roles. The lists are not synchronized, so every caller holds
    /// lockObjReceivedFrame.
    /// </summary>
    class DoubleBuffer
    {
        List<ReceivedFrameInfo>[] buffers = new List<ReceivedFrameInfo>[2] { new List<ReceivedFrameInfo>(), new List<ReceivedFrameInfo>() };
        int writable;
        /// <summary>
        /// The other index from writable: 0 gives 1, and 1 gives 0.
        /// </summary>
        int readable { get { return (((writable + 1) & 1) != 0) ? 1 : 0; } }
        public List<ReceivedFrameInfo> WriteSide { get { return buffers[writable]; } }
        public List<ReceivedFrameInfo> ReadSide { get { return buffers[readable]; } }
        AutoResetEvent arevent = new AutoResetEvent(false);

        /// <summary>
        /// After the swap, any frames still on the new write side are ones the reader never took;
        /// they are cleared and traced as lost. The event wakes a decoder waiting in WaitForSwitch.
        /// </summary>
        public void SwitchBuffer()
        {
            writable = (((writable + 1) & 1) != 0) ? 1 : 0;
            if (WriteSide.Count > 0)
            {
                WriteSide.Clear();
                Trace.WriteLine("[VISvr] lost any received frames.");
            }
            arevent.Set();
        }

        public bool WaitForSwitch(int timeout)
        {
            // Returns false when timeout milliseconds pass without a switch; on success the
            // AutoResetEvent has already reset itself.
            bool ret = arevent.WaitOne(timeout);
            if (ret)
            {
                arevent.Reset();
            }
            return ret;
        }
    }
    class OnNewFrameInfo
    {
        public IntPtr frame;
        public int length;
        public int width;
        public int height;
        public int cameraID;
        public DateTime frameTime;
    }
    /// <summary>
    /// Single-slot handoff from the decoding side to CallOnNewFrame, guarded by
    /// lockObjOnNewFrameInfo. CallOnNewFrame takes the value and sets the slot back to null.
    /// </summary>
    OnNewFrameInfo NextOnNewFrameInfo = null;
    #endregion

    #region Server information
    /// <summary>
    /// Two-step lookup. It first asks for the file span covering the time range and deserializes
    /// the VideoSpan XML reply. It then queries the database rows from the starting file to the
    /// ending file. Each step waits at most m_waittimeout, and the result is null when either step
    /// fails. The DateTime constructor throws for invalid components before any request is sent.
    /// </summary>
    public DataTable GetVideoFilesMetadata(int cameraID, int startYear, int startMonth, int startDay, int startHour, int startMinute, int startSecond,
                                           int endYear, int endMonth, int endDay, int endHour, int endMinute, int endSecond)
    {
        DataTable dt = null;
        CommandChannel.VideoSpan span = null;

        CommonCMDHeader commonHeader = new CommonCMDHeader();
        commonHeader.IntParameter1 = 0;
        commonHeader.IntParameter2 = cameraID;
        commonHeader.IntParameter3 = 0;
        DateTime startTime = new DateTime(startYear, startMonth, startDay, startHour, startMinute, startSecond);
        DateTime endTime = new DateTime(endYear, endMonth, endDay, endHour, endMinute, endSecond);
        // ToBinary keeps the DateTime Kind along with the ticks, so the string round-trips through
        // DateTime.FromBinary.
        commonHeader.StrParameter1 = startTime.ToBinary().ToString();
        commonHeader.StrParameter2 = endTime.ToBinary().ToString();
        commonHeader.StrParameter3 = "";

        XmlSerializer sl = new XmlSerializer(typeof(CommandChannel.VideoSpan));
        Task<object> task = ServerRequestXML(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer, (VITypes.CommandCodes)30003, m_user, m_pass, m_connToken, commonHeader), m_cancellationToken, sl);
        try
        {
            if (task.Wait(m_waittimeout))
            {
                if (task.Result.GetType() == typeof(CommandChannel.VideoSpan))
                {
                    span = (CommandChannel.VideoSpan)task.Result;
                }
            }
        }
        catch (Exception)
        {
        }

        if (span != null)
        {
            dt = GetVideoFiles(span.StartingFile, span.EndingFile);
        }
        return dt;
    }

    /// <summary>
    /// Runs a database query through the SOAP ExecuteCMD request and returns the first table of the
    /// DataSet reply. It returns null on timeout, on error, or when there are no tables. The rows
    /// are those for the starting file's camera with FileID between the two files' IDs, ordered by
    /// StartTime.
    /// </summary>
    private DataTable GetVideoFiles(string StartingFile, string EndingFile)
    {
        DataTable dta = null;
        DataSet ds = null;

        CommonCMDHeader commonHeader = new CommonCMDHeader();
        commonHeader.IntParameter1 = 0;
        commonHeader.IntParameter2 = 0;
        commonHeader.IntParameter3 = 0;

        // file names go into a quoted SQL literal that is itself carried inside XML
        string startingFile = StartingFile == null ? null : System.Security.SecurityElement.Escape(StartingFile.Replace("'", "''"));
        // SetRequestHeaderObjSOAP inserts StrParameter1 without escaping. File names are therefore
        // quoted for SQL by doubling single quotes and then XML-escaped: a'b<c becomes a''b<c,
        // then a&apos;&apos;b&lt;c. The query's own quotes and comparison signs are written as
        // entities for the same reason.
        string endingFile = EndingFile == null ? null : System.Security.SecurityElement.Escape(EndingFile.Replace("'", "''"));
        string CMD = string.Format("SELECT * FROM dbo.videofiles WHERE CameraID = (SELECT CameraID FROM dbo.VideoFiles WHERE FileName = &apos;{0}&apos;) AND FileID &gt;= (SELECT FileID FROM dbo.VideoFiles WHERE FileName = &apos;{1}&apos;) AND FileID &lt;= (SELECT FileID FROM dbo.VideoFiles WHERE FileName = &apos;{2}&apos;) ORDER BY StartTime",
                                   startingFile, startingFile, endingFile);

        commonHeader.StrParameter1 = CMD;
        commonHeader.StrParameter2 = "";
        commonHeader.StrParameter3 = "";

        XmlSerializer sl = new XmlSerializer(typeof(DataSet));
        Task<object> task = ServerRequestSOAP(m_port, SetRequestHeaderObjSOAP(VITypes.ClientType.dbInfo, VITypes.CommandCodes.ExecuteCMD, m_user, m_pass, m_connToken, commonHeader), m_cancellationToken, sl);
        try
        {
            if (task.Wait(m_waittimeout))
            {
                if (task.Result.GetType() == typeof(DataSet))
                {
                    ds = (DataSet)task.Result;
                }
            }
        }
        catch (Exception)
        {
        }
        if (ds != null && ds.Tables.Count > 0)
        {
            dta = ds.Tables[0];
        }
        return dta;
    }

    /// <summary>
    /// Same connection flow as ServerRequest, but the reply is deserialized with the supplied
    /// XmlSerializer. An empty or malformed reply throws inside the task, and the result is then
    /// null.
    /// </summary>
    private Task<object> ServerRequestXML(short port, byte[] req, CancellationToken ct, XmlSerializer sl)
    {
        Task<object> task = null;

        try
        {
            m_taskGetServerIP.Wait(); // throws if dns failed - need to catch this
        }
        catch (AggregateException ae)
        {
            foreach (Exception inner in ae.InnerExceptions)
            {
                if (inner is SocketException)
                {
                    SocketException e = (SocketException)inner;
                    switch (e.SocketErrorCode)
                    {
                        case SocketError.HostNotFound:
                            LogMessage(String.Format("DNS failed to resolve: {0}", m_serverURL));
                            break;
                        default:
                            throw (e);
                    } // end switch
                }
                else
                {
                    throw inner;
                }
            } // end foreach
        } // end catch

        if (!m_taskGetServerIP.IsFaulted)
        {
            task = Task.Factory.StartNew<Object>(() =>
            {
                try
                {
                    ct.ThrowIfCancellationRequested();
                    System.Net.Sockets.Socket s = null;
                    IPEndPoint endpoint = new IPEndPoint(m_taskGetServerIP.Result, (int)port);
                    s = new System.Net.Sockets.Socket(m_taskGetServerIP.Result.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    IAsyncResult ar = s.BeginConnect(endpoint, null, null);
                    using (System.Threading.WaitHandle wh = ar.AsyncWaitHandle)
                    {
                        switch (WaitHandle.WaitAny(new WaitHandle[] { ar.AsyncWaitHandle, ct.WaitHandle }))
                        {
                            case 0: // some event occurred on ar
                                s.EndConnect(ar);
                                break;
                            case 1: // cancellation received
                                s.Close();
                                ct.ThrowIfCancellationRequested();
                                break;
                        } // end switch
                    } // end using
                    Transmit(s, req, req.Length, ct);
                    byte[] rdbuffer = ReadPktFromServer(s, ct);
                    s.Close();
                    Stream stream = new MemoryStream(rdbuffer);
                    return sl.Deserialize(stream);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    return null;
                }
            }, ct);
        }
        return task;
    }

    /// <summary>
    /// Used with requests built by SetRequestHeaderObjSOAP; the flow and the results match
    /// ServerRequestXML.
    /// </summary>
    private Task<object> ServerRequestSOAP(short port, byte[] req, CancellationToken ct, XmlSerializer sl)
    {
        Task<object> task = null;

        try
        {
            m_taskGetServerIP.Wait(); // throws if dns failed - need to catch this
        }
        catch (AggregateException ae)
        {
            foreach (Exception inner in ae.InnerExceptions)
            {
                if (inner is SocketException)
                {
                    SocketException e = (SocketException)inner;
                    switch (e.SocketErrorCode)
                    {
                        case SocketError.HostNotFound:
                            LogMessage(String.Format("DNS failed to resolve: {0}", m_serverURL));
                            break;
                        default:
                            throw (e);
                    } // end switch
                }
                else
                {
                    throw inner;
                }
            } // end foreach
        } // end catch

        if (!m_taskGetServerIP.IsFaulted)
        {
            task = Task.Factory.StartNew<Object>(() =>
            {
                try
                {
                    ct.ThrowIfCancellationRequested();
                    System.Net.Sockets.Socket s = null;
                    IPEndPoint endpoint = new IPEndPoint(m_taskGetServerIP.Result, (int)port);
                    s = new System.Net.Sockets.Socket(m_taskGetServerIP.Result.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    IAsyncResult ar = s.BeginConnect(endpoint, null, null);
                    using (System.Threading.WaitHandle wh = ar.AsyncWaitHandle)
                    {
                        switch (WaitHandle.WaitAny(new WaitHandle[] { ar.AsyncWaitHandle, ct.WaitHandle }))
                        {
                            case 0: // some event occurred on ar
                                s.EndConnect(ar);
                                break;
                            case 1: // cancellation received
                                s.Close();
                                ct.ThrowIfCancellationRequested();
                                break;
                        } // end switch
                    } // end using
                    Transmit(s, req, req.Length, ct);
                    byte[] rdbuffer = ReadPktFromServer(s, ct);
                    s.Close();
                    Stream stream = new MemoryStream(rdbuffer);
                    return sl.Deserialize(stream);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    return null;
                }
            }, ct);
        }
        return task;
    }

    /// <summary>
    /// Builds a SOAP-encoded body for a ClientRequestHeader that references a CommonCMDHeader, then
    /// wraps it in a binary frame. Only user and pass are XML-escaped; the three string parameters
    /// are inserted as given, so callers must escape them, and an empty one becomes a self-closing
    /// element. The body is encoded as ASCII, so non-ASCII characters become '?'.
    /// </summary>
    public byte[] SetRequestHeaderObjSOAP(VITypes.ClientType cltype, VITypes.CommandCodes cmdcode, string user, string pass, int connToken, CommonCMDHeader cmdHeader)
    {
        // Inserted as is into the namespace URIs below.
        const string assemblyRef = "Videoinsight.LIB%2C%20Version%3D4.0.0.0%2C%20Culture%3Dneutral%2C%20PublicKeyToken%3Dnull";

        StringBuilder sb = new StringBuilder();
        sb.Append("<SOAP-ENV:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"");
        sb.Append(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"");
        sb.Append(" xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\"");
        sb.Append(" xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"");
        sb.Append(" xmlns:clr=\"http://schemas.microsoft.com/soap/encoding/clr/1.0\"");
        sb.Append(" SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">\r\n");
        sb.Append(" <SOAP-ENV:Body>\r\n");

        // request header
        sb.Append(" <a1:ClientRequestHeader id=\"ref-1\"");
        sb.Append(" xmlns:a1=\"http://schemas.microsoft.com/clr/nsassem/Videoinsight.LIB/").Append(assemblyRef).Append("\">\r\n");
        sb.Append(" <CommandCode xsi:type=\"a2:CommandCodes\"");
        sb.Append(" xmlns:a2=\"http://schemas.microsoft.com/clr/nsassem/Videoinsight.LIB.VITypes/").Append(assemblyRef).Append("\">");
        sb.Append(cmdcode.ToString());
        sb.Append("</CommandCode><UID id=\"ref-3\">");
        if (!string.IsNullOrEmpty(user))
        {
            sb.Append(System.Security.SecurityElement.Escape(user));
        }
        sb.Append("</UID><PWD>");
        if (!string.IsNullOrEmpty(pass))
        {
            sb.Append(System.Security.SecurityElement.Escape(pass));
        }
        sb.Append("</PWD>\r\n<CookieID>").Append(connToken.ToString()).Append("</CookieID>\r\n");
        sb.Append("<CTKs>0</CTKs>\r\n");
        sb.Append("<m_obj href=\"#ref-4\" />\r\n");
        sb.Append("</a1:ClientRequestHeader>\r\n");

        // command header
        sb.Append("<a1:CommonCMDHeader id=\"ref-4\"");
        sb.Append(" xmlns:a1=\"http://schemas.microsoft.com/clr/nsassem/Videoinsight.LIB/").Append(assemblyRef).Append("\">\r\n");
        sb.Append("<IntParameter1>").Append(cmdHeader.IntParameter1.ToString()).Append("</IntParameter1>\r\n");
        sb.Append("<IntParameter2>").Append(cmdHeader.IntParameter2.ToString()).Append("</IntParameter2>\r\n");
        sb.Append("<IntParameter3>").Append(cmdHeader.IntParameter3.ToString()).Append("</IntParameter3>\r\n");

        sb.Append("<StrParameter1 id=\"ref-5\"");
        if (string.IsNullOrEmpty(cmdHeader.StrParameter1)) sb.Append(" />\r\n");
        else sb.Append(">").Append(cmdHeader.StrParameter1).Append("</StrParameter1>\r\n");

        sb.Append("<StrParameter2 id=\"ref-6\"");
        if (string.IsNullOrEmpty(cmdHeader.StrParameter2)) sb.Append(" />\r\n");
        else sb.Append(">").Append(cmdHeader.StrParameter2).Append("</StrParameter2>\r\n");

        sb.Append("<StrParameter3 id=\"ref-7\"");
        if (string.IsNullOrEmpty(cmdHeader.StrParameter3)) sb.Append(" />\r\n");
        else sb.Append(">").Append(cmdHeader.StrParameter3).Append("</StrParameter3>\r\n");

        sb.Append("</a1:CommonCMDHeader>\r\n");
        sb.Append("</SOAP-ENV:Body>\r\n");
        sb.Append("</SOAP-ENV:Envelope>\r\n");

        // packet: client type (1 byte), little endian size (4 bytes), body
        byte[] body = Encoding.ASCII.GetBytes(sb.ToString());
        // Example: a 1000-byte body gives a 1005-byte packet with size 1004 = 0x3EC, so bytes 1 to
        // 4 are EC 03 00 00. The size counts the four size bytes but not the client-type byte.
        byte[] pkt = new byte[body.Length + 1 + 4];
        pkt[0] = (byte)cltype;
        int size = body.Length + 4;
        pkt[1] = (byte)(size & 0xFF);
        pkt[2] = (byte)((size >> 8) & 0xFF);
        pkt[3] = (byte)((size >> 16) & 0xFF);
        pkt[4] = (byte)((size >> 24) & 0xFF);
        Array.Copy(body, 0, pkt, 5, body.Length);
        return pkt;
    }

    /// <summary>
    /// Cancels the shared source, which stops every pending short request and metadata read of this
    /// instance, not only file lookups. The source is not recreated, so later short requests on
    /// this instance fail as cancelled.
    /// </summary>
    public void CancelGetVideoFilesMetadata()
    {
        if (m_cancellationTokenSource != null)
        {
            m_cancellationTokenSource.Cancel();
        }
    }

    /// <summary>
    /// Fetches all cameras over SOAP and merges them by ID into _cameraInfo, replacing existing
    /// entries. It returns that shared dictionary, so on timeout or error the caller gets the
    /// previous contents unchanged.
    /// </summary>
    public Dictionary<int, CameraInformation> GeCamerasMetadataEx()
    {
        CameraInformation[] camArry = null;

        CommonCMDHeader commonHeader = new CommonCMDHeader();
        commonHeader.IntParameter1 = 0;
        commonHeader.IntParameter2 = 0;
        commonHeader.IntParameter3 = 0;
        commonHeader.StrParameter1 = "";
        commonHeader.StrParameter2 = "";
        commonHeader.StrParameter3 = "";

        XmlSerializer sl = new XmlSerializer(typeof(CameraInformation[]));
        Task<object> task = ServerRequestSOAP(m_port, SetRequestHeaderObjSOAP(VITypes.ClientType.dbInfo, VITypes.CommandCodes.GetCamerasMetadata, m_user, m_pass, m_connToken, commonHeader), m_cancellationToken, sl);
        try
        {
            if (task.Wait(m_waittimeout))
            {
                if (task.Result.GetType() == typeof(CameraInformation[]))
                {
                    camArry = (CameraInformation[])task.Result;
                }
            }
        }
        catch (Exception)
        {
        }

        if (camArry != null)
        {
            for (int i = 0; i < camArry.Length; i++)
            {
                AddCamera(camArry[i].ID, camArry[i]);
            }
        }
        return _cameraInfo;
    }

    /// <summary>
    /// Fetches server information over SOAP. A successful result is cached in m_svrinfo, which
    /// ServerInfomation reads; on failure it returns null without clearing the cache.
    /// </summary>
    public ServerInformation GetServerInformation()
    {
        ServerInformation info = null;

        CommonCMDHeader commonHeader = new CommonCMDHeader();
        commonHeader.IntParameter1 = 0;
        commonHeader.IntParameter2 = 0;
        commonHeader.IntParameter3 = 0;
        commonHeader.StrParameter1 = "";
        commonHeader.StrParameter2 = "";
        commonHeader.StrParameter3 = "";

        XmlSerializer sl = new XmlSerializer(typeof(ServerInformation));
        Task<object> task = ServerRequestSOAP(m_port, SetRequestHeaderObjSOAP(VITypes.ClientType.dbInfo, VITypes.CommandCodes.GetVilogServerInfo, m_user, m_pass, m_connToken, commonHeader), m_cancellationToken, sl);
        try
        {
            if (task.Wait(m_waittimeout))
            {
                if (task.Result.GetType() == typeof(ServerInformation))
                {
                    info = (ServerInformation)task.Result;
                }
            }
        }
        catch (Exception)
        {
        }

        if(info != null)
        {
            m_svrinfo = info;
        }
        return info;
    }

    /// <summary>
    /// Queries camera numbers for serverID and copies them into entries that already exist in
    /// _cameraInfo, so GeCamerasMetadataEx must run first; unknown IDs are skipped. It returns
    /// false only when waiting threw; a timeout or an empty reply still returns true.
    /// </summary>
    public bool GetCamerasMetadataChnl(Int64 serverID)
    {
        DataTable dta = null;
        DataSet ds = null;

        CommonCMDHeader commonHeader = new CommonCMDHeader();
        commonHeader.IntParameter1 = 0;
        commonHeader.IntParameter2 = 0;
        commonHeader.IntParameter3 = 0;
        string CMD = string.Format("SELECT CameraID, CameraNumber FROM dbo.Cameras WHERE serverID={0}", serverID);

        commonHeader.StrParameter1 = CMD;
        commonHeader.StrParameter2 = "";
        commonHeader.StrParameter3 = "";

        XmlSerializer sl = new XmlSerializer(typeof(DataSet));
        Task<object> task = ServerRequestSOAP(m_port, SetRequestHeaderObjSOAP(VITypes.ClientType.dbInfo, VITypes.CommandCodes.ExecuteCMD, m_user, m_pass, m_connToken, commonHeader), m_cancellationToken, sl);
        try
        {
            if (task.Wait(m_waittimeout))
            {
                if (task.Result.GetType() == typeof(DataSet))
                {
                    ds = (DataSet)task.Result;
                }
            }
        }
        catch (Exception)
        {
            return false;
        }
        if (ds != null && ds.Tables.Count > 0)
        {
            dta = ds.Tables[0];
            if (dta != null)
            {
                foreach (DataRow dr in dta.Rows)
                {
                    int ID = int.Parse(dr["CameraID"].ToString());
                    int number = int.Parse(dr["CameraNumber"].ToString());

                    if (_cameraInfo.ContainsKey(ID))
                    {
                        _cameraInfo[ID].cameraNumber = number;
                    }
                }
            }
        }
        return true;
    }
    
    #endregion

    #region Download
    /// <summary>
    /// Validates the request and fills empty credentials, an empty address and a non-positive port
    /// from the instance. It replaces any running download, starts clipping, and starts a
    /// DownloadCheck thread that cleans up when the clip ends. Returns false for cameraID &lt;= 0,
    /// sTime &gt;= eTime, an empty file name, no files in the range, or any exception.
    /// </summary>
    public bool StartDownload(int cameraID, string userName, string passWord, string ipAddress, int port
                , DateTime sTime, DateTime eTime, string DstFullFileName, Int64 UID = 0, bool bForceJPG = false, bool bTimeStampWaterMark = false)
    {
        try
        {
            string strUserName = userName;
            string strPassWord = passWord;
            string strIPAddress = ipAddress;
            int iPort = port;

            if (cameraID <= 0)
            {
                return false;
            }
            if (string.IsNullOrEmpty(strUserName))
            {
                strUserName = m_user;
            }
            if (string.IsNullOrEmpty(strPassWord))
            {
                strPassWord = m_pass;
            }
            if (string.IsNullOrEmpty(strIPAddress))
            {
                strIPAddress = m_serverURL;
            }
            if (iPort <= 0)
            {
                iPort = m_port;
            }
            if (sTime >= eTime)
            {
                return false;
            }
            if (string.IsNullOrEmpty(DstFullFileName))
            {
                return false;
            }
            if (m_download != null)
            {
                StopDownload();
            }

            m_download = new VIDownload(cameraID, strUserName, strPassWord, UID, strIPAddress, iPort, sTime, eTime, DstFullFileName, bForceJPG, bTimeStampWaterMark);
            m_download.StartClipping();
            m_IsStartClipping = true;
            m_IsDownloadDone = false;

            if (!m_download.IsFiles())
            {
                m_IsStartClipping = false;
                StopDownload();
                return false;
            }

            System.Threading.Thread StatusThread = new Thread(DownloadCheck);
            StatusThread.Start();

        }
        catch (Exception e)
        {
            Trace.WriteLine("StartDownload:Error:" + e.Message);

            if (m_download != null)
            {
                StopDownload();
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only sets the flag. The DownloadCheck thread notices it within about 100 ms and calls
    /// StopDownload.
    /// </summary>
    public void CancelDownload()
    {
        m_IsDownloadDone = true;
    }

    /// <summary>
    /// Terminates clipping only if it is still running, then closes and drops the download; errors
    /// are traced.
    /// </summary>
    void StopDownload()
    {
        try
        {
            if (m_download != null)
            {
                if (m_IsStartClipping)
                {
                    m_download.TerminateClipping();
                    m_IsStartClipping = false;
                }
                m_download.Close();
                m_download = null;
                m_IsDownloadDone = false;
            }
        }
        catch (Exception e)
        {
            Trace.WriteLine("StopDownload:Error:" + e.Message);
        }
    }

    /// <summary>
    /// Polls every 100 ms until progress reaches 100 or CancelDownload sets the flag, then stops
    /// the download. It returns at once if no clipping had started.
    /// </summary>
    void DownloadCheck()
    {
        try
        {
            if (m_download != null && m_IsStartClipping == true)
            {
                while (false == m_IsDownloadDone)
                {
                    if (m_download.Progress == 100)
                    {
                        m_IsStartClipping = false;
                        m_IsDownloadDone = true;
                    }
                    Thread.Sleep(100);
                }
                StopDownload();
            }
        }
        catch (Exception)
        {
        }
    }
#endregion

    /// <summary>
    /// This is a blocking call which is used when Synchronous method call is used.
    /// </summary>
    /// <returns>server metadata, or null when the login failed</returns>
    private Server RetrieveServerMetadataSync()
    {
        // Waits for DNS, then up to m_waittimeout for the reply; timeouts and errors return null.
        Server rslt = null;
        Task<object> task = ServerRequest(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer,
                                                                                        VITypes.CommandCodes.Established,
                                                                                        m_user, m_pass, m_connToken, "NOLOGIN"), m_cancellationToken) ;
        try
        {
            if (task.Wait(m_waittimeout))
            {
                if (task.Result.GetType() == typeof(Server))
                {
                    rslt = (Server)task.Result;
                }
            }
        }
        catch (Exception)
        {
        }
        return rslt;
    }

    // This function decodes received frames and hands them to CallOnNewFrame
    void SurveilReceivedFrame(CancellationToken ct, bool flagLive)
    {
        // Decoding loop shared by live and playback. It empties both buffers, starts
        // CallOnNewFrame, then drains ReadSide one frame at a time. Each camera has its own
        // VIDecodingSession, created on first use and reinitialised when Check rejects the size or
        // mode. When the reader side is empty it pulls pending frames by switching buffers, then
        // waits up to 1 s for the next switch. On cancellation it closes all decoders and stops
        // the delivery task.
        if (ct.IsCancellationRequested)
        {
            return;
        }

        bool lockWasTaken = false;
        try
        {
            Monitor.Enter(lockObjReceivedFrame, ref lockWasTaken);
            receivedFrame.WriteSide.Clear();
            receivedFrame.ReadSide.Clear();
        }
        finally
        {
            // Ensure that the lock is released.
            if (lockWasTaken)
            {
                Monitor.Exit(lockObjReceivedFrame);
            }
        }

        areOnNewFrameFinished.Reset();
        areOnNewFrame.Reset();

        AsyncRequestObject aroCallOnNewFrame = new AsyncRequestObject();
        aroCallOnNewFrame.task = Task.Factory.StartNew(() =>
        {
            try
            {
                CallOnNewFrame(aroCallOnNewFrame.cancellationToken, flagLive);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }, aroCallOnNewFrame.cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        m_asrCallOnNewFrame = aroCallOnNewFrame;

        Dictionary<int, VIDecodingSession> decodingSessions = new Dictionary<int, VIDecodingSession>();

        while (!ct.IsCancellationRequested)
        {
            // Count is read without the lock and checked again under it. The lock is held only to
            // take the frame, not while decoding, so the decoder never blocks the receiver for
            // long.
            while (receivedFrame.ReadSide.Count > 0)
            {
                ReceivedFrameInfo nextReceivedFrame = null;
                lockWasTaken = false;
                try
                {
                    Monitor.Enter(lockObjReceivedFrame, ref lockWasTaken);
                    if (receivedFrame.ReadSide.Count > 0)
                    {
                        nextReceivedFrame = receivedFrame.ReadSide[0];
                        receivedFrame.ReadSide.RemoveAt(0);
                    }
                }
                finally
                {
                    // Ensure that the lock is released.
                    if (lockWasTaken)
                    {
                        Monitor.Exit(lockObjReceivedFrame);
                    }
                }

                if (nextReceivedFrame == null)
                {
                    continue;
                }

                int cameraID, width, height;
                byte mode;
                if (flagLive)
                {
                    cameraID = nextReceivedFrame.dfh.CameraID;
                    width = nextReceivedFrame.dfh.FrameWidth;
                    height = nextReceivedFrame.dfh.FrameHeight;
                    mode = nextReceivedFrame.dfh.StreamingMode;
                }
                else
                {
                    cameraID = nextReceivedFrame.vh.CameraID;
                    width = nextReceivedFrame.vh.FrameWidth;
                    height = nextReceivedFrame.vh.FrameHeight;
                    mode = nextReceivedFrame.vh.StreamingMode;
                }
                VIDecodingSession ds;
                // When Init fails the session is not cached, so the next frame from that camera
                // creates a new one; the current frame is still passed to DecodeFrame.
                if (!decodingSessions.ContainsKey(cameraID))
                {
                    ds = new VIDecodingSession(cameraID, width, height, mode, m_UseHWCodec);
                    if (ds.Init())
                    {
                        decodingSessions.Add(cameraID, ds);
                    }
                }
                else
                {
                    ds = decodingSessions[cameraID];
                    if (!ds.Check(width, height, mode))
                    {
                        ds.Init(width, height, mode);
                    }
                }

                if (flagLive)
                {
                    DecodeFrame(ds, nextReceivedFrame.dfh, nextReceivedFrame.frame, nextReceivedFrame.frameTime);
                }
                else
                {
                    DecodeFrame(ds, nextReceivedFrame.vh, nextReceivedFrame.frame, nextReceivedFrame.frameTime);
                }
            }

            lockWasTaken = false;
            try
            {
                Monitor.Enter(lockObjReceivedFrame, ref lockWasTaken);

                // Unbuffered mode and playback take any pending frames. Buffered live mode takes
                // them only when the run does not start with a key frame; key-frame groups are
                // left for the receiver to hand over when the next key frame arrives.
                if (!m_EnableRecvFrmBuffering)
                {
                    if (receivedFrame.WriteSide.Count > 0)
                    {
                        receivedFrame.SwitchBuffer();
                    }
                }
                else if (flagLive)
                {
                    if (receivedFrame.WriteSide.Count > 0 && receivedFrame.WriteSide[0].dfh.KeyFlag == 0)
                    {
                        receivedFrame.SwitchBuffer();
                    }
                }
                else if (receivedFrame.WriteSide.Count > 0)
                {
                    receivedFrame.SwitchBuffer();
                }
            }
            finally
            {
                // Ensure that the lock is released.
                if (lockWasTaken)
                {
                    Monitor.Exit(lockObjReceivedFrame);
                }
            }

            // Returns early when the receiver switches buffers, including a switch made just
            // above.
            receivedFrame.WaitForSwitch(1000);
        }

        if (decodingSessions != null)
        {
            foreach (VIDecodingSession ds in decodingSessions.Values)
            {
                ds.CloseDecoder();
            }
            decodingSessions.Clear();
        }

        if (aroCallOnNewFrame != null)
        {
            aroCallOnNewFrame.Cancel();
            aroCallOnNewFrame = null;
        }
    }

    /// <summary>
    /// Delivery loop. It waits up to 1 s at a time for a decoded frame, takes it from the slot,
    /// records its time in LastOnNewFrameTime, raises OnNewFrame, and signals the producer. The
    /// stopwatch measures the time since the last delivered frame. While not paused, passing
    /// m_waittimeout raises OnServerDisconnect with a Timeout situation and stops the stream, and
    /// the count restarts.
    /// </summary>
    void CallOnNewFrame(CancellationToken ct, bool flagLive)
    {
        Stopwatch sw = Stopwatch.StartNew();
        while (!ct.IsCancellationRequested)
        {
            {
                // While paused the stopwatch is restarted, so a pause never counts toward the
                // timeout.
                if (areOnNewFrame.WaitOne(1000) == false)
                {
                    if (m_paused)
                    {
                        sw.Restart();
                        continue;
                    }
                    else if (sw.ElapsedMilliseconds > m_waittimeout)
                    {
                        Trace.WriteLine("### > m_waittimeout: " + m_waittimeout);
                        if (OnServerDisconnect != null)
                        {
                            DisconnectSituation ds = DisconnectSituation.TimeoutGetServerLiveStream;
                            if (!flagLive)
                            {
                                ds = DisconnectSituation.TimeoutGetServerPlaybackStremCmd;
                            }

                            if (m_ts != null)
                            {

                                { Task.Factory.StartNew(() =>
                                {
                                    try
                                    {
                                        OnServerDisconnect(ds);
                                        // The Stop methods cancel the delivery request object,
                                        // which includes this task, so the loop ends after the
                                        // handler.
                                        if (flagLive) StopLiveStream();
                                        else StopPlaybackStream();
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine(ex.ToString());
                                    }

                                }, CancellationToken.None, TaskCreationOptions.None, m_ts); }
                            }
                            else
                            {
                                OnServerDisconnect(ds);
                                if (flagLive) StopLiveStream();
                                else StopPlaybackStream();
                            }
                        }
                        sw.Restart();
                    }
                    continue;
                }
                areOnNewFrame.Reset();
                OnNewFrameInfo onfi = null;

                bool lockWasTaken = false;
                try
                {
                    Monitor.Enter(lockObjOnNewFrameInfo, ref lockWasTaken);

                    onfi = NextOnNewFrameInfo;
                    NextOnNewFrameInfo = null;
                }
                finally
                {
                    // Ensure that the lock is released.
                    if (lockWasTaken)
                    {
                        Monitor.Exit(lockObjOnNewFrameInfo);
                    }
                }

                // A frame taken after cancellation is not delivered, but the finished event is
                // still set, so the producer does not wait out its full timeout.
                if (!ct.IsCancellationRequested)
                    if (onfi != null)
                    {
                        if (OnNewFrame != null)
                        {
                            LastOnNewFrameTime = onfi.frameTime;
                            OnNewFrame(onfi.frame, onfi.length, onfi.width, onfi.height, onfi.cameraID, onfi.frameTime);
                        }
                        sw.Restart();
                    }
                areOnNewFrameFinished.Set();
            }
        }
    }
    #region Video per minute

    /// <summary>
    /// Fetches one camera's per-minute recording map for strDay as raw bytes. Returns null on
    /// timeout, on error or for a null reply. A reply of exactly 192 bytes is parsed as it is; any
    /// other length is truncated or zero-padded to 191 bytes before parsing.
    /// </summary>
    public VideoPerMinute GetDateTimeTracker(int CameraID, string strDay)
    {
        VideoPerMinute rtn = null;

        byte[] req = null;
        byte[] ret_sil = null;

        CommonCMDHeader commonHeader = new CommonCMDHeader();

        commonHeader.IntParameter1 = CameraID;
        commonHeader.StrParameter1 = strDay;

        req = VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer, VITypes.CommandCodes.GetDayMinuteTicker, m_user, m_pass, m_connToken, commonHeader);

        Task<byte[]> task2 = ServerRequestNoDeserialize(m_port, req, m_cancellationToken);
        try
        {
            if (task2.Wait(m_waittimeout))
            {
                ret_sil = task2.Result;
                if (ret_sil != null)
                {
                    Trace.WriteLine("GetDayMinuteTicker get return (num = " + ret_sil.Length + ")");
                }
                if (task2.Result == null)
                {
                    Trace.WriteLine("GetDayMinuteTicker return null, result of ServerRequestNoDeserialize was null.");
                    return null;
                }
            }
            else
            {
                Trace.WriteLine("GetDayMinuteTicker return null, timeout.");
                return null;
            }
        }
        
        catch (Exception ex)
        {
            ex.ToString();
            Trace.WriteLine("GetDayMinuteTicker return null, caught exception.");
            return null;
        }

        if(ret_sil != null && ret_sil.Length == 192)
        {
            rtn = new VideoPerMinute(ret_sil);
            rtn.CameraID = CameraID;
            rtn.DayOfVideo = strDay;
        }

        if(rtn == null)
        {
            Array.Resize<byte>(ref ret_sil, 192 - 1);
            rtn = new VideoPerMinute(ret_sil);
            rtn.CameraID = CameraID;
            rtn.DayOfVideo = strDay;
        }
        try
        {
            Trace.WriteLine("GetDateTimeTracker return [" + rtn.CameraID.ToString() + "," + rtn.DayOfVideo + "," + ret_sil.Length + "]");
        }
        catch(Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }

        return rtn;
    }

    #endregion

    //=== Camera Info===================================
    private Dictionary<int, CameraInformation> _cameraInfo = new Dictionary<int, CameraInformation>();
    /// <summary>
    /// The same dictionary that GeCamerasMetadataEx fills and returns. It is not copied, so callers
    /// share it with later updates.
    /// </summary>
    public Dictionary<int, CameraInformation> CameraInfo
    {
        get
        {
            return _cameraInfo;
        }
    }

    /// <summary>
    /// Insert or replace by ID.
    /// </summary>
    private void AddCamera(int id, CameraInformation info)
    {
        if (_cameraInfo.ContainsKey(id))
        {
            _cameraInfo[id] = info;
        }
        else
        {
            _cameraInfo.Add(id, info);
        }
    }

    /// <summary>
    /// Blocking request returning a DataSet for the camera and the time strings, which are passed
    /// as given. Returns null on timeout, on error, for a null reply, and for a reply of any other
    /// type.
    /// </summary>
    public DataSet GetRecordingInfo(int CameraID, string strStartDttm, string strEndDttm)
    {
        DataSet rtn = null;
        CommonCMDHeader commonHeader = new CommonCMDHeader();
        commonHeader.IntParameter1 = CameraID;
        commonHeader.IntParameter2 = 0;
        commonHeader.IntParameter3 = 0;
        commonHeader.StrParameter1 = strStartDttm;
        commonHeader.StrParameter2 = strEndDttm;
        commonHeader.StrParameter3 = "";

        Task<object> task = ServerRequest(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer, VITypes.CommandCodes.GetRecordingInfo, m_user, m_pass, m_connToken, commonHeader), m_cancellationToken);
        try
        {
            if (task.Wait(m_waittimeout))
            {
                if (task.Result != null && task.Result.GetType() == typeof(DataSet))
                {
                    rtn = (DataSet)task.Result;
                }
                if (task.Result == null)
                {
                    Trace.WriteLine("GetRecordingInfo return null, result of ServerRequest was null.");
                    return null;
                }
            }
            else
            {
                Trace.WriteLine("GetRecordingInfo return null, timeout.");
                return null;
            }
        }
        catch (Exception ex)
        {
            ex.ToString();
            Trace.WriteLine("GetRecordingInfo return null, caught exception.");
            return null;
        }

        return rtn;
    }

    /// <summary>
    /// Same contract as GetRecordingInfo, for motion detection data.
    /// </summary>
    public DataSet GetMotionDetectInfo(int CameraID, string strStartDttm, string strEndDttm)
    {
        DataSet rtn = null;
        CommonCMDHeader commonHeader = new CommonCMDHeader();
        commonHeader.IntParameter1 = CameraID;
        commonHeader.IntParameter2 = 0;
        commonHeader.IntParameter3 = 0;
        commonHeader.StrParameter1 = strStartDttm;
        commonHeader.StrParameter2 = strEndDttm;
        commonHeader.StrParameter3 = "";

        Task<object> task = ServerRequest(m_port, VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer, VITypes.CommandCodes.GetMotionDetectInfo, m_user, m_pass, m_connToken, commonHeader), m_cancellationToken);
        try
        {
            if (task.Wait(m_waittimeout))
            {
                if (task.Result != null && task.Result.GetType() == typeof(DataSet))
                {
                    rtn = (DataSet)task.Result;
                }
                if (task.Result == null)
                {
                    Trace.WriteLine("GetMotionDetectInfo return null, result of ServerRequest was null.");
                    return null;
                }
            }
            else
            {
                Trace.WriteLine("GetMotionDetectInfo return null, timeout.");
                return null;
            }
        }
        catch (Exception ex)
        {
            ex.ToString();
            Trace.WriteLine("GetMotionDetectInfo return null, caught exception.");
            return null;
        }

        return rtn;
    }
    #region Common for Playback
    /// <summary>
    /// True only while the command task is running and its socket is still connected. Frame
    /// stepping uses it to choose between resuming the existing session and starting a new one.
    /// </summary>
    bool IsRunningPlaybackStream()
    {
        if (m_asrPlaybackStreamCmd != null &&
            m_asrPlaybackStreamCmd.task != null &&
            m_asrPlaybackStreamCmd.task.Status == TaskStatus.Running && 
            m_asrPlaybackStreamCmd.socket != null &&
            m_asrPlaybackStreamCmd.socket.Connected)
        {
            return true;
        }
        return false;
    }
    #endregion
    #region Frame-by-Frame Playback Operation
    /// <summary>
    /// The only step task allowed at a time. Its continuation resets the field to null, and
    /// StopPlaybackStream cancels it.
    /// </summary>
    AsyncRequestObject m_asrPlaybackFrameTask = null;

    /// <summary>
    /// Steps forward one frame from LastOnNewFrameTime on a pool task. Nothing happens while a
    /// previous step is still running, or when playback is running and not paused. A cached frame
    /// newer than that time is delivered at once. Otherwise the cache is extended: playback is
    /// started, restarted at LastOnNewFrameTime, or resumed at speed 1. The task then waits up to
    /// five 1-second rounds for the next frame to be cached before delivering it.
    /// </summary>
    public void PlaybackNextFrame()
    {
        if (m_asrPlaybackFrameTask == null)
        {
            m_asrPlaybackFrameTask = new AsyncRequestObject();
            // Returns Task and schdules continuation task after previous task has completed
            m_asrPlaybackFrameTask.task = Task.Factory.StartNew(() =>
            {
                if (m_paused || this.IsRunningPlaybackStream() == false)
                {
                    if (LastOnNewFrameTime != DateTime.MinValue)
                    {
                        OnNewFrameInfo onfiCached = FindingFrameInCache(LastOnNewFrameTime, true);
                        if (onfiCached != null)
                        {
                            if (this.IsRunningPlaybackStream() == false)
                            {
                                m_paused = true;
                                int playrate = 1;
                                // The new session starts with m_paused set, so its decoded frames
                                // are cached for the following steps but not delivered.
                                StartPlaybackStream_forFrameOperation(m_cameras, LastOnNewFrameTime, playrate);
                            }
                            SendOnNewFrameInfo(ref onfiCached);
                        }
                        else
                        {
                            if (CntPlaybackFrameExtending < 0)
                            {
                                Trace.WriteLine("VISvr : Not found next frame in cache, start cache extending.");
                                CntPlaybackFrameExtending = 0;
                                arePlaybackFrameExtend.Reset();
                                int playrate = 1;

                                if (this.IsRunningPlaybackStream() == false)
                                {
                                    m_paused = true;
                                    StartPlaybackStream_forFrameOperation(m_cameras, LastOnNewFrameTime, playrate);
                                }
                                else if(LastCachedFrameTime != LastOnNewFrameTime)
                                {
                                    // The most recently cached frame is not the one on screen, so
                                    // the server is restarted at the on-screen time; when they
                                    // match, playback is simply resumed at speed 1.
                                    ReStartPlaybackStream(null, LastOnNewFrameTime, playrate, false);
                                }
                                else
                                {
                                    if (m_playspeed != playrate)
                                    {
                                        SetPlaybackSpeed(playrate);
                                    }
                                    Continue(false);
                                }

                                int tryCntCacheExt = 0;
                                while (true)
                                {
                                    tryCntCacheExt++;
                                    // Five rounds of up to 1 s each; after that the step gives up
                                    // without delivering a frame.
                                    if (tryCntCacheExt > 5)
                                    {
                                        Trace.WriteLine("VISvr : wait cache extend next frame, but timed out.");
                                        return;
                                    }
                                    if (arePlaybackFrameExtend.WaitOne(1000)) // 시간이 오래 걸리는 경우가 존재함
                                    {
                                        if (!m_asrPlaybackFrameTask.cancellationToken.IsCancellationRequested)
                                        {
                                            onfiCached = FindingFrameInCache(LastOnNewFrameTime, true);
                                            if (onfiCached != null) break;
                                        }
                                    }
                                }
                                SendOnNewFrameInfo(ref onfiCached);
                            }
                            else
                            {
                                Trace.WriteLine("VISvr : Already cache extending now.");
                            }
                        }
                    }
                }
            }).ContinueWith((Task t) =>
            {
                m_asrPlaybackFrameTask = null;
            });
        }
    }

    /// <summary>
    /// Mirror of PlaybackNextFrame that looks for the newest cached frame older than
    /// LastOnNewFrameTime and extends the cache at speed -1.
    /// </summary>
    public void PlaybackPrevFrame()
    {
        if (m_asrPlaybackFrameTask == null)
        {
            m_asrPlaybackFrameTask = new AsyncRequestObject();
            // Returns Task and schdules continuation task after previous task has completed
            m_asrPlaybackFrameTask.task = Task.Factory.StartNew(() =>
            {
                if (m_paused || this.IsRunningPlaybackStream() == false)
                {
                    if (LastOnNewFrameTime != DateTime.MinValue)
                    {
                        OnNewFrameInfo onfiCached = FindingFrameInCache(LastOnNewFrameTime, false);
                        if (onfiCached != null)
                        {
                            if (this.IsRunningPlaybackStream() == false)
                            {
                                m_paused = true;
                                int playrate = -1;
                                StartPlaybackStream_forFrameOperation(m_cameras, LastOnNewFrameTime, playrate);
                            }
                            SendOnNewFrameInfo(ref onfiCached);
                        }
                        else
                        {
                            if (CntPlaybackFrameExtending < 0)
                            {
                                Trace.WriteLine("VISvr : Not found prev frame in cache, start cache extending.");
                                CntPlaybackFrameExtending = 0;
                                arePlaybackFrameExtend.Reset();
                                int playrate = -1;

                                if (this.IsRunningPlaybackStream() == false)
                                {
                                    m_paused = true;
                                    StartPlaybackStream_forFrameOperation(m_cameras, LastOnNewFrameTime, playrate);
                                }
                                else if (LastCachedFrameTime != LastOnNewFrameTime)
                                {
                                    ReStartPlaybackStream(null, LastOnNewFrameTime, playrate, false);
                                }
                                else
                                {
                                    if (m_playspeed != playrate)
                                    {
                                        SetPlaybackSpeed(playrate);
                                    }
                                    Continue(false);
                                }

                                int tryCntCacheExt = 0;
                                while (true)
                                {
                                    tryCntCacheExt++;
                                    if (tryCntCacheExt > 5)
                                    {
                                        Trace.WriteLine("VISvr : wait cache extend prev frame, but timed out.");
                                        return;
                                    }
                                    if (arePlaybackFrameExtend.WaitOne(1000)) // 시간이 오래 걸리는 경우가 존재함
                                    {
                                        if (!m_asrPlaybackFrameTask.cancellationToken.IsCancellationRequested)
                                        {
                                            onfiCached = FindingFrameInCache(LastOnNewFrameTime, false);
                                            if (onfiCached != null) break;
                                        }
                                    }
                                }
                                SendOnNewFrameInfo(ref onfiCached);
                            }
                            else
                            {
                                Trace.WriteLine("VISvr : Already cache extending now.");
                            }
                        }
                    }
                }
            }).ContinueWith((Task t) =>
            {
                m_asrPlaybackFrameTask = null;
            });
        }
    }

    /// <summary>
    /// Sets the step anchor to dt. When valid IDs remain after checking against the metadata, they
    /// replace m_cameras; otherwise the previous cameras are kept. The step runs in every case.
    /// </summary>
    public void PlaybackNextFrame(int[] cameras, DateTime dt)
    {
        LastOnNewFrameTime = dt;
        Server m = m_metadata;

        if (cameras == null)
        {
            LogMessage("PlaybackNextFrame: No cameras selected");
        }
        else if (m == null)
        {
            LogMessage("PlaybackNextFrame: No camera metadata");
        }
        else
        {
            List<int> camList = new List<int>();
            for (int cnt = 0; cnt < cameras.Length; cnt++)
            {
                if (m.Cameras.GetCameraID(cameras[cnt]) != null)
                {
                    camList.Add(cameras[cnt]);
                }
                else
                {
                    LogMessage(String.Format("PlaybackNextFrame: {0} is not a valid camera", cameras[cnt]));
                }
            }
            if (camList.Count > 0)
            {
                m_cameras = camList;
            }
        }
        PlaybackNextFrame();
    }

    /// <summary>
    /// Backward counterpart of the PlaybackNextFrame overload that takes cameras and a time.
    /// </summary>
    public void PlaybackPrevFrame(int[] cameras, DateTime dt)
    {
        LastOnNewFrameTime = dt;
        Server m = m_metadata;

        if (cameras == null)
        {
            LogMessage("PlaybackPrevFrame: No cameras selected");
        }
        else if (m == null)
        {
            LogMessage("PlaybackPrevFrame: No camera metadata");
        }
        else
        {
            List<int> camList = new List<int>();
            for (int cnt = 0; cnt < cameras.Length; cnt++)
            {
                if (m.Cameras.GetCameraID(cameras[cnt]) != null)
                {
                    camList.Add(cameras[cnt]);
                }
                else
                {
                    LogMessage(String.Format("PlaybackPrevFrame: {0} is not a valid camera", cameras[cnt]));
                }
            }
            if (camList.Count > 0)
            {
                m_cameras = camList;
            }
        }
        PlaybackPrevFrame();
    }

    /// <summary>
    /// Returns a copy of the first cached frame after baseDT (findNext) or the last one before it,
    /// or null when none qualifies. The copy is in newly allocated unmanaged memory, which the
    /// caller owns and must free, as SendOnNewFrameInfo does. Frames exactly at baseDT never match.
    /// Example: with cached times 10, 20 and 30 ms and baseDT 20, the result is 30 forward and 10
    /// backward.
    /// </summary>
    private OnNewFrameInfo FindingFrameInCache(DateTime baseDT, bool findNext)
    {
        OnNewFrameInfo onfiDup = null;
        bool lockWasTaken = false;
        try
        {
            Monitor.Enter(lockObjPlaybackFrameCache, ref lockWasTaken);
            Trace.WriteLine("FindingFrameInCache(" + baseDT.ToString("yyyy/MM/dd HH:mm:ss.fff") + "," + findNext.ToString() + ")");
            foreach (OnNewFrameInfo onfiCached in PlaybackFrameCache)
            {
                Trace.WriteLine("FindingFrameInCache --- " + onfiCached.frameTime.ToString("yyyy/MM/dd HH:mm:ss.fff"));
            }

            OnNewFrameInfo onfi = null;
            if (findNext)
            {
                // oldest frame newer than the base time
                foreach (OnNewFrameInfo onfiCached in PlaybackFrameCache)
                {
                    if (baseDT < onfiCached.frameTime)
                    {
                        onfi = onfiCached;
                        break;
                    }
                }
            }
            else
            {
                // newest frame older than the base time
                foreach (OnNewFrameInfo onfiCached in Enumerable.Reverse(PlaybackFrameCache))
                {
                    if (onfiCached.frameTime < baseDT)
                    {
                        onfi = onfiCached;
                        break;
                    }
                }
            }
            if (onfi != null)
            {
                // The copy lets the cache trim or clear its own buffer while a handler is still
                // using this one.
                onfiDup = new OnNewFrameInfo();
                onfiDup.frame = Marshal.AllocHGlobal(onfi.length);
                CopyMemory(onfiDup.frame, onfi.frame, onfi.length);
                onfiDup.length = onfi.length;
                onfiDup.width = onfi.width;
                onfiDup.height = onfi.height;
                onfiDup.cameraID = onfi.cameraID;
                onfiDup.frameTime = onfi.frameTime;
            }
        }
        finally
        {
            // Ensure that the lock is released.
            if (lockWasTaken)
            {
                Monitor.Exit(lockObjPlaybackFrameCache);
            }
        }
        if (onfiDup == null)
        {
            Trace.WriteLine("FindingFrameInCache return : null");
        }
        else
        {
            Trace.WriteLine("FindingFrameInCache return : " + onfiDup.frameTime.ToString("yyyy/MM/dd HH:mm:ss.fff"));
        }
        return onfiDup;
    }

    /// <summary>
    /// Puts a cached copy into the delivery slot and waits up to 10 s for CallOnNewFrame to finish
    /// the handler. It then frees the copy and sets the caller's reference to null.
    /// </summary>
    private void SendOnNewFrameInfo(ref OnNewFrameInfo target)
    {
        try
        {
            if (target != null)
            {
                bool lockWasTaken = false;

                try
                {
                    Monitor.Enter(lockObjOnNewFrameInfo, ref lockWasTaken);

                    if (NextOnNewFrameInfo != null)
                    {
                        Trace.WriteLine("lost one decoded frame.");
                    }

                    NextOnNewFrameInfo = target;
                }
                finally
                {
                    // Ensure that the lock is released.
                    if (lockWasTaken)
                    {
                        Monitor.Exit(lockObjOnNewFrameInfo);
                    }
                }

                areOnNewFrameFinished.Reset();
                areOnNewFrame.Set();
                areOnNewFrameFinished.WaitOne(10000);

                Marshal.FreeHGlobal(target.frame);
                target.frame = System.IntPtr.Zero;
                target.length = 0;
                target = null;
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }
    }
    #endregion

    #region Cache Functions for frame-by-frame opertaion
    /// <summary>
    /// Adds an unmanaged copy of the frame, keeps the list sorted by time, and returns the new
    /// count. When the new time lies inside the cached range, or the cache is empty, frames on the
    /// far side of it are dropped first. Pushing 25 at the newest end into 10, 20, 30 removes 30,
    /// leaving 10, 20, 25; pushing 25 at the oldest end gives 25, 30. A frame with an equal time is
    /// always replaced.
    /// </summary>
    private int AddPlaybackFrameCache(OnNewFrameInfo onfi, CacheEnd PushFrom)
    {
        int cnt = 0;
        bool lockWasTaken = false;
        try
        {
            Monitor.Enter(lockObjPlaybackFrameCache, ref lockWasTaken);

            try
            {
                OnNewFrameInfo onfiCache = new OnNewFrameInfo();

                onfiCache.frame = Marshal.AllocHGlobal(onfi.length);
                CopyMemory(onfiCache.frame, onfi.frame, onfi.length);
                onfiCache.length = onfi.length;
                onfiCache.width = onfi.width;
                onfiCache.height = onfi.height;
                onfiCache.cameraID = onfi.cameraID;
                onfiCache.frameTime = onfi.frameTime;
                LastCachedFrameTime = onfiCache.frameTime;

                // to remove same frame images
                if (PlaybackFrameCache.Count <= 0 ||
                    (PlaybackFrameCache[0].frameTime <= onfiCache.frameTime &&
                     PlaybackFrameCache[PlaybackFrameCache.Count - 1].frameTime >= onfiCache.frameTime))
                {
                    if (PushFrom == CacheEnd.Newest) RemoveNewerOrOlderPlaybackFrameCache(onfiCache.frameTime, true);
                    else RemoveNewerOrOlderPlaybackFrameCache(onfiCache.frameTime, false);
                }

                // Ordered insert: before the first frame, after the last frame, or before the
                // first later frame.
                if (PlaybackFrameCache.Count > 0 && PlaybackFrameCache[0].frameTime > onfiCache.frameTime)
                {
                    PlaybackFrameCache.Insert(0, onfiCache);
                }
                else if (PlaybackFrameCache.Count > 0 && PlaybackFrameCache[PlaybackFrameCache.Count - 1].frameTime < onfiCache.frameTime)
                {
                    PlaybackFrameCache.Add(onfiCache);
                }
                else
                {
                    bool addflag = false;
                    for (int i = 0; i < PlaybackFrameCache.Count; i++)
                    {
                        if (PlaybackFrameCache[i].frameTime > onfiCache.frameTime)
                        {
                            PlaybackFrameCache.Insert(i, onfiCache);
                            addflag = true;
                            break;
                        }
                    }
                    if (addflag == false)
                    {
                        PlaybackFrameCache.Add(onfiCache);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            cnt = PlaybackFrameCache.Count;
        }
        finally
        {
            // Ensure that the lock is released.
            if (lockWasTaken)
            {
                Monitor.Exit(lockObjPlaybackFrameCache);
            }
        }
        return cnt;
    }

    /// <summary>
    /// Frees and removes frames from the chosen end until no more than PlaybackFrameCacheMaxNum
    /// remain, then returns the count. For example, 12 frames trimmed from the oldest end lose the
    /// two oldest.
    /// </summary>
    private int CheckPlaybackFrameCacheCount(VISvr.CacheEnd PopFrom, int maxCount)
    {
        int iPopPosition;
        OnNewFrameInfo onfiCache;

        bool lockWasTaken = false;
        int ret = 0;
        try
        {
            Monitor.Enter(lockObjPlaybackFrameCache, ref lockWasTaken);

            try
            {
                while (PlaybackFrameCache.Count > PlaybackFrameCacheMaxNum)
                {
                    iPopPosition = PlaybackFrameCache.Count - 1;
                    if (PopFrom == VISvr.CacheEnd.Oldest)
                    {
                        iPopPosition = 0;
                    }
                    onfiCache = PlaybackFrameCache[iPopPosition];
                    PlaybackFrameCache.RemoveAt(iPopPosition);
                    Marshal.FreeHGlobal(onfiCache.frame);
                    onfiCache = null;
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            ret = PlaybackFrameCache.Count();
        }
        finally
        {
            // Ensure that the lock is released.
            if (lockWasTaken)
            {
                Monitor.Exit(lockObjPlaybackFrameCache);
            }
        }
        return ret;
    }

    /// <summary>
    /// Frees every cached image. Callers reset LastOnNewFrameTime and LastCachedFrameTime
    /// themselves when they need to.
    /// </summary>
    private void ClearPlaybackFrameCache()
    {
        OnNewFrameInfo onfiCache;

        bool lockWasTaken = false;
        try
        {
            Monitor.Enter(lockObjPlaybackFrameCache, ref lockWasTaken);
            while (PlaybackFrameCache.Count > 0)
            {
                onfiCache = PlaybackFrameCache[0];
                PlaybackFrameCache.RemoveAt(0);
                Marshal.FreeHGlobal(onfiCache.frame);
            }
        }
        finally
        {
            // Ensure that the lock is released.
            if (lockWasTaken)
            {
                Monitor.Exit(lockObjPlaybackFrameCache);
            }
        }
    }

    /// <summary>
    /// Frees and removes cached frames at or after frameTime (removeNewwer), or at or before it;
    /// the index advances only when nothing was removed. AddPlaybackFrameCache calls this while
    /// already holding the same lock, which works because Monitor is re-entrant.
    /// </summary>
    private void RemoveNewerOrOlderPlaybackFrameCache(DateTime frameTime, bool removeNewwer)
    {
        int i;

        bool lockWasTaken = false;
        try
        {
            Monitor.Enter(lockObjPlaybackFrameCache, ref lockWasTaken);

            for (i = 0; i < PlaybackFrameCache.Count; )
            {
                OnNewFrameInfo onfiCache = PlaybackFrameCache[i];
                if ((removeNewwer && onfiCache.frameTime >= frameTime) ||
                    (!removeNewwer && onfiCache.frameTime <= frameTime))
                {
                    PlaybackFrameCache.RemoveAt(i);
                    Marshal.FreeHGlobal(onfiCache.frame);
                }
                else
                {
                    i++;
                }
            }
        }
        finally
        {
            // Ensure that the lock is released.
            if (lockWasTaken)
            {
                Monitor.Exit(lockObjPlaybackFrameCache);
            }
        }
    }
    #endregion

#region Play speed-adapt changing
    /// <summary>
    /// Calls SetPlaybackSpeed with the current speed and traces any exception instead of letting it
    /// escape.
    /// </summary>
    void SDelegateThrow() {
        try
        {
            SetPlaybackSpeed(m_playspeed);
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }
    }

    /// <summary>
    /// Raises OnPlaybackReachedEnd with exceptions traced; with no subscribers the call throws
    /// NullReferenceException, which is traced too.
    /// </summary>
    void SDelegateThrow_ForOnPlaybackReachedEnd()
    {
        try
        {
            OnPlaybackReachedEnd();
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }
    }

    /// <summary>
    /// Raises OnServerDisconnect for the playback command case with exceptions traced; with no
    /// subscribers the NullReferenceException is traced as well.
    /// </summary>
    void SDelegateThrow_ForOnServerDisconnect()
    {
        try
        {
            OnServerDisconnect(DisconnectSituation.GetServerPlaybackStreamCmd);
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }
    }
#endregion
}
