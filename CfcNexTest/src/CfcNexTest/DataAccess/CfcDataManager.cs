/*
 * Collects order and unit data and sends test results through a data connector, using settings
 * from config sections whose names carry the command-line system name as a prefix. The constructor
 * works out the system process and the transaction names, with built-in defaults that config can
 * override. It then re-sends any result files left in the upload directory by earlier failed
 * distributes. CollectOrderData caches an order toolkit under a lock; CollectUnitData then copies
 * that cached order data onto each unit result, adds unseen units to the cache and writes the
 * cache to a fixed file. DistributeParametricData can write a file through MqsLogger, then sends
 * the results and saves them as a .dcr file when the send fails. NetworkDrive is a separate set of
 * mpr.dll wrappers that map, query and cancel network drive connections.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using LoggingLibrary;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using System.IO;
using Cfc.NexTest;
using Cfc.NexTest.Logging;
using CfcNexTest.TesterHost;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace CfcNexTest.DataAccess
{
    /// <summary>
    /// Holds one shared order cache (OrderDataToolkit) that CollectOrderData replaces and
    /// CollectUnitData reads, with _orderinfolock guarding the replace and the copy steps.
    /// </summary>
    public class CfcDataManager
    {
        /// <summary>
        /// Reflection on the static initializer gives the declaring type, so the log group is the
        /// class name, "CfcDataManager".
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        protected static readonly LoggingProxy _logger = LoggingProxy.CreateLoggingProxy();
        /// <summary>
        /// Passed as the last argument of every log call in this class.
        /// </summary>
        protected static bool AddTimeToLogMessage = true;

        /// <summary>
        /// Stays false while the constructor re-sends old .dcr files, so a file that fails again is
        /// not written a second time; it is kept because it is deleted only on success. The
        /// constructor sets it to true only after that step.
        /// </summary>
        private bool WriteFileOnFailure;
        /// <summary>
        /// Null when the config has no station setup section; it is used for the SystemProcess
        /// fallback and passed to MqsLogger.
        /// </summary>
        private StationSetupSection StationSection;
        /// <summary>
        /// Set only by a successful CollectOrderData and cleared to null at the start of each
        /// CollectOrderData call, so a failed order collect leaves it null.
        /// </summary>
        public NexTestCfcDataToolkit OrderDataToolkit { get; set; }
        public CfcDataConnector DataConnector { get; set; }

        /// <summary>
        /// boolean that sets whether cfcdatamanager should re-collect order information and make it available to other test steps..
        /// by default it is set to false, in which case order information is kept the same every time unit information is collected.
        /// </summary>
        public bool ForceCollect { get; set; }

        public MqsLoggerSection MqsLoggerSection { get; set; }
        /// <summary>
        /// Null when the MQS logger config section is missing; DistributeParametricData then skips
        /// the logger step.
        /// </summary>
        public MqsLogger MqsLogger { get; set; }
        /// <summary>
        /// Each transaction name is written into TRANSACTION_CLASS_TO_EXECUTE before the matching
        /// connector call.
        /// </summary>
        public string OrderTransaction { get; set; }
        public string UnitTransaction { get; set; }
        public string SaveTransaction { get; set; }
        public string ValidateNwscpTransaction { get; set; }
        public string AlternateModelFileToken { get; set; }
        public string ValidateAttkIfaaDataTransaction { get; set; }
        public string ValidateRsuDataTransaction { get; set; }
        /// <summary>
        /// Unlike the other transaction names, it gets no default in the constructor and is set
        /// only when the config section gives a value.
        /// </summary>
        public string ValidateCertTransaction { get; set; }
        /// <summary>
        /// Resolved in the constructor: command line first, then the station setup section, then
        /// "CFC".
        /// </summary>
        public string SystemProcess { get; set; }

        private static LoggingProxy Logger
        {
            get
            {
                return _logger;
            }
        }

        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// For example, SystemName "LineA" gives "LineA/mqsloggersection"; a null or empty
        /// SystemName gives "mqsloggersection".
        /// </summary>
        public string MqsLoggerSectionName
        {
            get
            {
                string section = "mqsloggersection";

                if (!string.IsNullOrEmpty(CommandLineArguments.SystemName))
                {
                    section = CommandLineArguments.SystemName + "/" + section;
                }

                return section;
            }
        }

        /// <summary>
        /// Built the same way as MqsLoggerSectionName, with "stationsetupsection" as the base name.
        /// </summary>
        public string StationSectionName
        {
            get
            {
                string section = "stationsetupsection";

                if (!string.IsNullOrEmpty(CommandLineArguments.SystemName))
                {
                    section = CommandLineArguments.SystemName + "/" + section;
                }

                return section;
            }
        }

        /// <summary>
        /// Built the same way as MqsLoggerSectionName, with "cfcdatamanagersection" as the base
        /// name.
        /// </summary>
        public string CfcDataManagerSectionName
        {
            get
            {
                string section = "cfcdatamanagersection";

                if (!string.IsNullOrEmpty(CommandLineArguments.SystemName))
                {
                    section = CommandLineArguments.SystemName + "/" + section;
                }

                return section;
            }
        }

        /// <summary>
        /// Used both for saving failed distributes and for the startup retry. It can be overridden
        /// by the ResultsUploadDir setting, but only when that config section exists.
        /// </summary>
        string ResultsUploadDir = @"c:\prod\results\upload";
        /// <summary>
        /// Serializes the replacement of OrderDataToolkit in CollectOrderData with the copying of
        /// its sections in CollectUnitData.
        /// </summary>
        object _orderinfolock = new object();

        /// <summary>
        /// The order of steps matters. The station section is read before the SystemProcess
        /// fallback that uses it. The transaction names and ResultsUploadDir are set before the
        /// failed-file upload. WriteFileOnFailure is set last.
        /// </summary>
        public CfcDataManager()
        {
            string proc = MethodInfo.GetCurrentMethod().Name;

            this.StationSection = ConfigurationManager.GetSection(this.StationSectionName) as StationSetupSection;

            this.SystemProcess = CommandLineArguments.SystemProcess;

            if (string.IsNullOrEmpty(this.SystemProcess))
            {
                // command-line isn't specified, so use value from the StationSetupSection.
                if (this.StationSection != null)
                {
                    this.SystemProcess = this.StationSection.StationSetup.Process;
                }
                else
                {
                    // we haven't found the station setup section either, so default to CFC
                    this.SystemProcess = "CFC";
                }
            }

            ForceCollect = false;
            // Created in every case; each collect and distribute call goes through this connector.
            this.DataConnector = CfcDataConnector.CreateDataConnector();


            this.MqsLoggerSection = ConfigurationManager.GetSection(this.MqsLoggerSectionName) as MqsLoggerSection;
            if (this.MqsLoggerSection != null)
            {
                string error = string.Empty;
                // The error text returned here is not examined, and MqsLogger keeps whatever
                // CreateMqsLogger returns.
                this.MqsLogger = MqsLogger.CreateMqsLogger(this.MqsLoggerSection, this.StationSection, out error);
            }

            // Defaults used when the config section is missing or leaves a value empty.
            this.OrderTransaction = "DistTransaction.LVDistTransaction.RetrieveOrderInfoByOrderNumber";
            this.UnitTransaction = "DistTransaction.LVDistTransaction.RetrieveUnitInfoByUnitIdentifier";
            this.SaveTransaction = "DistTransaction.LVDistTransaction.SaveTestResults";
            this.ValidateNwscpTransaction = "DistTransaction.LVDistTransaction.RetrieveNWSCPPasscode";
            this.ValidateAttkIfaaDataTransaction = "DistTransaction.LVDistTransaction.RetrieveAttkIfaaData";
            this.ValidateRsuDataTransaction = "DistTransaction.LVDistTransaction.RetrieveRSUData";
            AlternateModelFileToken = "";

            // Each setting replaces its default only when it is non-empty, so an empty attribute
            // keeps the built-in value.
            var section = ConfigurationManager.GetSection(this.CfcDataManagerSectionName) as CfcDataManagerSection;
            if (section != null)
            {
                if (!string.IsNullOrEmpty(section.CfcDataManager.OrderTransaction))
                {
                    this.OrderTransaction = section.CfcDataManager.OrderTransaction;
                }

                if (!string.IsNullOrEmpty(section.CfcDataManager.UnitTransaction))
                {
                    this.UnitTransaction = section.CfcDataManager.UnitTransaction;
                }

                if (!string.IsNullOrEmpty(section.CfcDataManager.SaveTransaction))
                {
                    this.SaveTransaction = section.CfcDataManager.SaveTransaction;
                }

                if (!string.IsNullOrEmpty(section.CfcDataManager.ValidateNwscpTransaction))
                {
                    this.ValidateNwscpTransaction = section.CfcDataManager.ValidateNwscpTransaction;
                }

                if (!string.IsNullOrEmpty(section.CfcDataManager.AlternateModelFileToken))
                {
                    this.AlternateModelFileToken = section.CfcDataManager.AlternateModelFileToken;
                }

                if (!string.IsNullOrEmpty(section.CfcDataManager.ValidateAttkIfaaDataTransaction))
                {
                    this.ValidateAttkIfaaDataTransaction = section.CfcDataManager.ValidateAttkIfaaDataTransaction;
                }

                if (!string.IsNullOrEmpty(section.CfcDataManager.ValidateRsuDataTransaction))
                {
                    this.ValidateRsuDataTransaction = section.CfcDataManager.ValidateRsuDataTransaction;
                }

                if (!string.IsNullOrEmpty(section.CfcDataManager.ValidateCertTransaction))
                {
                    this.ValidateCertTransaction = section.CfcDataManager.ValidateCertTransaction;
                }

                if (!string.IsNullOrEmpty(section.CfcDataManager.ResultsUploadDir))
                {
                    this.ResultsUploadDir = section.CfcDataManager.ResultsUploadDir;
                }
                // Logged only when the section exists; the RSU and cert transaction names are not
                // part of this message.
                Logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("OrderTransaction {0}, UnitTransaction{1}, SaveTransaction{2}, ValidateNwscpTransaction {3}, Alternate Model File Token {4}, ValidateAttkIfaaDataTransaction {5}",
                        this.OrderTransaction,
                        this.UnitTransaction,
                        this.SaveTransaction,
                        this.ValidateNwscpTransaction,
                        this.AlternateModelFileToken,
                        this.ValidateAttkIfaaDataTransaction),
                        TraceEventType.Information,
                        AddTimeToLogMessage);
            }

            // Runs while WriteFileOnFailure is still false, so re-sending a saved file never
            // writes a new copy.
            this.UploadDistributeFailedFile();

            this.WriteFileOnFailure = true;
        }

        /// <summary>
        /// Sends the order transaction and caches the parsed toolkit. It returns the cached
        /// toolkit, or null with error set if the connector reports an error, returns an empty
        /// string, or the reply's OrderInfo contains an ERROR key.
        /// </summary>
        public NexTestCfcDataToolkit CollectOrderData(CfcKeyValueList inputparameters, out string error)
        {
            string proc = MethodInfo.GetCurrentMethod().Name;
            _logger.LogMessage(CfcDataManager.LogGroup, proc, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                // The whole collect runs under the lock, so CollectUnitData cannot copy order
                // sections while the cache is being cleared or replaced.
                lock (_orderinfolock)
                {
                    _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("order collect transaction name is {0}", this.OrderTransaction), TraceEventType.Information, AddTimeToLogMessage);

                    // Cleared first so that any failure below leaves no stale order data for
                    // CollectUnitData to copy.
                    this.OrderDataToolkit = null;
                    error = string.Empty;

                    // Removing before adding replaces any value the caller already put in the
                    // list. These edits change the caller's own list.
                    inputparameters.KeyValueList.Remove("TRANSACTION_CLASS_TO_EXECUTE");
                    inputparameters.KeyValueList.Add("TRANSACTION_CLASS_TO_EXECUTE", OrderTransaction);
                    inputparameters.KeyValueList.Remove("ALTERNATE_MODEL_FILE_TOKEN");
                    inputparameters.KeyValueList.Add("ALTERNATE_MODEL_FILE_TOKEN", AlternateModelFileToken);

                    // The constructor always sets SystemProcess, so this branch runs only if it
                    // was later set to empty from outside.
                    if (string.IsNullOrEmpty(this.SystemProcess))
                    {
                        this.SystemProcess = string.IsNullOrEmpty(CommandLineArguments.SystemProcess) ? "CFC" : CommandLineArguments.SystemProcess;
                        this.MqsLogger.SystemProcess = this.SystemProcess;
                    }

                    // The resolved process is always sent as TEST_STAGE, overriding the caller's
                    // value.
                    inputparameters.KeyValueList.Remove("TEST_STAGE");
                    inputparameters.KeyValueList.Add("TEST_STAGE", this.SystemProcess);


                    string plainkvlist = this.DataConnector.Collect(inputparameters.ToItemListString(), out error);
                    if (!string.IsNullOrEmpty(error))
                    {
                        _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("Collect failure reason :{0}", error), TraceEventType.Error, AddTimeToLogMessage);
                        return null;
                    }

                    // An empty reply with no connector error is still treated as a failure, with a
                    // generic message.
                    if (string.IsNullOrEmpty(plainkvlist))
                    {
                        error = "unknown error ocurred during order collect";
                        _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("Collect failure reason :{0}", error), TraceEventType.Error, AddTimeToLogMessage);
                        return null;
                    }

                    var data = NexTestCfcDataToolkit.FromItemListString(plainkvlist);
                    // An ERROR entry in the reply's OrderInfo means the server rejected the
                    // request; its value becomes the error text.
                    if (data.OrderInfo.KeyValueList.TryGetValue("ERROR", out error))
                    {
                        _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("Collect failure reason :{0}", error), TraceEventType.Error, AddTimeToLogMessage);
                        data = null;
                    }
                    else
                    {
                        _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("Collect successful"), TraceEventType.Information, AddTimeToLogMessage);
                        this.OrderDataToolkit = data;
                    }

                    // Called on failure too; with the cache null it writes nothing, so the
                    // previous file on disk stays.
                    DumpOrderInfoToFile();
                }

                // Null on every failure path, because the cache was cleared at the start.
                return this.OrderDataToolkit;
            }
            finally
            {
                _logger.LogMessage(CfcDataManager.LogGroup, proc, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        }

        /// <summary>
        /// Sends the unit transaction. It returns null with error set when the connector fails,
        /// when OrderInfo has ERROR, when the unit set is empty, or when the first unit row has a
        /// real ERROR value. Otherwise the first row is marked active and returned.
        /// </summary>
        public NexTestCfcDataToolkit CollectUnitData(CfcKeyValueList inputparameters, out string error)
        {
            string proc = MethodInfo.GetCurrentMethod().Name;
            _logger.LogMessage(CfcDataManager.LogGroup, proc, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("unit collect transaction name is {0}", this.UnitTransaction), TraceEventType.Information, AddTimeToLogMessage);

                error = string.Empty;

                inputparameters.KeyValueList.Remove("TRANSACTION_CLASS_TO_EXECUTE");
                inputparameters.KeyValueList.Add("TRANSACTION_CLASS_TO_EXECUTE", UnitTransaction);

                string plainkvlist = this.DataConnector.Collect(inputparameters.ToItemListString(), out error);
                if (!string.IsNullOrEmpty(error))
                {
                    _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("Collect failure reason :{0}", error), TraceEventType.Error, AddTimeToLogMessage);
                    return null;
                }

                // A null parse result skips all checks and is returned as null.
                var data = NexTestCfcDataToolkit.FromItemListString(plainkvlist);
                if (data != null)
                {
                    if (data.OrderInfo.KeyValueList.TryGetValue("ERROR", out error))
                    {
                        _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("Collect failure reason :{0}", error), TraceEventType.Error, AddTimeToLogMessage);
                        data = null;
                    }
                    else if (data.UnitDataSet.GetRows().Count == 0)
                    {
                        error = "no records found in unit data set";
                        _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("Collect failure reason :{0}", error), TraceEventType.Error, AddTimeToLogMessage);
                        data = null;
                    }
                    else if (data.UnitDataSet.GetRows()[0].Keys.Contains("ERROR")
                            && data.UnitDataSet.GetRows()[0].TryGetValue("ERROR", out error)
                            && !string.IsNullOrEmpty(error)
                            && !error.ToLower().Equals("null"))
                    {
                        _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("Collect failure reason :{0}", error), TraceEventType.Error, AddTimeToLogMessage);
                        data = null;
                    }
                    else
                    {
                        // The TryGetValue calls above may have left text in error, so it is reset
                        // for the success path.
                        error = string.Empty;
                        // Unless ForceCollect is set, the order sections of the unit result are
                        // replaced with copies of the cached order data, so every unit query
                        // returns the same order information. This happens only after a successful
                        // CollectOrderData; with OrderDataToolkit null, the unit result is kept
                        // as collected.
                        if (!this.ForceCollect && this.OrderDataToolkit != null)
                        {
                            // NexTest expects order information to be the same every time you query for unit
                            // information.
                            lock (_orderinfolock)
                            {
                                // Each section is cloned, so later changes to this unit result do
                                // not reach the cached order toolkit.
                                data.OrderInfo = OrderDataToolkit.OrderInfo.Clone(false);
                                data.OptionSet = OrderDataToolkit.OptionSet.Clone(false);
                                data.DownloadSet = OrderDataToolkit.DownloadSet.Clone(false);
                                data.VersionSet = OrderDataToolkit.VersionSet.Clone(false);
                                data.PkiDataSet = OrderDataToolkit.PkiDataSet.Clone(false);
                                data.ExtendedOperationSet = OrderDataToolkit.ExtendedOperationSet.Clone(false);

                                // Cached keys overwrite or add entries in the unit result; keys
                                // present only in the unit result are kept.
                                if (OrderDataToolkit.otherDataSet != null)
                                {
                                    foreach (string key in OrderDataToolkit.otherDataSet.Keys)
                                    {
                                        if (!data.otherDataSet.ContainsKey(key))
                                        { 
                                            data.otherDataSet.Add(key, OrderDataToolkit.otherDataSet[key].Clone(false));
                                        }
                                        else
                                        {
                                            data.otherDataSet[key] = OrderDataToolkit.otherDataSet[key].Clone(false);
                                        }
                                    }
                                }
                            }

                            // Runs after the lock is released; it adds this unit to the cached
                            // unit set, and the dump then writes the updated cache to disk.
                            UpdateOrderDataInfo(data.UnitDataSet.GetRows()[0]);
                            DumpOrderInfoToFile();
                        }

                        // Marks the row that WriteDistributeDataToFile later finds through ACTIVE
                        // = "*". Because UpdateOrderDataInfo stored a copy, the cached row does
                        // not get this mark.
                        data.UnitDataSet.GetRows()[0]["ACTIVE"] = "*";
                    }
                }

                _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("Collect successful"), TraceEventType.Information, AddTimeToLogMessage);
                return data;
            }
            finally
            {
                _logger.LogMessage(CfcDataManager.LogGroup, proc, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        }

        /// <summary>
        /// Adds the given unit row to the cached unit set unless a cached row already matches it. A
        /// match needs equal TRACK_ID, IMEI, MEID and MSN, plus BARCODE when that column exists.
        /// For example, a row that differs only in MSN is added as a new entry.
        /// </summary>
        private void UpdateOrderDataInfo(Dictionary<string, string> unitrow)
        {
            try
            {
                var unitdataset = OrderDataToolkit.UnitDataSet.GetRows();
                IEnumerable<Dictionary<string, string>> queryresult = null;
                // The column lookup ignores case, but the row lookups below use the exact key
                // "BARCODE".
                if (OrderDataToolkit.UnitDataSet.GetColumns().Find(c => c.ToUpper().Equals("BARCODE")) != null)
                {
                    queryresult = unitdataset.Where(r => r["TRACK_ID"] == unitrow["TRACK_ID"]
                                                            && r["IMEI"] == unitrow["IMEI"]
                                                            && r["MEID"] == unitrow["MEID"]
                                                            && r["MSN"] == unitrow["MSN"]
                                                            && r["BARCODE"] == unitrow["BARCODE"]);
                }
                else
                {
                    queryresult = unitdataset.Where(r => r["TRACK_ID"] == unitrow["TRACK_ID"]
                                                            && r["IMEI"] == unitrow["IMEI"]
                                                            && r["MEID"] == unitrow["MEID"]
                                                            && r["MSN"] == unitrow["MSN"]);
                }

                // Count() runs the deferred query here, so a row missing one of the keys throws at
                // this point and is caught below.
                if (queryresult.Count() == 0)
                {
                    // A new dictionary is stored, so setting ACTIVE on the returned unit row does
                    // not change the cached row.
                    unitdataset.Add(new Dictionary<string, string>(unitrow));
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Writes the cached order toolkit to a fixed path, replacing the file each time. It does
        /// nothing when the cache is null or serializes to empty, and file errors are discarded.
        /// </summary>
        public void DumpOrderInfoToFile()
        {
            try
            {
                if (OrderDataToolkit != null)
                {
                    string plainkvlist = this.OrderDataToolkit.ToItemListString();
                    if (!string.IsNullOrEmpty(plainkvlist))
                    {
                        File.WriteAllText(@"c:\prod\shoporders\active_data_container.dc", plainkvlist);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the NWSCP transaction name and sends through CollectGenericData; the other
        /// Collect…ValidationData methods follow the same pattern with their own transaction names.
        /// </summary>
        public CfcKeyValueList CollectNwscpValidationData(CfcKeyValueList inputparameters, out string error)
        {
            string proc = MethodInfo.GetCurrentMethod().Name;

            _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("nwscp transaction name is {0}", this.ValidateNwscpTransaction), TraceEventType.Information, AddTimeToLogMessage);

            error = string.Empty;

            inputparameters.KeyValueList.Remove("TRANSACTION_CLASS_TO_EXECUTE");
            inputparameters.KeyValueList.Add("TRANSACTION_CLASS_TO_EXECUTE", ValidateNwscpTransaction);

            return CollectGenericData(inputparameters, out error);
        }

        /// <summary>
        /// Sends the list as is, with no logging. It returns null whenever the connector reports an
        /// error; otherwise it returns the reply parsed as a key-value list.
        /// </summary>
        public CfcKeyValueList CollectGenericData(CfcKeyValueList inputparameters, out string error)
        {
            string plainkvlist = this.DataConnector.Collect(inputparameters.ToItemListString(), out error);
            if (!string.IsNullOrEmpty(error))
            {
                return null;
            }

            return CfcKeyValueList.FromItemListString(plainkvlist);
        }

        public CfcKeyValueList CollectAttkIfaaValidationData(CfcKeyValueList inputparameters, out string error)
        {
            string proc = MethodInfo.GetCurrentMethod().Name;

            _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("attkifaa transaction name is {0}", this.ValidateAttkIfaaDataTransaction), TraceEventType.Information, AddTimeToLogMessage);

            error = string.Empty;

            inputparameters.KeyValueList.Remove("TRANSACTION_CLASS_TO_EXECUTE");
            inputparameters.KeyValueList.Add("TRANSACTION_CLASS_TO_EXECUTE", ValidateAttkIfaaDataTransaction);

            return CollectGenericData(inputparameters, out error);
        }

        public CfcKeyValueList CollectRsuValidationData(CfcKeyValueList inputparameters, out string error)
        {
            string proc = MethodInfo.GetCurrentMethod().Name;

            _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("rsu transaction name is {0}", this.ValidateRsuDataTransaction), TraceEventType.Information, AddTimeToLogMessage);

            error = string.Empty;

            inputparameters.KeyValueList.Remove("TRANSACTION_CLASS_TO_EXECUTE");
            inputparameters.KeyValueList.Add("TRANSACTION_CLASS_TO_EXECUTE", ValidateRsuDataTransaction);

            return CollectGenericData(inputparameters, out error);
        }

        /// <summary>
        /// Sends whatever ValidateCertTransaction holds; only the config section sets that value.
        /// </summary>
        public CfcKeyValueList CollectCertValidationData(CfcKeyValueList inputparameters, out string error)
        {
            string proc = MethodInfo.GetCurrentMethod().Name;

            _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("cert transaction name is {0}", this.ValidateCertTransaction), TraceEventType.Information, AddTimeToLogMessage);

            error = string.Empty;

            inputparameters.KeyValueList.Remove("TRANSACTION_CLASS_TO_EXECUTE");
            inputparameters.KeyValueList.Add("TRANSACTION_CLASS_TO_EXECUTE", ValidateCertTransaction);

            return CollectGenericData(inputparameters, out error);
        }

        /// <summary>
        /// Sends test results with the save transaction. The return value is only the connector's
        /// status; the logger step does not affect it. On failure it also tries to save the
        /// serialized request as a .dcr file.
        /// </summary>
        public bool DistributeParametricData(NexTestCfcDataToolkit input, bool logtomqs, out string error)
        {
            string proc = MethodInfo.GetCurrentMethod().Name;
            _logger.LogMessage(CfcDataManager.LogGroup, proc, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                // A logger error is logged and then cleared, so the distribute below still runs
                // and error reflects only the connector result.
                if(this.MqsLogger != null & logtomqs)
                {
                    this.MqsLogger.CreateMqsFile(input, out error);
                    if (!string.IsNullOrEmpty(error))
                    {
                        _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("Mqs logging failure reason :{0}", error), TraceEventType.Error, AddTimeToLogMessage);
                        error = string.Empty;
                    }
                }

                _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("save transaction name is {0}", this.SaveTransaction), TraceEventType.Information, AddTimeToLogMessage);
                // Set on the caller's toolkit before serializing, so the saved .dcr file already
                // carries the save transaction name.
                input.OrderInfo.KeyValueList.Remove("TRANSACTION_CLASS_TO_EXECUTE");
                input.OrderInfo.KeyValueList.Add("TRANSACTION_CLASS_TO_EXECUTE", SaveTransaction);

                string plainkvlist = input.ToItemListString();
                bool distributestatus = this.DataConnector.Distribute(plainkvlist, out error);
                if (!distributestatus)
                {
                    _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("Distribute failure reason :{0}", error), TraceEventType.Error, AddTimeToLogMessage);
                    // Saves the same string that failed to send, so a later retry sends identical
                    // content.
                    this.WriteDistributeDataToFile(input, plainkvlist);
                }
                else
                {
                    _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("Distribute successful"), TraceEventType.Information, AddTimeToLogMessage);
                }

                return distributestatus;
            }
            finally
            {
                _logger.LogMessage(CfcDataManager.LogGroup, proc, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        }

        /// <summary>
        /// No logging and no fallback file: a failed send here is reported only through the return
        /// value and error.
        /// </summary>
        public bool DistributeGenericData(CfcKeyValueList input, out string error)
        {
            return this.DataConnector.Distribute(input.ToItemListString(), out error);
        }

        /// <summary>
        /// Re-sends every .dcr file in the upload directory and deletes each one that distributes
        /// successfully. Files that fail to parse or send stay for the next construction.
        /// </summary>
        private void UploadDistributeFailedFile()
        {
            string proc = MethodInfo.GetCurrentMethod().Name;
            _logger.LogMessage(CfcDataManager.LogGroup, proc, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            DirectoryInfo uploadDirInfo = new DirectoryInfo(ResultsUploadDir);

            string error = string.Empty;
            if (uploadDirInfo.Exists)
            {
                FileInfo[] listfiles = uploadDirInfo.GetFiles("*.dcr");
                // An empty directory falls through to the exit log with nothing sent.
                if (listfiles.Count() > 0)
                {
                    foreach (FileInfo fi in listfiles)
                    {
                        try
                        {
                            _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("uploading file {0}", fi.FullName), TraceEventType.Information, AddTimeToLogMessage);
                            var contents = File.ReadAllText(fi.FullName);
                            var data = NexTestCfcDataToolkit.FromItemListString(contents);
                            if (data == null)
                            {
                                _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("unable to convert file {0} to itemlist", fi.FullName), TraceEventType.Error, AddTimeToLogMessage);
                                continue;
                            }

                            // MQS logging is turned off because the file was already logged when
                            // it was first saved.
                            if (this.DistributeParametricData(data, false, out error)) // do not write to mqs, already done
                            {
                                File.Delete(fi.FullName);
                            }
                        }
                        catch (Exception exc)
                        {
                            error = string.Format("error while trying to distribute previously created file reason: {0}", exc.StackTrace);
                            _logger.LogMessage(CfcDataManager.LogGroup, proc, error, TraceEventType.Error, AddTimeToLogMessage);
                        }
                    }
                }
            }
            else
            {
                _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("unable to find upload directory {0}", uploadDirInfo.FullName), TraceEventType.Error, AddTimeToLogMessage);
            }

            _logger.LogMessage(CfcDataManager.LogGroup, proc, "exit...", TraceEventType.Information, AddTimeToLogMessage);
        }

        /// <summary>
        /// Writes the failed content to the upload directory under a name built from the active
        /// unit's first non-empty id. It gives up, with only a log entry, when writing is disabled,
        /// no row is active, or no id key has a value.
        /// </summary>
        private void WriteDistributeDataToFile(NexTestCfcDataToolkit input, string contents)
        {
            string proc = MethodInfo.GetCurrentMethod().Name;
            _logger.LogMessage(CfcDataManager.LogGroup, proc, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            string error = string.Empty;
            string fileName = string.Empty;
            
            try
            {
                if (!this.WriteFileOnFailure)
                {
                    _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("ignoring writing file on distribute failure"), TraceEventType.Information, AddTimeToLogMessage);
                    return;
                }

                // These keys filter the pairs, but First() below takes them in the row's own
                // enumeration order, not in this array's order.
                string[] unitidkeys = new string[] { "TRACK_ID", "IMEI", "MEID", "MSN", "BARCODE" };
                // Relies on CollectUnitData having set ACTIVE = "*" on the row that was tested.
                var activeunits = input.UnitDataSet.FindRows("ACTIVE", "*");
                if (activeunits.Count == 0)
                {
                    error = "aborting writing of dcr file for distribute failure reason:, unable to find row in Unit Data Set that has ACTIVE=*";
                    _logger.LogMessage(CfcDataManager.LogGroup, proc, error, TraceEventType.Error, AddTimeToLogMessage);
                    return;
                }

                var idkvpairs = activeunits[0].Where(kv => unitidkeys.Contains(kv.Key) && !string.IsNullOrEmpty(kv.Value));
                if (idkvpairs.Count() > 0)
                {
                    DateTime now = DateTime.Now;
                    // The name is the id, an underscore, then local time as year and two-digit
                    // month, day, hour, minute and second; for id ABC123 the name starts "ABC123_"
                    // and ends ".dcr".
                    fileName = Path.Combine(this.ResultsUploadDir, string.Format("{0}_{1}{2}{3}{4}{5}{6}.dcr",
                                    idkvpairs.First().Value,
                                    now.Year.ToString(),
                                    now.Month.ToString("D2", CultureInfo.InvariantCulture),
                                    now.Day.ToString("D2", CultureInfo.InvariantCulture),
                                    now.Hour.ToString("D2", CultureInfo.InvariantCulture),
                                    now.Minute.ToString("D2", CultureInfo.InvariantCulture),
                                    now.Second.ToString("D2", CultureInfo.InvariantCulture)));
                    // A write failure is logged here with the file name, and the exit log still
                    // runs through the outer finally.
                    try
                    {
                        File.WriteAllText(fileName, contents);
                        _logger.LogMessage(CfcDataManager.LogGroup, proc, string.Format("successfully wrote distribute contents to file {0}", fileName), TraceEventType.Information, AddTimeToLogMessage);
                    }
                    catch (Exception exc)
                    {
                        error = "distribute data writing failed, failed to write to file " + fileName + "\r\nException is " + exc.Message;
                        _logger.LogMessage(CfcDataManager.LogGroup, proc, error, TraceEventType.Error, AddTimeToLogMessage);
                    }
                }
                else
                {
                    error = "aborting writing of dcr file for distribute failure reason:, unable to find in Unit_Data_Set valid value for any of " + string.Join(",", unitidkeys);
                    _logger.LogMessage(CfcDataManager.LogGroup, proc, error, TraceEventType.Error, AddTimeToLogMessage);
                }
            }
            catch (Exception exc)
            {
                error = "distribute data writing failed, failed to write to file " + fileName + "\r\nException is " + exc.Message;
                _logger.LogMessage(CfcDataManager.LogGroup, proc, error, TraceEventType.Error, AddTimeToLogMessage);
            }
            finally
            {
                _logger.LogMessage(CfcDataManager.LogGroup, proc, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }

   
    #region network drive mapping for unc path
    /// <summary>
    /// Thin static wrappers over the Windows networking functions in mpr.dll; each method returns
    /// the raw Win32 result code.
    /// </summary>
    public class NetworkDrive
    {
        public enum ResourceScope : int
        {
            RESOURCE_CONNECTED = 1,
            RESOURCE_GLOBALNET = 2,
            RESOURCE_REMEMBERED = 3,
            RESOURCE_RECENT = 4,
            RESOURCE_CONTEXT = 5
        };

        public enum ResourceType : int
        {
            RESOURCETYPE_ANY = 0,
            RESOURCETYPE_DISK = 1,
            RESOURCETYPE_PRINT = 2,
            RESOURCETYPE_RESERVED = 3
        };

        public enum ResourceUsage : int
        {
            RESOURCEUSAGE_CONNECTABLE = 1,
            RESOURCEUSAGE_CONTAINER = 2,
            RESOURCEUSAGE_NOLOCALDEVICE = 4,
            RESOURCEUSAGE_SIBLING = 8,
            RESOURCEUSAGE_ATTACHED = 16,
            /// <summary>
            /// Combines flags 1, 2 and 16 into 19; SIBLING and NOLOCALDEVICE are not included.
            /// </summary>
            RESOURCEUSAGE_ALL =
            (RESOURCEUSAGE_CONNECTABLE | RESOURCEUSAGE_CONTAINER | RESOURCEUSAGE_ATTACHED)
        };

        public enum ResourceDisplayType : int
        {
            RESOURCEDISPLAYTYPE_GENERIC = 0x0,
            RESOURCEDISPLAYTYPE_DOMAIN = 0x01,
            RESOURCEDISPLAYTYPE_SERVER = 0x2,
            RESOURCEDISPLAYTYPE_SHARE = 0x3,
            RESOURCEDISPLAYTYPE_FILE = 0x4,
            RESOURCEDISPLAYTYPE_GROUP = 0x5,
            RESOURCEDISPLAYTYPE_NETWORK = 0x6,
            RESOURCEDISPLAYTYPE_ROOT = 0x7,
            RESOURCEDISPLAYTYPE_SHAREADMIN = 0x8,
            RESOURCEDISPLAYTYPE_DIRECTORY = 0x9,
            RESOURCEDISPLAYTYPE_TREE = 0xa,
            RESOURCEDISPLAYTYPE_NDSCONTAINER = 0xb
        };


        /// <summary>
        /// Sequential layout keeps the fields in the order the native structure expects, and a
        /// class is passed by reference to the native call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NETRESOURCE
        {
            public ResourceScope dwScope = 0;
            public ResourceType dwType = 0;
            public ResourceDisplayType dwDisplayType = 0;
            public ResourceUsage dwUsage = 0;
            public string lpLocalName = null;
            public string lpRemoteName = null;
            public string lpComment = null;
            public string lpProvider = null;
        }


        /// <summary>
        /// Passed as dwFlags by DisconnectNetworkDrive.
        /// </summary>
        public const int CONNECT_UPDATE_PROFILE = 0x00000001;
        /// <summary>
        /// Success code that the wrapper results can be compared with.
        /// </summary>
        public const int NO_ERROR = 0;

        /// <summary>
        /// Private; reached only through MapNetworkDrive.
        /// </summary>
        [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2")]
        static extern int WNetAddConnection2(NETRESOURCE lpNetResource, string lpPassword, string lpUsername, int dwFlags);

        [DllImport("mpr.dll", EntryPoint = "WNetGetConnectionW")]
        public static extern int WNetGetConnectionW(
          [MarshalAs(UnmanagedType.LPTStr)] string localName,
          [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
          ref int length);

        [DllImport("mpr.dll")]
        public static extern int WNetCancelConnection2(string lpName, int dwFlags, bool fForce);
        /// <summary>
        /// Only the local name, remote path and credentials are filled in; type, scope and usage
        /// stay 0, and dwFlags 0 requests no profile update. Returns the native result code.
        /// </summary>
        public static int MapNetworkDrive(string unc, string drive,
                  string user, string password)
        {
            NETRESOURCE myResource = new NETRESOURCE();
            myResource.lpLocalName = drive;
            myResource.lpRemoteName = unc;
            myResource.lpProvider = null;
            return WNetAddConnection2(myResource, password, user, 0);
        }

        /// <summary>
        /// The remote name is written into a 1000-character buffer that is discarded; only the
        /// status code reaches the caller.
        /// </summary>
        public static int GetConnectionStatus(string localName)
        {
            StringBuilder sb = new StringBuilder(1000);
            int length = 1000;
            return WNetGetConnectionW(localName, sb, ref length);
        }

        /// <summary>
        /// fForce true cancels the connection even if files on it are open.
        /// </summary>
        public static int DisconnectNetworkDrive(string localName)
        {
            return WNetCancelConnection2(localName, CONNECT_UPDATE_PROFILE, true);
        }
    }

    #endregion
}
