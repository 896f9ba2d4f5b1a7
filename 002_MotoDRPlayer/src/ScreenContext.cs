/*
 * Pairs a ScreenState value with an untyped handler object.
 */
namespace Moto_DR_Player
{
    public class ScreenContext
    {
        public object handler { get; set; }
        public ScreenState state { get; set; }

        public ScreenContext()
        {
        }
    }
}
