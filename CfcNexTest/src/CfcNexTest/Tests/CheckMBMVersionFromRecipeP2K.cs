/*
 * Reads a version value from the device through ReadSwVersionP2K with Option "1200" and compares
 * its hex form (VersionInHex) with the recipe value SwVersion, using the mode chosen by
 * SwVersionCheckAlgorithm. The outcome of the comparison is not returned as an error code. Instead
 * it is written to parametricdata.ResultReading as PreConditionEnum.same (1) or different (2), and
 * the method returns 0. A nonzero return happens only when the device read fails, which returns
 * the reader's own code, or when an exception is caught, which logs it and returns
 * UnhandledExceptionError.
 */
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using System;
using System.Reflection;
using System.Windows.Forms;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "CKMBVR",
        Name = "CHECK_MBM_VERSION_FROM_RECIPE_P2K",
        Group = "VERSION",
        CqaGroup = "Cfc Verification",
        Description = "checks the mbm version from a hardcoded value from the recipe"
        )]
    public class CheckMBMVersionFromRecipeP2K : BaseTest
    {
        /// <summary>
        /// These values are the codes written to ResultReading: same (1) when the chosen comparison
        /// holds and different (2) when it does not. Execute in this class never writes TestPassed
        /// or TestSkipped.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3, same = 1, different = 2 };

        /// <summary>
        /// Exact, StartsWith, EndsWith and Substring ignore case. LessThan and GreaterThan
        /// lower-case both strings and order them with String.CompareTo, which is text order, not
        /// numeric order. For example, "9" sorts after "10".
        /// </summary>
        public enum SWVersionCheckType { Exact, Substring, StartsWith, EndsWith, LessThan, GreaterThan };

        #region Local Members

        /// <summary>
        /// Resolved by reflection when the instance is created, so the log group is the declaring
        /// class name; every message Execute writes uses it.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [TestParameter(DefaultValue = "", Description = "SW version to check against")]
        public string SwVersion { get; set; }

        /// <summary>
        /// Defaults to Exact. If the value matches none of the six branches below, ResultReading is
        /// left unchanged and 0 is still returned.
        /// </summary>
        [TestParameter(DefaultValue = "Exact", Description = "how to compare SW version ex exact or substring")]
        public SWVersionCheckType SwVersionCheckAlgorithm { get; set; }
        #endregion


        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string executeMethod = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, executeMethod, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int retVal = 0;

            ReadSwVersionP2K readSwVersion = new ReadSwVersionP2K();
            readSwVersion.UpdateFrom(this);


            try
            {
                readSwVersion.Option = "1200"; //b2b mbm version

                // A nonzero code from the read is returned as is, before ResultReading is touched;
                // the finally block still logs the exit.
                retVal = readSwVersion.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                {
                    return retVal;
                }
                Logger.LogMessage(LogGroup, executeMethod, string.Format("MBM version from phone is {0}", readSwVersion.VersionInHex), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                

                if (SwVersionCheckAlgorithm.Equals(SWVersionCheckType.Exact))
                {
                    // Ordinal comparison that ignores case, so a phone value "1A2B" matches a
                    // recipe value "1a2b". With the default empty SwVersion, Exact matches only an
                    // empty read.
                    if (!readSwVersion.VersionInHex.Equals(SwVersion, StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.LogMessage(LogGroup, executeMethod, string.Format("Phone MBM version value <{0}> does not match Recipe value <{1}>",
                            readSwVersion.VersionInHex, SwVersion), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ResultReading = (int)PreConditionEnum.different;
                    }
                    else
                    {
                        parametricdata.ResultReading = (int)PreConditionEnum.same;
                    }
                    
                }
                else if (SwVersionCheckAlgorithm.Equals(SWVersionCheckType.StartsWith))
                {
                    // With an empty SwVersion, StartsWith, EndsWith and Substring all report same,
                    // because every string starts with, ends with and contains the empty string.
                    if (!readSwVersion.VersionInHex.StartsWith(SwVersion, StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.LogMessage(LogGroup, executeMethod, string.Format("Phone MBM version value <{0}> does not start with Recipe value <{1}>",
                            readSwVersion.VersionInHex, SwVersion), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ResultReading = (int)PreConditionEnum.different;
                    }
                    else
                    {
                        parametricdata.ResultReading = (int)PreConditionEnum.same;
                    }
                   
                }
                else if (SwVersionCheckAlgorithm.Equals(SWVersionCheckType.EndsWith))
                {
                    if (!readSwVersion.VersionInHex.EndsWith(SwVersion, StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.LogMessage(LogGroup, executeMethod,
                            string.Format("Phone MBM version value <{0}> does not end with Recipe value <{1}>", readSwVersion.VersionInHex, SwVersion),
                            System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ResultReading = (int)PreConditionEnum.different;
                    }
                    else
                    {
                        parametricdata.ResultReading = (int)PreConditionEnum.same;
                    }
                    
                }
                else if (SwVersionCheckAlgorithm.Equals(SWVersionCheckType.Substring))
                {
                    // Both sides are lower-cased before Contains, so this check ignores case just
                    // like the other three text modes.
                    if (!readSwVersion.VersionInHex.ToLower().Contains(SwVersion.ToLower()))
                    {
                        Logger.LogMessage(LogGroup, executeMethod,
                            string.Format("Phone MBM version value <{0}> does not contain Recipe value <{1}>", readSwVersion.VersionInHex, SwVersion),
                            System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ResultReading = (int)PreConditionEnum.different;
                    }
                    else
                    {
                        parametricdata.ResultReading = (int)PreConditionEnum.same;
                    }
                    
                }
                else if (SwVersionCheckAlgorithm.Equals(SWVersionCheckType.LessThan))
                {
                    // The result is same only when the phone value sorts strictly before the
                    // recipe value. For example, phone "0a00" against recipe "0b00" gives a
                    // negative CompareTo, so same; equal strings give 0, so different.
                    if (readSwVersion.VersionInHex.ToLower().CompareTo(SwVersion.ToLower()) >= 0)
                    {
                        Logger.LogMessage(LogGroup, executeMethod,
                            string.Format("Phone MBM version value <{0}> greater/equal than Recipe value <{1}>", readSwVersion.VersionInHex, SwVersion),
                            System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ResultReading = (int)PreConditionEnum.different;
                    }
                    else
                    {
                        parametricdata.ResultReading = (int)PreConditionEnum.same;
                    }
                    
                }
                else if (SwVersionCheckAlgorithm.Equals(SWVersionCheckType.GreaterThan))
                {
                    // Mirror of LessThan: the result is same only when the phone value sorts
                    // strictly after the recipe value; equal strings give different.
                    if (readSwVersion.VersionInHex.ToLower().CompareTo(SwVersion.ToLower()) <= 0)
                    {
                        Logger.LogMessage(LogGroup, executeMethod,
                            string.Format("Phone MBM version value <{0}> less/equal than Recipe value <{1}>", readSwVersion.VersionInHex, SwVersion),
                            System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ResultReading = (int)PreConditionEnum.different;
                    }
                    else
                    {
                        parametricdata.ResultReading = (int)PreConditionEnum.same;
                    }
                   
                }
                // Forces success so that the comparison result travels only in ResultReading,
                // never in the return code.
                retVal = 0;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, executeMethod, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, executeMethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception, including one raised by the version read, ends here; ErrorMessage
                // above carries only its Message text.
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, executeMethod, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return retVal;
        }
    }
}
