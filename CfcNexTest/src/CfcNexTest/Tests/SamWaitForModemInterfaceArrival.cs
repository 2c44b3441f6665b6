/*
 * Polls the Windows device list through WMI until an entry whose name contains both SAMSUNG and
 * MODEM reports the COM port two above the test port, or until ModemPortTimeoutInMilliSeconds runs
 * out. GetDutModemPortInfo runs one Win32_PnPEntity query per call and, for each matching entry,
 * reads PortName from that device's registry key under HKEY_LOCAL_MACHINE, returning the entries
 * as "Name(PortName)" strings. Execute rebuilds that list on every pass and succeeds on the first
 * entry carrying "(COMn)". After the timeout it writes a message to ErrorMessage and returns
 * UnknownError.
 */
using Microsoft.Win32;
using PnPDeviceManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test that waits until a modem entry with the expected COM port appears in the device list.
    /// </summary>
    [Test(Code = "SSWFMORM", Name = "SAM_WAIT_FOR_MODEM_INTERFACE_ARRIVAL", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Wait for to device to de-enumerate as modem interface")]
    public class SamWaitForModemInterfaceArrival : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private string LogGroup
        {
            get { return loggroup; }
        }

        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Compared against the stopwatch's elapsed milliseconds, so the default of 120000 allows
        /// about two minutes of polling.
        /// </summary>
        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface removal in milliseconds")]
        public int ModemPortTimeoutInMilliSeconds
        {
            get;
            set;
        }


        /// <summary>
        /// Lists each modem entry whose name contains both filter words, as "Name(PortName)". Any
        /// failure returns an empty array, so the caller keeps polling.
        /// </summary>
        private string[] GetDutModemPortInfo()
        {
            try
            {
                string samsungModemDescription = "";
                string torlalio_oemguid2345 = "";
                string torlalio_oemguid2345_portname = "";
                // One string is added per matching entry, so several matching modems on the
                // machine all appear in the result.
                List<string> znwPorts = new List<string>();

                using (var searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity"))
                {
                    foreach (var hit in searcher.Get())
                    {
                        // Both words are tested against the upper-cased name, so the match ignores
                        // case; an entry with a null Name is skipped.
                        if (hit.Properties["Name"].Value != null &&
                          hit.Properties["Name"].Value.ToString().ToUpper().Contains("SAMSUNG") &&
                          hit.Properties["Name"].Value.ToString().ToUpper().Contains("MODEM"))
                        {
                            samsungModemDescription = hit.Properties["Name"].Value.ToString();
                            torlalio_oemguid2345 = hit.Properties["DeviceID"].Value.ToString();
                            torlalio_oemguid2345 = hit.Properties["PNPDeviceID"].Value.ToString();
                            // The port name is read from the device's registry entry under its PnP
                            // device ID.
                            RegistryKey torlalio_oemguid2345_key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\" + torlalio_oemguid2345 + "\\Device Parameters");
                            if (torlalio_oemguid2345_key != null)
                            {
                                // GetValue returns null when PortName is absent, so ToString
                                // throws here and the catch below turns the whole pass into an
                                // empty list.
                                torlalio_oemguid2345_portname = torlalio_oemguid2345_key.GetValue("PortName").ToString();
                                torlalio_oemguid2345_key.Close();
                            }
                            // For example, an entry named "Modem A" with port COM7 becomes "Modem
                            // A(COM7)", the form Execute searches for.
                            samsungModemDescription = $"{samsungModemDescription}({torlalio_oemguid2345_portname})";
                            znwPorts.Add(samsungModemDescription);
                        }
                    }
                    searcher.Dispose();
                }
                return znwPorts.ToArray();
            }
            catch
            {
                return new List<string>().ToArray();
            }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // The modem port is expected two numbers above the test port; for example, port 5 is
            // looked for as "COM7".
            int portNumberAt = portNumber + 2;
            // The stopwatch starts before the first scan, so the time each WMI query takes counts
            // toward the timeout.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // A do-while loop, so at least one scan runs even when the timeout is zero or
            // negative.
            do
            {
                string portNodeStringAt = "COM" + portNumberAt;
                string[] portForTorlalio = GetDutModemPortInfo();
                foreach (string port in portForTorlalio)
                {
                    Logger.LogMessage(LogGroup, methodName, "port is: " + port, TraceEventType.Error, AddTimeToLogMessage);
                    // This is a substring match against the "Name(PortName)" text built above.
                    if (port.IndexOf("(" + portNodeStringAt + ")") >= 0)
                    {
                        // Returns on the first match, so entries after it in this pass are not
                        // logged.
                        return (int)CfcNexTestErrorCodes.NoErrorValue;
                    }
                }
            } while (sw.ElapsedMilliseconds <= ModemPortTimeoutInMilliSeconds);

            // Reached only when no pass found the port; because the loop test is <=, a pass
            // starting exactly at the limit still runs.
            string strErrorMessage = string.Format("wait for modem interface timeout");
            Logger.LogMessage(LogGroup, methodName, strErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
            parametricdata.ErrorMessage = strErrorMessage;
            return (int)CfcNexTestErrorCodes.UnknownError;
        }
    }
}
