/*
 * Builds and runs a P2K test command with opcode 004A for file operations on the BP or AP
 * processor. Callers either set FSACAction and its fields and call Build, or use an Execute helper
 * that sets the action and inputs, then builds and executes in that order. Every payload starts
 * with the processor and the action as four hex digits each, followed by fields that depend on the
 * action.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    #region NexTestInterfacing

    public class FSAC : testcommandclass
    {
        #region Enum

        public enum Action : int
        {
            OpenFileASCII = 0,
            ReadFile = 1,
            WriteFile = 2,
            CloseFile = 4,
            DeleteFileASCII = 5,

        }

        public enum Processor : int
        {
            BP = 0,
            AP = 1,

        }

        #endregion

        #region TestCommandInput

        [TestCommandInput]
        public FSAC.Action FSACAction { get; set; }

        [TestCommandInput]
        public FSAC.Processor FSACProcessor { get; set; }

        [TestCommandInput]
        public string FSACWriteData { get; set; }

        [TestCommandInput]
        public string FileName { get; set; }

        [TestCommandInput]
        public string FileAttributes { get; set; }

        [TestCommandInput]
        public UInt32 NumberOfBytes { get; set; }

        #endregion

        #region TestCommandOutput

        [TestCommandOutput]
        public string FSACResponseData { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Defaults target the AP with attributes "00000000", an empty file name and write data,
        /// and a zero byte count.
        /// </summary>
        public FSAC()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "004A";
            FSACProcessor = Processor.AP;
            FSACWriteData = string.Empty;
            FileAttributes = ((uint)0).ToString("X8");
            FileName = string.Empty;
            NumberOfBytes = 0;
        }

        public FSAC(UInt32 uFileAttribute)
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "004A";
            FSACProcessor = Processor.AP;
            FSACWriteData = string.Empty;
            // A value of 0x1A becomes "0000001A", keeping the attribute field at eight hex digits.
            FileAttributes = uFileAttribute.ToString("X8");
            FileName = string.Empty;
            NumberOfBytes = 0;
        }

        public FSAC(string sFileAttribute)
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "004A";
            FSACProcessor = Processor.AP;
            FSACWriteData = string.Empty;
            // The string goes into the open payload unchanged, so its length and digits are up to
            // the caller.
            FileAttributes = sFileAttribute;
            FileName = string.Empty;
            NumberOfBytes = 0;
        }


        #endregion

        #region Build

        public override int Build()
        {
            switch (FSACAction)
            {
                case Action.OpenFileASCII:
                    string filename = Conversion.AsciiStringToHexString(this.FileName);
                    // For example, opening on the AP gives "0001" "0000", the attribute digits,
                    // the file name converted to hex, then a closing "0000".
                    return Build(((int)this.FSACProcessor).ToString("X4") + ((int)this.FSACAction).ToString("X4") + this.FileAttributes + filename + "0000");
                case Action.ReadFile:
                    // The byte count is eight hex digits, so 256 is sent as "00000100".
                    return Build(((int)this.FSACProcessor).ToString("X4") + ((int)this.FSACAction).ToString("X4") + this.NumberOfBytes.ToString("X8"));
                case Action.WriteFile:
                    // Write data follows the count as given, with no conversion.
                    return Build(((int)this.FSACProcessor).ToString("X4") + ((int)this.FSACAction).ToString("X4") + this.NumberOfBytes.ToString("X8") + this.FSACWriteData);
                case Action.CloseFile:
                    // Closing sends only the processor and action fields, so no file name or count
                    // is needed.
                    return Build(((int)this.FSACProcessor).ToString("X4") + ((int)this.FSACAction).ToString("X4"));
                case Action.DeleteFileASCII:
                    string filename1 = Conversion.AsciiStringToHexString(this.FileName);
                    return Build(((int)this.FSACProcessor).ToString("X4") + ((int)this.FSACAction).ToString("X4") + filename1 + "0000");
                // Any value outside the listed actions builds nothing and returns 0.
                default:
                    return 0;
            }
        }

        #endregion

        #region Execute
        public int ExecuteOpenFileASCII(string File_name)
        {
            FSACAction = Action.OpenFileASCII;
            FileName = File_name;
            // Build must run before Execute so the payload reflects the new action and file name;
            // its return value is dropped.
            Build();
            return Execute();
        }

        public int ExecuteReadFile(UInt32 NumBytes)
        {
            FSACAction = Action.ReadFile;
            NumberOfBytes = NumBytes;
            Build();
            return Execute();
        }

        public int ExecuteCloseFile()
        {
            FSACAction = Action.CloseFile;
            Build();
            return Execute();
        }

        public int ExecuteDeleteFileASCII(string File_name)
        {
            FSACAction = Action.DeleteFileASCII;
            FileName = File_name;
            Build();
            return Execute();
        }

        #endregion
    }

    #endregion
}
