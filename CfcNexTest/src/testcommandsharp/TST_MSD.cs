/*
 * Builds the payload for memory-card and storage test actions and decodes the fields each action
 * returns. Build writes MsdAction as four hex digits, and MsdDeviceId the same way except for
 * ReadLPDDRMemory. It then adds the inputs that action needs at fixed widths and hands the string
 * to the base Build overload. ParseResponseData branches on the same MsdAction to fill the output
 * properties, so MsdAction must still hold the action that was sent. Outputs are never cleared
 * between runs, so an action that parses nothing leaves earlier values in place.
 */
using System;

namespace testcommandsharp
{
    #region NexTestInterfacing

    /// <summary>
    /// Memory card and storage command 0C1B. The action and device id are each 4 hex digits,
    /// followed by action-specific fields.
    /// </summary>
    public class TST_MSD : testcommandclass
    {
        #region Enum

        /// <summary>
        /// None of these codes is zero, so the default MsdAction of 0 reaches the default branch of
        /// Build, and nothing is built.
        /// </summary>
        public enum Action : int
        {
            ReadMsdData32bitAddress = 0x2,
            DetectMsdStatus = 0x3,
            ReadMsdData64bitAddress = 0x5,
            PhysicalMsdDetect = 0x6,
            FormatMsd = 0x10,
            MountMsd = 0x11,
            ReadLPDDRMemory = 0x07
        }

        public enum DeviceId : int
        {
            ExternalDevice = 0x0,
            Ram = 0x1,
            DiskOnChip = 0x2,
            Nand = 0x3,
            MegaSim = 0x4,
            Emmc = 0x5,
            EEPROM = 0x6,
            UFS = 0x7
        }

        public enum FileSystemType : int
        {
            SystemDefault = 0x0,
            Fat16 = 0x1,
            Fat32 = 0x2
        }

        public enum FormatLevel : byte
        {
            Quick = 0x0,
            Full = 0x1
        }

        public enum MountOption : byte
        {
            SystemDefault = 0x0
        }

        public enum MsdDetection : byte
        {
            NoMsdDetected = 0x0,
            MsdDetected = 0x1
        }

        public enum DeviceType : int
        {
            Mmc = 0x0,
            SdOrTfr = 0x1,
            DoC = 0x2,
            Ram = 0x3,
            Nand = 0x4,
            UFS = 0x5
        }

        public enum Memory : int
        {
            Mr5 = 0x0,
            Mr6 = 0x1,
            Mr7 = 0x2,
            Mr8 = 0x3,
            MemoryInfo = 0x4
        }
        #endregion

        #region Properties - Test Command - Input

        [TestCommandInput]
        public TST_MSD.Action MsdAction { get; set; }

        /// <summary>
        /// ExternalDevice is also the enum's zero value, so an unset property still sends "0000".
        /// </summary>
        [TestCommandInput(DefaultValue = TST_MSD.DeviceId.ExternalDevice)]
        public TST_MSD.DeviceId MsdDeviceId { get; set; }

        [TestCommandInput]
        public TST_MSD.FileSystemType MsdFileSystemType { get; set; }

        [TestCommandInput]
        public TST_MSD.FormatLevel MsdFormatLevel { get; set; }

        [TestCommandInput]
        public TST_MSD.MountOption MsdMountOption { get; set; }

        /// <summary>
        /// Sent as exactly 8 hex digits. A negative value is written in two's complement, so -1
        /// gives "FFFFFFFF".
        /// </summary>
        [TestCommandInput]
        public int StartAddress32bit { get; set; }

        [TestCommandInput]
        public Int64 StartAddress64bit { get; set; }

        [TestCommandInput]
        public int NumberOfBytesToRead { get; set; }

        /// <summary>
        /// Only ReadLPDDRMemory uses this value. It sends it as two hex digits with no device id.
        /// </summary>
        [TestCommandInput]
        public TST_MSD.Memory MsdMemroy { get; set; }

        #endregion

        #region Properties - Test Command - Output

        [TestCommandOutput]
        public TST_MSD.MsdDetection MsdDetectStatus { get; private set; }

        [TestCommandOutput]
        public TST_MSD.DeviceType MsdDeviceType { get; private set; }

        [TestCommandOutput]
        public int MsdCapacityInKbytes { get; private set; }

        [TestCommandOutput]
        public int MsdSerialNumber { get; private set; }

        /// <summary>
        /// This count comes from the reply's count field and is not copied from
        /// NumberOfBytesToRead.
        /// </summary>
        [TestCommandOutput]
        public int NoOfBytesRead { get; private set; }

