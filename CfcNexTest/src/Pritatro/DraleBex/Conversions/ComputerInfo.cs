/*
 * GetInformation ignores both of its arguments and always returns the fixed text UNKNOWN.
 */
using System;
using System.Management;

namespace Pritatro.DraleBex.Conversions
{
    public class ComputerInfo
    {
        public static String GetInformation(string group,
                                                string parameter)
        {
            return "UNKNOWN";
        }
    }
}
