using Pritatro.DraleBex.Conversions;
using Pritatro.NexTestEquipment.TestSet;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using testcommandsharp;

namespace QualcommCommands
{
    public class FtmRfTestCommand : SubsystemDispatchCommand
    {
        #region Definitions/Enumerations

        /// <summary>
        /// Values are bit positions in the top-level error mask, starting at bit 0.
        /// </summary>
        protected enum CommandErrorCodeBit
        {
            FTM_RF_TEST_EC_SUB_ALLOC,
            FTM_RF_TEST_EC_SUB_RELEASE,
            FTM_RF_TEST_CMD_HANDLER_FAIL,
            FTM_RF_TEST_EC_NULL_PARAM,
            FTM_RF_TEST_EC_RSP_CREATION,
            FTM_RF_TEST_EC_BAD_CMD,
            FTM_RF_TEST_EC_BAD_CMD_HANDLER,
            FTM_RF_TEST_EC_UNCOMPRESS_FAIL,
            FTM_RF_TEST_EC_MALLOC_FAILURE
        }

        /// <summary>
        /// Values are bit positions in the subcommand error mask. Members without explicit values
        /// count up from 0 after the -1 entry, so INTERNAL_ERROR is bit 0.
        /// </summary>
        protected enum CommonSubcommandErrorCodeBit
        {
            SubcommandErrorCodeBit_NOT_SUPPORTED = -1,
            INTERNAL_ERROR,
            PROP_BAD_TYPE,
            PROP_BAD_VALUE,
            PROP_BAD_FORMAT,
            PROP_NULL_LIST,
            TECH_FAILURE,
            TECH_UNSUPPORTED,
            SUB_TECH_MISMATCH,
            MEMORY_ALLOCATION_FAILURE,
            SEE_PROPERTY_LIST = 31
        }

        public enum TechnologyType : int
        {
            CDMA,
            WCDMA,
            GSM,
            LTE,
            TD_SCDMA,
            CDMA_HDR,
            NR5GFR1,
            NR5GFR2
        }

        /// <summary>
        /// Spec Element_58 Sub id_2
        /// </summary>
        public enum SubscriptionIdType : int
        {
            FirstSubscriber = 0,
            SecondSubscriber = 1
        }

        public enum ContinuousModeType : int
        {
            Burst = 0,
            Continuous = 1
        }

        public enum UplinkModulationType : int
        {
            QPSK = 0,
            _16QAM,
            _64QAM,
            _256QAM
        }

        public enum NR5GTxWaveformType : int
        {
            /// <summary>
            /// Numbering starts at 1, and values 2 through 8 other than OFFSET_CW have no member.
            /// PUSCH and PUSCH_DFT_S follow RESERVED as 10 and 11.
            /// </summary>
            CW = 1,
            OFFSET_CW,
            RESERVED = 9,
            PUSCH,
            PUSCH_DFT_S
        }

        /// <summary>
        /// Each value is the bandwidth in kHz; _5MHz is 5000.
        /// </summary>
        public enum Nr5gBandwidthType : int
        {
            _5MHz = 5000,
            _10MHz = 10000,
            _15MHz = 15000,
            _20MHz = 20000,
            _25MHz = 25000,
            _30MHz = 30000,
            _40MHz = 40000,
            _50MHz = 50000,
            _60MHz = 60000,
            _80MHz = 80000,
            _90MHz = 90000,
            _100MHz = 100000,
            _200MHz = 200000,
            _400MHz = 400000,
            _800MHz = 800000,
            _1200MHz = 1200000,
            _1400MHz = 1400000
        }
        /// <summary>
        /// Each value is the spacing in Hz; _15kHz is 15000.
        /// </summary>
        public enum Nr5gSubCarrierSpace : int
        {
            _15kHz = 15000,
            _30kHz = 30000,
            _60kHz = 60000,
            _120kHz = 120000,
            _240kHz = 240000
        }

        public enum LteTxWaveformType : int
        {
            CW = 0,
            PUSCH,
            PUCCH,
            PRACH,
            SRS,
            UpPTS
        }

        /// <summary>
        /// These are ordinal indexes, unlike the kHz values in Nr5gBandwidthType.
        /// </summary>
        public enum LteBandwidthType : int
        {
            _1p4MHz = 0,
            _3MHz,
            _5MHz,
            _10MHz,
            _15MHz,
            _20MHz,
            _40MHz,
            _20MHzPlus20MHz
        }

        public enum GsmTxWaveformType : int
        {
            MCS1 = 0,
            MCS2,
            MCS3,
            MCS4,
            MCS5,
            MCS6,
            MCS7,
            MCS8,
            MCS9
        }

        public enum MeasurementOnState
        {
            On
        }

        public enum AntennaPathType
        {
            Use_RRA_CommandResponse = -999,
            Path0 = 0,
            Path1,
            Path2,
            Path3,
            Path4,
            Path5,
            Path6,
            Path7,
            Path8,
            Path9
        }

        public enum BurstPatternType
        {
            _0DL_0UL = 0,
            _1DL_1UL,
            _1DL_2UL
        }