        [TestCommandOutput]
        public string MsdDataRead { get; private set; }

        #endregion



        #region Constructor

        public TST_MSD()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0C1B";
            // MsdDataRead starts empty rather than null, so it can be read before any data action
            // has run.
            MsdDataRead = string.Empty;
        }

        #endregion

        #region Build and Execute

        public override int Build()
        {
            switch (MsdAction)
            {
                case Action.ReadMsdData32bitAddress:
                    // For example, Emmc, start address 0x1000 and 0x200 bytes give "0002" + "0005"
                    // + "00001000" + "0200".
                    return Build(((int)MsdAction).ToString("X4") + ((int)MsdDeviceId).ToString("X4") + this.StartAddress32bit.ToString("X8") + this.NumberOfBytesToRead.ToString("X4"));
                case Action.DetectMsdStatus:
                    return Build(((int)MsdAction).ToString("X4") + ((int)MsdDeviceId).ToString("X4"));
                case Action.ReadMsdData64bitAddress:
                    // The 64-bit address uses 16 hex digits. The length uses 4, so counts above
                    // 0xFFFF produce more digits and shift the payload.
                    return Build(((int)MsdAction).ToString("X4") + ((int)MsdDeviceId).ToString("X4") + this.StartAddress64bit.ToString("X16") + this.NumberOfBytesToRead.ToString("X4"));
                case Action.PhysicalMsdDetect:
                    return Build(((int)MsdAction).ToString("X4") + ((int)MsdDeviceId).ToString("X4"));
                case Action.FormatMsd:
                    // Casting to the underlying integer formats the value as hex. For example, Fat32 gives
                    // "02".
                    return Build(((int)MsdAction).ToString("X4") + ((int)MsdDeviceId).ToString("X4") + ((int)this.MsdFileSystemType).ToString("X2") + ((byte)this.MsdFormatLevel).ToString("X2"));
                case Action.MountMsd:
                    return Build(((int)MsdAction).ToString("X4") + ((int)MsdDeviceId).ToString("X4") + ((byte)this.MsdMountOption).ToString("X2"));
                case Action.ReadLPDDRMemory:
                    // For example, Mr7 gives "000702": the action code, then 0x2 as two digits,
                    // with no device id field.
                    return Build(((int)MsdAction).ToString("X4") + ((int)MsdMemroy).ToString("X2"));

                default:
                    return 0;
            }
        }

        protected override void ParseResponseData(string responseData)
        {
            switch (MsdAction)
            {
                case Action.ReadMsdData32bitAddress:
                    {
                        // The count comes from 2 bytes at offset 0, and the data starts at offset
                        // 4. Each byte is 2 hex characters, hence the doubling.
                        NoOfBytesRead = GetTestCommandDataByte(0, 2);
                        // For example, a count of 16 reads 32 characters starting at offset 4.
                        MsdDataRead = GetTestCommandDataStringHex(4, NoOfBytesRead * 2);
                    }
                    break;

                case Action.DetectMsdStatus:
                    {
                        // Any nonzero status counts as detected. Only then are type, capacity and
                        // serial parsed, so after a no-detect they keep their old values.
                        MsdDetectStatus = (MsdDetection)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 8);
                        if (MsdDetectStatus != MsdDetection.NoMsdDetected)
                        {
                            MsdDeviceType = (DeviceType)Convert.ToByte(GetTestCommandDataStringHex(2, 2), 8);
                            MsdCapacityInKbytes = GetTestCommandDataByte(2, 4);
                            MsdSerialNumber = GetTestCommandDataByte(6, 4);
                        }
                    }
                    break;

                case Action.ReadMsdData64bitAddress:
                    {
                        NoOfBytesRead = GetTestCommandDataByte(0, 2);
                        // The reply is parsed the same way as for the 32-bit read. The address
                        // width only affects the request.
                        MsdDataRead = GetTestCommandDataStringHex(4, NoOfBytesRead * 2);
                    }
                    break;

                case Action.PhysicalMsdDetect:
                    {
                        MsdDetectStatus = (MsdDetection)Convert.ToByte(GetTestCommandDataStringHex(1, 1), 8);
                    }
                    break;
                // ReadLPDDRMemory, FormatMsd and MountMsd decode nothing, so MsdDataRead and the
                // other outputs keep whatever an earlier run left.
                case Action.ReadLPDDRMemory:
                    break;
                default:
                    break;

            }
        }

        #endregion
    }
    #endregion
}
