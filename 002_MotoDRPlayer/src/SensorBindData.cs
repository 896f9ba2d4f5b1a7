using System;

namespace Moto_DR_Player
{
    /// <summary>
    /// This Class Use as Sensor Binder 
    /// Data and Y value of Graph
    /// </summary>
    public class SensorBindData
    {
        public TimeSpan Time { get; set; }
        public double Value { get; set; }
        public string Tag { get; set; }

        public SensorBindData() { }
    }
}
