/*
 * Holds the board swap request and response as immutable structs of strings and converts them to
 * and from the generated service types. BoardSwapInput.ToServiceInput builds the query object that
 * is sent, and BoardSwapOutput.FromServiceOutput turns the returned result into plain strings.
 * Both structs take their equality and hash code from their ToString text, so two values are equal
 * exactly when their formatted name/value lists match. BoardSwapOutput.ToCodeList then picks the
 * non-blank key and code fields out of a response and files them by code type.
 */
namespace CyvaTec
{
    using System.Collections.Generic;
    using System.Linq;
    using CyvaTec.ServiceBoardSwapV1ProdInternal;

    /// <summary>
    /// Request data for the BoardSwapService.
    /// </summary>
    public struct BoardSwapInput
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// The six values are set only through the constructor, so a default(BoardSwapInput) leaves
        /// every one null, and ToServiceInput passes those nulls on unchanged.
        /// </summary>
        public string SerialNumber { get; private set; }
        public string MascId { get; private set; }
        public string RsdId { get; private set; }
        public string ServerTimeStamp { get; private set; }
        public string BuildType { get; private set; }
        public string RequestType { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoardSwapInput"/> struct.
        /// </summary>
        public BoardSwapInput(
            string serialNumber,
            string mascId,
            string rsdId,
            string serverTimeStamp,
            string buildType,
            string requestType)
            : this()
        {
            // The chained this() zero-initialises the struct first, because in C# versions before
            // 11 a struct constructor cannot call auto-property setters until every backing field
            // is assigned; each argument is then stored as given, null included.
            SerialNumber = serialNumber;
            MascId = mascId;
            RsdId = rsdId;
            ServerTimeStamp = serverTimeStamp;
            BuildType = buildType;
            RequestType = requestType;
        }

        /// <summary>
        /// Creates a new instance of Ws_BoardSwapQueryInput allowing the code to
        /// convert to require data without referencing CyvaTec.ServiceBoardSwapV1ProdInternal in
        /// the calling code.
        /// </summary>
        /// <returns>New instance of Ws_BoardSwapQueryInput.</returns>
        public Ws_BoardSwapQueryInput ToServiceInput()
        {
            // Copies each property one to one into the generated type, renaming only where the
            // service spells it differently (SerialNumber goes to SerialNo, MascId to MascID,
            // RsdId to RsdID); no value is checked or trimmed here.
            return new Ws_BoardSwapQueryInput
            {
                SerialNo = SerialNumber,
                MascID = MascId,
                RsdID = RsdId,
                ServerTimeStamp = ServerTimeStamp,
                BuildType = BuildType,
                RequestType = RequestType
            };
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Builds name/value pairs keyed by property name and hands them with the struct's type
            // name to Torlalio.Convert.ToString; the same text is what the wrapper logs and what
            // Equals and GetHashCode use.
            var values = new Dictionary<string, object>();
            values["SerialNumber"] = SerialNumber;
            values["MascId"] = MascId;
            values["RsdId"] = RsdId;
            values["ServerTimeStamp"] = ServerTimeStamp;
            values["BuildType"] = BuildType;
            values["RequestType"] = RequestType;
            return Torlalio.Convert.ToString(GetType().Name, values.ToList());
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Equality is textual: obj may be of any type, and the result is true whenever its
            // ToString text matches this struct's, so every property takes part through the
            // formatted string.
            return ToString().Equals(obj.ToString());
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hashes the same string Equals compares, so equal values always give equal hash
            // codes.
            return ToString().GetHashCode();
        }
    }

