/*
 * Holds the two status strings, "Unset" and "Set", for use by the view model code.
 */
using Lanvalor.TL1_WirecastCtrlWin.Common;
using Lanvalor.TL1_WirecastCtrlWin.Models;
using Reactive.Bindings;


using System.Reactive.Linq;

namespace Lanvalor.TL1_WirecastCtrlWin.ViewModels
{
    internal static class WirecastCtrlConst
    {
        public static string UNSETTED = "Unset";
        public static string SETTED = "Set";
    }
}