        /// <summary>
        /// Properties of a property collection that are not parameters/data of FTM RF test 
        /// commands must specify this attribute.
        /// Specifying this attribute causes the ToIntegerList method to 
        /// skip over this property.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
        public class DoNotBuildPropertyIntoPayloadAttribute : Attribute
        {
            public DoNotBuildPropertyIntoPayloadAttribute()
                : base()
            {
            }
        }

        /// <summary>
        /// Base class for one group of typed properties. Derived classes expose properties whose
        /// names match the send and response type-ID enums, and the values are packed and unpacked
        /// by reflection over those names.
        /// </summary>
        public class PropertyCollectionBase
        {
            /// <summary>
            /// The enumeration types that map property names to property type IDs, one for 
            /// the properties sent with the command and one for the properties received in 
            /// the response.
            /// </summary>
            protected Type SendPropertyTypeEnumType = null;
            protected Type ResponsePropertyTypeEnumType = null;
            /// <summary>
            /// Dictionary is indexed by property ID (Command_Specific_Property_type_Id)
            /// specified in spec Element_28.
            /// 
            /// When this collection represents command send parameters or properties,
            /// the underlying property of this object will be nullable (and therefore
            /// can be unset).  This propery will only have items for the properties
            /// which are set.
            /// </summary>
            private SortedDictionary<uint, Int64> SendProperties = null;

            /// <summary>
            /// Dictionary is indexed by property ID (Command_Specific_Property_type_Id)
            /// specified in spec Element_28.
            /// 
            /// This dictionary contains the property values parsed from the response.
            /// </summary>
            private SortedDictionary<uint, Int64> ResponseProperties = null;

            /// <summary>
            /// Derived classes should set this field in their constructors to the order
            /// the properties need to be sent to the NexTest with the test command. 
            /// If the field is null, then the default method is used (which is sort
            /// by property ID).
            /// </summary>
            protected List<uint> PropertyOrder;

            /// <summary>
            /// The test command this collection belongs to; used for logging and
            /// error reporting.
            /// </summary>
            protected FtmRfTestCommand TestCommand;

            /// <summary>
            /// Convenience property that simply returns the count of the number of 
            /// property values in the collection that will be sent.
            /// </summary>
            public int SendPropertyCount
            {
                get
                {
                    if (this.SendProperties == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return this.SendProperties.Count;
                    }
                }
            }

            /// <summary>
            /// Convenience property that simply returns the count of the number of 
            /// property values in the collection returned by the NexTest.
            /// </summary>
            public int ResponsePropertyCount
            {
                get
                {
                    if (this.ResponseProperties == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return this.ResponseProperties.Count;
                    }
                }
            }

            /// <summary>
            /// Both enum types should be supplied. Building a payload reads the send enum, and
            /// parsing a response reads the response enum.
            /// </summary>
            public PropertyCollectionBase(Type sendPropertyTypeEnumType, Type responsePropertyTypeEnumType, 
                                          FtmRfTestCommand testCommand)
            {
                this.SendPropertyTypeEnumType = sendPropertyTypeEnumType;
                this.ResponsePropertyTypeEnumType = responsePropertyTypeEnumType;
                this.TestCommand = testCommand;
            }

            /// <summary>
            /// A list of property type IDs (whose matching enum name must be a property in the 
            /// derived class) that will indicate the start of a new collection of properties
            /// whenever the property type is received in a response.
            /// </summary>
            [DoNotBuildPropertyIntoPayloadAttribute]
            protected List<uint> PropertyTypesThatIndicateStartOfNewGroup { get; set; }

            #region ToSend

