/*
 * Connects a test port to one of the device's interfaces by retrying until it succeeds or a time
 * budget runs out. ConnectToDeviceTransport.Execute loops over ConnectToDevice.Execute, passing
 * the port, InterfaceType and ConnectionProperties, until the call returns NO_FAILURE or the
 * cumulative time reaches TimeoutInMilliseconds. The network and diagnostic serial tests fill in
 * LogGroup, InterfaceType and, for the network test, ConnectionProperties. The base reads these
 * shared properties, so they must be set before base.Execute is called. Each subclass then
 * replaces any failure with its own error code.
 */
using System;
using System.Collections.Generic;
using testcommandsharp;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using System.Diagnostics;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    public class ConnectToDeviceTransport : BaseTest
    {
        public string LogGroup { get; set; }

        public Dictionary<string, string> ConnectionProperties { get; set; }

        /// <summary>
        /// Virtual so that subclasses can override it and attach their own TestParameter default. A
        /// value of zero or less still allows exactly one attempt, because the loop checks the time
        /// only after an attempt.
        /// </summary>
        public virtual int TimeoutInMilliseconds { get; set; }

        public InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE InterfaceType { get; set; }

        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int result = (int)CfcNexTestErrorCodes.UnknownError;

            var connectToDevice = new ConnectToDevice();

            // The Stopwatch is started and stopped around each attempt but never reset, so
            // ElapsedMilliseconds is the running total of all attempts plus the sleeps between
            // them.
            var sw = new Stopwatch();
            int elapsedTime = 0;
            try
            {
                do
                {
                    sw.Start();
                    try
                    {
                        // The first attempt runs at once. Later attempts wait 5000 ms, or
                        // TimeoutInMilliseconds + 5 for shorter budgets. With 60000, that gives
                        // roughly one attempt every 5 s. With 3000, a failed first try sleeps 3005
                        // ms, elapsed passes 3000, and the loop ends after the second try.
                        if (elapsedTime > 0)
                        {
                            // wait for required time before attempting to connect again
                            if (TimeoutInMilliseconds > 5000)
                            {
                                System.Threading.Thread.Sleep(5000);
                            }
                            else
                            {
                                System.Threading.Thread.Sleep( TimeoutInMilliseconds + 5 ); // add 5 as it should be greater than timeout at least once here
                            }
                        }
                        result = connectToDevice.Execute(portNumber, InterfaceType, ConnectionProperties);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("connect to socket failed, Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                        Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = ex.Message;
                        result = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
                    }
                    sw.Stop();
                    // The loop repeats only while the last result is a failure and the total
                    // elapsed time is still below TimeoutInMilliseconds.
                    elapsedTime = (int)sw.ElapsedMilliseconds;

                }
                while ( ( result != (int)eTestErrorCode.NO_FAILURE ) && ( elapsedTime < TimeoutInMilliseconds ) );
            }
            finally
            {
                // The failure text reports the configured TimeoutInMilliseconds, not the measured
                // elapsed time.
                if(result == (int)eTestErrorCode.NO_FAILURE)
                {
                    parametricdata.ErrorMessage = string.Empty;
                }
                else
                {
                   parametricdata.ErrorMessage = string.Format("time elapsed {0} millisec, fail to connect", TimeoutInMilliseconds);
                }
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return result;
        }
    }

    [Test(Code = "CNTSOC",
    Name = "CONNECT_NETWORK_SOCKET",
    Group = "ENUMERATION",
    CqaGroup = "Power Up",
    Description = "connect to the network interface at desired port number")]

    public class ConnectToNetworkSocket : ConnectToDeviceTransport
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        };

        [TestParameter(DefaultValue = "11000", Description = "port to open socket connection to")]
        public int Port { get; set; }

        [TestParameter(DefaultValue = "60000", Description = "time to wait for socket connection to be successful")]
        public override int TimeoutInMilliseconds { get; set; }

        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Uses the declaring type name so that log entries are grouped under
            // ConnectToNetworkSocket, not the base class.
            LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            ConnectionProperties = new Dictionary<string, string>();
            // The socket port comes from the Port test parameter (default 11000) under the key
            // "PortNumber". The portNumber argument is still passed to the base separately.
            ConnectionProperties.Add("PortNumber", Port.ToString());
            InterfaceType = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK;

            int result =  base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            if (result != (int)eTestErrorCode.NO_FAILURE)
            {
                // Any failure from the base, including UnhandledExceptionError, is collapsed into
                // SocketConnectionFailed and also recorded as the reading.
                result = (int)CfcNexTestErrorCodes.SocketConnectionFailed;
                parametricdata.ResultReading = result;
            }

            return result;
        }
    }

    [Test(Code = "CNDSER",
       Name = "CONNECT_DIAGNOTIC_SERIAL_PORT",
       Group = "ENUMERATION",
       CqaGroup = "Power Up",
       Description = "connect to the diagnostic interface serial port")]

    public class ConnectToDiagnosticSerialPort : ConnectToDeviceTransport
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        };

        [TestParameter(DefaultValue = "10000", Description = "time to wait for connection to be successful")]
        public override int TimeoutInMilliseconds { get; set; }

        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

            // ConnectionProperties is not assigned here, so the base passes whatever value the
            // property currently holds.
            InterfaceType = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC;
            
            int result = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

            if (result != (int)eTestErrorCode.NO_FAILURE)
            {
                // Failures map to SerialPortConnectionFailed. Unlike the network test,
                // ResultReading is left unchanged.
                result = (int)CfcNexTestErrorCodes.SerialPortConnectionFailed;
            }

            return result;
        }
    }
}
