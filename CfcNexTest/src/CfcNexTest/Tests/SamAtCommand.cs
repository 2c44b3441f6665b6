using System;
using System.Collections.Generic;
using System.Text;
using CfcNexTest.Tests;
using System.Reflection;
using SamsungIOApi;
using System.Diagnostics;
using CfcNexTest.DataAccess;
using System.Threading;
using testcommandsharp;
using CfcNexTest;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Base class for the AT command tests. A subclass sets RequestAtCommand, sn and respBuffSize,
    /// calls Execute, then parses ResponseAtCommand.
    /// </summary>
    public class SamAtCommand : BaseTest
    {
        public string RequestAtCommand { get; set; }
        public string ResponseAtCommand { get; set; }
        /// <summary>
        /// Size in bytes of the buffer passed to the port layer. The response read back is limited
        /// to this many bytes.
        /// </summary>
        public int respBuffSize {  get; set; }

        public string sn { get; set; }
       
        /// <summary>
        /// Opens the port, sends one command, captures the reply and always closes the port. It
        /// returns NoError even when the reply is empty, so callers must check the response text.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int ret = (int)CfcNexTestErrorCodes.NoError;
            int sPortid = portNumber;
            string samCom;
            SamsungIOApi.SamsungIO samsungIO = new SamsungIOApi.SamsungIO();

            try
            {
                //create samsung IO port, connect to phone
                samsungIO.createSamsungIO(sPortid, null);
                // Passes the unit's track id to the port layer. sn must be set before this call.
                samsungIO.setExtInfo(sPortid, 5, sn);
                // The modem COM number is the port number plus 2, so port 1 uses COM3.
                samCom = "COM" + (sPortid + 2).ToString();
                samsungIO.setCOM(sPortid, samCom, 115200, 8, 0, 0, 0);

                if (samsungIO.openCOM(sPortid) < 0)
                {
                    ret = (int)CfcNexTestErrorCodes.FailConnectoToServer;
                    string err = string.Format("Fail to connect to {0}(Modem comport)", samCom);
                    BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = err;
                    return ret;
                }

                byte[] respBuff = new byte[respBuffSize];  //set respense buffer size)
                int testlen = 0;
                // AT commands need a line terminator. The length passed below counts the added
                // "\r\n" as well.
                string strSend = RequestAtCommand + "\r\n";
                samsungIO.sendCmdUntilResp(sPortid, strSend, (strSend.Length), ref respBuff[0], ref testlen, 5, 1);
                // Only the first testlen bytes are decoded, with the system ANSI code page. A
                // reply longer than respBuffSize cannot be fully captured.
                ResponseAtCommand = Encoding.Default.GetString(respBuff, 0, testlen);
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, "[Command]:" + strSend, TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, "[Response]:" + ResponseAtCommand, TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                // This short pause after each exchange gives the modem time before the port is
                // closed and possibly reopened by the next command.
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                string err = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // This runs on every path, including a failed open, so each Execute call pairs
                // create and open with close and destroy.
                samsungIO.closeCOM(sPortid);
                samsungIO.destroySamsungIO(sPortid);
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            return ret;
        }

    }
}
