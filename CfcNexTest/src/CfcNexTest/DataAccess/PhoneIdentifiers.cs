using System.Linq;

namespace CfcNexTest.DataAccess
{
    /// <summary>
    /// Holds one handset's identifiers side by side by source (phone, operator scan, business
    /// system) so they can be compared; fields are public and unvalidated.
    /// </summary>
    public class PhoneIdentifiers
    {

        #region Constructors
        /// <summary>
        /// Only the fields set here start with a known value; the other strings start as null and
        /// the ints start at 0, so readers must handle null for those.
        /// </summary>
        public PhoneIdentifiers()
        {

            // Lock-related flags start cleared, so a unit counts as unlocked until a later read
            // sets them.
            IsUnitSubsidyLocked = false;
            IsSubsidyLockRequired = false;
            NWSCPFileDescriptorLocked = false;
            // New instances default to the production part status; archive units must be marked
            // explicitly.
            PhoneType = PhonePartStatus.Production;
            // These strings start empty rather than null, so callers may compare them without a
            // null check.
            UsbSerialNumber = string.Empty;
            IsWhiperKeyProgrammed = false;
            PhoneUID = string.Empty;
            PhoneRecipeName = string.Empty;
            PhoneContextIMEI2 = string.Empty;
            PhoneTransceiverModel = string.Empty;
            allScreensExecuted = false;
            BusinessBatteryPn = string.Empty;
            DidPhonePowerUpAsMSD = false;
        }
        #endregion

        #region Members
        /// <summary>
        /// Identifier tracked on the phone
        /// </summary>
        public string PhoneTrackId;
        /// <summary>
        /// Identifier scanned by the operator
        /// </summary>
        public string ScannedTrackId;
        /// <summary>
        /// Identifier obtained form the business system
        /// </summary>
        public string BusinessSystemTrackId;
        /// <summary>
        /// Identifier tracked on the phone
        /// </summary>
        public string PhoneImei;
        /// <summary>
        /// Identifier scanned by the operator
        /// </summary>
        public string ScannedImei;
        /// <summary>
        /// Identifier obtained form the business system
        /// </summary>
        public string BusinessSystemImei;
        /// <summary>
        /// Identifier tracked on the phone
        /// </summary>
        public string PhoneMeid;
        /// <summary>
        /// Identifier scanned by the operator
        /// </summary>
        public string ScannedMeid;
        /// <summary>
        /// Identifier obtained form the business system
        /// </summary>
        public string BusinessSystemMeid;
        /// <summary>
        /// Identifier tracked on the phone
        /// </summary>
        public string PhoneMsn;
        /// <summary>
        /// Identifier scanned by the operator
        /// </summary>
        public string ScannedMsn;
        /// <summary>
        /// Identifier obtained form the business system
        /// </summary>
        public string BusinessSystemMsn;

        /// <summary>
        /// Transciever Assembly [RNI] barcode
        /// </summary>
        public string ScannedTA;

        /// <summary>
        /// Unique Manufacturing Assembly [Baseband] barcode
        /// </summary>
        public string ScannedULMA1;

        /// <summary>
        /// Unique Manufacturing Assembly [Baseband] checksum
        /// </summary>
        public string PhoneULMA1;

        /// <summary>
        /// Transciever model tracked in the phone
        /// </summary>
        public string PhoneTransceiverModel;
        /// <summary>
        /// Identifier indicating production or archive
        /// </summary>
        public PhonePartStatus PhoneType;

        /// <summary>
        /// Port Id used to run test.
        /// </summary>
        public int PortId;
        /// <summary>
        /// Scanned Product Assembly Barcode
        /// </summary>
        public string ScannedBarcode;

        /// <summary>
        /// Scanned Product Serial Number
        /// </summary>
        public string ScannedPSN; // IMSI or Serial

        /// <summary>
        /// Is the Unit subsidy locked?
        /// </summary>
        public bool IsUnitSubsidyLocked;

        /// <summary>
        /// Is the Subsidy Lock required?
        /// </summary>
        public bool IsSubsidyLockRequired;

        /// <summary>
        /// Does the Unit contain the NW File and SCP File at File System Descriptor.
        /// </summary>
        public bool NWSCPFileDescriptorLocked;

        /// <summary>
        /// NW/SCP File Description string from NV
        /// </summary>
        public string NWSCPFileDescriptorString;

        /// <summary>
        /// NW/SCP lockcode
        /// </summary>
        public string NWSCPLockcode;

        /// <summary>
        /// Battery Average Voltage value original count from NV item.
        /// </summary>
        public int AvgVoltageValue;

        /// <summary>
        /// USB Serialnumber
        /// </summary>
        public string UsbSerialNumber;

        /// <summary>
        /// Gets a value indicating if the whisperkey is programmed.  If not then SP probably was not executed.
        /// </summary>
        public bool IsWhiperKeyProgrammed;

        /// <summary>
        /// Gets the scanned order number. This is the one baecod for SACP.
        /// </summary>
        public string ScannedOrderNumber;

        /// <summary>
        /// Gets the business order number. This is the one SACP sent.
        /// </summary>
        public string BusinessOrderNumber;

        /// <summary>
        /// Phone board assembly part number.
        /// </summary>
        public string PhoneBoardAssemblyPartNumber;

        /// <summary>
        /// Phone UID
        /// </summary>
        public string PhoneUID;

        /// <summary>
        /// Not initialised to null: the constructor sets this to an empty string.
        /// </summary>
        public string PhoneRecipeName;

        /// <summary>
        /// Second IMEI read from the phone context; the constructor sets it to an empty string.
        /// </summary>
        public string PhoneContextIMEI2;

        /// <summary>
        /// Gets the value indicating of all screens were executed successfully.
        /// </summary>
        public bool allScreensExecuted;

        /// <summary>
        /// Gets or sets the Phone battery part number that was returned from SacpClient.
        /// </summary>
        public string BusinessBatteryPn;
        
        /// <summary>
        /// Gets or sets the value indicating if the Mst comes from msd import
        /// </summary>
        public bool DidPhonePowerUpAsMSD;
        #endregion
    }
}
