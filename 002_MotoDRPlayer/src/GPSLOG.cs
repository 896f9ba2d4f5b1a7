/*
 * Holds one GPS log record: an availability flag, a timestamp, two raw byte fields, speed,
 * latitude, longitude and x, y, z values.
 */
using System;

namespace Moto_DR_Player
{
    public struct GPSLOG
    {
        public bool Available;
        public DateTime StampTime;
        public byte[] RecAndTime;
        public byte[] sensorTime;
        public double speed;
        public double Latitude;
        public double Longitude;
        public double x;
        public double y;
        public double z;
    }
}
