namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// CU950 コントロール
    /// </summary>
    public enum Cu950Function
    {
        /// <summary>
        /// 1 フォーカスAUTO（0～255) 
        /// </summary>
        FocusAuto = 0,

        /// <summary>
        /// 2 フォーカスNEAR（0～255)
        /// </summary>
        FocusNear = 1,

        /// <summary>
        /// 3 フォーカスFAR（0～255)
        /// </summary>
        FocusFar = 2,

        /// <summary>
        /// 4 アイリスOPEN（0～255)
        /// </summary>
        IrisOpen = 3,

        /// <summary>
        /// 5 アイリスCLOSE（0～255)
        /// </summary>
        IrisClose = 4,

        /// <summary>
        /// 6 AUTO 入
        /// </summary>
        AutoOn = 5,

        /// <summary>
        /// 7 AUTO   切
        /// </summary>
        AutoOff = 6,

        /// <summary>
        /// 8     入
        /// </summary>
        Aux1On = 7,

        /// <summary>
        /// 9     切
        /// </summary>
        Aux1Off = 8,

        /// <summary>
        /// 10     入
        /// </summary>
        Aux2On = 9,

        /// <summary>
        /// 11     切
        /// </summary>
        Aux2Off = 10,

        /// <summary>
        /// 12 WIPER（RunせずにSTOPへ行った場合)
        /// </summary>
        Wiper = 11,

        /// <summary>
        /// 13 DEF 入
        /// </summary>
        DefOn = 12,

        /// <summary>
        /// 14 DEF 切
        /// </summary>
        DefOff = 13,

        /// <summary>
        /// 15 プリセットNO(01～49)
        /// </summary>
        PresetCall = 14,

        /// <summary>
        /// 16 プリセットNO(01～49)
        /// </summary>
        PresetSetting = 15,

        /// <summary>
        /// 17 停止モード
        /// </summary>
        Stop = 16,

        /// <summary>
        /// 18 再生モード
        /// </summary>
        Play = 17,

        /// <summary>
        /// 19 逆再生モード
        /// </summary>
        BackPlay = 18,

        /// <summary>
        /// 20 一時停止
        /// </summary>
        Pause = 19,

        /// <summary>
        /// 21 終端
        /// </summary>
        GotoLast = 20,

        /// <summary>
        /// 22 Jump（10コマ先)
        /// </summary>
        Jump = 21,

        /// <summary>
        /// 23 Jump（10コマ前)
        /// </summary>
        BackJump = 22,

        /// <summary>
        /// 24 次コマ
        /// </summary>
        NextImage = 23,

        /// <summary>
        /// 25 前コマ
        /// </summary>
        PreviousImage = 24,

        /// <summary>
        /// 26 高速再生モード  
        /// </summary>
        Skip = 25,

        /// <summary>
        /// 27 高速逆再生モード
        /// </summary>
        BackSkip = 26,

        /// <summary>
        /// 28 速度設定（1/16)
        /// </summary>
        Foward1 = 27,

        /// <summary>
        /// 29 速度設定（2)
        /// </summary>
        Foward2 = 28,

        /// <summary>
        /// 30 速度設定（4)
        /// </summary>
        Foward3 = 29,

        /// <summary>
        /// 31 速度設定（8)
        /// </summary>
        Foward4 = 30,

        /// <summary>
        /// 32 速度設定（12)
        /// </summary>
        Foward5 = 31,

        /// <summary>
        /// 33 速度設定（16)
        /// </summary>
        Foward6 = 32,

        /// <summary>
        /// 34 速度設定（24)
        /// </summary>
        Foward7 = 33,

        /// <summary>
        /// 35 速度設定（1/16)
        /// </summary>
        Rewind1 = 34,

        /// <summary>
        /// 36 速度設定（2)
        /// </summary>
        Rewind2 = 35,

        /// <summary>
        /// 37 速度設定（4 )
        /// </summary>
        Rewind3 = 36,

        /// <summary>
        /// 38 速度設定（8)
        /// </summary>
        Rewind4 = 37,

        /// <summary>
        /// 39 速度設定（12)
        /// </summary>
        Rewind5 = 38,

        /// <summary>
        /// 40 速度設定（16)
        /// </summary>
        Rewind6 = 39,

        /// <summary>
        /// 41 速度設定（24)
        /// </summary>
        Rewind7 = 40,

        /// <summary>
        /// 42 録画(記録)開始
        /// </summary>
        StartRecording = 41,

        /// <summary>
        /// 43 録画(記録)停止
        /// </summary>
        StopRecording = 42,

        /// <summary>
        /// 44 録画(記録)開始(Seqno)
        /// </summary>
        StartSequence = 43,

        /// <summary>
        /// 45 録画(記録)停止
        /// </summary>
        StopSequence = 44,

        /// <summary>
        /// 46 終了
        /// </summary>
        EndSequence = 45,

        /// <summary>
        /// 47 領域Xで、録画(記録)開始
        /// </summary>
        StartGroupSequence = 46,

        /// <summary>
        /// 48 初期から記録再開
        /// </summary>
        ReStartSequence = 47,

        /// <summary>
        /// 49 PresetNoに登録されているconfig参照し、
        ///    そのSequenceNoのｽﾃｯﾌﾟ数だけ増加する。
        /// </summary>
        IncSeqStep = 48,

        /// <summary>
        /// 50 PresetNoに登録されているconfig参照し、
        ///    そのSequenceNoのｽﾃｯﾌﾟ数だけ減少する。
        /// </summary>
        DecSeqStep = 49,

        /// <summary>
        /// 51 LIVE表示
        /// </summary>
        AlarmLive = 50,

        /// <summary>
        /// 52 再生画面表示
        /// </summary>
        AlarmPlay = 51,

        /// <summary>
        /// 53 アラーム解除
        /// </summary>
        AlarmReset = 52,

        /// <summary>
        /// 54 全ｶﾒﾗ武装
        /// </summary>
        AlarmAllArm = 53,

        /// <summary>
        /// 55 全式被ﾕカメラ武装
        /// </summary>
        AlarmAllDisarm = 54,

        /// <summary>
        /// 56 全式被ﾕカメラ武装
        /// </summary>
        AlarmAllReset = 55,

        /// <summary>
        /// 57 カメラ武装
        /// </summary>
        AlarmArm = 56,

        /// <summary>
        /// 58 カメラ式被ﾕ
        /// </summary>
        AlarmDisarm = 57,

        /// <summary>
        /// 59 ESC
        /// </summary>
        Esc = 58,

        /// <summary>
        /// 60 ENTER
        /// </summary>
        Enter = 59,

        /// <summary>
        /// 61 Numericｷｰ➔Macro起動
        /// </summary>
        StartDVR = 60,

        /// <summary>
        /// 62 Numericｷｰ➔Macro起動
        /// </summary>
        StartCamera = 61,

        /// <summary>
        /// 63 1➔9➔16➔1
        /// </summary>
        DisplayMultiScreen = 62,

        /// <summary>
        /// 64 1➔1
        /// </summary>
        Display1Screen = 63,

        /// <summary>
        /// 65 4➔4
        /// </summary>
        Display4Screen = 64,

        /// <summary>
        /// 66 9➔9
        /// </summary>
        Display9Screen = 65,

        /// <summary>
        /// 67 16➔16
        /// </summary>
        Display16Screen = 66,

        /// <summary>
        /// 68 Next Menu
        /// </summary>
        MenuNext = 67,

        /// <summary>
        /// 69 Prev Menu
        /// </summary>
        MenuPrev = 68,

        /// <summary>
        /// 70 EXIT
        /// </summary>
        ExitKey = 69,

        /// <summary>
        /// 71 OSD_All ON
        /// </summary>
        OSDAllOn = 70,

        /// <summary>
        /// 72 OSD_All OFF
        /// </summary>
        OSDAllOff = 71,

        /// <summary>
        /// 73 画面分割
        /// </summary>
        Layout = 72,

        /// <summary>
        /// 74 AUDIO ON
        /// </summary>
        AudioOn = 73,

        /// <summary>
        /// 75 AUDIO OFF
        /// </summary>
        AudioOff = 74,

        /// <summary>
        /// 76 電子 ZOOM（10倍)
        /// </summary>
        EleZoom = 75,

        /// <summary>
        /// 77 30秒前に移動 
        /// </summary>
        Search = 76,

        /// <summary>
        /// 78 時刻で検索始めから１時間
        /// </summary>
        DateTimeSearch = 77,

        /// <summary>
        /// 79 SWITCHER登録
        /// </summary>
        MonLockOn = 78,

        /// <summary>
        /// 80 SWITCHER解除
        /// </summary>
        MonLockOff = 79,

        /// <summary>
        /// 81 F1KEY
        /// </summary>
        F1Key = 80,

        /// <summary>
        /// 82 F2KEY
        /// </summary>
        F2Key = 81,

        /// <summary>
        /// 83 F3KEY
        /// </summary>
        F3Key = 82,

        /// <summary>
        /// 84 F4KEY
        /// </summary>
        F4Key = 83,

        /// <summary>
        /// 85 NOP
        /// </summary>
        Nop = 84,

        /// <summary>
        /// 86 順次モード
        /// </summary>
        AutoModeSeq = 85,

        /// <summary>
        /// 87 シーケンスモード
        /// </summary>
        AutoModeSort = 86,

        /// <summary>
        /// 88 オートパニングモード
        /// </summary>
        AutoModeAutoPan = 87,

        /// <summary>
        /// 89 巡回モード
        /// </summary>
        AutoModePatrol = 88,

        /// <summary>
        /// 90 白黒モード
        /// </summary>
        BWModeOn = 89,

        /// <summary>
        /// 91 カラーモード
        /// </summary>
        BWModeOff = 90,

        /// <summary>
        /// 92 白黒自動1モード
        /// </summary>
        BWModeAuto1 = 91,

        /// <summary>
        /// 93 白黒自動2モード
        /// </summary>
        BWModeAuto2 = 92,

        /// <summary>
        /// 94 パトロール学習開始
        /// </summary>
        PatrolLearnStart = 93,

        /// <summary>
        /// 95 パトロール学習終了
        /// </summary>
        PatrolLearnStop = 94,

        /// <summary>
        /// 96 領域Xのプリセット移動
        /// </summary>
        GroupPreset = 95,

        /// <summary>
        /// 97 DVR    OSD表示ON
        /// </summary>
        OSDTimeDateON = 96,

        /// <summary>
        /// 98 DVR    OSD表示OFF
        /// </summary>
        OSDTimeDateOFF = 97,

        /// <summary>
        /// 99 CAMERA OSD表示ON
        /// </summary>
        OSDCamON = 98,

        /// <summary>
        /// 100 CAMERA OSD表示OFF
        /// </summary>
        OSDCamOFF = 99,

        /// <summary>
        /// 101 General OSD表示ON
        /// </summary>
        OSDGenON = 100,

        /// <summary>
        /// 102 General OSD表示OFF
        /// </summary>
        OSDGenOFF = 101,

        /// <summary>
        /// 103 Monitor OSD表示ON
        /// </summary>
        OSDMonON = 102,

        /// <summary>
        /// 104 Monitor OSD表示OFF
        /// </summary>
        OSDMonOFF = 103,

        /// <summary>
        /// 105 デジタル出力制御, x:引数1はポート番号を、引数2をオン/オフ指定する
        /// </summary>
        DigiOut = 104,

        /// <summary>
        /// 106  エリア選択
        /// </summary>
        AreaSelect = 105,
    }

   /// <summary>
    /// アラームステイタス定義
   /// </summary>
    public enum EAlarmStatus
    {
        /// <summary>
        /// Values run from 0 to 5 with no gaps.
        /// </summary>
        AlarmDisarmed = 0,
        AlarmArmed = 1,
        AlarmActive = 2,
        AlarmAcknowledge =3,
        AlarmCleared = 4,
        AlarmReset = 5
    }
}
