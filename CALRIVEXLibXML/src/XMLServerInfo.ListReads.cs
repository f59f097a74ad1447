/*
 * Turns the per-unit cached lists into typed results, and also copies caches and answers ID
 * lookups. Most members get one unit's cached XML from getStructureList, walk it with LINQ to XML,
 * and build dictionaries or lists: stream masks and stream counts per model, audio support
 * strings, privacy masks, fire-alarm zones and units, and image sources. The getters that loop
 * over mUnitIdList see only the units that isLatest added. Live recorder and camera-ID data is
 * requested through m_info and returned as raw XML or null. The static helpers query a
 * caller-supplied DataTable by IPA with a channel or a camera ID, and CopyDataToPartner copies
 * this server's cache folder under the partner server's address.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.Generic;

using System.IO;
using System.Xml;
using System.Xml.Linq;

using System.Linq;

using System.Data;
using System.Diagnostics;

using System.Windows;
using System.Windows.Media;

using Microsoft.Win32;

using CALRIVEX.Lib.XML;
using CALRIVEX.Lib.ASC970ServerInfo;
using CALRIVEX.Lib.RemoteTransObject;

using ERR970_CODE = CALRIVEX.Lib.ASC970ServerInfo.ERROR_CODE970;

namespace CALRIVEX.Lib.XML
{
	public partial class XMLServerInfo
	{
        /// <summary>
        /// キャッシュフォルダをパートナーサーバ用にコピー
        /// </summary>
        public void CopyDataToPartner()
        {
            // Nothing is copied when no backup server is configured, and NO_BACKUP_IPA counts as
            // not configured.
            if (string.IsNullOrEmpty(BackUpIPA) || BackUpIPA.Equals(NO_BACKUP_IPA))
            {
                return;
            }

            string StrPartnerMainIP = null;
            // The partner is the server of the pair this client is not using. When connected to
            // the backup, the copy goes under MainIPA; otherwise it goes under BackUpIPA.
            if (BackUpIPA.Equals(IpAddr))
            {
                StrPartnerMainIP = MainIPA;
            }
            else
            {
                StrPartnerMainIP = BackUpIPA;
            }

            string XML_path = null;

            // Rebuilds the application-data root the same way as the constructor, because
            // m_XML_path has already been extended by makePathXMLFiles. Cutting UserAppDataPath
            // before the product-version folder keeps the path independent of the version.
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                XML_path = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.DataDirectory;
                XML_path += "\\";
            }
            else
            {
                XML_path = System.Windows.Forms.Application.UserAppDataPath;
                XML_path = XML_path.Remove(XML_path.IndexOf(System.Windows.Forms.Application.ProductVersion));
            }

            // Source and destination differ only in the server segment, e.g. for UserID 42:
            // cache\<IpAddr>\00042 is copied to cache\<partner>\00042.
            string srcPath = XML_path + CACHE_PATH + "\\" + IpAddr + "\\" + UserID.ToString("00000");
            string dstPath = XML_path + CACHE_PATH + "\\" + StrPartnerMainIP + "\\" + UserID.ToString("00000");

            FolderCopy(srcPath, dstPath);

        }

        /// <summary>
        /// フォルダをコピーする
        /// </summary>
        /// <param name="srcPath"></param>
        /// <param name="dstPath"></param>
        private void FolderCopy(string srcPath, string dstPath)
        {
            // Copies the tree recursively, overwriting existing files. An exception ends only the
            // current folder's copy: a failing subfolder is caught inside its own recursive call,
            // so the parent loop goes on with the next subfolder.
            DirectoryInfo srcDir = new DirectoryInfo(srcPath);
            DirectoryInfo dstDir = new DirectoryInfo(dstPath);

            try
            {
                //出力先パスが存在しない場合は、新規で作成する
                if ( dstDir.Exists == false )
                {
                    dstDir.Create();
                    // Folder attributes are copied only when the destination folder is created
                    // here.
                    dstDir.Attributes = srcDir.Attributes;
                }

                //ファイルのコピー        
                foreach (FileInfo fileInfo in srcDir.GetFiles())
                {
                    fileInfo.CopyTo(dstDir.FullName + @"\" + fileInfo.Name, true);
                }
                //ディレクトリのコピー
                foreach (DirectoryInfo directoryInfo in srcDir.GetDirectories())
                {
                    FolderCopy(directoryInfo.FullName, dstDir.FullName + @"\" + directoryInfo.Name);
                }
            }
            catch (System.Exception)
            {

            }

            srcDir = null;
            dstDir = null;
        }
        
        /// <summary>
        /// フォルダを削除する
        /// </summary>
        /// <param name="delPath"></param>
        private void FolderDelete(string delPath)
        {

            DirectoryInfo delDir = new DirectoryInfo(delPath);

            try
            {

                // Subfolders are removed one by one before the final recursive Delete of the
                // folder itself. For a path that does not exist, GetDirectories throws, the
                // exception is swallowed, and nothing happens.
                foreach(DirectoryInfo directoryInfo in delDir.GetDirectories()) 
                {
                    FolderDelete(directoryInfo.FullName);
                }

                if ( delDir.Exists == true )
                {
                    delDir.Delete(true);
                }
            }
            catch (System.Exception)
            {
            }

            delDir = null;
        }

        /// <summary>
        /// 最新レコーダステータス情報取得
        /// </summary>
        /// <param name="lUnitId">取得したいユニットのユニットID</param>
        /// <returns>全取得成功時：サーバーから取得したxmlデータ</returns>
        public string getLatestRecorderStatus(Int16 lUnitId)
        {
            string strlatestRecorder = null;

            // Live request for this controller, user and unit, not served from the cache. The XML
            // is returned only for ERR970_OK; otherwise the result is null.
            ResultData resultObj = new ResultData();
            resultObj = m_info.getLatestRecorderStatus(ControllerID, UserID, lUnitId);
            if (resultObj.ErrorCode == ERR970_CODE.ERR970_OK)
            {
                strlatestRecorder = resultObj.XmlData;
            }
            resultObj = null;

            return strlatestRecorder;
        }

        /// <summary>
        /// レコーダ切替履歴情報取得
        /// </summary>
        /// <param name="lUnitId">取得したいユニットのユニットID</param>
        /// <returns>全取得成功時：サーバーから取得したxmlデータ</returns>
        public string getRecorderHistory(Int16 lUnitId)
        {
            string strRecoderHistory = null;

            // Same request pattern as getLatestRecorderStatus, for the recorder switching history.
            ResultData resultObj = new ResultData();
            resultObj = m_info.getRecorderHistory(ControllerID, UserID, lUnitId);
            if (resultObj.ErrorCode == ERR970_CODE.ERR970_OK)
            {
                strRecoderHistory = resultObj.XmlData;
            }
            resultObj = null;

            return strRecoderHistory;
        }

        /// <summary>
        /// バックアップレコーダ情報取得
        /// </summary>
        /// <param name="lUnitId">取得したいユニットのユニットID</param>
        /// <returns>全取得成功時：サーバーから取得したxmlデータ</returns>
        public string getBackupRecorder(Int16 lUnitId)
        {
            string strBackupRecorder = null;

            ResultData resultObj = new ResultData();
            // Live server data as well; the cache is neither read nor written here.
            resultObj = m_info.getBackupRecorder(ControllerID, UserID, lUnitId);
            if (resultObj.ErrorCode == ERR970_CODE.ERR970_OK)
            {
                strBackupRecorder = resultObj.XmlData;
            }
            resultObj = null;

            return strBackupRecorder;
        }

        /// <summary>
        /// ASR500カメラID情報取得
        /// </summary>
        /// <param name="lUnitId">取得したいユニットのユニットID</param>
        /// <returns>全取得成功時：サーバーから取得したxmlデータ</returns>
        public string getASR500CameraID(Int16 lUnitId)
        {
            string strASR500Info = null;

            ResultData resultObj = new ResultData();
            // Raw server XML for the camera-ID table. The static helpers below query a DataTable,
            // which callers presumably build from such data.
            resultObj = m_info.getASR500CameraIDStatus(ControllerID, UserID, lUnitId);
            if (resultObj.ErrorCode == ERR970_CODE.ERR970_OK)
            {
                strASR500Info = resultObj.XmlData;
            }
            resultObj = null;

            return strASR500Info;
        }

        /// <summary>
        /// VISVRカメラID情報取得
        /// </summary>
        /// <param name="lUnitId">取得したいユニットのユニットID</param>
        /// <returns>全取得成功時：サーバーから取得したxmlデータ</returns>
        public string getVISVRCameraID(Int16 lUnitId)
        {
            string strVISVRInfo = null;

            ResultData resultObj = new ResultData();
            resultObj = m_info.getVISVRCameraIDStatus(ControllerID, UserID, lUnitId);
            if (resultObj.ErrorCode == ERR970_CODE.ERR970_OK)
            {
                strVISVRInfo = resultObj.XmlData;
            }
            resultObj = null;

            return strVISVRInfo;

        }

        /// <summary>
        /// レコーダステータス情報書込み
        /// </summary>
        /// <param name="lUnitId">書込みしたいユニットのユニットID</param>
        /// <param name="argLatestRecorder">最新レコーダステータス</param>
        /// <param name="argRecorderHistory">レコーダステータス履歴</param>
        public void writeRecorderStatus(Int16 lUnitId, string argLatestRecorder, string argRecorderHistory)
        {
            try
            {
                // Only the latest-status XML is written, to CacheFilePath + "cache" with a file
                // name built from the unpadded unit ID, e.g. unit 3 gives "\3_latestrecorder.xml".
                // CacheFilePath is the application-data root, not the per-server folder.
                writeLocalFile(CacheFilePath + CACHE_PATH, @"\" + lUnitId + "_latestrecorder.xml", argLatestRecorder);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// オペレーター情報ファイルパス取得
        /// </summary>
        public string getOperatorInfoPath()
        {
			// Returns m_XML_path as it stands: the application-data root before makePathXMLFiles,
			// and the per-server, per-user list folder after it.
			return m_XML_path;
        }

        /// <summary>
        /// 検索条件の文字列値をエスケープする
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            // Doubles single quotes so the value can sit inside a quoted DataTable.Select literal,
            // e.g. a'b becomes a''b; null stays null.
            return (value == null) ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// ASR500のカメラIDを取得する
        /// </summary>
        /// <param name="channel">カメラチャンネル</param>
        /// <param name="IPA">IPアドレス</param>
        /// <param name="targetTable">サーバ情報</param>
        /// <returns></returns>
        static public string getASR500CameraID(Int16 channel, string IPA, System.Data.DataTable targetTable)
        {
            try
            {
                if (targetTable != null)
                {
                    // The filter compares IPA as quoted text and Chnl as a number, e.g. IPA x and
                    // channel 3 give IPA='x' AND Chnl=3. Column 2 of the first matching row is
                    // returned. A cell that is not a string makes the cast throw, and the catch
                    // turns that into "".
                    System.Data.DataRow[] rowList =
                        targetTable.Select("IPA='" + EscapeFilterValue(IPA) + "' AND Chnl=" + channel);

                    if (rowList != null && rowList.Length  > 0 )
                    {
                        return (string)rowList[0][2];
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// VISVRのカメラIDを取得する
        /// </summary>
        /// <param name="channel">カメラチャンネル</param>
        /// <param name="IPA">IPアドレス</param>
        /// <param name="targetTable">サーバ情報</param>
        /// <returns></returns>
        static public string getVISVRCameraID(Int16 channel, string IPA, System.Data.DataTable targetTable)
        {
            try
            {
                if (targetTable != null)
                {
                    // Same filter and result column as the other getASR500CameraID overload; only
                    // the table passed in differs.
                    System.Data.DataRow[] rowList =
                        targetTable.Select("IPA='" + EscapeFilterValue(IPA) + "' AND Chnl=" + channel);

                    if (rowList != null && rowList.Length > 0)
                    {
                        return (string)rowList[0][2];
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// ASR500のカメラID及びIPアドレスから、ASC970のCameraLIDを取得する
        /// </summary>
        /// <param name="ASR500CamID">ASR500のカメラID</param>
        /// <param name="targetTable">サーバ情報</param>
        /// <returns>CameraLID　文字列</returns>
        static public string getASC970CameraLID(string IPA, string ASR500CamID, System.Data.DataTable targetTable)
        {
            try
            {
                if (targetTable != null)
                {
                    // Reverse lookup: column 4 of the first row with this IPA and ASR500CamID is
                    // returned as the CameraLID text. The result is "" when the table is null,
                    // nothing matches, or the cell is not a string.
                    System.Data.DataRow[] rowList =
                        targetTable.Select("IPA='" + EscapeFilterValue(IPA) + "' AND ASR500CamID='" + EscapeFilterValue(ASR500CamID) + "'");

                    if (rowList != null && rowList.Length > 0)
                    {
                        return (string)rowList[0][4];
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// ASR500のカメラID及びIPアドレスから、ASC970のチャンネルを取得する
        /// </summary>
        /// <param name="ASR500CamID">ASR500のカメラID</param>
        /// <param name="targetTable">サーバ情報</param>
        /// <returns>カメラチャンネル　整数値</returns>
        static public int getASC970Channel(string IPA, string ASR500CamID, System.Data.DataTable targetTable)
        {
            try
            {
                if (targetTable != null)
                {
                    System.Data.DataRow[] rowList =
                        targetTable.Select("IPA='" + EscapeFilterValue(IPA) + "' AND ASR500CamID='" + EscapeFilterValue(ASR500CamID) + "'");

                    if (rowList != null && rowList.Length > 0)
                    {
                        // Column 1 holds the channel. Convert.ToInt32 accepts numeric cells and
                        // numeric text, and -1 marks no table, no match or a failed conversion.
                        return System.Convert.ToInt32(rowList[0][1]);
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return -1;
        }

        /// <summary>
        /// VISVRのカメラID及びIPアドレスから、ASC970のCameraLIDを取得する
        /// </summary>
        /// <param name="VISVRCameraID">VISVRのカメラID</param>
        /// <param name="targetTable">サーバ情報</param>
        /// <returns>CameraLID　文字列</returns>
        static public string getASC970CameraLIDFromVISVR(string IPA, string VISVRCameraID, System.Data.DataTable targetTable)
        {
            try
            {
                if (targetTable != null)
                {
                    System.Data.DataRow[] rowList =
                        targetTable.Select("IPA='" + EscapeFilterValue(IPA) + "' AND VISVRCamID='" + EscapeFilterValue(VISVRCameraID) + "'");

                    if (rowList != null && rowList.Length > 0)
                    {
                        return (string)rowList[0][4];
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            catch (System.Exception e)
            {
                // The two lookups by VISVRCamID also trace the exception text before returning the
                // empty value.
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// VISVRのカメラID及びIPアドレスから、ASC970のチャンネルを取得する
        /// </summary>
        /// <param name="VISVRCameraID">VISVRのカメラID</param>
        /// <param name="targetTable">サーバ情報</param>
        /// <returns>カメラチャンネル　整数値</returns>
        static public int getASC970ChannelFromVISVR(string IPA, string VISVRCameraID, System.Data.DataTable targetTable)
        {
            try
            {
                if (targetTable != null)
                {
                    // Same as getASC970Channel, but matched on VISVRCamID.
                    System.Data.DataRow[] rowList =
                        targetTable.Select("IPA='" + EscapeFilterValue(IPA) + "' AND VISVRCamID='" + EscapeFilterValue(VISVRCameraID) + "'");

                    if (rowList != null && rowList.Length > 0)
                    {
                        return System.Convert.ToInt32(rowList[0][1]);
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
            return -1;
        }

        /// <summary>
        /// カメラに対応するレコーダ情報を取得
        /// </summary>
        /// <param name="UnitID">ユニットID</param>
        /// <param name="CamID">カメラ論理ID</param>
        /// <returns>レコーダ情報　見つからない場合はnull</returns>
        public clsRecorder getRecorderInfo(int UnitID, int CamID)
        {
            // Searches the unit's cached Recorders list, decrypted by getStructureList, for the
            // first VideoChnl whose CameraLID text equals CamID. Connection data comes from that
            // channel's parent recorder element and the channel number from the VideoChnl itself;
            // null means no list or no match.
            ResultDat result = getStructureList((int)StructListName.Recorders, 0, UnitID);

            if (result.ErrorCode == (int)ERROR_CODE970.ERR970_OK)
            {
                XElement xe = XElement.Parse(result.XmlData);
                var q =
                    from n in xe.Descendants("VideoChnl")
                    where (string)n.Attribute("CameraLID") == CamID.ToString()
                    select n;

                if (q.Count() > 0)
                {
                    XElement chnlElement = q.First();
                    clsRecorder recInfo = new clsRecorder();

                    string strIPA = (string)chnlElement.Parent.Attribute("IPA");
                    string strModel = (string)chnlElement.Parent.Attribute("Model");
                    string strPort = (string)chnlElement.Parent.Attribute("Port");
                    string strUser = (string)chnlElement.Parent.Attribute("Username");
                    string strPass = (string)chnlElement.Parent.Attribute("Password");
                    string strChnl = (string)chnlElement.Attribute("Chnl");
                    string strSWType = (string)chnlElement.Parent.Attribute("SWType");

                    // DeviceType starts at -1. Models containing ND or NV give 1, and that test
                    // comes first. HD6, HD7, HD3, ASR500_Name or VISVR_Name count only with SWType
                    // "4": HD3 then gives 0, ASR500_Name gives DEVICE_TYPE_ASR500 (500),
                    // VISVR_Name gives DEVICE_TYPE_VISVR (600), and the rest give 4. Any other
                    // SWType leaves -1.
                    recInfo.DeviceType = -1;
                    if (!string.IsNullOrEmpty(strModel))
                    {
                        if (strModel.Contains("ND") || strModel.Contains("NV"))
                        {
                            recInfo.DeviceType = 1;
                        }
                        else if (strModel.Contains("HD6") || strModel.Contains("HD7") || strModel.Contains("HD3")
                                 || strModel.Contains(ASR500_Name) || strModel.Contains(VISVR_Name))
                        {
                            if (!string.IsNullOrEmpty(strSWType))
                            {
                                if (strSWType.Equals("4"))
                                {
                                    if (strModel.Contains("HD3"))
                                        recInfo.DeviceType = 0;
                                    else if (strModel.Contains(ASR500_Name))
                                        recInfo.DeviceType = DEVICE_TYPE_ASR500;
                                    else if (strModel.Contains(VISVR_Name))
                                        recInfo.DeviceType = DEVICE_TYPE_VISVR;
                                    else
                                        recInfo.DeviceType = 4;
                                }
                                else
                                {
                                    recInfo.DeviceType = -1;
                                }
                            }
                        }
                    }

                    // A missing or non-numeric port or channel becomes 0, because TryParse zeroes
                    // its output on failure.
                    int portNo = 0;
                    int chNo = 0;
                    int.TryParse(strPort, out portNo);
                    int.TryParse(strChnl, out chNo);

                    recInfo.PortNo = portNo;
                    recInfo.ChNo = chNo;
                    recInfo.IPAddr = strIPA;
                    recInfo.PassWD = strPass;
                    recInfo.UserName = strUser;

                    q = null;
                    xe = null;
                    return recInfo;
                }
                q = null;
                xe = null;
            }
            return null;
        }

        /// <summary>
        /// 機種別のマルチキャストオートスタート対応ストリーム取得
        /// </summary>
        public Dictionary<string, int> getIPROSUPPORT
        {
            get
            {
                Dictionary<string, int> dicRet = new Dictionary<string, int>();

                // SupportFuncInfo is cached only for the own unit, so it is always read with
                // UnitID. getStructureList leaves other unit IDs without data.
                ResultDat result = getStructureList((int)StructListName.SupportFuncInfo, 0, UnitID);
                if (result.ErrorCode == (int)ERROR_CODE970.ERR970_OK)
                {
                    XElement xe = XElement.Parse(result.XmlData);
                    var q = from n in xe.Descendants("Stream") select n;

                    foreach (XElement element in q)
                    {
                        string strModel = (string)element.Parent.Attribute("Model");
                        string strNo = (string)element.Attribute("No");
                        string strAutoStart = (string)element.Attribute("MulticastAutoStart");

                        // Only streams with MulticastAutoStart "0" count. Stream numbers 1..4
                        // become bits 0..3 and are OR-ed per model, e.g. streams 1 and 3 of one
                        // model give 1 | 4 = 5. Other numbers are ignored, and a model whose only
                        // qualifying stream numbers are invalid gets no entry.
                        if (strAutoStart.Equals("0"))
                        {
                            int streamNo = 0;
                            if (!dicRet.ContainsKey(strModel))
                            {
                                if (int.TryParse(strNo, out streamNo) && (streamNo == 1 || streamNo == 2 || streamNo == 3 || streamNo == 4))
                                {
                                    dicRet[strModel] = (int)Math.Pow(2, streamNo - 1);
                                }
                            }
                            else if (int.TryParse(strNo, out streamNo))
                            {
                                if (streamNo == 1 || streamNo == 2 || streamNo == 3 || streamNo == 4)
                                {
                                    dicRet[strModel] |= (int)Math.Pow(2, streamNo - 1);
                                }
                            }
                        }
                    }
                }
                return dicRet;
            }
        }

        /// <summary>
        /// 機種別の最大ストリーム数取得
        /// </summary>
        public Dictionary<string, int> getIPROSUPPORTStreamNum
        {
            get
            {
                Dictionary<string, int> dicRet = new Dictionary<string, int>();

                ResultDat result = getStructureList((int)StructListName.SupportFuncInfo, 0, UnitID);
                if (result.ErrorCode == (int)ERROR_CODE970.ERR970_OK)
                {
                    XElement xe = XElement.Parse(result.XmlData);
                    var q = from n in xe.Descendants("Stream") select n;

                    foreach (XElement element in q)
                    {
                        string strModel = (string)element.Parent.Attribute("Model");
                        string strNo = (string)element.Attribute("No");
                        int streamNum = 0;

                        // Each model starts at 1 and is raised to its highest numeric Stream No,
                        // e.g. Nos 1, 2 and 4 give 4. A model whose Nos are all non-numeric stays
                        // at 1.
                        if (!dicRet.ContainsKey(strModel))
                        {
                            dicRet[strModel] = 1;
                        }
                        if (int.TryParse(strNo, out streamNum) && dicRet[strModel] < streamNum)
                        {
                            dicRet[strModel] = streamNum;
                        }
                    }
                }
                return dicRet;
            }
        }

        /// <summary>
        /// 機種別の音声受信／送信対応状況取得
        /// </summary>
        /// <param name="AudioRecep">機種別の音声受信可否（ch順に'0'=可）</param>
        /// <param name="AudioTrans">機種別の音声送信可否（ch順に'0'=可）</param>
        public void getIPROAudio(ref Dictionary<string, string> AudioRecep, ref Dictionary<string, string> AudioTrans)
        {
            // Both dictionaries must be created by the caller. Entries for a model found here are
            // replaced, and other entries are left alone.
            ResultDat result = getStructureList((int)StructListName.SupportFuncInfo, 0, UnitID);
            if (result.ErrorCode == (int)ERROR_CODE970.ERR970_OK)
            {
                XElement xe = XElement.Parse(result.XmlData);
                var q = from n in xe.Descendants("IPRO") select n;

                foreach (XElement element in q)
                {
                    // Builds one character per Audio element of this model, all '1' at first. Ch n
                    // sets position n-1 to '0' when reception or transmission is "0", e.g. three
                    // Audio elements where Ch 2 has reception "0" give "101". Ch values outside
                    // 1..count are ignored.
                    var qAudio = from n in element.Descendants("Audio") select n;
                    int audioCount = qAudio.Count();
                    char[] recep = new char[audioCount];
                    char[] trans = new char[audioCount];
                    for (int i = 0; i < audioCount; i++)
                    {
                        recep[i] = '1';
                        trans[i] = '1';
                    }

                    foreach (XElement audio in qAudio)
                    {
                        string strCh = (string)audio.Attribute("Ch");
                        string strRecep = (string)audio.Attribute("reception");
                        string strTrans = (string)audio.Attribute("transmission");
                        int ch = 0;
                        if (int.TryParse(strCh, out ch) && ch - 1 > -1 && ch - 1 < audioCount)
                        {
                            if (strRecep.Equals("0"))
                                recep[ch - 1] = '0';
                            if (strTrans.Equals("0"))
                                trans[ch - 1] = '0';
                        }
                    }

                    string strModel = (string)element.Attribute("Model");
                    AudioRecep[strModel] = new string(recep);
                    AudioTrans[strModel] = new string(trans);
                    recep = null;
                    trans = null;
                }
            }
        }

        /// <summary>
        /// プライバシーマスク情報一覧取得
        /// </summary>
        public List<ClsPrivacyMask> getPrivacyMask
        {
            get
            {
                List<ClsPrivacyMask> retList = new List<ClsPrivacyMask>();

                // Masks are collected only when PrivacyMaskSetup, read from the operator data, is
                // "0"; otherwise the list is empty.
                if ("0".Equals(PrivacyMaskSetup))
                {
                    foreach (Int16 id in this.mUnitIdList)
                    {
                        ResultDat cameraInfo = getStructureList((int)StructListName.Cameras, 0, id);
                        // Units whose camera list is missing or empty are skipped. A unit whose
                        // cached XML is malformed has its camera file deleted by the XmlException
                        // handler, so a later download writes it again.
                        if (!string.IsNullOrEmpty(cameraInfo.XmlData))
                        {
                            try
                            {
                                XElement xe = XElement.Parse(cameraInfo.XmlData);
                                var q = from n in xe.Descendants("PrivacyArea") select n;

                                foreach (XElement area in q)
                                {
                                    ClsPrivacyMask mask = new ClsPrivacyMask();
                                    var qMask = from n in area.Descendants("Masking") select n;
                                    // MaskingDataList is assigned only when the area has Masking
                                    // children; for an area without masks it is not assigned here.
                                    if (qMask.Count() > 0)
                                    {
                                        mask.MaskingDataList = new List<MaskingData>();
                                    }

                                    foreach (XElement masking in qMask)
                                    {
                                        try
                                        {
                                            // A Masking element with any missing or non-integer
                                            // attribute is skipped. Left/Top form the first corner
                                            // and Right/Bottom the second, e.g. Left 10, Top 20,
                                            // Right 30, Bottom 40 give (10,20) and (30,40).
                                            int maskId = (int)masking.Attribute("MaskID");
                                            int color = (int)masking.Attribute("color");
                                            int top = (int)masking.Attribute("Top");
                                            int left = (int)masking.Attribute("Left");
                                            int bottom = (int)masking.Attribute("Bottom");
                                            int right = (int)masking.Attribute("Right");

                                            MaskingData data = new MaskingData();
                                            data.MaskID = maskId;
                                            data.Color = color;
                                            data.MaskTop = new Position { PosX = left, PosY = top };
                                            data.MaskBottom = new Position { PosX = right, PosY = bottom };
                                            mask.MaskingDataList.Add(data);
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    mask.IPAddress = (string)area.Parent.Attribute("IPA");
                                    // A missing or non-numeric EncCh gives channel 1.
                                    string strEncCh = (string)area.Parent.Attribute("EncCh");
                                    int encCh;
                                    if (string.IsNullOrEmpty(strEncCh))
                                    {
                                        mask.Channel = 1;
                                    }
                                    else if (Int32.TryParse(strEncCh, out encCh))
                                    {
                                        mask.Channel = encCh;
                                    }
                                    else
                                    {
                                        mask.Channel = 1;
                                    }

                                    string strAspect = (string)area.Attribute("Aspect-Ratio");
                                    // Aspect-Ratio has the form "X*Y", e.g. "16*9" gives (16,9).
                                    // The mask is added only when both parts parse. A missing
                                    // ratio, or one without '*', throws, and the general catch
                                    // then skips the rest of that unit's areas.
                                    string[] aspect = strAspect.Split(new char[] { '*' });
                                    int aspectX;
                                    int aspectY;
                                    if (int.TryParse(aspect[0], out aspectX) && int.TryParse(aspect[1], out aspectY))
                                    {
                                        mask.AspectRate = new Position { PosX = aspectX, PosY = aspectY };
                                        retList.Add(mask);
                                        aspect = null;
                                    }
                                }
                            }
                            catch (System.Xml.XmlException)
                            {
                                // 異常なXMLデータが格納されていたので捨てる
                                DeleteStructureList((int)StructListName.Cameras, 0, id);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                return retList;
            }
        }

        /// <summary>
        /// 火災警報器のゾーン・アドレス情報一覧取得
        /// </summary>
        public List<ZoneAddressInfo> zoneAddrInfoList
        {
            get
            {
                // Rebuilt on every read from each listed unit's FireAlarmInfo cache. A malformed
                // file is deleted by the XmlException handler, and any other error ends that
                // unit's zones.
                List<ZoneAddressInfo> retList = new List<ZoneAddressInfo>();

                foreach (Int16 id in this.mUnitIdList)
                {
                    ResultDat fireInfo = getStructureList((int)StructListName.FireAlarmInfo, 0, id);
                    if (!string.IsNullOrEmpty(fireInfo.XmlData))
                    {
                        try
                        {
                            XElement xe = XElement.Parse(fireInfo.XmlData);
                            var q = from n in xe.Descendants("ZoneAddrInfo") select n;

                            foreach (XElement element in q)
                            {
                                // Each CamInfo contributes its CamLogicalID text; a missing
                                // attribute adds null to the list.
                                var qCam = from n in element.Descendants("CamInfo") select n;
                                List<string> camLIDList = new List<string>();
                                foreach (XElement cam in qCam)
                                {
                                    try
                                    {
                                        string camLID = (string)cam.Attribute("CamLogicalID");
                                        camLIDList.Add(camLID);
                                    }
                                    catch
                                    {
                                    }
                                }

                                // Zone, Addr, the parent's UnitID and ASC970UnitID must be
                                // integers. A missing one throws, and the general catch drops the
                                // rest of that unit's zones.
                                int zone = (int)element.Attribute("Zone");
                                int addr = (int)element.Attribute("Addr");
                                string zaName = (string)element.Attribute("ZoneAddrName");
                                int fireAlarmUnitID = (int)element.Parent.Attribute("UnitID");
                                int asc970UnitID = (int)element.Parent.Attribute("ASC970UnitID");

                                ZoneAddressInfo info = new ZoneAddressInfo();
                                info.zone = zone;
                                info.addr = addr;
                                info.fireAlarmUnitID = fireAlarmUnitID;
                                info.camLIDList = camLIDList;
                                info.ASC970UnitID = asc970UnitID;
                                info.zaName = zaName;
                                retList.Add(info);
                            }
                        }
                        catch (System.Xml.XmlException)
                        {
                            // 異常なXMLデータが格納されていたので捨てる
                            DeleteStructureList((int)StructListName.FireAlarmInfo, 0, id);
                        }
                        catch
                        {
                        }
                    }
                }
                return retList;
            }
        }

        /// <summary>
        /// 火災警報器のゾーン・アドレスに対応するカメラ論理ID一覧取得
        /// </summary>
        public List<string> camLIDListByZoneAddr(int targetFireAlarmUnitID, int targetZone, int targetAddr)
        {
            // Returns the camera list of the last entry matching unit, zone and address, or an
            // empty list. Each read of zoneAddrInfoList parses the cached files again.
            List<string> retList = new List<string>();

            if (zoneAddrInfoList != null)
            {
                foreach (ZoneAddressInfo info in zoneAddrInfoList)
                {
                    if (info.zone == targetZone && info.addr == targetAddr && info.fireAlarmUnitID == targetFireAlarmUnitID)
                    {
                        retList = info.camLIDList;
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// 火災警報器情報一覧取得
        /// </summary>
        public List<FireAlarmUnitInfo> fireAlarmUnitInfoList
        {
            get
            {
                List<FireAlarmUnitInfo> retList = new List<FireAlarmUnitInfo>();

                foreach (Int16 id in this.mUnitIdList)
                {
                    ResultDat fireInfo = getStructureList((int)StructListName.FireAlarmInfo, 0, id);
                    if (!string.IsNullOrEmpty(fireInfo.XmlData))
                    {
                        try
                        {
                            XElement xe = XElement.Parse(fireInfo.XmlData);
                            var q = from n in xe.Descendants("FireAlarmUnit") select n;

                            foreach (XElement element in q)
                            {
                                // UnitID, Port, OriginID and ASC970UnitID must be integers; the
                                // text attributes may be null.
                                int fireAlarmUnitID = (int)element.Attribute("UnitID");
                                string unitName = (string)element.Attribute("UnitName");
                                string ipa = (string)element.Attribute("IPA");
                                int port = (int)element.Attribute("Port");
                                string licenseKey = (string)element.Attribute("LicenseKey");
                                int originID = (int)element.Attribute("OriginID");
                                int asc970UnitID = (int)element.Attribute("ASC970UnitID");
                                string version = (string)element.Attribute("Version");

                                FireAlarmUnitInfo info = new FireAlarmUnitInfo();
                                info.fireAlarmUnitID = fireAlarmUnitID;
                                info.unitName = unitName;
                                info.IPA = ipa;
                                info.port = port;
                                info.LicenseKey = licenseKey;
                                info.originID = originID;
                                info.ASC970UnitID = asc970UnitID;
                                info.Version = version;
                                retList.Add(info);
                            }
                        }
                        catch (System.Xml.XmlException)
                        {
                            // 異常なXMLデータが格納されていたので捨てる
                            DeleteStructureList((int)StructListName.FireAlarmInfo, 0, id);
                        }
                        catch
                        {
                        }
                    }
                }
                return retList;
            }
        }

        /// <summary>
        /// ドラッグズーム対応の機種一覧取得
        /// </summary>
        public List<string> getIProForDragzoom
        {
            get
            {
                List<string> retList = new List<string>();

                ResultDat result = getStructureList((int)StructListName.SupportFuncInfo, 0, UnitID);

                if (result.ErrorCode == (int)ERROR_CODE970.ERR970_OK)
                {
                    XElement xe = XElement.Parse(result.XmlData);
                    var q = from n in xe.Descendants("CamControl") select n;

                    foreach (XElement element in q)
                    {
                        string strModel = (string)element.Parent.Attribute("Model");
                        string strSupFun = (string)element.Attribute("dragzoom");

                        // A model is listed when its CamControl has dragzoom "0". The list is not
                        // deduplicated, so a model with several CamControl elements appears
                        // several times.
                        if (strSupFun == "0" && !string.IsNullOrEmpty(strModel))
                        {
                            retList.Add(strModel);
                        }
                    }
                }
                return retList;
            }
        }

        public List<ClsImageInfo> getImageInfoList
        {
            get
            {
                // Each camera adds one entry, and a second entry when its recording channel is at
                // a different address or channel.
                List<ClsImageInfo> retList = new List<ClsImageInfo>();

                foreach(Int16 id in this.mUnitIdList)
                {
                    // Read again for each unit, but getIPROSUPPORTStreamNum always uses the own
                    // unit's SupportFuncInfo, so every pass gets the same map.
                    Dictionary<string, int> dicIproModel = getIPROSUPPORTStreamNum;

                    ResultDat cameraInfo = getStructureList((int)StructListName.Cameras, 0, id);
                    if (!string.IsNullOrEmpty(cameraInfo.XmlData))
                    {
                        try
                        {
                            XElement xe = XElement.Parse(cameraInfo.XmlData);
                            var q = from n in xe.Descendants("Camera") select n;


                            foreach (XElement element in q)
                            {
                                ClsImageInfo info = new ClsImageInfo();
                                info.UnitID = id;
                                info.IPAddress = (string)element.Attribute("IPA");
                                info.Port = (string)element.Attribute("Port");
                                // A missing or non-numeric EncCh gives channel 1. ImageMode,
                                // ImageType and InstallationMethod default to 0 when absent.
                                string tmp = (string)element.Attribute("EncCh");
                                int tmp1;
                                if (string.IsNullOrEmpty(tmp))
                                {
                                    info.Channel = 1;
                                }
                                else if (Int32.TryParse(tmp, out tmp1))
                                {
                                    info.Channel = tmp1;
                                }
                                else
                                {
                                    info.Channel = 1;
                                }
                                if (element.Attribute("ImageMode") != null)
                                {
                                    info.ImageMode = (int)element.Attribute("ImageMode");
                                }
                                else
                                {
                                    info.ImageMode = 0;
                                }
                                if (element.Attribute("ImageType") != null)
                                {
                                    info.ImageType = (int)element.Attribute("ImageType");
                                }
                                else
                                {
                                    info.ImageType = 0;
                                }
                                info.Model = (string)element.Attribute("Model");
                                // The trimmed model is the key for the stream-count lookup, and a
                                // model not in the map gets MaxStreamNum 2.
                                info.Model = info.Model.Trim();
                                if (element.Attribute("InstallationMethod") != null)
                                {
                                    info.InstallationMethod = (int)element.Attribute("InstallationMethod");
                                }
                                else
                                {
                                    info.InstallationMethod = 0;
                                }
                                if (dicIproModel.ContainsKey(info.Model))
                                {
                                    info.MaxStreamNum = dicIproModel[info.Model];
                                }
                                else
                                {
                                    info.MaxStreamNum = 2;
                                }
                                if (element.Attribute("Title") != null)
                                {
                                    info.Title = (string)element.Attribute("Title");
                                }
                                else
                                {
                                    info.Title = string.Empty;
                                }

                                retList.Add(info);

                                
                                if (element.Attribute("LogicalID") != null)
                                {
                                    int LogicalID = (int)element.Attribute("LogicalID");
                                    // When the recorder channel for this camera has another
                                    // address or channel, a second entry is added with the
                                    // recorder's address, channel and port and the camera's
                                    // display settings. For example, a camera at A channel 1
                                    // recorded on B channel 5 yields two entries.
                                    clsRecorder recInfo = getRecorderInfo(info.UnitID, LogicalID);
                                    if (recInfo != null)
                                    {
                                        if (info.IPAddress != recInfo.IPAddr
                                            || info.Channel != recInfo.ChNo)
                                        {
                                            ClsImageInfo infoRec = new ClsImageInfo();
                                            infoRec.UnitID = info.UnitID;
                                            infoRec.IPAddress = recInfo.IPAddr;
                                            infoRec.Channel = recInfo.ChNo;
                                            infoRec.Port = recInfo.PortNo.ToString();
                                            infoRec.ImageMode = info.ImageMode;
                                            infoRec.ImageType = info.ImageType;
                                            infoRec.Model = info.Model;
                                            infoRec.InstallationMethod = info.InstallationMethod;
                                            infoRec.MaxStreamNum = info.MaxStreamNum;
                                            infoRec.Title = info.Title;

                                            retList.Add(infoRec);
                                        }
                                    }
                                }
                                
                                
                            }
                        }
                        catch (System.Xml.XmlException)
                        {
                            // 異常なXMLデータが格納されていたので捨てる
                            DeleteStructureList((int)StructListName.Cameras,
                                                                     0,
                                                                     id );
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }



                return retList;
            }
        }

        #region 魚眼機能対応

        /// <summary>
        /// 魚眼機能対応の機種一覧取得
        /// </summary>
        public List<string> getFisheyeSupportModel
        {
            get
            {
                List<string> retList = new List<string>();

                //サーバから機種別サポート情報読み込み

                ResultDat result = getStructureList( (int)StructListName.SupportFuncInfo, 0, UnitID );

                if( result.ErrorCode == (int)ERROR_CODE970.ERR970_OK )
                {
                    //魚眼補正
                    XElement xe = XElement.Parse( result.XmlData );
                    var q = from n in xe.Descendants( "CamControl" ) select n;

                    foreach( XElement element in q )
                    {
                        string strModel ;
                        string strSupFun;

                        strModel = (string)element.Parent.Attribute("Model");
                        strSupFun = (string)element.Attribute( "fisheye" );

                        // Same scan as getIProForDragzoom, on the fisheye attribute.
                        if( strSupFun=="0" && !string.IsNullOrEmpty( strModel ))
                        {
                            retList.Add(strModel);
                        }
                    }
                }
                return retList;
            }
        }
        #endregion



	} // CLASS END
} // NAME SPACE END
