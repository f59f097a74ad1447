/*
 * Gives names to the structure-list numbers by casting StructListName members, so each TABLE_TYPE
 * value equals its StructListName integer.
 */
using CALRIVEX.Lib.ASC970ServerInfo;

namespace CALRIVEX.Lib.XML
{
    public partial class XMLServerInfo
    {
        /// <summary>
        /// getStructureList のリスト番号
        /// </summary>
        public enum TABLE_TYPE
        {
            /// <summary>
            /// Because these values come from the casts, a change to StructListName changes them
            /// too.
            /// </summary>
            StructureInfo_Unit = (int)StructListName.Units,
            StructureInfo_Camera = (int)StructListName.Cameras,
            StructureInfo_Recorder = (int)StructListName.Recorders,
            StructureInfo_BackupRecorder = (int)StructListName.BackupRecorders
        }
    }
}
