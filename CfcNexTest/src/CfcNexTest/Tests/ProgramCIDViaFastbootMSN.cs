/*
 * Prepares the inherited fastboot CID programming for an MSN datablock and then hands off to the
 * base Execute. It sets the datablock type fields, then resolves the MSN: first from the unit data
 * set, then from the scanned MSN, and finally a ten-zero default. From that it derives the old and
 * new serial numbers. When ProgramChannelIDInDataBlockRequest is "yes", it also requires a
 * CHANNEL_ID. All of these settings are assigned before base.Execute is called, and the only other
 * exits are the channel ID error returns.
 */
using System;
using System.Xml.XPath;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [TestAttribute(Code = "CIDFBS", Name = "PROGRAM_CID_VIA_FASTBOOT_MSN", Group = "PKI", CqaGroup = "PKI", Description = "programs the CID datablock from fastboot")]
    [UnitDataSetAttribute(FieldName = "MSN", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing)]
    [UnitDataSetAttribute(FieldName = "CHANNEL_ID", IsValueRequired = false)]
    public class ProgramCIDViaFastbootMSN : ProgramCIDViaFastboot
    {
        /// <summary>
        /// Reflection gives the declaring type's name, so log entries are grouped under
        /// ProgramCIDViaFastbootMSN.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
		{
			get
			{
				return loggroup;
			}
		}

		/// <summary>
		/// Result codes marked as a precondition: 0 for passed and 3 for skipped.
		/// </summary>
		[PreCondition()]
		public enum PreConditionEnum : int
		{
 			TestPassed = 0,
 			TestSkipped = 3
		}

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string channelID = string.Empty;

            const int UNEXPECTED_EXCEPTION_ERROR_CODE = -7739998;
            // Keeps the unexpected-exception code unless the channel ID branch replaces it,
            // although the normal path returns the base result instead.
            int nRet = UNEXPECTED_EXCEPTION_ERROR_CODE;
            string methodName = MethodBase.GetCurrentMethod().Name;

            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);                   
            
            CurrentDataBlockType = DataBlockTypes.MSN;
            SerialNumberType = "04";
            UpdatePSNInDataBlockRequest = true;
            DataBlockType = "00F0";
            
            WebServiceDataBlockRequestType = "0x02";
            
            string msn = string.Empty;
            // The MSN lookup writes into this local struct and its return value is ignored, so a
            // missing MSN adds no error to the caller's parametricdata and the fallbacks below
            // apply.
            ParametricDataStruct strukt = new ParametricDataStruct();
            CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN", CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref strukt, out msn);

            // An empty MSN falls back to the scanned MSN; if that is also empty, "0000000000" is
            // used.
            if (string.IsNullOrEmpty(msn))
            {                           
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedMsn))
                {                                 
                    msn = "0000000000";
                }
                else
                {                                      
                    msn = CurrentPhoneIdentifiers.ScannedMsn;
                }                        
            }
           
            BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("program CID datablock using MSN value {0}", msn), TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // Prefers the MSN read from the phone as the old serial number; without one, old and
            // new are both the resolved MSN.
            if (!string.IsNullOrEmpty(CurrentPhoneIdentifiers.PhoneMsn))
            {                
                OldSerialNumber = CurrentPhoneIdentifiers.PhoneMsn;
            }
            else
            {                                  
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("no phone msn read, using unit data set value {0} as old serial number", msn), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                
                OldSerialNumber = msn;
            }

            NewSerialNumber = msn;

            // The comparison is lower-cased, so "Yes" or "YES" also enables the channel ID step.
            if (ProgramChannelIDInDataBlockRequest.ToLower().Equals("yes"))
            {                                      
                // Unlike the MSN lookup, this one uses the caller's parametricdata, and any
                // nonzero code is returned at once.
                nRet = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "CHANNEL_ID", 
                                                           CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing,
                                                           ref parametricdata, out channelID);
                if (nRet != 0)
                {                    
                    return nRet;
                }

                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Channel ID from business system is {0}", channelID), TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                if (!string.IsNullOrEmpty(channelID))
                {                    
                    Channel_ID = channelID;

                    // The prefix check ignores case, so for example "0X1A2B" or "0x1A2B" becomes
                    // "1A2B".
                    if (Channel_ID.ToLower().StartsWith("0x") == true)
                    {
                        Channel_ID = Channel_ID.Substring(2);
                    }

                    BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("ProgramChannelIDInDataBlockRequest is set to yes, a CHANNEL_ID is {0}", Channel_ID), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                }
                else
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("ProgramChannelIDInDataBlockRequest is set to yes, a CHANNEL_ID is required in the unit data set"), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    // An empty CHANNEL_ID is an error when the request flag is set; the code's
                    // enum name becomes the error message.
                    nRet = -7739478;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nRet);
                    return nRet;
                }
            }

            // Runs the shared CID programming with the MSN-specific fields set above.
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);            
        }        
    }
}