            /// <summary>
            /// Rebuilds SendProperties from scratch on every call, so a property cleared back to
            /// null since the last build is dropped instead of resent. A property is included only
            /// if it is writable, carries neither DoNotBuildPropertyIntoPayload nor
            /// TestCommandOutput, is non-null, and has a name defined in SendPropertyTypeEnumType.
            /// That enum's name is the only link between a property and its type ID, so renaming
            /// either side silently drops the property from the payload.
            /// </summary>
            protected void ToIntegerList()
            {
                Type send = this.SendPropertyTypeEnumType;

                /// re-construct this collection from scratch, so all available 
                /// parameters are added into the payload
                this.SendProperties = new SortedDictionary<uint, Int64>();
                foreach (PropertyInfo prop in this.GetType().GetProperties(BindingFlags.Public | 
                                                                           BindingFlags.Instance | 
                                                                           BindingFlags.NonPublic))
                {
                    if ((prop.CanWrite == true) && 
                        (prop.IsDefined(typeof(DoNotBuildPropertyIntoPayloadAttribute), true) == false) && 
                        (prop.IsDefined(typeof(TestCommandOutputAttribute), true) == false))
                    {
                        object value = prop.GetValue(this, null);

                        if ((value != null) && (Enum.IsDefined(send, prop.Name)))
                        {
                            /// the property type ID is looked up by the property name
                            UInt32 propID = (UInt32)Enum.Parse(send, prop.Name);

                            // Convert.ChangeType rounds fractional values to the nearest even
                            // integer, so a double of 23.5 is sent as 24 and 24.5 also as 24.
                            // Values outside the Int64 range throw OverflowException.
                            if (prop.PropertyType.IsPrimitive)
                            {
                                Int64 value64 = (Int64)Convert.ChangeType(value, typeof(Int64));
                                this.SendProperties.Add(propID, value64);
                            }
                            else
                            {
                                /// GetUnderlyingType returns null if the property type is not a nullable
                                /// type (i.e. '?'), in which case the GetType() method (defined in object)
                                /// should return what we need, which is the same type the underlying
                                /// variable is declared as.
                                Type underlyingType = Nullable.GetUnderlyingType(prop.PropertyType);

                                // A nullable property gets here only when it has a value, because
                                // null was filtered out above.
                                if (underlyingType != null)
                                {
                                    if (underlyingType.IsEnum)
                                    {
                                        /// get the type the enum is declared as
                                        object boxedValue = Convert.ChangeType(value, Enum.GetUnderlyingType(underlyingType));
                                        /// get this as one of the system types
                                        Int64 value64 = (Int64)Convert.ChangeType(boxedValue, typeof(Int64));
                                        this.SendProperties.Add(propID, value64);
                                    }
                                    else
                                    {
                                        Int64 value64 = (Int64)Convert.ChangeType(value, typeof(Int64));
                                        this.SendProperties.Add(propID, value64);
                                    }
                                }
                                else
                                {
                                    // A non-nullable, non-primitive, non-enum property (a string
                                    // or a class, for example) falls through both branches and is
                                    // never added to the payload.
                                    if (prop.PropertyType.IsEnum)
                                    {
                                        /// get the type the enum is declared as
                                        object boxedValue = Convert.ChangeType(value, Enum.GetUnderlyingType(prop.PropertyType));
                                        /// get this as one of the system type value specifier (anything that implements IConvertable)
                                        Int64 value64 = (Int64)Convert.ChangeType(boxedValue, typeof(Int64));

                                        this.SendProperties.Add(propID, value64);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            internal List<byte> ToSendByteArray()
            {
                // Logging and error reporting route through TestCommand, so building a payload
                // without one is rejected up front.
                if (this.TestCommand == null)
                {
                    /// if this operator is being used, then the test command field
                    /// must be set.
                    throw new NotSupportedException("FtmRfTestCommand.PropertyCollectionBase.ToIntegerList Method Error:  PropertyCollectionBase.TestCommand field is null.  This property collection must have an associated test command assigned using this TestCommand field.");
                }

                ToIntegerList();

                List<byte> bytes = new List<byte>();

                /// Check to see if the property order field has been set (in which case, it
                /// will override the default method here - which is to sort into the 
                /// enumeration definition property type ID sequence).
                if (this.PropertyOrder == null)
                {
                    /// default method
                    foreach (KeyValuePair<uint, Int64> keyValue in this.SendProperties)
                    {
                        AddPropertyToSendByteArray(keyValue.Key, keyValue.Value, ref bytes);
                    }
                }
                else
                {
                    // Only IDs listed in PropertyOrder are sent. A property that is set but
                    // missing from the list is silently left out, and a listed ID with no value is
                    // skipped.
                    foreach (uint propertyToSend in this.PropertyOrder)
                    {
                        Int64 value;
                        if (this.SendProperties.TryGetValue(propertyToSend, out value))
                        {
                            /// add the property only if it contains a value
                            AddPropertyToSendByteArray(propertyToSend, value, ref bytes);
                        }
                    }
                }

                return bytes;
            }

            /// <summary>
            /// Each property is written as a uint type ID followed by an Int64 value, which is the
            /// same 12-byte pair layout the response parser reads. IDs of 1000 and above are
            /// shifted down, so 1001 goes out as 1. Because of this, two IDs such as 1 and 1001 in
            /// one collection would produce the same wire ID.
            /// </summary>
            private void AddPropertyToSendByteArray(uint propertyTypeIndex, Int64 propertyValue, ref List<byte> bytes)
            {
                /// If the Property ID is greater than 1000, subtract out 1000 and send that 
                /// number instead.  EllaNo may use something like 1001 and the nextest software 
                /// may use 1 to refer to the same property.
                uint propertyTypeIndexToSend = propertyTypeIndex;
                if (propertyTypeIndex >= 1000)
                {
                    propertyTypeIndexToSend = propertyTypeIndex - 1000;
                }
                bytes.Add(propertyTypeIndexToSend);
                bytes.Add(propertyValue);

                // The name lookup uses the unshifted ID because that is the value defined in the
                // send enum; the logged TypeID is the shifted value that actually went on the
                // wire.
                string propertyName = this.PropertyTypeIdToName(propertyTypeIndex);
                this.Log("SendProperty",
                         string.Format("{0} = {1}     ( TypeID={2} )",
                                            propertyName,
                                            propertyValue,
                                            propertyTypeIndexToSend),
                         TraceEventType.Information);
            }

            #endregion
            #region Response

            /// <summary>
            /// Converts a list of bytes (UInt32 property type ID and Int64 value pairs) to integer values and stores
            /// the key/value pairs in an ordered dictionary (indexed by key) in this object instance.
            /// </summary>
            /// <param name="responseDataBytes"></param>
            /// <param name="startByteIndex"></param>
            protected int ConvertResponseDataStreamToIntegerList(List<byte> responseDataBytes, int startByteIndex)
            {
                // ResponseProperties is replaced on every call, so each collection holds only the
                // group it parsed. A type ID repeated within one group makes Add throw
                // ArgumentException.
                this.ResponseProperties = new SortedDictionary<uint, Int64>();

                /// parse through the data stream.  If the data stream ends in the middle of a
                /// property, then return.
                int index = startByteIndex;
                bool done = false;
                while (done == false)
                {
                    // Needs a full 12-byte pair (4-byte ID plus 8-byte value). Trailing bytes
                    // shorter than that are left unread and end the group. Example: starting at 20
                    // with 44 bytes available, pairs are read at 20 and 32, and 44 is returned.
                    if ((index + 12) <= responseDataBytes.Count)
                    {
                        UInt32 key = responseDataBytes.ToUInt32(index);
                        // A group-start ID ends this collection only after at least one property
                        // has been stored, so the first property of a group may itself be a
                        // group-start ID. The returned index then points at that ID, and the next
                        // collection starts parsing there.
                        if ((this.PropertyTypesThatIndicateStartOfNewGroup != null) &&
                            (this.PropertyTypesThatIndicateStartOfNewGroup.Contains(key) == true) &&
                            (this.ResponseProperties.Count > 0))
                        {
                            /// end loop
                            done = true;
                        }
                        else
                        {
                            /// add items
                            Int64 value = responseDataBytes.ToInt64(index + 4);
                            this.ResponseProperties.Add(key, value);

                            /// incrment index - each property is exactly 12 bytes,
                            /// a 4 byte type ID followed by an 8 byte value.
                            index += 12;
                        }
                    }
                    else
                    {
                        /// end loop
                        done = true;
                    }
                }

                // This is the index of the first unconsumed byte: either the next group's start ID
                // or the end of the usable data.
                return index;
            }

            /// <summary>
            /// Response IDs with no name in ResponsePropertyTypeEnumType, or whose name matches no
            /// property on the derived class, are ignored without error. Enum.IsDefined is given a
            /// uint, so that enum must also have a uint underlying type or it throws.
            /// </summary>
            protected void ToPropertyValues()
            {
                Type send = this.ResponsePropertyTypeEnumType;
                Type seenByChild = this.GetType();

                foreach (KeyValuePair<uint, Int64> keyValue in this.ResponseProperties)
                {
                    if (Enum.IsDefined(send, keyValue.Key))
                    {
                        string propertyName = Enum.ToObject(send, keyValue.Key).ToString();

                        PropertyInfo prop = seenByChild.GetProperty(propertyName,
                                                                    BindingFlags.Public |
                                                                    BindingFlags.Instance |
                                                                    BindingFlags.NonPublic);

                        if (prop != null)
                        {
                            /// GetUnderlyingType returns null if the property type is not a nullable
                            /// type (i.e. '?' suffix), in which case the GetType() method (defined in object)
                            /// should return what we need, which is the same type the underlying
                            /// variable is declared as.  Without the '?', the property is not nullable 
                            /// so the compiler would ban the assigment of null into the property.
                            Type propertyType = Nullable.GetUnderlyingType(prop.PropertyType);
                            if (propertyType == null)
                            {
                                propertyType = prop.PropertyType;
                            }

                            try
                            {
                                object value = null;
                                if (propertyType.IsEnum)
                                {
                                    // Enum.ToObject does not range-check, so a value with no
                                    // defined member is still stored, as a bare number.
                                    value = Enum.ToObject(propertyType, keyValue.Value);
                                }
                                else
                                {
                                    // A value outside the target type's range throws
                                    // OverflowException here, which the catch below turns into a
                                    // ResponseDataError.
                                    value = Convert.ChangeType(keyValue.Value, propertyType);
                                }
                                prop.SetValue(this, value, null);

                                this.Log("ResponseProperty", 
                                         string.Format("{0} = {1}     ( TypeID={2} )",
                                                        prop.Name, value, keyValue.Key),
                                         TraceEventType.Information);
                            }
                            catch (Exception exc)
                            {
                                this.Log("ResponseProperty", 
                                         string.Format("{0} ERROR = {1}",
                                                        prop.Name, exc.Message),
                                         TraceEventType.Information);

                                string message = string.Format("Error setting property '{0}' with value of '{1}': {2}",
                                                                prop.Name, keyValue.Value, exc.Message);
                                /// since unexpected data is a pretty big problem, go ahead and cancel the upper 
                                /// test sequence this command is running in.
                                throw new TestCommandException(TestCommandResponseCode.ResponseDataError,
                                                               /// 'this' reference is for the lower level test command object
                                                               this.TestCommand,
                                                               message,
                                                               TraceEventType.Critical);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Parsing and assignment happen in this order because ToPropertyValues walks the
            /// dictionary filled by the conversion step. The return value lets the caller hand the
            /// next collection its start index.
            /// </summary>
            internal int ParseResponseData(List<byte> responseDataBytes, int startByteIndex)
            {
                /// startByteIndex is the location just after the parameter type count 
                /// element in the response data.
                int nextByteIndexAvailable = this.ConvertResponseDataStreamToIntegerList(responseDataBytes, startByteIndex);

                this.ToPropertyValues();

                return nextByteIndexAvailable;
            }

            #endregion
            #region Utilities

            private string PropertyTypeIdToName(uint propertyTypeID)
            {
                string propertyName = null;
                // Returns null for an ID not defined in the send enum, so such a property is
                // logged with an empty name.
                if (Enum.IsDefined(this.SendPropertyTypeEnumType, propertyTypeID))
                {
                    propertyName = Enum.ToObject(this.SendPropertyTypeEnumType, propertyTypeID).ToString();
                }
                return propertyName;
            }

            /// <summary>
            /// A collection without a TestCommand logs nothing rather than failing.
            /// </summary>
            protected void Log(string logGroup, string message, TraceEventType logLevel)
            {
                if (this.TestCommand != null)
                {
                    this.TestCommand.Log(logGroup, message, logLevel);
                }
            }

            #endregion
        }

        #endregion
        #region Member Variables

        /// <summary>
        /// This is 8 when the response command code is 0x80 and 0 otherwise. It is added to every
        /// fixed response offset, so with the 8-byte shift ResponseLength is read at 14 instead of
        /// 6.
        /// </summary>
        private int ResponseByteOffsetForSubsystemDispatchV2 = 0;

        /// <summary>
        /// Remains -1 until AddHeader runs, so PerformPostBuildTasks would index out of range if it
        /// were called first.
        /// </summary>
        private int RequestLengthByteIndex = -1;

        #endregion
        #region Constructor

        public FtmRfTestCommand()
            : base()
        {
            this.OpCodeGroup = testcommandsharp.OpCodeGroupType.QualcommFtmRfTest;
            this.SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            this.RfModeId = FTM_Mode_Id_Enum.FTM_MODE_FTM_RF_TEST;
            // Packet version 0 is the default. Derived commands may set another version before
            // building.
            this.CommandSendPacketVersion = 0;
        }

        #endregion
        #region Command Send Properties (and their public accessors)

        [TestCommandInput]
        protected FTM_Mode_Id_Enum RfModeId { get; set; }

        [TestCommandInput]
        protected FTM_RF_TEST_Command_Enum_Type RfSubCommand { get; set; }

        /// <summary>
        /// (package) Variable corresponds to the uRequestLength from spec Text_58, 
        /// element_2.  It is declared as a short (spec Element_24).
        /// </summary>
        [TestCommandInput]
        protected ushort RequestLength { get; set; }

        /// <summary>
        /// (package) Variable corresponds to the uCommandPacketVersion from spec Text_58
        /// element_1.
        /// </summary>
        [TestCommandInput]
        protected uint CommandSendPacketVersion { get; set; }

        [TestCommandInput]
        public uint SendNumberOfProperties { get; protected set; }

        /// <summary>
        /// This is simply a convenient initialization override.
        /// </summary>
        [TestCommandInput]
        public override string OpCode
        {
            get
            {
                // The subcommand is shown as four uppercase hex digits, so subcommand 5 reads
                // "0005". The setter ignores assignments, so the value always follows
                // RfSubCommand.
                return ((ushort)this.RfSubCommand).ToString("X4");
            }
            protected set // necessary since the base property is virtual
            {
                /// nothing to do
            }
        }

        #endregion
        #region Command Response Properties (and their public accessors)

        [TestCommandOutput]
        public ushort ResponseLength { get; private set; }

        [TestCommandOutput]
        public uint CommandResponsePacketVersion { get; private set; }

        [TestCommandOutput]
        protected uint CommandErrorCodeBitMask { get; set; }

        /// <summary>
        /// Only present when there is a subcommand in the response.
        /// </summary>
        [TestCommandOutput]
        public uint SubcommandResponsePacketVersion { get; private set; }

        /// <summary>
        /// Only present when there is a subcommand in the response.
        /// </summary>
        [TestCommandOutput]
        public uint SubcommandErrorCodeBitMask { get; private set; }

        [TestCommandOutput]
        public uint ResponseNumberOfProperties { get; protected set; }

        #endregion
        #region Test Command Methods 

        /// <summary>
        /// The header is written as: command code, subsystem ID, mode ID, subcommand, length
        /// placeholder, zero status, zero uint, then packet version. The byte sizes come from the
        /// cast types: one byte for subsystem, ushort for mode, subcommand, length and status, and
        /// uint for the last two.
        /// </summary>
        protected override void AddHeader()
        {
            this.SubsystemCommandCode = (ushort)this.RfModeId;
            this.SendDataBytes.Add(this.CommandCode);
            this.SendDataBytes.Add((byte)this.SubsystemId);
            this.SendDataBytes.Add((ushort)this.RfModeId);
            this.SendDataBytes.Add((ushort)this.RfSubCommand);

            /// The length isn't set here, because the outer 
            /// Execute or GetCommandString methods need to call
            /// PerformPostBuildTasks first.
            this.RequestLengthByteIndex = this.SendDataBytes.Count;
            // This is only a placeholder. PerformPostBuildTasks overwrites these two bytes once
            // the whole payload is built.
            this.SendDataBytes.Add(this.RequestLength);

            this.SendDataBytes.Add((ushort)0); // status always 0

            /// Spec 80-V9545-26 AB element_3
            this.SendDataBytes.Add(0u);
            this.SendDataBytes.Add(this.CommandSendPacketVersion);
        }

        /// <summary>
        /// Must run after the full payload is built and after AddHeader has recorded
        /// RequestLengthByteIndex.
        /// </summary>
        protected override void PerformPostBuildTasks()
        {
            /// update the length
            this.RequestLength = (ushort)this.SendDataBytes.Count;

            /// Handle 0x7D 0x5E and 0x7D 0x5D
            ushort counter = 0;
            for (int i = 0; i < this.SendDataBytes.Count - 1; i++)
            {
                if (this.SendDataBytes[i] == 0x7D)
                {
                    if ((this.SendDataBytes[i + 1] == 0x5D) || (this.SendDataBytes[i + 1] == 0x5E))
                        counter++;
                }
            }
            this.RequestLength -= counter;

            // The ushort is expanded through the same List<byte>.Add conversion used for the
            // header, so the two bytes written back keep the header's byte order.
            List<byte> lengthBytes = new List<byte>();
            lengthBytes.Add(RequestLength);
            this.SendDataBytes[RequestLengthByteIndex] = lengthBytes[0];
            this.SendDataBytes[RequestLengthByteIndex + 1] = lengthBytes[1];
        }

        /// <summary>
        /// Overrides method in SubsystemDispatchCommand.
        /// </summary>
        protected override void ParseResponseHeaderAndValidate()
        {
            base.ParseResponseHeaderAndValidate();

            // The shift is decided from the command code after the base class has parsed the
            // header, so that parse must come first.
            if (CommandCode == 0x80)
                ResponseByteOffsetForSubsystemDispatchV2 = 8;
            else
                ResponseByteOffsetForSubsystemDispatchV2 = 0;

            // The 25-byte minimum (plus any shift) covers the fixed header through the top-level
            // error mask read at offset 18.
            if (this.ReceivedDataBytes.Count < (25 + ResponseByteOffsetForSubsystemDispatchV2))
            {
                throw new TestCommandException(TestCommandResponseCode.DiagResponseSizeInconsistentWithCommand,
                                               this,
                                               string.Empty,
                                               TraceEventType.Error);
            }
            this.ResponseLength = this.ReceivedDataBytes.ToUInt16(6 + ResponseByteOffsetForSubsystemDispatchV2);
            /// skip over spec element 4 (status word)
            this.CommandResponsePacketVersion = this.ReceivedDataBytes.ToUInt32(14 + ResponseByteOffsetForSubsystemDispatchV2);
            this.CommandErrorCodeBitMask = this.ReceivedDataBytes.ToUInt32(18 + ResponseByteOffsetForSubsystemDispatchV2);
        }

        protected override void ParseResponseData()
        {
            string errorMessage = null;
            string commandErrorCodes = null;
            string subcommandErrorCodes = null;

            base.ParseResponseData();

            // The subcommand version and mask are read only when at least 30 bytes (plus shift)
            // arrived. Otherwise both keep their earlier values, which are 0 on a fresh command.
            if (this.ReceivedDataBytes.Count >= (30 + ResponseByteOffsetForSubsystemDispatchV2))
            {
                this.SubcommandResponsePacketVersion = this.ReceivedDataBytes.ToUInt32(22 + ResponseByteOffsetForSubsystemDispatchV2);
                this.SubcommandErrorCodeBitMask = this.ReceivedDataBytes.ToUInt32(26 + ResponseByteOffsetForSubsystemDispatchV2);
            }

            // Error masks are checked before the final size check, so a short reply that still
            // carries a failing top-level mask is reported as a command failure rather than a size
            // error.
            if (CommandErrorCodeBitMask != 0)
                commandErrorCodes = BuildErrorMessage(CommandErrorCodeBitMask, false);
            if (SubcommandErrorCodeBitMask != 0)
                subcommandErrorCodes = BuildErrorMessage(SubcommandErrorCodeBitMask, true);


            TestCommandResponseCode errorCode = TestCommandResponseCode.NoError;
            if ((CommandErrorCodeBitMask != 0) && (SubcommandErrorCodeBitMask == 0))
            {
                errorCode = TestCommandResponseCode.FtmRfTestCommandResponseTopLevelErrorCodeBitMaskIndicatesCommandFailed;
                errorMessage = string.Format("FTM RF test command response top-level error code bit mask indicates command failed; the following are the error codes received: {0}",
                                             commandErrorCodes);
            }
            else if ((CommandErrorCodeBitMask == 0) && (SubcommandErrorCodeBitMask != 0))
            {
                errorCode = TestCommandResponseCode.FtmRfTestCommandResponseSubcommandLevelErrorCodeBitMaskIndicatesCommandFailed;
                errorMessage = string.Format("FTM RF test command response sub-command error code bit mask indicates command failed; the following are the error codes received: {0}",
                                             subcommandErrorCodes);
            }
            else if ((CommandErrorCodeBitMask != 0) && (SubcommandErrorCodeBitMask != 0))
            {
                errorCode = TestCommandResponseCode.FtmRfTestCommandResponseTopLevelAndSubcommandErrorCodeBitMasksIndicateCommandFailed;
                errorMessage = string.Format("FTM RF test command response top-level and sub-command error code bit masks indicate command failed; the following are the error codes received: {0} | {1}",
                                             commandErrorCodes, subcommandErrorCodes);
            }

            if (errorCode != TestCommandResponseCode.NoError)
            {
                this.Log("ParseResponseData", errorMessage, TraceEventType.Error);
               throw new TestCommandException(errorCode, this, errorMessage, TraceEventType.Error);
           }

            // A reply with clean masks but no subcommand fields is still rejected as inconsistent
            // in size.
            if (this.ReceivedDataBytes.Count < (30 + ResponseByteOffsetForSubsystemDispatchV2))
            {
                throw new TestCommandException(TestCommandResponseCode.DiagResponseSizeInconsistentWithCommand,
                                               this,
                                               string.Empty,
                                               TraceEventType.Error);
            }
        }

        /// <summary>
        /// Derived commands override this to name their own subcommand bits. Returning null or an
        /// empty string falls back to CommonSubcommandErrorCodeBit.
        /// </summary>
        protected virtual string ConvertSubcommandErrorCodeBitIndexToName(int errorCodeBitIndex)
        {
            /// returning null from an overridden method is the derived command object's way of
            /// saying "I did not update the message items because I didn't recognize them, 
            /// continue with the processing the base object's method and use the common 
            /// subcomand error code bit names."
            return null;
        }

        /// <summary>
        /// Returns null for a bit index that has no member in the given enum.
        /// </summary>
        protected string ConvertErrorCodeBitIndexToName(int errorCodeBitIndex, Type enumType)
        {
            if (Enum.IsDefined(enumType, errorCodeBitIndex))
            {
                return Enum.ToObject(enumType, errorCodeBitIndex).ToString();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Bit i maps to enum value i, counting from the least significant bit. Example: a
        /// top-level mask of 0x5 yields "FTM_RF_TEST_EC_SUB_ALLOC | FTM_RF_TEST_EC_NULL_PARAM".
        /// Returns null for a mask of 0.
        /// </summary>
        private string BuildErrorMessage(uint errorCodeBitMask, bool isSubcommandErrorBitMask)
        {
            string cn = null;
            string message = null;

            if (errorCodeBitMask != 0)
            {
                // Converting through long gives the binary digits without a sign, so bit 31
                // appears as a '1' at index 31.
                string b = Convert.ToString((long)errorCodeBitMask, 2);
                for (int i = 0; i < b.Length; i++)
                {
                    if (b[b.Length - 1 - i] == '1')
                    {
                        if (isSubcommandErrorBitMask)
                        {
                            cn = this.ConvertSubcommandErrorCodeBitIndexToName(i);
                            if (string.IsNullOrEmpty(cn))
                            {
                                // Bit 31 resolves to SEE_PROPERTY_LIST. The -1 member can never
                                // match, because bit indexes start at 0.
                                cn = this.ConvertErrorCodeBitIndexToName(i, typeof(CommonSubcommandErrorCodeBit));
                            }
                        }
                        else
                        {
                            cn = this.ConvertErrorCodeBitIndexToName(i, typeof(CommandErrorCodeBit));
                        }

                        if (string.IsNullOrEmpty(cn))
                        {
                            // Set bits with no name are still listed by index, so no failure bit
                            // is dropped from the message.
                            cn = string.Format("Undefined error code bit value of {0}", i);
                        }

                        if (string.IsNullOrEmpty(message))
                        {
                            message = cn;
                        }
                        else
                        {
                            message = string.Format("{0} | {1}", message, cn);
                        }
                    }
                }
            }
            return message;
        }
        #endregion
        #region Utility
           
        /// <summary>
        /// SignalType.NONE maps to CDMA. Any signal type not listed throws NotSupportedException
        /// rather than falling back to a default.
        /// </summary>
        protected static TechnologyType ToTechnologyType(SignalType signalType)
        {
            if ((signalType == SignalType.LTE_FDD) ||
                (signalType == SignalType.LTE_TDD))
            {
                return TechnologyType.LTE;
            }
            else if ((signalType == SignalType.WCDMA) ||
                     (signalType == SignalType.WCDMA_HSDPA) ||
                     (signalType == SignalType.WCDMA_HSPA) ||
                     (signalType == SignalType.WCDMA_HSPA_PLUS))
            {
                return TechnologyType.WCDMA;
            }
            else if ((signalType == SignalType.NONE) ||
                     (signalType == SignalType.CDMA2000))
            {
                return TechnologyType.CDMA;
            }
            else if ((signalType == SignalType.EVDO_REV0) ||
                     (signalType == SignalType.EVDO_REVA))
            {
                return TechnologyType.CDMA_HDR;
            }
            else if (signalType == SignalType.TD_SCDMA)
            {
                return TechnologyType.TD_SCDMA;
            }
            else if ((signalType == SignalType.GSM) ||
                     (signalType == SignalType.EDGE))
            {
                return TechnologyType.GSM;
            }
            else if (signalType == SignalType.NR5GFR1)
            {
                return TechnologyType.NR5GFR1;
            }
            else if (signalType == SignalType.NR5GFR2)
            {
                return TechnologyType.NR5GFR2;
            }
            else
            {
                throw new NotSupportedException(string.Format("FtmRfTestCommand.ToTechnologyType error:  Signal type '{0}' is not supported", signalType));
            }
        }
        #endregion
        #region SelfTest

        /// <summary>
        /// The ReceivedDataBytes assigned before Execute supply canned reply bytes for the command
        /// under test.
        /// </summary>
        public static void SelfTest()
        {
            RecommendedRadioAllocation recommendedRadioAllocation = new RecommendedRadioAllocation();
            // Clearing first makes the single added collection index 0.
            recommendedRadioAllocation.Properties.Clear();
            recommendedRadioAllocation.AddPropertyCollection();
            recommendedRadioAllocation.Properties[0].SubscriptionIndex = SubscriptionIdType.FirstSubscriber;
            recommendedRadioAllocation.Properties[0].Signal = SignalType.LTE_FDD;
            recommendedRadioAllocation.Properties[0].CarrierIndex = 0;
            recommendedRadioAllocation.Properties[0].Band = RfBand.BAND_4;
            recommendedRadioAllocation.Properties[0].Channel = 19950;
            recommendedRadioAllocation.Properties[0].Bandwidth = LteBandwidthType._10MHz;
            recommendedRadioAllocation.Properties[0].RxTxIndicator = RecommendedRadioAllocation.RxTxIndicatorType.Tx;
            recommendedRadioAllocation.Properties[0].ChainIndex = RecommendedRadioAllocation.RfChainType.PrimaryRxTx;
            recommendedRadioAllocation.Properties[0].ReasonType = RecommendedRadioAllocation.ReasonType.RegularTraffic;
            recommendedRadioAllocation.Properties[0].ResourceType = RecommendedRadioAllocation.ResourceType.ChainWithBestPerformance;

            recommendedRadioAllocation.Execute();

            RadioConfig radioConfig = new RadioConfig();
            radioConfig.SubscriptionId = SubscriptionIdType.FirstSubscriber;
            radioConfig.Technology = SignalType.LTE_FDD;
            radioConfig.AddPropertyCollection();
            radioConfig.Properties[0].Channel = 650;
            radioConfig.Properties[0].Bandwidth = LteBandwidthType._20MHz;
            radioConfig.Properties[0].Band = RfBand.BAND_4;
            radioConfig.Properties[0].TxCarrierIndex = 5;
            radioConfig.Properties[0].UserFrequencyAdjust = 250;
            radioConfig.Properties[0].PrimaryRfmDevice = 8;
            string val = "4B0B69000100123400000000000001000000000000000400000000000000030000" +
                "00020000000500000000000000030000000800000000000000" +
                "0E000000FF00000000000000EEFC7E";

            radioConfig.ReceivedDataBytes = Conversion.HexStringToBytes(val);
            radioConfig.Execute();

            /* TxControl testing */
            TxControl txControl = new TxControl();
            txControl.Technology = SignalType.LTE_FDD;
            txControl.SubscriptionId = SubscriptionIdType.FirstSubscriber;
            txControl.AddPropertyCollection();
            txControl.Properties[0].TxAction = TxControl.ActionType.EnableTx;
            /// Hard code the params to something valid for the purposes of self test.
            txControl.Properties[0].TxCarrierIndex = 1;
            txControl.Properties[0].LteTxWaveform = LteTxWaveformType.PUSCH;
            txControl.Properties[0].TxPower = 23.5;
            txControl.Execute();

            RxMeasure rxMeasure = new RxMeasure();
            rxMeasure.AddPropertyCollection();
            rxMeasure.Properties[0].RfmDevice = 57;
            rxMeasure.Properties[0].RxCarrierIndex = 22;
            rxMeasure.Properties[0].ReportLnaGainState = MeasurementOnState.On;
            rxMeasure.Properties[0].MeasureEstimatedSensitivity = MeasurementOnState.On;
            val = "4B0B69000200123400000000000001000000000000000400000000000000020000000500000002000000000000000A00000090FFFFFFFFFFFFFFF1597E";
            rxMeasure.ReceivedDataBytes = Conversion.HexStringToBytes(val);
            rxMeasure.Execute();
            var estimatedSensitivityDbm = rxMeasure.Properties[0].EstimatedSensitivity;
        }
        #endregion
    }
}
