/*
 * Holds one sample of position fields and a three-axis sensor reading as public fields with no
 * logic; the GPSDATA constructor creates both parts, so neither is null after construction, while
 * AxisX stays null until set.
 */
namespace Moto_DR_Player
{
    public class RMCINFO
    {
        public char Status;
        public int Hour;
        public int Minute;
        public int Second;
        public char NSInd;
        public float Latitude;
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
    public class GPSDATA
    {
        public GSENSOR_DATA Sensor_Data;
        public RMCINFO Rmc_Data;
        public string AxisX;

        public GPSDATA()
        {
            Sensor_Data = new GSENSOR_DATA();
            Rmc_Data = new RMCINFO();
        }

    }
    public class GSENSOR_DATA
    {
        public int x;
        public int y;
        public int z;
    }


}
