using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using EllaNo;
using Pritatro.DraleBex.Conversions;

using QualcommCommands;
using QMSL_Interfacing;


namespace testapplication
{
    public class Testapplication
    {
        #region module testing 
        public static void QLIB_GSMTxDAwriteLog(string[] FileNames)
        {
            IntPtr hPort = (IntPtr)0;
            for (int fileIndex = 0; fileIndex < FileNames.Length; fileIndex++)
            {
                string strLogFile = FileNames[fileIndex];
                QMSL_Interfacing.QLIBRFCAL_GSM_Tx_CalData oData = new QMSL_Interfacing.QLIBRFCAL_GSM_Tx_CalData();

                QMSL_Interfacing.QLIBRFCAL_GSM_Tx_CalData.DeserializeFromBinary(ref oData, strLogFile);
                string LogValue;

                //log DA Sweep data
                for (int channel_i = 0; channel_i < 3; channel_i++)
                {
                    Logger.LogHeader(hPort, EQUIP_NAME_FOR_LOGGING, "DA Sweep Channel: " + oData.DaCalResult.iChannel[channel_i].ToString());

                    LogValue = String.Format("***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t");

                    Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing DA Sweep", LogValue, TraceEventType.Information);

                    LogValue = String.Format("File Name:\t {0}", strLogFile);
                    Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing DA Sweep", LogValue, TraceEventType.Information);

                    LogValue = String.Format("***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t");

                    Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing DA Sweep", LogValue, TraceEventType.Information);
                    LogValue = String.Format("Number of Measured Tx Gain States:\t {0}", oData.DaCalResult.iNumMeasuredTxGainStates);
                    Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing DA Sweep", LogValue, TraceEventType.Information);

                    LogValue = String.Format("Band - {0}\tChannel - {1}", ((FTM_RF_Mode_Enum)oData.iNvModeId).ToString(), oData.DaCalResult.iChannel[channel_i]);
                    Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing DA Sweep", LogValue, TraceEventType.Information);
                    LogValue = String.Format("RGI \tPa Range \tGSM Raw Power (dBm) \tEdge Raw Power (dBm) \tNV GSM RGI \tNV GSM PMEAS \t NV EDGE RGI \tNV EDGE PMEAS");
                    Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing DA Sweep", LogValue, TraceEventType.Information);
                    for (int pa_range_i = 0; pa_range_i < 4; pa_range_i++)
                    {
                        for (int rgi_i = 0; rgi_i < 32; rgi_i++)
                        {
                            LogValue = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t",
                                rgi_i,
                                pa_range_i,
                                oData.DaCalResult.aiGSMTxPowerMeas[channel_i, pa_range_i, rgi_i],
                                oData.DaCalResult.aiEDGETxPowerMeas[channel_i, pa_range_i, rgi_i],
                                oData.DaCalNV[channel_i].aGSMRgiPmeasNV[pa_range_i].aiRGI[rgi_i],
                                oData.DaCalNV[channel_i].aGSMRgiPmeasNV[pa_range_i].aiPower[rgi_i],
                                oData.DaCalNV[channel_i].aEDGERgiPmeasNV[pa_range_i].aiRGI[rgi_i],
                                oData.DaCalNV[channel_i].aEDGERgiPmeasNV[pa_range_i].aiPower[rgi_i]);

                            Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing DA Sweep", LogValue, TraceEventType.Information);
                        }
                    }
                    Logger.LogFooter(EQUIP_NAME_FOR_LOGGING, "DA Sweep Channel: " + oData.DaCalResult.iChannel[channel_i].ToString(), "0");
                    Logger.LogMessage("END_OF_TEST", "", "", TraceEventType.Information);
                }


                Logger.LogHeader(hPort, EQUIP_NAME_FOR_LOGGING, "PreDistorion Header info");
                LogValue = String.Format("***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t");

                Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);
                Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);
                LogValue = String.Format("Measurement Sample Rate:\t {0}", oData.PreDistResult.iSamplingRateHz);
                Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);
                LogValue = String.Format("Number of Noise Samples:\t {0}", oData.PreDistResult.iNoiseSamples);
                Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);
                LogValue = String.Format("EDGE Tx Gain Parameter:\t {0}", oData.PreDistResult.iEDGETxGainParam);
                Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);
                LogValue = String.Format("EDGE Tx Cal Scale:\t {0}", oData.PreDistResult.iEDGETxCalScale);
                Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);
                LogValue = String.Format("Number of Refference Samples:\t {0}", oData.PreDistResult.iDcSamples);
                Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);
                LogValue = String.Format("Number of Edge Samples:\t {0}", oData.PreDistResult.iEdgeSamples);
                Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);
                LogValue = String.Format("Percent of DC Transient to skip:\t {0}", oData.PreDistResult.iDCTransientPercent);
                Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);
                LogValue = String.Format("Number of Edge Transient symbols to skip:\t {0}", oData.PreDistResult.iEDGETransientSymbols);
                Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);

                Logger.LogFooter(EQUIP_NAME_FOR_LOGGING, "PreDistorion Header info", "0");
                Logger.LogMessage("END_OF_TEST", "", "", TraceEventType.Information);

                //log Pre Distorion data

                for (int channel_i = 0; channel_i < 3; channel_i++)
                {

                    Logger.LogHeader(hPort, EQUIP_NAME_FOR_LOGGING, "PreDistorion Channel: " + oData.DaCalResult.iChannel[channel_i].ToString());
                    LogValue = String.Format("***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t");

                    Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);

                    LogValue = String.Format("File Name:\t {0}", strLogFile);
                    Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);

                    LogValue = String.Format("***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t" +
                                    "***************************************\t");

                    Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);

                    LogValue = String.Format("Band - {0}\tChannel - {1}", ((FTM_RF_Mode_Enum)oData.iNvModeId).ToString(), oData.DaCalResult.iChannel[channel_i]);
                    Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);

                    LogValue = String.Format("Index \tTxAmpl \tPhase ");
                    Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);
                    for (int i = 0; i < oData.PreDistResult.iNumPredistortionWaveformSamples; i++)
                    {
                        LogValue = String.Format("{0}\t{1}\t{2}",
                        i,
                        oData.PreDistResult.adTxAmpl[channel_i, i],
                        oData.PreDistResult.adTxPhaseArr[channel_i, i]);
                        Logger.LogMessage(EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Phasing PreDistorion", LogValue, TraceEventType.Information);

                        if ((i % 1000) == 0)
                        {
                            Thread.Sleep(1);
                        }
                    }
                    Logger.LogFooter(EQUIP_NAME_FOR_LOGGING, "PreDistorion Channel: " + oData.DaCalResult.iChannel[channel_i].ToString(), "0");
                    Logger.LogMessage("END_OF_TEST", "", "", TraceEventType.Information);
                }
            }

        }

        #endregion
        public static bool PerformGetTotalMemory = false;
        public static string EQUIP_NAME_FOR_LOGGING = "TEST_APP_2010";
        public static SynchronizedKeyValueCollection GlobalDataBank = new SynchronizedKeyValueCollection();
        public static string TestSetSerialNumber = "1201.0002k50/157788";
        public static string TestSetEquipmentModel = "CMW"; //Default added
        public static SynchronizedKeyValueCollection GlobalDataBankPreserved = new SynchronizedKeyValueCollection();
        public static string UnitTrackId = "";
        public static int StationPosition = 1;
        public static int RecipeTestSequenceNumber = 1;
        protected static readonly LoggingLibrary.LoggingProxy _logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();
        public static string NexTestPath = @"C:\prod\";
        public static string StationNumber { get { return "L1S42A"; } }

        public static string AudioCalFilePath
        {
            get
            {
                return EllaNo.Moto.File.ResourceNameToFilePath("RFFiles.nextest2010audiocal", ".cfg");
            }
        }

        public static LoggingLibrary.LoggingProxy Logger
        {
            get
            {
                return _logger;
            }
        }

        public static string GetErrorCodeDetailedInfo(int status)
        {
            return status.ToString();   //return generic error code
        }
    }//end of class Testapplication
    #region Correlation Class

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.testvendor.example/globaltest/nextest2010/correlation")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.testvendor.example/globaltest/nextest2010/correlation", IsNullable = false)]
    public class CorrelationData
    {
        public enum CorrelationMode
        {
            TEST,
            GENERATE,
            NORMALIZE
        }
        private double xmlVersionField;

        private string unitIDField;

        private TestType[] testsField;

        /// <remarks/>
        public double XmlVersion
        {
            get
            {
                return this.xmlVersionField;
            }
            set
            {
                this.xmlVersionField = value;
            }
        }

        /// <remarks/>
        public string UnitID
        {
            get
            {
                return this.unitIDField;
            }
            set
            {
                this.unitIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Tests")]
        public TestType[] Tests
        {
            get
            {
                return this.testsField;
            }
            set
            {
                this.testsField = value;
            }
        }

        public CorrelationData()
        {
            this.xmlVersionField = 1;
            this.unitIDField = "";
        }

        public void RetrieveInformation(string CorrelationTestName, out TestType CorrelationInformation)
        {
            CorrelationInformation = null;
            if (TestExists(CorrelationTestName, out CorrelationInformation) == false)
            {
                throw new TestApplicationException(TestAppErrorCode.TestNameDoesNotExistInCorrelationFile, System.Reflection.MethodBase.GetCurrentMethod().Name, System.Diagnostics.TraceEventType.Error);
            }
        }

        public void AddInformation(string StationName, string CorrelationTestName, double Value, string ValueDescription)
        {
            List<double> FrequencyList = null;
            List<double> ValueList = null;
            AddInformation(StationName, CorrelationTestName, Value, ValueDescription, FrequencyList, ValueList);
        }

        public void AddInformation(string StationName, string CorrelationTestName, double Value, string ValueDescription, List<double> FrequencyList, List<double> ValueList)
        {
            int iCount = 0;
            int index;
            TestType TestInformation = new TestType();
            TestType NewTestInformation = new TestType();
            List<TestType> Tests_temp = new List<TestType>();

            NewTestInformation.Name = CorrelationTestName;
            NewTestInformation.BenchName = StationName;
            NewTestInformation.CalibrationDate = DateTime.Now;
            NewTestInformation.Value = Value;
            NewTestInformation.ValueDescription = ValueDescription;

            if ((FrequencyList != null) && (ValueList != null))
            {
                NewTestInformation.FrequencyOffset = new FrequencyOffsetType[FrequencyList.Count];
                for (iCount = 0; iCount < FrequencyList.Count; iCount++)
                {
                    NewTestInformation.FrequencyOffset[iCount] = new FrequencyOffsetType();
                    NewTestInformation.FrequencyOffset[iCount].Frequency = FrequencyList[iCount];
                    NewTestInformation.FrequencyOffset[iCount].Offset = Math.Round(ValueList[iCount], 3);
                }
            }

            if (TestExists(CorrelationTestName, out TestInformation, out index))
            {
                this.Tests[index] = NewTestInformation;
            }
            else
            {
                if (Tests != null)
                {
                    Tests_temp = Tests.ToList<TestType>();
                }

                Tests_temp.Add(NewTestInformation);

                Tests = new TestType[Tests_temp.Count];
                for (iCount = 0; iCount < Tests_temp.Count; iCount++)
                {
                    Tests[iCount] = new TestType();
                    this.Tests[iCount] = Tests_temp[iCount];
                }
            }
        }

        public void GetFrequencyOffsetValue(TestType TestInformation, double Frequency, out double OffsetValue)
        {
            OffsetValue = double.NaN;
            if (FrequencyExists(TestInformation, Frequency, out OffsetValue) == false)
            {
                throw new TestApplicationException(TestAppErrorCode.FrequencyOffsetDoesNotExistInTestInformation, System.Reflection.MethodBase.GetCurrentMethod().Name, System.Diagnostics.TraceEventType.Error);
            }
        }

        public bool TestExists(string name, out TestType testtype)
        {
            int index;
            return TestExists(name, out testtype, out index);
        }

        /// <summary>
        /// This will return the TestType and its index (index is -1 if the test is not found)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="testtype"></param>
        /// <param name="TestIndex"></param>
        /// <returns></returns>
        public bool TestExists(string name, out TestType testtype, out int TestIndex)
        {
            TestIndex = -1;
            testtype = null;
            try
            {
                if (this.Tests == null)
                {
                    return false;
                }
                TestIndex = Array.FindIndex(Tests, testinstance => { return testinstance != null && !string.IsNullOrEmpty(testinstance.Name) && testinstance.Name.Equals(name); });
                if (TestIndex != -1)
                {
                    testtype = this.Tests[TestIndex];
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// This will return the Frequency and and offset value of the test, expects a TestInformation which can be 
        /// retrieved by using TestExists
        /// </summary>
        /// <param name="TestInformation"></param>
        /// <param name="Freq"></param>
        /// <param name="offsetvalue"></param>
        /// <returns></returns>
        public bool FrequencyExists(TestType TestInformation, double Freq, out double offsetvalue)
        {
            int FreqIndex = -1;
            offsetvalue = double.NaN;
            try
            {
                if (TestInformation == null)
                {
                    return false;
                }
                FreqIndex = Array.FindIndex(TestInformation.FrequencyOffset, frequency => { return frequency != null && frequency.Frequency.Equals(Freq); });
                if (FreqIndex != -1)
                {
                    offsetvalue = TestInformation.FrequencyOffset[FreqIndex].Offset;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public byte[] SaveCorrelationFile(string FilePath, string TrackId, bool bEncryptToFile)
        {
            string CorrelFileName = FilePath + "\\" + TrackId + ".correl";
            return ToFile(CorrelFileName, bEncryptToFile);
        }
        public static CorrelationData OpenCorrelationFile(string FilePath, string TrackId, out string sErrorMsg)
        {
            string CorrelFileName = FilePath + "\\" + TrackId + ".correl";
            CorrelationData CorrelFileOpen = FromFile(CorrelFileName, out sErrorMsg);
            if (CorrelFileOpen != null)
            {
                if (String.IsNullOrEmpty(sErrorMsg) && CorrelFileOpen.UnitID != TrackId)
                {
                    sErrorMsg = String.Format("Unit id in file does not match Unit id in filename");
                    return null;
                }
                return CorrelFileOpen;
            }
            return null;
        }

        private static CorrelationData FromFile(string fileName, out string sErrorMsg)
        {
            sErrorMsg = string.Empty;
            string XmlText = null;
            StringReader sr = null;
            try
            {
                if (string.IsNullOrEmpty(fileName) == true || !File.Exists(fileName))
                {
                    sErrorMsg = String.Format("File {0} does not exist", fileName);
                    return (new CorrelationData());
                }
                XmlText = CorrelationFileEncryptor.DecryptTextFromFile(fileName, out sErrorMsg);
                if (XmlText == null)
                {
                    sErrorMsg = string.Empty;
                    XmlText = File.ReadAllText(fileName);
                }
                sr = new StringReader(XmlText);
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(CorrelationData));
                return (CorrelationData)serializer.Deserialize(sr);
            }
            catch (System.Exception)
            {
                try
                {
                    XmlText = File.ReadAllText(fileName);
                    sr = new StringReader(XmlText);
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(CorrelationData));
                    return (CorrelationData)serializer.Deserialize(sr);
                }
                catch (System.Exception ex1)
                {
                    sErrorMsg = ex1.Message;
                }
            }
            return null;
        }

        private byte[] ToFile(String sFilePathToSave, bool bEncryptToFile)
        {
            StringBuilder xmlText = new StringBuilder();
            using (StringWriter oWriter = new StringWriter(xmlText))
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(CorrelationData));
                serializer.Serialize(oWriter, this);

                if (string.IsNullOrEmpty(sFilePathToSave) == false)
                {
                    if (File.Exists(sFilePathToSave))
                    {
                        File.Delete(sFilePathToSave);
                    }
                    if (!bEncryptToFile)
                    {
                        File.WriteAllText(sFilePathToSave, xmlText.ToString());
                    }
                    else
                    {
                        string sErrorMsg = null;
                        CorrelationFileEncryptor.EncryptTextToFile(xmlText.ToString(), sFilePathToSave, out sErrorMsg);
                        if (string.IsNullOrEmpty(sErrorMsg) == false)
                        {
                            return null;
                        }
                    }
                }
            }
            return new ASCIIEncoding().GetBytes(xmlText.ToString());
        }
    }
    #endregion
}//end of namespace testapplication
