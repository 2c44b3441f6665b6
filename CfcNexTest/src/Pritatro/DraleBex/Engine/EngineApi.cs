/*
 * Accepts external UI messages whose last argument is a string or an integer, logs each at verbose
 * level with all its arguments, and returns 0 without acting on it.
 */
using System;

using static EllaNo.Moto;

namespace Pritatro.DraleBex.Engine
{
    public class EngineApi
    {
        /// <summary>
        /// Tag under which every message from this class is logged.
        /// </summary>
        static string TAG { get => "Cfc.EngineApi"; }

        public static int ExternalUiPostMessageString(string externalUiName, Int32 Msg, Int32 wParam, string lParam)
        {
            Log.Verbose(TAG, $"Ignoring ExternalUiPostMessageString: '{externalUiName}' '{Msg}' '{wParam}' '{lParam}'");

            return 0;
        }

        public static int ExternalUiPostMessageInt(string externalUiName, Int32 Msg, Int32 wParam, Int32 lParam)
        {
            Log.Verbose(TAG, $"Ignoring ExternalUiPostMessageInt: '{externalUiName}' '{Msg}' '{wParam}' '{lParam}'");

            return 0;
        }

    }
}
