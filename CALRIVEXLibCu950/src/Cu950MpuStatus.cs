namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// Status notice from the ASC970 (MPU) for the keypad's monitor: what is selected and what runs
    /// on it. Equal notices (Equals compares every value) are applied once.
    /// </summary>
    public class Cu950MpuStatus
    {
        /// <summary>Selected monitor; 0 none.</summary>
        public int MonitorID { get; set; }

        /// <summary>Camera selected on the monitor; 0 none.</summary>
        public long CameraID { get; set; }

        /// <summary>Recorder (DVR) selected on the monitor; 0 none.</summary>
        public long DvrID { get; set; }

        /// <summary>The monitor plays back from a DVR.</summary>
        public bool DvrPlay { get; set; }

        /// <summary>The monitor plays back from a network recorder.</summary>
        public bool NdrPlay { get; set; }

        /// <summary>Type of the running tour (sequence); -1 no tour.</summary>
        public int TourType { get; set; }

        /// <summary>The running tour is paused.</summary>
        public bool TourPause { get; set; }

        public bool OsdAllOn { get; set; }

        public bool MonitorLocked { get; set; }

        /// <summary>Selected alarm; 0 none.</summary>
        public int AlarmID { get; set; }

        public EAlarmStatus AlarmStatus { get; set; }

        public Cu950MpuStatus()
        {
            this.TourType = -1;
        }

        public override bool Equals(object obj)
        {
            Cu950MpuStatus other = obj as Cu950MpuStatus;
            return other != null
                && MonitorID == other.MonitorID && CameraID == other.CameraID && DvrID == other.DvrID
                && DvrPlay == other.DvrPlay && NdrPlay == other.NdrPlay
                && TourType == other.TourType && TourPause == other.TourPause
                && OsdAllOn == other.OsdAllOn && MonitorLocked == other.MonitorLocked
                && AlarmID == other.AlarmID && AlarmStatus == other.AlarmStatus;
        }

        public override int GetHashCode()
        {
            return MonitorID ^ (CameraID.GetHashCode() << 4) ^ (DvrID.GetHashCode() << 8)
                ^ (TourType << 12) ^ (AlarmID << 16) ^ ((int)AlarmStatus << 20)
                ^ (DvrPlay ? 1 << 24 : 0) ^ (NdrPlay ? 1 << 25 : 0) ^ (TourPause ? 1 << 26 : 0)
                ^ (OsdAllOn ? 1 << 27 : 0) ^ (MonitorLocked ? 1 << 28 : 0);
        }
    }
}
