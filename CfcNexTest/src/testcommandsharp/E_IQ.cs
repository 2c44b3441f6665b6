/*
 * Injects a TX IQ vector for one radio access technology, or reads one back. Build writes the
 * action and the RAT as one byte each. For injection it also converts FileName into a hex string,
 * keeps it in FileNameInUnicodeHex, and appends it followed by "0000".
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class E_IQ : testcommandclass
    {
        
        
        

        #region  Inputs

        [TestCommandInput]
        public Action E_IQRAction { get; set; }

        public enum Action
        {
            Inject_TX_IQ_vector_into_memory = 0x00,
            /// <summary>
            /// Implicitly 0x01.
            /// </summary>
            Read_TX_IQ_vector_from_memory
        }

        [TestCommandInput]
        public RAT E_IQRAT { get; set; }

        /// <summary>
        /// Implicit values 0 to 3, sent as the RAT byte.
        /// </summary>
        public enum RAT
        {
            TwoG,
            ThreeG,
            LTE,
            CDMA
        }

        [TestCommandInput]
        public string FileName { get; set; }

        [TestCommandInput]
        private string FileNameInUnicodeHex { get; set; }

        #endregion
        
        public E_IQ()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "1007";
            FileName = string.Empty;
            FileNameInUnicodeHex = string.Empty;

        }
        
        

        
        public override int Build()
        {
            switch (E_IQRAction)
            {
                case Action.Inject_TX_IQ_vector_into_memory:
                    // FileNameInUnicodeHex is overwritten on every injection build, so it always
                    // holds the name from the last build.
                    FileNameInUnicodeHex = Conversion.AsciiStringToUnicodeHexString(FileName, ByteOrder.BigEndian);
                    // For example, injecting for LTE gives "0002", then the converted name, then
                    // "0000".
                    return Build(((int)E_IQRAction).ToString("X2") + ((int)E_IQRAT).ToString("X2") + FileNameInUnicodeHex + "0000");

                case Action.Read_TX_IQ_vector_from_memory:
                    return Build(((int)E_IQRAction).ToString("X2") + ((int)E_IQRAT).ToString("X2"));

                default:
                    break;
            }
            // Only an action value outside the enum gets here, and no payload is built.
            return 0;
        }
    }
}
