/*
 * Filters raw CU950 input messages before they are passed on. Keep dispatches on the first
 * character: 'A' for push switches, 'B' for the joystick and 'C' for the jog dial and shuttle
 * ring. Held inputs are tracked in one dictionary that maps a key code to its type and last
 * reception time. A held input of one kind blocks the other kinds, and per-kind intervals drop
 * repeats that come too soon. Keep returns false to drop a message and may rewrite a 'C' message.
 * The Make...List methods append stale or settled keys for polling code and never change the
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// CU950キー制御クラス
    /// </summary>
    /// <remarks>
    /// CU950の入力状態を受信し、一部入力状態を保持する
    /// </remarks>
    internal class Cu950KeyStatusController
    {
        /// <summary>
        /// キー落し忘れタイムアウトの設定値[ms]
        /// </summary>
        private const uint TIMEOUT_KEY_CLEAR = 30 * 1000;

        /// <summary>
        /// ジョグダイヤル連続値が来ない場合のキー落とし期間の設定値[ms]
        /// </summary>
        private const uint JOGDIAL_KEEP_TIME = 500;

        /// <summary>
        /// シャトル連続値が来ない場合のキー落とし期間の設定値[ms]
        /// </summary>
        private const uint SHUTTLING_KEEP_TIME = 500;

        /// <summary>
        /// キー情報保持リスト
        /// </summary>
        private Dictionary<string, status> _keepDictionary;

        /// <summary>
        /// プッシュスイッチ連打が起こらない制御用時間（有効になるまでは破棄）
        /// </summary>
        private DateTime _pushSwitchNextTime;

        /// <summary>
        /// ジョイスティック連打が起こらない制御用時間（有効になるまでは破棄）
        /// </summary>
        private DateTime _joystickNextTime;

        /// <summary>
        /// ジャグダイヤル連打が起こらない制御用時間（有効になるまでは破棄）
        /// </summary>
        private DateTime _jogDialNextTime;
        /// <summary>
        /// シャトル連打が起こらない制御用時間（有効になるまでは破棄）
        /// </summary>
        private DateTime _shuttlingNextTime;

        /// <summary>
        /// シフトキー(SHIFT)状態
        /// </summary>
        private KeyStatus _shift;

        /// <summary>
        /// シャトルホールドキー状態
        /// </summary>
        private ShuttleHoldStatus _shuttleHold;

        /// <summary>
        /// プッシュスイッチの同時発生しない処理の間隔
        /// </summary>
        private ushort _pushSwitchInterval;

        /// <summary>
        /// ジョイスティックの同時発生しない処理の間隔
        /// </summary>
        private ushort _joystickInterval;

        /// <summary>
        /// ジョグダイヤルの同時発生しない処理の間隔
        /// </summary>
        private ushort _jogdialInterval;

        /// <summary>
        /// シャトルの同時発生しない処理の間隔
        /// </summary>
        private ushort _shuttlingInterval;

        /// <summary>
        /// シャトル連続値が来ない場合のキー落とし期間のための有効フラグ
        /// </summary>
        private bool _shuttlingEffectiveFlag;
        
        /// <summary>
        /// シフトキー(SHIFT)
        /// </summary>
        public KeyStatus Shift
        {
            // Read and set from outside. The filters here only read it through ShuttleHold, never
            // through Shift.
            get { return this._shift; }
            set { this._shift = value; }
        }

        /// <summary>
        /// シャトルホールドキー状態
        /// </summary>
        public ShuttleHoldStatus ShuttleHold
        {
            // While On, joystick input, the shuttle part of 'C' messages and every pressed push
            // switch except "I" are dropped.
            get { return this._shuttleHold; }
            set { this._shuttleHold = value; }
        }

        /// <summary>
        /// プッシュスイッチの前回値保持期間
        /// </summary>
        public ushort PushSwitchInterval
        {
            // Milliseconds after an accepted push switch during which a new non-numeric switch
            // press is dropped. As a ushort it tops out at 65535 ms.
            get { return _pushSwitchInterval; }
            set { _pushSwitchInterval = value; }
        }

        /// <summary>
        /// ジョイスティッの前回値保持期間
        /// </summary>
        public ushort JoystickInterval
        {
            // Milliseconds after an accepted joystick position during which a different position
            // is dropped, and the previous position stays held.
            get { return _joystickInterval; }
            set { _joystickInterval = value; }
        }

        /// <summary>
        /// ジョグダイヤルの前回値保持期間
        /// </summary>
        public ushort JogDialInterval
        {
            // Milliseconds after a jog value is passed on during which later jog values are
            // recorded but not passed on.
            get { return _jogdialInterval; }
            set { _jogdialInterval = value; }
        }

        /// <summary>
        /// シャトルの前回値保持期間
        /// </summary>
        public ushort ShuttlingInterval
        {
            // Used only by MakeShuttlingExecutionList, which lists at most one shuttle key per
            // interval. KeepShuttling does not use it.
            get { return _shuttlingInterval; }
            set { _shuttlingInterval = value; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Cu950KeyStatusController()
        {
            // The four next-time fields are left at their default, DateTime.MinValue, so the first
            // input of each kind passes its interval check.
            _keepDictionary = new Dictionary<string, status>();
            _shift = KeyStatus.Up;
            _shuttleHold = ShuttleHoldStatus.Off;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Clear()
        {
            // Besides the constructor's state, this rewinds the four interval gates and disarms
            // the shuttle flag, so the next input of every kind is treated as the first.
            _keepDictionary.Clear();
            _shift = KeyStatus.Up;
            _shuttleHold = ShuttleHoldStatus.Off;
            _pushSwitchNextTime = DateTime.MinValue;
            _joystickNextTime = DateTime.MinValue;
            _jogDialNextTime = DateTime.MinValue;
            _shuttlingNextTime = DateTime.MinValue;
            this._shuttlingEffectiveFlag = false;
        }

        /// <summary>
        /// キー情報を追加
        /// </summary>
        private void Add(string key, KeyType type, DateTime t)
        {
            status st = new status();
            st.type = type;
            st.ReceptionTime = t;
            // Dictionary.Add throws on a duplicate key, so each caller first checks the key or
            // removes the earlier entries of its type.
            _keepDictionary.Add(key, st);
        }

        /// <summary>
        /// キー情報を削除
        /// </summary>
        public void Remove(string key)
        {
            // A key that is not present is ignored.
            _keepDictionary.Remove(key);
        }

        /// <summary>
        /// 種別指定でキー情報を削除
        /// </summary>
        public void RemoveType(KeyType type)
        {
            // Keys are copied to a list first, because removing entries while enumerating the
            // dictionary would throw.
            List<string> removeKeys = new List<string>();
            MakeKeepList(type, removeKeys);
            while (removeKeys.Count > 0)
            {
                Remove(removeKeys[0]);
                removeKeys.RemoveAt(0);
            }
        }

        /// <summary>
        /// キー情報保持時間オーバー一覧作成
        /// </summary>
        public void MakeTimeoutList(List<string> list)
        {
            // Appends to the list without clearing it: every key of any type whose last reception
            // is 30 s or more in the past.
            foreach (KeyValuePair<string, status> pair in _keepDictionary)
            {
                if (DateTime.Now >= pair.Value.ReceptionTime.AddMilliseconds(TIMEOUT_KEY_CLEAR))
                {
                    list.Add(pair.Key);
                }
            }
        }

        /// <summary>
        /// キー情報保持時間オーバー一覧作成（ジョグダイヤル用）
        /// </summary>
        public void MakeJogDialReleaseList(List<string> list)
        {
            foreach (KeyValuePair<string, status> pair in _keepDictionary)
            {
                // A jog entry is listed once no new jog value has refreshed it for 500 ms.
                if ((pair.Value.type == KeyType.JogDial) &&
                    (DateTime.Now >= pair.Value.ReceptionTime.AddMilliseconds(JOGDIAL_KEEP_TIME))
                   )
                {
                    list.Add(pair.Key);
                }
            }
        }

        /// <summary>
        /// キー情報保持時間オーバー一覧作成（シャトル用）
        /// </summary>
        public void MakeShuttlingExecutionList(List<string> list)
        {
            foreach (KeyValuePair<string, status> pair in _keepDictionary)
            {
                // Four conditions must all hold: the entry is a shuttle key, KeepShuttling has
                // armed the flag, the interval has passed, and the value has been unchanged for
                // 500 ms.
                if ((pair.Value.type == KeyType.Shuttling) &&
                    (this._shuttlingEffectiveFlag) &&
                    (DateTime.Now >= this._shuttlingNextTime) &&
                    (DateTime.Now >= pair.Value.ReceptionTime.AddMilliseconds(SHUTTLING_KEEP_TIME))
                   )
                {
                    list.Add(pair.Key);
                    // Clearing the flag makes the rest of the loop fail the test, so each arming
                    // yields at most one key. For example, "15" replaces "12" at t=0 and is listed
                    // on the first poll at or after 500 ms, and only once.
                    this._shuttlingNextTime = DateTime.Now.AddMilliseconds((double)this._shuttlingInterval);
                    this._shuttlingEffectiveFlag = false;
                }
            }
        }

        /// <summary>
        /// キー情報一覧を作成
        /// </summary>
        public void MakeKeepList(KeyType type, List<string> list)
        {
            foreach (KeyValuePair<string, status> pair in _keepDictionary)
            {
                // NoAppointment matches every type.
                if ((type == KeyType.NoAppointment) || (type == pair.Value.type))
                {
                    list.Add(pair.Key);
                }
            }
        }

        /// <summary>
        /// キー情報種別に応じたキー数
        /// </summary>
        public int Count(KeyType type)
        {
            // Walks the whole dictionary on each call. The filters below call it several times per
            // message.
            int count = 0;

            foreach (KeyValuePair<string, status> pair in _keepDictionary)
            {
                if ((type == KeyType.NoAppointment) || (type == pair.Value.type))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// キー情報を返す
        /// </summary>
        public KeyType CheckKeyType(string key)
        {
            if (_keepDictionary.ContainsKey(key))
            {
                return _keepDictionary[key].type;
            }
            // An unknown key returns NoAppointment, the same value used to mean all types.
            return KeyType.NoAppointment;
        }

        /// <summary>
        /// 受け取ったメッセージをキー情報保持処理
        /// </summary>
        /// <param name="data">メッセージ</param>
        /// <returns>データ破棄する場合はfalseを返す</returns>
        public bool Keep(ref string data)
        {
            // data must hold at least one character, since Substring throws on an empty string.
            // The ref lets the 'C' path rewrite the message.
            switch (data.Substring(0, 1))
            {
                case "A":
                    return KeepPushSwitch(ref data);
                case "B":
                    return KeepJoystick(ref data);
                case "C":
                    return KeepJogShuttle(ref data);
                default:
                    break;
            }
            // Messages of any other kind pass through unfiltered.
            return true;
        }

        /// <summary>
        /// プッシュスイッチのデータ受取処理
        /// </summary>
        /// <param name="data">メッセージ</param>
        /// <returns>データ破棄する場合はfalseを返す</returns>
        private bool KeepPushSwitch(ref string data)
        {
            // ジョイスティックとジョグダイヤルのキー落ちていない？
            if ((Count(KeyType.Joystick) != 0) || (Count(KeyType.JogDial) != 0))
            {
                // Presses and releases alike are dropped while a joystick or jog entry is held.
                return false;
            }

            // Layout: [0] is 'A', [1] is the switch code, and [2] is '+' for a press, with any
            // other character meaning a release. A message shorter than three characters throws.
            string SwitchCode = data.Substring(1, 1);
            string UpAndDownCode = data.Substring(2, 1);
            if (UpAndDownCode.CompareTo("+") == 0)
            {
                // Switch "I" skips the shuttle hold and held-shuttle checks.
                if (SwitchCode.CompareTo("I") != 0)
                {
                    // シャトルホールドが掛かっていないか
                    if (this._shuttleHold == ShuttleHoldStatus.On)
                    {
                        return false;
                    }

                    // シャトルのキー落ちていない？
                    if (Count(KeyType.Shuttling) != 0)
                    {
                        return false;
                    }
                }

                // キー落ちていない場合は、入力時間を更新
                if (_keepDictionary.ContainsKey(SwitchCode))
                {
                    // Pressing an already held switch again only restarts its 30 s timeout, and
                    // the repeat is dropped.
                    _keepDictionary[SwitchCode].ReceptionTime = DateTime.Now;
                    return false;
                }

                // プリセットが入っているか
                if (_keepDictionary.ContainsKey("M"))
                {
                    // 同時に2個はダメ
                    if (Count(KeyType.PushSwitch) >= 2)
                    {
                        // With "M" held, only one more switch may join it, and only one of the
                        // listed codes.
                        return false;
                    }

                    switch (SwitchCode)
                    {
                        case "R":   // 「プリセット」+「自動／REC」
                        case "S":   // 「プリセット」+「停止」
                        case "L":   // 「プリセット」+「WIPER」
                        case "D":   // 「プリセット」+「DEF」
                        case "X":   // 「プリセット」+「Previous」
                        case "Y":   // 「プリセット」+「Next」
                        case "d":   // 「プリセット」+「Backward」
                        case "f":   // 「プリセット」+「Forward」
                        case "P":   // 「プリセット」+「再生」
                        case "T":   // 「プリセット」+「一時停止」
                        case "h":   // 「プリセット」+「×」
                        case "W":   // 「プリセット」+「エリア」
                        case "U":   // 「プリセット」+「OSD」
                            break;
                        default:
                            return false;
                    }
                }
                else
                {
                    // 同時に1個はダメ
                    if (Count(KeyType.PushSwitch) >= 1)
                    {
                        // Without "M", a press is dropped while any other switch is held.
                        return false;
                    }
                }

                // The switch is recorded before the interval check. A press dropped by the
                // interval still counts as held, so its release passes and it blocks other input
                // until then.
                Add(SwitchCode, KeyType.PushSwitch, DateTime.Now);
                int num;
                // Codes that parse as an integer, such as "5", skip the interval check.
                if (int.TryParse(SwitchCode, out num) == false)
                {
                    // 数字で無いものは同様なキーを受け取らない
                    if (DateTime.Now <= _pushSwitchNextTime)
                    {
                        return false;
                    }
                }
                // Numeric presses also restart the interval, which can drop a non-numeric press
                // that follows.
                _pushSwitchNextTime = DateTime.Now.AddMilliseconds((double)_pushSwitchInterval);
            }
            else
            {
                // キー落としチェック
                if (_keepDictionary.ContainsKey(SwitchCode))
                {
                    // The release of a held switch removes it and is passed on. The release of a
                    // switch that is not held is dropped.
                    Remove(SwitchCode);
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// ジョイスティックのデータ受取処理
        /// </summary>
        /// <param name="data">メッセージ</param>
        /// <returns>データ破棄する場合はfalseを返す</returns>
        private bool KeepJoystick(ref string data)
        {
            // プッシュスイッチ、ジョグダイヤル、シャトルのキー落ちていない？
            if ((Count(KeyType.PushSwitch) != 0) ||
                (Count(KeyType.JogDial) != 0) ||
                (Count(KeyType.Shuttling) != 0))
            {
                // A joystick message is dropped while any push switch, jog or shuttle entry is
                // held.
                return false;
            }

            // シャトルホールドが掛かっていないか
            if (this._shuttleHold == ShuttleHoldStatus.On)
            {
                return false;
            }

            // ジョイスティック戻った
            if (data.CompareTo("B@00000") == 0)
            {
                // "B@00000" is passed on only when it clears a held position, so repeated copies
                // of it are dropped.
                if (Count(KeyType.Joystick) != 0)
                {
                    // 前値が残っていたら削除
                    RemoveType(KeyType.Joystick);
                    return true;
                }
                return false;
            }

            // 前回値以下なら入力時間を更新するだけ
            if ((Count(KeyType.Joystick) != 0) && (_keepDictionary.ContainsKey(data)))
            {
                // The joystick entry is keyed by the whole message, so an identical message only
                // refreshes the time and is dropped.
                _keepDictionary[data].ReceptionTime = DateTime.Now;
                return false;
            }

            // A different position inside the interval is dropped, and the earlier position stays
            // held.
            if (DateTime.Now <= _joystickNextTime)
            {
                return false;
            }

            // 前値が残っていたら削除
            RemoveType(KeyType.Joystick);
            // Only one joystick entry exists at a time.
            Add(data, KeyType.Joystick, DateTime.Now);
            _joystickNextTime = DateTime.Now.AddMilliseconds((double)_joystickInterval);
            return true;
        }

        /// <summary>
        /// ジョグシャトのデータ受取処理
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <returns>データ破棄する場合はfalseを返す</returns>
        private bool KeepJogShuttle(ref string message)
        {
            // プッシュスイッチ、ジョイスティックのキー落ちていない？
            if ((Count(KeyType.PushSwitch) != 0) || (Count(KeyType.Joystick) != 0))
            {
                // Dropped while a push switch or joystick entry is held.
                return false;
            }

            // Layout: [0] is 'C', [1] is the jog code and [2..3] is the shuttle code. The message
            // needs at least four characters.
            string JogShuttleCdoe = message.Substring(1, 1);
            string JogDialCdoe = KeepJogDial(ref JogShuttleCdoe);
            string ShuttlingCode = message.Substring(2, 2);
            // The jog part runs first. A jog entry it adds makes KeepShuttling return empty for
            // the same message.
            string ShuttlingData = KeepShuttling(ref ShuttlingCode);
            // The message is rebuilt from the surviving parts. For example, "C305" with nothing
            // held becomes "C3", since the jog value "3" blocks the shuttle value "05".
            message = "C" + JogDialCdoe + ShuttlingData;

            // If both parts were filtered out, only "C" remains and the message is dropped.
            if (message.CompareTo("C") == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ジョグダイヤルのデータ受取処理
        /// </summary>
        private string KeepJogDial(ref string data)
        {
            // ジャグ解除はすぐに反映しているので無視
            if (data.CompareTo("0") == 0)
            {
                // "0" adds nothing, and any held jog entry is left in place.
                return string.Empty;
            }

            // シャトル値が入っていたら、追加しない
            if (Count(KeyType.Shuttling) != 0)
            {
                return string.Empty;
            }

            // 前値が残っていたら削除
            if (Count(KeyType.JogDial) != 0)
            {
                // Only one jog entry is kept.
                RemoveType(KeyType.JogDial);
            }

            // The value is recorded before the interval check, so a value that is held back still
            // blocks the shuttle and other input until MakeJogDialReleaseList reports it.
            Add(data, KeyType.JogDial, DateTime.Now);
            if (DateTime.Now <= _jogDialNextTime)
            {
                return string.Empty;
            }

            _jogDialNextTime = DateTime.Now.AddMilliseconds((double)_jogdialInterval);
            return data;
        }

        /// <summary>
        /// シャトルのデータ受取処理
        /// </summary>
        private string KeepShuttling(ref string data)
        {
            // シャトルホールドが掛かっているか
            if (this._shuttleHold == ShuttleHoldStatus.On)
            {
                // While the hold is On, the shuttle part is dropped.
                return string.Empty;
            }

            // ジョグ値が入っていたら、追加しない
            if (Count(KeyType.JogDial) != 0)
            {
                // A jog entry held from the jog part of this message also blocks the shuttle part.
                return string.Empty;
            }

            // "00" is passed on only when it clears a held shuttle value.
            if (data.CompareTo("00") == 0)
            {
                // 前値が残っていたら削除
                if (Count(KeyType.Shuttling) != 0)
                {
                    RemoveType(KeyType.Shuttling);
                    return data;
                }
                return string.Empty;
            }

            // KeyFlg stays true when a new value replaces a held one. Such a change is only
            // recorded now and is reported later by MakeShuttlingExecutionList.
            bool KeyFlg = true;
            if (Count(KeyType.Shuttling) != 0)
            {
                // 前回値以下なら入力時間を更新するだけ
                if (_keepDictionary.ContainsKey(data))
                {
                    _keepDictionary[data].ReceptionTime = DateTime.Now;
                    return string.Empty;
                }

                // 前値が残っていたら削除
                RemoveType(KeyType.Shuttling);
            }
            else
            {
                // キー情報に登録なし
                KeyFlg = false;
            }
            // Arms MakeShuttlingExecutionList for this value.
            this._shuttlingEffectiveFlag = true;
            Add(data, KeyType.Shuttling, DateTime.Now);

            if (KeyFlg == true)
            {
                // キー情報に登録済み
                return string.Empty;
            }

            // The first value after rest passes at once. For example, "12" with nothing held
            // returns "12", while a following "15" returns empty.
            return data;
        }

        /// <summary>
        /// 内部保持情報
        /// </summary>
        private class status
        {
            /// <summary>
            /// status is a class, so code such as _keepDictionary[key].ReceptionTime = ... changes
            /// the stored entry in place. With a struct this would not compile.
            /// </summary>
            public KeyType type;
            public DateTime ReceptionTime;
        }

        /// <summary>
        /// デバッグ
        /// </summary>
        public void Display()
        {
            foreach (KeyValuePair<string, status> pair in this._keepDictionary)
            {
            }
        }
    }
}
