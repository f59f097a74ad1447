/*
 * Reads and writes device health and address data for one unit. getHealthCheckStatus asks the
 * server through m_info and returns its XML. writeHealthCheckStatus stores such XML as
 * devicehealth.xml in the unit's cache folder. The four lookups read a list already cached through
 * getStructureList: HealthMonitor for health states, and Cameras or Recorders for addresses. They
 * search it with LINQ to XML by the LogicalID attribute, catch parse and conversion errors, and
 * report failure as false with a zero state or as an empty string.
 */
using System;

using System.Xml.Linq;

using System.Linq;


using System.Windows;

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
        /// ヘルスチェック状態を取得
        /// </summary>
        /// <param name="lUnitId">ユニットID</param>
        /// <returns>正常時はサーバーから取得したxmlデータ</returns>
        public string getHealthCheckStatus(Int16 lUnitId)
        {
            string strhealthMonitorInfo = null;

            // The placeholder ResultData is replaced by the server reply at once. Any ErrorCode
            // other than ERR970_OK leaves the result null, so callers test the return value for
            // null.
            ResultData resultObj = new ResultData();
            resultObj = m_info.getHealthCheckStatus(ControllerID, UserID, lUnitId);
            if (resultObj.ErrorCode == ERR970_CODE.ERR970_OK)
            {
                strhealthMonitorInfo = resultObj.XmlData;
            }
            resultObj = null;

            return strhealthMonitorInfo;

        }

        /// <summary>
        /// ヘルスチェック書込み
        /// </summary>
        /// <param name="lUnitId">書込みしたいユニットのユニットID</param>
        /// <param name="XmlString">書き込みしたい情報</param>
        public void writeHealthCheckStatus(Int16 lUnitId, string XmlString)
        {
            // Builds the unit folder itself instead of using the shared m_UNIT_XML_path, e.g. unit
            // 5 writes m_XML_path + "\05" + devicehealth_xml. The status code from writeLocalFile,
            // such as -3 for low disk space, is not passed on to the caller.
            string writePath = m_XML_path + "\\" + lUnitId.ToString("00");

            writeLocalFile(writePath, devicehealth_xml, XmlString);
        }

        /// <summary>
        /// ヘルスチェック状態を取得（カメラ情報のhealthStatus）
        /// </summary>
        /// <param name="src_camLid"></param>
        /// <param name="iHealthState"></param>
        /// <returns>true:正常取得　false：失敗</returns>
        public bool getHlsStsCamFromXML(Int16 unitID, int src_camLid, out int iHealthState)
        {
            bool res = false;
            // iHealthState stays 0 on every false return, including a missing or unreadable cached
            // list, so callers must check the result before using the state.
            iHealthState = 0;

            // Reads the cached HealthMonitor list of the given unit; its ErrorCode is OK only when
            // getStructureList found non-empty data.
            ResultDat resultObj = getStructureList((int)StructListName.HealthMonitor, 0, unitID);

            if (resultObj.ErrorCode == (int)ERROR_CODE970.ERR970_OK)
            {
                try
                {
                    XElement xe = XElement.Parse(resultObj.XmlData);

                    // The where clause runs during the foreach, inside the outer try. A Camera
                    // without LogicalID makes the int cast throw, which ends the whole search with
                    // false.
                    var q =
                        from n in xe.Descendants("Camera")
                        where (int)n.Attribute("LogicalID") == src_camLid
                        select n;

                    foreach (XElement element in q)
                    {
                        // Only the first matching Camera with a numeric HealthStatus counts. A
                        // match whose HealthStatus is missing or not an integer is skipped by the
                        // inner catch, and the next match is tried.
                        try
                        {
                            int healthSts = (int)element.Attribute("HealthStatus");
                            iHealthState = healthSts;
                            res = true;
                            break;
                        }
                        catch
                        {
                        }
                    }

                    q = null;
                    xe = null;
                }
                catch (System.Exception)
                {

                }
            }

            resultObj = null;

            return res;
        }

        /// <summary>
        /// ヘルスチェック状態を取得（レコーダ情報のhealthStatus）
        /// </summary>
        /// <param name="src_recLid"></param>
        /// <param name="iHealthState"></param>
        /// <returns>true:正常取得　false：失敗</returns>
        public bool getHlsStsRecFromXML(Int16 unitID, int src_recLid, out int iHealthState)
        {
            bool res = false;
            iHealthState = 0;

            // Same search as getHlsStsCamFromXML, over the Recorder elements of the same cached
            // HealthMonitor list.
            ResultDat resultObj = getStructureList((int)StructListName.HealthMonitor, 0, unitID);

            if (resultObj.ErrorCode == (int)ERROR_CODE970.ERR970_OK)
            {
                try
                {
                    XElement xe = XElement.Parse(resultObj.XmlData);

                    var q =
                        from n in xe.Descendants("Recorder")
                        where (int)n.Attribute("LogicalID") == src_recLid
                        select n;

                    foreach (XElement element in q)
                    {
                        try
                        {
                            int healthSts = (int)element.Attribute("HealthStatus");
                            iHealthState = healthSts;
                            res = true;
                            break;
                        }
                        catch
                        {
                        }
                    }

                    q = null;
                    xe = null;
                }
                catch (System.Exception)
                {

                }
            }

            resultObj = null;

            return res;
        }

        /// <summary>
        /// M/W用		キャッシュの詳細情報を取得する
        /// </summary>
        /// <param name="src_camLid"></param>
        /// <returns>キャッシュのIP&Poat ＵＲＬ</returns>
        public string getCamIPAndPort(Int16 unitID, int src_camLid)
        {
            string ipAndPort = "";

            // The Cameras list comes through getStructureList, which passes it through
            // DecryptUserAndPasswd before it is parsed here.
            ResultDat resultObj = getStructureList((int)StructListName.Cameras, 0, unitID);

            if (resultObj.ErrorCode == (int)ERROR_CODE970.ERR970_OK)
            {
                try
                {
                    XElement xe = XElement.Parse(resultObj.XmlData);

                    var q =
                        from n in xe.Descendants("Camera")
                        where (int)n.Attribute("LogicalID") == src_camLid
                        select n;

                    foreach (XElement element in q)
                    {
                        try
                        {
                            try
                            {
                                ipAndPort = (string)element.Attribute("IPA");
                            }
                            catch (System.Exception)
                            {
                            }

                            // The port is appended only after a non-empty IPA. So IPA "a" with
                            // Port "80" gives "a:80", IPA "a" without Port gives "a:", and a
                            // camera without IPA gives "".
                            if (string.IsNullOrEmpty(ipAndPort) == false)
                            {
                                ipAndPort += ":";
                                ipAndPort += (string)element.Attribute("Port");
                            }
                            break;
                        }
                        catch
                        {
                        }
                    }
                    q = null;
                    xe = null;
                }
                catch (System.Exception)
                {
                }

            }

            resultObj = null;

            return ipAndPort;
        }

        /// <summary>
        /// M/W用		レコーダのIPアドレスを取得する
        /// </summary>
        /// <param name="src_recLid"></param>
        /// <returns>レコーダのIPアドレス</returns>
        public string getRecIPAndPort(Int16 unitID, Int32 src_recLid)
        {
            string ipAndPort = "";
            // Recorder addresses come from the cached Recorders list of the unit, not from the
            // health list.
            ResultDat resultObj = getStructureList((int)StructListName.Recorders, 0, unitID);

            if (resultObj.ErrorCode == (int)ERROR_CODE970.ERR970_OK)
            {
                try
                {
                    XElement xe = XElement.Parse(resultObj.XmlData);

                    var q =
                        from n in xe.Descendants("Recorder")
                        where (int)n.Attribute("LogicalID") == src_recLid
                        select n;

                    foreach (XElement element in q)
                    {
                        try
                        {
                            // Here the colon is always added, and a missing attribute becomes
                            // empty text. A recorder with only Port "80" gives ":80" and one with
                            // neither gives ":". The result "" means no match or an unreadable
                            // list.
                            ipAndPort = (string)element.Attribute("IPA") + ":" + (string)element.Attribute("Port");
                            break;
                        }
                        catch
                        {
                        }
                    }
                    q = null;
                    xe = null;
                }
                catch (System.Exception)
                {

                }

            }

            resultObj = null;

            return ipAndPort;
        }
	} // CLASS END
} // NAME SPACE END
