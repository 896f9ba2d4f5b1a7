/*
 * Holds integer constants: result codes where zero means success and one means failure, plus a
 * fixed maximum, several counts, an interval and an offset.
 */
namespace Moto_DR_Player
{
    // Const struct for EDR file 
    internal class EDR_Const
    {
        public const int EDR_Result_OK = 0;
        public const int EDR_Result_Fail = 1;
        public const int REC_FILE_MAX = 2880;
        public const int Lookahead_StartCount = 7;
        public const int Lookahead_ExecuteCount = 5;
        public const int Lookahead_Interval = 6;
        public const int SensorOffset = 70;
        public const int GSENSOR_FIXED_COUNT = 45;
    }
}
