/*
 * Event arguments that carry only one settable integer, value, to the handlers of an event.
 */
using System;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace Moto_DR_Player
{
    public class ListUpDownEventArgs : EventArgs
    {
        public ListUpDownEventArgs() { }
        public int value { get; set; }
    }
}
