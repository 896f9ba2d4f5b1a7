using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Moto_DR_Player
{
    // 塗りつぶすか枠線で囲むかで表示
    public enum EDR_BorderColor
    {
        /// <summary>
        /// The values are implicitly numbered 0, 1 and 2.
        /// </summary>
        Normal = 0, Source, Dest,
    }


    public enum FileState{
        Booth = 0, 
        /// <summary>
        /// Same value as Booth: the clip has both a front and a rear file.
        /// </summary>
        FrontRear = Booth,
        FrontOnly = 1,
        RearOnly = 2,
        IndFrontRear = 3,
        Rec = 4,
    }

    public enum FullSensorSwap{  // フルセンサー時の SwapButton(Row0C3): Nop(Empty) List NonList, SwapButton(Row1C3):Empty Swappable (Hidden:Empty swappabale)
        Row0_R1C3_Empty, Row0_R1C3_List, Row0_R1C3_NonList,
        Row1_R1C3_Empty, Row1_R1C3_Swap ,
        Hiddn_R1C3_Empty, Hiddn_R1C3_swap,
        Nop, 
    }

    public enum LDirection // CenterLine orientation
    {
        Fore = 0, Back = 1
    }

    internal enum LoadFailAction {
        LoadNone=0,             // only display error message.
        LoadCancel = 1,         // cancel directory loading
        RemoveErrorFile =2,     // remove from file list management
        AmendPathOfErrorFile = 3  // amend folder path of the error file.
    };

    public enum MvElement_State
    {
        Stop = 0,
        Play,
        Pause


    }

    public enum MvElementSensorSync_State  // Sencsor:Manual
    {
        NotReady = 0,
        Standby,
        Play,
        Stop
    }

    public enum PlayControlEnable
    {
        Init = 0,
        Stop,
        Play,
        Pause,
        SliderPause,
        NoFile,
        /// <summary>
        /// Num equals the count of the states before it (6), so it stays last if it is used as a
        /// size.
        /// </summary>
        Num
    }

    public enum PlayControlIndex{
        MvPrev = 0,
        MvFPrev,
        MvPlay,
        MvStop,
        MvFNext,
        MvNext,
        Edr_SpeedSlider, MvMute,
        MvCapture,
        MvExchange,
        MvLoupe,
        MvScreen,
        MN_PNRec,
        MN_GPSLog,
        MN_Mix,
        MN_BackUp,
        MN_Folder,
        MN_ImageSlider,
        /// <summary>
        /// MN_NUM equals the count of the indices before it (18), so new entries go above it.
        /// </summary>
        MN_NUM
    }

    public enum PlayState
    {
        START_UP = 0,
        STOP,
        PLAY,
        PAUSE,
        WAIT_FOR_MEDIA_STATE
    }

    /// <summary>
    /// The values are implicitly numbered Up = 0, Normal = 1, Down = 2.
    /// </summary>
    public enum SpeedRequest { Up = 0, Normal, Down };

    public enum VideoType{ // MoveElementFile type; for SensorSlider display
        Always = 0, Impact, Manual,
        /// <summary>
        /// No recording kind; such entries get no colour and no slider border.
        /// </summary>
        None
    }
}
