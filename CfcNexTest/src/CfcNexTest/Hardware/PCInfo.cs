/*
 * Collects a snapshot of the machine: it passes WMI class and property names to
 * ComputerInfo.GetInformation to read vendor, model, OS serial number, memory and processor, then
 * adds the machine name. The values are kept in private fields behind read-only properties, and
 * CreatePCEquipmentRecord is the only code here that fills them. If any step throws, it logs the
 * exception and returns null, and CfcNexTestHardwareEquipment.CreateHardwareEquipment then also
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CfcNexTest.Hardware
{
    public class PCInfo
    {
        #region LoggingProxyObject
        private static string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        protected static readonly LoggingLibrary.LoggingProxy _logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();
        protected static bool AddTimeToLogMessage = true;
        private static LoggingLibrary.LoggingProxy Logger
        {
            get { return _logger; }
        }

        private static string LogGroup
        {
            get { return loggroup; }
        }
        #endregion
        public static PCInfo CreatePCEquipmentRecord()
        {
            string methodname = MethodInfo.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodname, "enter...",
                 System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                
                PCInfo pc = new PCInfo();
                pc.vendor = Pritatro.DraleBex.Conversions.ComputerInfo.GetInformation("Win32_ComputerSystem", "Manufacturer");
                pc.model = Pritatro.DraleBex.Conversions.ComputerInfo.GetInformation("Win32_ComputerSystem", "Model");
                pc.serialNumber = Pritatro.DraleBex.Conversions.ComputerInfo.GetInformation("Win32_OperatingSystem", "SerialNumber");

                string physicalram = Pritatro.DraleBex.Conversions.ComputerInfo.GetInformation("Win32_ComputerSystem", "TotalPhysicalMemory");
                string processorname = Pritatro.DraleBex.Conversions.ComputerInfo.GetInformation("Win32_Processor", "Name");
                string processorspeed = Pritatro.DraleBex.Conversions.ComputerInfo.GetInformation("Win32_Processor", "CurrentClockSpeed");

                var ram = Convert.ToDouble(physicalram) / 1024.0 / 1024.0 / 1024.0;
                pc.RAMGBString = string.Format("{0:0.00}GB", ram);
                // The format uses the current culture, so a comma decimal separator such as
                // "16,00GB" is turned back into a point.
                pc.RAMGBString = pc.RAMGBString.Replace(',', '.');       

                pc.computername = System.Environment.MachineName;
                // Gives e.g. "ProcessorName=X|ClockSpeed=2400MHz"; commas inside the name become
                // semicolons, so the string holds no commas.
                pc.processorInfoForRecord = string.Format("ProcessorName={0}|ClockSpeed={1}MHz", processorname,
                    processorspeed).Trim().Replace(',', ';');
                return pc;
            }
            catch (Exception ex)
            {
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message,
                                System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...",
                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            // Reached only after an exception, so callers must handle null.
            return null;
        }

        /// <summary>
        /// These stay empty for an instance not built by CreatePCEquipmentRecord.
        /// </summary>
        private string vendor = string.Empty;
        private string model = string.Empty;
        private string serialNumber = string.Empty;
        private string processorInfoForRecord = string.Empty;
        private string RAMGBString = string.Empty;
        private string computername = string.Empty;

        public string Vendor { get { return vendor; } }
        public string Model { get { return model; } }
        public string SerialNumber { get { return serialNumber; } }
        public string Processor { get { return processorInfoForRecord; } }
        public string RAM { get { return RAMGBString; } }
        public string ComputerName { get { return computername; } }
    }
}
