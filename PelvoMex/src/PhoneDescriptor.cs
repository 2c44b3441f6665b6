/*
 * Holds the description of one phone model as read from the service matrix, together with fields
 * that describe one attached device. The model fields have private setters and are fixed by the
 * constructor. The device fields (versions, serial number, port, personalized file name) are
 * public and start empty, and a caller fills them in afterward. Equality and hashing both come
 * from the text `ToString` produces, so two descriptors count as equal exactly when that text
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelvoMex
{
    public struct PhoneDescriptor
    {
        /// <summary>
        /// A fresh value is built on each read: every string field is empty and `PortId` is
        /// `ConstVars.ZERO`.
        /// </summary>
        public static PhoneDescriptor Empty { get { return new PhoneDescriptor(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 
                                                                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 
                                                                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 
                                                                string.Empty); } }
        public string Carrier { get; private set; }
        public string CarrierCode { get; private set; }
        public string PhoneModel { get; private set; }
        public string PhoneName { get; private set; }
        public string Technology { get; private set; }
        public string ModelImageFilename { get; private set; }
        public string ModelConfigFilename { get; private set; }
        public string ModelRfDefaultFilename { get; private set; }
        public string FlashVersion { get; set; }
        public string FlexVersion { get; set; }
        public string SerialNumber { get; set; }
        public Int32 PortId { get; set; }
        public string ConfigId { get; set; }
        public string ChannelId { get; set; }
        public string FSGCarrierId { get; set; }
        public string PersonalizedFileName { get; set; }
        public string LatestFlashVersion { get; private set; }
        public string LatestFlexVersion { get; private set; }
        public string LatestFingerPrintVersion { get; private set; }
        public string CarrierSKU { get; private set; }
        public string RoCarrier { get; private set; }

        /// <summary>
        /// Note that the RF default filename is the last parameter, though its property is declared
        /// with the other model file names.
        /// </summary>
        public PhoneDescriptor(string carrier, string carrierCode, string phoneModel, string phoneName, string technology, 
            string modelImageFilename, string modelConfigFilename, string configId, string channelId, string fsgCarrierId, 
            string latestFlashVersion, string latestFlexVersion, string latestFingerPrintVersion, string carrierSKU, string roCarrier, string modeRfDefaultFilename)
            : this()
        {
            this.Carrier = carrier;
            this.CarrierCode = carrierCode;
            this.PhoneModel = phoneModel;
            this.PhoneName = phoneName;
            this.Technology = technology;
            this.ModelImageFilename = modelImageFilename;
            this.ModelConfigFilename = modelConfigFilename;
            this.ModelRfDefaultFilename = modeRfDefaultFilename;
            this.ConfigId = configId;
            this.ChannelId = channelId;
            this.FSGCarrierId = fsgCarrierId;
            // The device-specific fields are reset here whatever the matrix held;
            // `Phone.GetPhoneDescriptor` fills them in afterward.
            this.FlashVersion = string.Empty;
            this.FlexVersion = string.Empty;
            this.SerialNumber = string.Empty;
            this.PersonalizedFileName = string.Empty;
            this.PortId = ConstVars.ZERO;
            this.LatestFlashVersion = latestFlashVersion;
            this.LatestFlexVersion = latestFlexVersion;
            this.LatestFingerPrintVersion = latestFingerPrintVersion;
            this.CarrierSKU = carrierSKU;
            this.RoCarrier = roCarrier;
        }

        public override bool Equals(object obj)
        {
            // The argument is compared through its own `ToString`, so its type is not checked; any
            // object whose text matches counts as equal.
            return obj != null && this.ToString().Equals(obj.ToString());
        }

        public override int GetHashCode()
        {
            // The hash is built from the same text as `Equals`, so equal descriptors always share
            // a hash code.
            return this.ToString().GetHashCode();            
        }

        public override string ToString()
        {
            // `RoCarrier` is not added, so it has no effect on equality or the hash.
            var dict = new Dictionary<string, object>();
            dict["Carrier"] = this.Carrier;
            dict["CarrierCode"] = this.CarrierCode;
            dict["PhoneModel"] = this.PhoneModel;
            dict["PhoneName"] = this.PhoneName;
            dict["Technology"] = this.Technology;
            dict["ModelImageFilename"] = this.ModelImageFilename;
            dict["ModelConfigFilename"] = this.ModelConfigFilename;
            dict["ModelRfDefaultFilename"] = this.ModelRfDefaultFilename;
            dict["ConfigId"] = this.ConfigId;
            dict["ChannelId"] = this.ChannelId;
            dict["FSGCarrierId"] = this.FSGCarrierId;
            dict["FlashVersion"] = this.FlashVersion;
            dict["FlexVersion"] = this.FlexVersion;
            dict["SerialNumber"] = this.SerialNumber;
            dict["PersonalizedFileName"] = this.PersonalizedFileName;
            dict["PortId"] = this.PortId;
            dict["LatestFlashVersion"] = this.LatestFlashVersion;
            dict["LatestFlexVersion"] = this.LatestFlexVersion;
            dict["LatestFingerPrintVersion"] = this.LatestFingerPrintVersion;
            dict["CarrierSKU"] = this.CarrierSKU;

            // The descriptor is formatted by the shared converter from the type name plus these
            // name/value pairs, in insertion order.
            return Moto.Convert.ToString(this.GetType().Name, dict.ToList());
        }
    }
}
