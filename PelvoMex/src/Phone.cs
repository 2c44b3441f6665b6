/*
 * Builds a per-device view of the service matrix from one connected device. The constructor copies
 * identifying strings from the device, then `LoadStringValues` resolves one `StringValue` per
 * matrix type, trying progressively looser keys. The public getters read from that lookup to
 * produce descriptors, config ids, firmware file names and triage recipes. If the matrix was not
 * yet parsed when the `Phone` was built, the lookup stays null and every getter returns its empty
 * result.
 */
using System;
using System.Collections.Generic;
using IMoto;

namespace PelvoMex
{
    public class Phone
    {
        string mFlashVersion;
        string mFlexVersion;
        string mFingerPrint;
        string mRoCarrier;
        string mFsgVersion;
        string mSerialNumber;
        Int32 mPortId;
        string mSku;
        Dictionary<MatrixType, StringValue> mStringValues;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public Phone(IMoto.IDevice device)
        {
            // `TryGetValue` leaves each field null when the device lacks that entry; the key
            // building below treats such nulls as empty text.
            device.Data.TryGetValue(DeviceDataType.FlashVersion, out mFlashVersion);
            device.Data.TryGetValue(DeviceDataType.FlexVersion, out mFlexVersion);
            device.Data.TryGetValue(DeviceDataType.FingerPrint, out mFingerPrint);
            device.Data.TryGetValue(DeviceDataType.RoCarrier, out mRoCarrier);
            device.Data.TryGetValue(DeviceDataType.FSGVersion, out mFsgVersion);
            device.Data.TryGetValue(DeviceDataType.MSKU, out mSku);

            mPortId = device.PortNumber;
            mSerialNumber = device.SerialNumber;
            this.LoadStringValues();
        }

        public PhoneDescriptor GetPhoneDescriptor(MatrixType type)
        {
            // `type` must be a matrix type that was loaded, because the dictionary indexer throws
            // for absent keys.
            if (mStringValues != null && mStringValues[type] != null)
            {
                // `PhoneDescriptor` is a struct, so `phoneInfo` is a copy and the assignments
                // below leave the matrix's stored descriptor unchanged.
                PhoneDescriptor phoneInfo = mStringValues[type].GetPhoneInfo();

                phoneInfo.FlashVersion = mFlashVersion;
                phoneInfo.FlexVersion = mFlexVersion;
                phoneInfo.SerialNumber = mSerialNumber;
                phoneInfo.PortId = mPortId;
                phoneInfo.PersonalizedFileName = Configurations.GetDeviceCustomizationData(mSerialNumber);
                
                return phoneInfo;
            }
            else
            {
                return PhoneDescriptor.Empty;
            }
        }

        /// <summary>
        /// Get CFC filename and FULL SYSTEM firmware
        /// </summary>
        public bool GetCFCFileAndFirmware(UseCase usecase, out string cfcFile, out string firmware, out string bootloader)
        {
            // The outputs stay empty strings unless an UPGRADE entry exists and has a non-empty
            // market name.
            cfcFile = string.Empty;
            firmware = string.Empty;
            bootloader = string.Empty;

            StringValue stringValue = this.mStringValues != null ? this.mStringValues[MatrixType.UPGRADE] : null;

            if (stringValue != null && stringValue.PhoneIdString.PhoneModel.MSMarketName.Length > 0)
            {
                stringValue.GetCFCFileAndFirmware(usecase, out cfcFile, out firmware, out bootloader);
            }

            return true;
        }

        /// <summary>
        /// Get mototriage recipe
        /// </summary>
        public bool GetTriageRecipe(UseCase usecase, out Recipe mototriageRecipe)
        {
            mototriageRecipe = null;

            StringValue stringValue = this.mStringValues != null ? this.mStringValues[MatrixType.TRIAGE] : null;

            if (stringValue != null && stringValue.PhoneIdString.PhoneModel.MSMarketName.Length > 0)
            {
                mototriageRecipe = stringValue.GetMototriageRecipe(usecase);
            }

            // Reports success only when the TRIAGE entry qualified and returned a recipe.
            return mototriageRecipe != null;
        }

        private void LoadStringValues()
        {
            if (MatrixHandler.Instance.Parsed)
            {
                // Example: fingerprint "F", RO carrier "R", FSG "G", SKU "S" give key "FRG",
                // keySku "FRGS" and searchKeyNoFsg "FR", tried from most to least specific.
                string key = this.mFingerPrint + this.mRoCarrier + this.mFsgVersion;
                string keySku = key + this.mSku;
                string searchKeyNoFsg = this.mFingerPrint + this.mRoCarrier;
                
                this.mStringValues = new Dictionary<MatrixType, StringValue>();

                // Each type gets an entry, even a null one, so the later indexer reads find every
                // loaded type.
                foreach (MatrixType type in MatrixHandler.Instance.MatrixTypeToMatrixInfoLookup.Keys)
                {
                    this.mStringValues.Add(type, MatrixHandler.Instance.GetStringValue(keySku, type));
                    this.StringValueLoadingLog("FingerprintBlurRoCarrierFsgVersionSKU", keySku, this.mStringValues[type], type);

                    if (this.mStringValues[type] == null)
                    {
                        // When the SKU is empty, keySku equals key and this repeat lookup is
                        // skipped.
                        if (key != keySku)
                        {
                            this.mStringValues[type] = MatrixHandler.Instance.GetStringValue(key, type);
                            this.StringValueLoadingLog("FingerprintBlurRoCarrierFsgVersion", key, this.mStringValues[type], type);

                            if (this.mStringValues[type] != null)
                            {
                                continue;
                            }
                        }

                        // When the FSG version is empty, key equals searchKeyNoFsg, so the lookup
                        // it just made is not repeated.
                        if (key != searchKeyNoFsg)
                        {
                            this.mStringValues[type] = MatrixHandler.Instance.GetStringValue(searchKeyNoFsg, type);
                            this.StringValueLoadingLog("FingerprintBlurRoCarrier", searchKeyNoFsg, this.mStringValues[type], type);

                            if (this.mStringValues[type] != null)
                            {
                                continue;
                            }
                        }

                        // The last fallback matches on flash and flex versions and runs only when
                        // that setting is exactly "yes"; otherwise the entry stays null.
                        if (Configurations.SupportingLegacyDevices == "yes")
                        {
                            this.mStringValues[type] = MatrixHandler.Instance.GetStringValue(this.mFlashVersion, this.mFlexVersion, type);
                            this.StringValueLoadingLog("FlexFlash", this.mFlexVersion + this.mFlashVersion, this.mStringValues[type], type);
                        }
                    }
                }
            }
        }

        public string GetConfigId(MatrixType type)
        {
            if (this.mStringValues != null && this.mStringValues[type] != null)
            {
                return this.mStringValues[type].Config;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Every failed attempt logs an error, so a key that only matches on a later fallback still
        /// leaves error lines for the earlier misses.
        /// </summary>
        private void StringValueLoadingLog(string keyType, string key, StringValue stringValue, MatrixType serviceType)
        {
            if (stringValue != null)
            {
                Moto.Log.Debug(TAG, string.Format("Load StringValue ConfigId: {0} for {1} using {2}: {3}", stringValue.Config, serviceType, keyType, key));
            }
            else
            {
                Moto.Log.Error(TAG, string.Format("Failed to load StringValue for {0} using {1}: {2}", serviceType, keyType, key));
            }
        }

        private string TAG { get { return GetType().FullName; } }
    }
}
