/*
 * Holds the shared per-slot arrays for GPS and sensor samples, allocated with 87000 slots on the
 * first GetInstance call so that every caller reads and writes the same data.
 */
namespace Moto_DR_Player
{
    public class GPS_SENSOR_DATA
    {
        public const int MAX_SENSOR_FILEWIDTH = 5;

        public int[] FileIndex;
        public bool[] MapOut;
        public GPSDATA[] GPS;
        public bool[] Dataavailable;
        public char[] IQVer;
        public char[] IQBuildDate;
        public char[] identify;

        private static GPS_SENSOR_DATA _singleInstance;

        //関数
        public static GPS_SENSOR_DATA GetInstance()
        {
            if(_singleInstance == null)
            {
                _singleInstance = new GPS_SENSOR_DATA();
                _singleInstance.FileIndex = new int[87000];   //new変数
                _singleInstance.MapOut = new bool[87000];
                _singleInstance.GPS = new GPSDATA[87000];
                _singleInstance.Dataavailable = new bool[87000];
                _singleInstance.IQVer = new char[16];
                _singleInstance.IQBuildDate = new char[16];
                _singleInstance.identify = new char[8];
            }
            return _singleInstance;
        }
        /// <summary>
        /// A direct new creates an instance with no arrays; only GetInstance allocates them.
        /// </summary>
        public GPS_SENSOR_DATA()
        {
        }
    }
}
