/*
 * Deletes one cached list file of a unit. Tour-sequence requests pick their file from FNList_seq
 * by arg, and every other list name indexes FNList directly.
 */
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
		/// Tourシーケンス情報を削除する
		/// </summary>
		/// <param name="listname">削除するXMLファイル</param>
		/// <param name="arg">削除データ</param>
		/// <param name="l_UnitID">ユニットID</param>
		/// <returns></returns>
		public void DeleteStructureList(int listname, int arg, int l_UnitID)
		{
			// Also leaves the shared m_UNIT_XML_path at this unit's folder, e.g. unit 3 gives
			// m_XML_path + "\03".
			m_UNIT_XML_path = m_XML_path + "\\" + l_UnitID.ToString("00");

			if ((int)StructListName.TourSequence == listname)
			{
				// An arg outside 0..2 deletes nothing.
				if (0 <= arg && arg <= 2)
				{
					deleteLocalFile(m_UNIT_XML_path, FNList_seq[arg]);
				}
			}
			else
			{
				deleteLocalFile(m_UNIT_XML_path, FNList[listname]);
			}
		}
	} // CLASS END
} // NAME SPACE END
