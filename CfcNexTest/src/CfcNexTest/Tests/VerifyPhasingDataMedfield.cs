/*
 * Reads RF calibration info (cal_rf_ue2) from a Medfield device over the network data pipe and
 * checks the element and parameter match percentages it reports. Execute sends one AT query and
 * requires "OK", "ParametersTotal" and "ElementsTotal" in the reply. It splits the reply into
 * lines and reads the number between "Match=" and "%" on the lines naming each total. The test
 * passes only when both percentages lie within their configured minimum and maximum, inclusive.
 * Otherwise the code from the device call, from validation, PhasingVerificationFail or
 * ProgrammingException is returned.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using CfcNexTest.DataAccess;

using IMoto;

using System.Management;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{   
    [Test(
        Code = "VFPHMD",
        Name = "VERIFY_PHASING_DATA_MEDFIELD",
        Group = "Verification",
        Description = "validates the phasing data on medfield devices"
        )]
    public class VerifyPhasingDataMedfield : Medfield
    {
        /// <summary>
        /// Evaluated during construction, giving the class name as the log group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }

        [global::CfcNexTest.Tests.PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            NoAccess = 4,
            TestInterface = 5,
            BootCore = 6,
            SecModule = 7
        }

        /// <summary>
        /// Lower bounds are inclusive: a match exactly equal to the minimum passes.
        /// </summary>
        [TestParameter(
            DefaultValue = "0",
            Description = "minimumum percentage of elements that have to match"
        )]
        public double MinimumElementsMatch { get; set; }

        /// <summary>
        /// Upper bounds are inclusive, so with the default of 99 a reported 99% passes but 100%
        /// fails.
        /// </summary>
        [TestParameter(
            DefaultValue = "99",
            Description = "maximum percentage of elements that have to match"
        )]
        public double MaximumElementsMatch { get; set; }

        [TestParameter(
            DefaultValue = "0",
            Description = "minimumum percentage of parameters that have to match"
        )]
        public double MinimumParametersMatch { get; set; }

        [TestParameter(
            DefaultValue = "99",
            Description = "maximum percentage of parameters that have to match"
        )]
        public double MaximumParametersMatch { get; set; }

        private int PortNumber { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Placeholder only; the device call below always overwrites it before any return path
            // uses it.
            int retcode = (int)CfcNexTestErrorCodes.UnknownError;

            string errorMessage = string.Empty;

            double elementMatch = 0;
            double parameterMatch = 0;
            
            try
            {
                IAT iat = new IAT();

                iat.IAT_Action = global::testcommandsharp.IAT.Action.DataPipe;
                iat.Data = "at@nvm:read_info(cal_rf_ue2)";
                iat.Build();

                Logger.LogMessage(LogGroup, methodname, string.Format("Sending {0}", iat.Data), TraceEventType.Information, AddTimeToLogMessage);

                retcode = iat.Execute(portNumber,
                    InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                    WriteTimeOutInMilliseconds,
                    ReadTimeOutInMilliseconds);

                if (retcode == 0)
                {
                    // An empty string from ValidateAtResponse means all three markers were found;
                    // a nonempty one stays in ErrorMessage, and retcode keeps whatever validation
                    // set through ref.
                    if (string.Empty == (parametricdata.ErrorMessage = ValidateAtResponse(iat.GetTestCommandDataStringAscii(), ref retcode, new string[] { "OK", "ParametersTotal", "ElementsTotal" })))
                    {
                        // parse result
                        string[] atResponse = iat.GetTestCommandDataStringAscii().Split(new string[] { Environment.NewLine, "\r\n", "\n" }, StringSplitOptions.None);

                        // The reply was split on both CRLF and bare LF, so each entry is one
                        // logical line whatever line ending the device used.
                        for (int index = 0; index < (int)atResponse.Length; index++)
                        {
                            string response = atResponse[index];
                            // A line containing the tag matches; if several lines contain it, the
                            // last one's value wins.
                            if (0 <= response.LastIndexOf("ElementsTotal"))
                            {
                                // For a line like ElementsTotal=240 Match=97.5%, startIndex lands
                                // just after "Match=" and length stops at the first "%", so 97.5
                                // is parsed using the current culture's number format.
                                int startIndex = response.IndexOf("Match=") + 6;
                                int length = response.IndexOf("%") - startIndex;
                                elementMatch = Convert.ToDouble(response.Substring(startIndex, length));
                            }

                            // Checked independently of the element test, so a line naming both
                            // totals would set both values from the same "Match=" text.
                            if (0 <= response.LastIndexOf("ParametersTotal"))
                            {
                                int startIndex = response.IndexOf("Match=") + 6;
                                int length = response.IndexOf("%") - startIndex;
                                parameterMatch = Convert.ToDouble(response.Substring(startIndex, length));
                            }

                        }

                        Logger.LogMessage(LogGroup, methodname, string.Format("Elements Match: {0}%, Parameters Match: {1}%", elementMatch, parameterMatch), TraceEventType.Error, AddTimeToLogMessage);

                        // Worked example with defaults 0 to 99: elementMatch 98 and parameterMatch
                        // 99 pass; either value at 99.5 fails.
                        if ((MinimumElementsMatch > elementMatch) ||
                          (MinimumParametersMatch > parameterMatch) ||
                          (MaximumElementsMatch < elementMatch) ||
                          (MaximumParametersMatch < parameterMatch))
                        {

                            // ErrorMessage is not set here, so it keeps the empty string left by
                            // validation.
                            retcode = (int)CfcNexTestErrorCodes.PhasingVerificationFail;

                        }
                        else
                        {
                            retcode = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.ProgrammingException;
            }
            finally
            {
                // Runs on every path, including exceptions, so each enter log has a matching exit.
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // When the device call fails, its own code is returned without validation or parsing.
            return retcode;
        }
    }
}
