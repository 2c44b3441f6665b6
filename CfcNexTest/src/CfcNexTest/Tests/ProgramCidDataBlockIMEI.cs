/*
 * A test that programs a CID data block keyed by IMEI. It marks the block type as IMEI and, when
 * the ProgramChannelIDInDataBlockRequest parameter is "yes", reads CHANNEL_ID from the unit data
 * set, strips any "0x" prefix and stores it in Channel_ID. It then hands the rest of the work to
 * the base Execute. A failed or empty channel lookup returns an error code before the base runs.
 */
using System;
using CfcNexTest.DataAccess;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "PCIDIM", Name = "PROGRAM_CID_DATABLOCK_IMEI", Group = "PKI", CqaGroup = "PKI", Description = "programs cid datablock using imei")]
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [UnitDataSet(FieldName = "CHANNEL_ID", IsValueRequired = false)]
    public class ProgramCidDataBlockIMEI : ProgramCidLockDataBlock
    {
        /// <summary>
        /// Reflection yields the declaring class name, which serves as the log group for every
        /// message here.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Compared case-insensitively with "yes"; any other value skips channel ID handling
        /// entirely.
        /// </summary>
        [TestParameter(DefaultValue = "no", Description = "program Channel ID in datablock")]
        public string ProgramChannelIDInDataBlockRequest { get; set; }

        public ProgramCidDataBlockIMEI()
        {

        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Set first, so it is already in place on every path, including early returns.
            CurrentDataBlockType = DataBlockTypes.IMEI;
            int status = 0;
            string se15method = System.Reflection.MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, se15method, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            string channelId = string.Empty;

            if (ProgramChannelIDInDataBlockRequest.ToLower().Equals("yes"))
            {
                status = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "CHANNEL_ID", CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out channelId);
                // Any non-zero lookup status ends the test here, without running the base Execute.
                if (status != 0)
                {
                    return status;
                }

                BaseTest.Logger.LogMessage(LogGroup, se15method, string.Format("Channel ID from business system is {0}", channelId), TraceEventType.Information, AddTimeToLogMessage);

                if (!string.IsNullOrEmpty(channelId))
                {
                    Channel_ID = channelId;
                    // The prefix check ignores case, so "0x1A2B" and "0X1A2B" both become "1A2B".
                    if(Channel_ID.ToLower().StartsWith("0x"))
                    {
                        Channel_ID = Channel_ID.Substring(2);
                    }
                    BaseTest.Logger.LogMessage(LogGroup, se15method, string.Format("ProgramChannelIDInDataBlockRequest is set to yes, a CHANNEL_ID is {0}", Channel_ID), TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    BaseTest.Logger.LogMessage(LogGroup, se15method, string.Format("ProgramChannelIDInDataBlockRequest is set to yes, a CHANNEL_ID is required in the unit data set"), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
            }

            // The base result is returned unchanged as this test's status.
            status = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            return status;

        }
    }
}
