
/*
 * Holds the fields of one parsed GPS fix: status, time, hemisphere indicators, latitude,
 * longitude, speed, angle, altitude, date, width and height.
 */
namespace Moto_DR_Player
{
    public struct RMCINFO_struct
    {
            public char Status;
            public int  Hour;
            public int  Minute;
            public int  Second;
            public char NSInd;
            public float  Latitude;
            public char EWInd;
            public float Longitude;
            public float Speed;
            public float Angle;
            public float Asltitude;
            public int Year;
            public int Month;
            public int Day;
            public int width;
            public int height;

    }

    /// <summary>
    /// Outcome codes of a GPS file parse, with OK as zero.
    /// </summary>
    internal enum GpsParseResult { OK=0, FileError, FileNotExisted };
}
