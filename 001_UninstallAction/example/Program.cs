/*
 * Calls the uninstall action once, passing it an empty Hashtable.
 */
using System;
using System.Collections;

namespace UninstallAction.Example
{
    static class Program
    {
        static void Main()
        {
            new UninstallActionCls().Uninstall(new Hashtable());
        }
    }
}