    /// <summary>
    /// Response data from the BoardSwapService.
    /// </summary>
    public struct BoardSwapOutput
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Every property is a string; ResponseCode and ResponseMessage carry the service's status,
        /// and AKey1, AKey2, MasterLockCode, NewSerialNumber and OneTimeLockCode are what
        /// ToCodeList reads.
        /// </summary>
        public string AKey1 { get; private set; }
        public string AKey2 { get; private set; }
        public string BuildType { get; private set; }
        public string CarrierName { get; private set; }
        public string DecimalMeid { get; private set; }
        public string DispatchedDate { get; private set; }
        public string MascId { get; private set; }
        public string MasterLockCode { get; private set; }
        public string NewSerialNumber { get; private set; }
        public string OldSerialNumber { get; private set; }
        public string OneTimeLockCode { get; private set; }
        public string PEsnValue { get; private set; }
        public string PmdId { get; private set; }
        public string ProgrammingFacilityName { get; private set; }
        public string RequestType { get; private set; }
        public string ResponseCode { get; private set; }
        public string ResponseMessage { get; private set; }
        public string RsdId { get; private set; }
        public string ShippingRegion { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoardSwapOutput"/> struct.
        /// </summary>
        public BoardSwapOutput(
            string aKey1,
            string aKey2,
            string buildType,
            string carrierName,
            string decimalMeid,
            string dispatchedDate,
            string mascId,
            string masterLockCode,
            string newSerialNumber,
            string oldSerialNumber,
            string oneTimeLockCode,
            string pEsnValue,
            string pmdId,
            string programmingFacilityName,
            string requestType,
            string responseCode,
            string responseMessage,
            string rsdId,
            string shippingRegion)
            : this()
        {
            // As in BoardSwapInput, the chained this() lets the setters run; each of the nineteen
            // arguments is stored as given, null included.
            AKey1 = aKey1;
            AKey2 = aKey2;
            BuildType = buildType;
            CarrierName = carrierName;
            DecimalMeid = decimalMeid;
            DispatchedDate = dispatchedDate;
            MascId = mascId;
            MasterLockCode = masterLockCode;
            NewSerialNumber = newSerialNumber;
            OldSerialNumber = oldSerialNumber;
            OneTimeLockCode = oneTimeLockCode;
            PEsnValue = pEsnValue;
            PmdId = pmdId;
            ProgrammingFacilityName = programmingFacilityName;
            RequestType = requestType;
            ResponseCode = responseCode;
            ResponseMessage = responseMessage;
            RsdId = rsdId;
            ShippingRegion = shippingRegion;
        }

        /// <summary>
        /// Creates a new instance of BoardSwapOutput from the data returned by the WCF service.
        /// </summary>
        /// <param name="output">The output of the WCF service.</param>
        /// <returns>New instance of BoardSwapOutput.</returns>
        public static BoardSwapOutput FromServiceOutput(
            Ws_BoardSwapQueryResult output)
        {
            // Maps the generated result field by field; the names differ for DespatchedDate to
            // DispatchedDate, MasterSubLockCode to MasterLockCode and ProgFacilityName to
            // ProgrammingFacilityName. ResponseCode is turned into text with ToString, so a
            // numeric code such as 0 becomes "0".
            return new BoardSwapOutput(
                output.aKey1,
                output.aKey2,
                output.BuildType,
                output.CarrierName,
                output.DecimalMEID,
                output.DespatchedDate,
                output.MascID,
                output.MasterSubLockCode,
                output.NewSerialNo,
                output.OldSerialNo,
                output.OneTimeLockCode,
                output.pESNValue,
                output.PmdID,
                output.ProgFacilityName,
                output.RequestType,
                //api change : Changed datatype from string to int.
                output.ResponseCode.ToString(),
                output.ResponseMsg,
                output.RsdID,
                output.ShippingRegion);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Lists all nineteen properties under their own names, so equality and the hash cover
            // the whole response.
            var values = new Dictionary<string, object>();
            values["AKey1"] = AKey1;
            values["AKey2"] = AKey2;
            values["BuildType"] = BuildType;
            values["CarrierName"] = CarrierName;
            values["DecimalMeid"] = DecimalMeid;
            values["DispatchedDate"] = DispatchedDate;
            values["MascId"] = MascId;
            values["MasterLockCode"] = MasterLockCode;
            values["NewSerialNumber"] = NewSerialNumber;
            values["OldSerialNumber"] = OldSerialNumber;
            values["OneTimeLockCode"] = OneTimeLockCode;
            values["PEsnValue"] = PEsnValue;
            values["PmdId"] = PmdId;
            values["ProgrammingFacilityName"] = ProgrammingFacilityName;
            values["RequestType"] = RequestType;
            values["ResponseCode"] = ResponseCode;
            values["ResponseMessage"] = ResponseMessage;
            values["RsdId"] = RsdId;
            values["ShippingRegion"] = ShippingRegion;
            return Torlalio.Convert.ToString(GetType().Name, values.ToList());
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Compared by formatted text, as in BoardSwapInput, so obj's type does not matter.
            return ToString().Equals(obj.ToString());
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Uses the same text as Equals, keeping equal values on equal hash codes.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Convert the keys in this structure to a list of Torlalio.Code values.
        /// </summary>
        /// <returns>List of Torlalio.Code values.</returns>
        public System.Collections.Generic.SortedList<IMoto.UnlockCode.CodeType, IMoto.UnlockCode> ToCodeList()
        {
            // The SortedList orders entries by CodeType, not by the order of the checks below, and
            // each of the five fields goes under its own CodeType member. For example, AKey1 =
            // "12", AKey2 = "  ", MasterLockCode = null, NewSerialNumber = "X1" and
            // OneTimeLockCode = "" gives two entries, A_Key1 and NewSerialNumber.
            var codes = new System.Collections.Generic.SortedList<IMoto.UnlockCode.CodeType, IMoto.UnlockCode>();
            if (CheckNotNullOrEmpty(AKey1))
            {
                var code = new IMoto.UnlockCode(IMoto.UnlockCode.CodeType.A_Key1, AKey1);
                codes.Add(code.Type, code);
            }

            if (CheckNotNullOrEmpty(AKey2))
            {
                var code = new IMoto.UnlockCode(IMoto.UnlockCode.CodeType.A_Key2, AKey2);
                codes.Add(code.Type, code);
            }

            // MasterLockCode is filed as D_Key and, further down, OneTimeLockCode as E_Key, so the
            // property names and code types do not match one to one.
            if (CheckNotNullOrEmpty(MasterLockCode))
            {
                var code = new IMoto.UnlockCode(IMoto.UnlockCode.CodeType.D_Key, MasterLockCode);
                codes.Add(code.Type, code);
            }

            if (CheckNotNullOrEmpty(NewSerialNumber))
            {
                var code = new IMoto.UnlockCode(IMoto.UnlockCode.CodeType.NewSerialNumber, NewSerialNumber);
                codes.Add(code.Type, code);
            }

            if (CheckNotNullOrEmpty(OneTimeLockCode))
            {
                var code = new IMoto.UnlockCode(IMoto.UnlockCode.CodeType.E_Key, OneTimeLockCode);
                codes.Add(code.Type, code);
            }

            return codes;
        }

        /// <summary>
        /// Compare value against null or Empty.
        /// </summary>
        /// <param name="value">String value, most likely a property in this structure.</param>
        /// <returns>True if value is not equal to string.Empty or null.</returns>
        private bool CheckNotNullOrEmpty(string value)
        {
            // Trimming only decides the test: "   " gives false, while " ab " gives true and is
            // stored with its spaces, since ToCodeList adds the untrimmed property.
            return value != null && value.Trim() != string.Empty;
        }
    }
}
