using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using testapplication;

namespace Pritatro.NexTestEquipment.AudioTestSet
{
    /// <summary>
    /// The bench section of the audio calibration file: the station's microphones.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.vendor.example/globaltest/nextest2010/audiocal")]
    public class BenchType
    {
        [System.Xml.Serialization.XmlElementAttribute("BenchMicrophones")]
        public BenchMicrophoneType[] BenchMicrophones { get; set; }
    }

    /// <summary>
    /// The audio calibration file (nextest2010audiocal*.cfg): the bench microphones' path correction
    /// and sensitivity, and per product the phone microphones' speaker volume and frequency offsets.
    /// A value that is not in the file reads as NaN (DateTime.MinValue for a date).
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.vendor.example/globaltest/nextest2010/audiocal")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.vendor.example/globaltest/nextest2010/audiocal", IsNullable = false)]
    public class AudioCalibration
    {
        public double XmlVersion { get; set; }

        public BenchType Bench { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Products")]
        public ProductType[] Products { get; set; }

        private string openFilePath;

        /// <summary>
        /// Reads the file. On failure the status names the reason and an empty calibration is
        /// returned, on which a new file can be created.
        /// </summary>
        public static AudioCalibration FromFile(string fileName, out string status)
        {
            status = string.Empty;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                status = String.Format("File {0} does not exist", fileName);
                return new AudioCalibration();
            }
            try
            {
                string xmlText = CorrelationFileEncryptor.DecryptTextFromFile(fileName, out status);
                if (xmlText == null)
                {
                    status = string.Empty;
                    xmlText = File.ReadAllText(fileName);
                }
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(AudioCalibration));
                AudioCalibration cal = (AudioCalibration)serializer.Deserialize(new StringReader(xmlText));
                cal.openFilePath = fileName;
                return cal;
            }
            catch (Exception ex)
            {
                status = ex.Message;
                return new AudioCalibration();
            }
        }

        public void ToFile(string fileName, bool encryptToFile)
        {
            StringBuilder xmlText = new StringBuilder();
            using (StringWriter writer = new StringWriter(xmlText))
            {
                new System.Xml.Serialization.XmlSerializer(typeof(AudioCalibration)).Serialize(writer, this);
            }
            if (encryptToFile)
            {
                string error;
                CorrelationFileEncryptor.EncryptTextToFile(xmlText.ToString(), fileName, out error);
                if (!string.IsNullOrEmpty(error))
                    throw new IOException(error);
            }
            else
            {
                File.WriteAllText(fileName, xmlText.ToString());
            }
            openFilePath = fileName;
        }

        public void SaveOpenCalFile(bool encryptToFile)
        {
            ToFile(openFilePath, encryptToFile);
        }

        /// <summary>
        /// A version 2.0 file holding every bench microphone except the JOT ones, at unit factors.
        /// </summary>
        public void CreateNewFile(string fileName)
        {
            CreateFile(fileName, Enum.GetValues(typeof(BenchMicrophoneTypes)).Cast<BenchMicrophoneTypes>().Where(m => !m.ToString().Contains("JOT")));
        }

        /// <summary>
        /// A version 2.0 file for a JOT bench: its microphone's factors come from calibration.
        /// </summary>
        public void CreateNewJOTFile(string fileName)
        {
            CreateFile(fileName, new BenchMicrophoneTypes[0]);
        }

        public void CreateBlankFile(string fileName)
        {
            CreateFile(fileName, null);
        }

        /// <summary>
        /// A file that cannot be written is left missing: the caller's reopen reports it.
        /// </summary>
        private void CreateFile(string fileName, IEnumerable<BenchMicrophoneTypes> mics)
        {
            XmlVersion = 2.0;
            Bench = mics == null ? null : new BenchType { BenchMicrophones = new BenchMicrophoneType[0] };
            Products = null;
            foreach (BenchMicrophoneTypes mic in mics ?? new BenchMicrophoneTypes[0])
                AddBenchMicrophone(mic);
            try
            {
                ToFile(fileName, false);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        public void AddBenchMicrophone(BenchMicrophoneTypes mic)
        {
            if (Bench == null)
                Bench = new BenchType();
            List<BenchMicrophoneType> mics = new List<BenchMicrophoneType>(Bench.BenchMicrophones ?? new BenchMicrophoneType[0]);
            mics.Add(new BenchMicrophoneType { Name = mic.ToString(), PathCorrection = 1.0, Sensitivity = 1.0 });
            Bench.BenchMicrophones = mics.ToArray();
        }

        private BenchMicrophoneType FindBenchMicrophone(BenchMicrophoneTypes mic, bool add)
        {
            BenchMicrophoneType found = (Bench == null || Bench.BenchMicrophones == null) ? null : Bench.BenchMicrophones.FirstOrDefault(b => b.Name == mic.ToString());
            if (found == null && add)
            {
                AddBenchMicrophone(mic);
                found = Bench.BenchMicrophones.Last();
            }
            return found;
        }

        public double GetBenchPathCorrectionFactor(BenchMicrophoneTypes mic)
        {
            BenchMicrophoneType found = FindBenchMicrophone(mic, false);
            return found == null ? double.NaN : found.PathCorrection;
        }

        public void SetBenchPathCorrectionFactor(BenchMicrophoneTypes mic, double value)
        {
            FindBenchMicrophone(mic, true).PathCorrection = value;
        }

        public double GetBenchMicSensitivityFactor(BenchMicrophoneTypes mic)
        {
            BenchMicrophoneType found = FindBenchMicrophone(mic, false);
            return found == null ? double.NaN : found.Sensitivity;
        }

        public void SetBenchMicSensitivityFactor(BenchMicrophoneTypes mic, double value)
        {
            FindBenchMicrophone(mic, true).Sensitivity = value;
        }

        public bool ProductExists(string productName, out ProductType product)
        {
            product = Products == null ? null : Products.FirstOrDefault(p => p.Name == productName);
            return product != null;
        }

        /// <summary>
        /// Adds the product without microphones and saves the open file.
        /// </summary>
        public void CreatNewProductInFile(string productName)
        {
            List<ProductType> products = new List<ProductType>(Products ?? new ProductType[0]);
            products.Add(new ProductType { Name = productName });
            Products = products.ToArray();
            SaveOpenCalFile(false);
        }

        private ProductMicrophoneType FindProductMicrophone(string productName, string mic, bool add)
        {
            ProductType product;
            if (!ProductExists(productName, out product))
            {
                if (!add)
                    return null;
                List<ProductType> products = new List<ProductType>(Products ?? new ProductType[0]);
                product = new ProductType { Name = productName };
                products.Add(product);
                Products = products.ToArray();
            }
            ProductMicrophoneType found = product.ProductMicrophones == null ? null : product.ProductMicrophones.FirstOrDefault(m => m.Name == mic);
            if (found == null && add)
            {
                List<ProductMicrophoneType> mics = new List<ProductMicrophoneType>(product.ProductMicrophones ?? new ProductMicrophoneType[0]);
                found = new ProductMicrophoneType { Name = mic };
                mics.Add(found);
                product.ProductMicrophones = mics.ToArray();
            }
            return found;
        }

        public bool ProductMicrophoneFrequencyOffsetExists(string productName, string mic, double frequency, out double offset)
        {
            offset = double.NaN;
            ProductMicrophoneType found = FindProductMicrophone(productName, mic, false);
            FrequencyOffsetType fo = (found == null || found.FrequencyOffset == null) ? null : found.FrequencyOffset.FirstOrDefault(f => f.Frequency == frequency);
            if (fo == null)
                return false;
            offset = fo.Offset;
            return true;
        }

        public double GetSpeakerVolumeSetting(string productName, PhoneMicrophoneTypes mic)
        {
            ProductMicrophoneType found = FindProductMicrophone(productName, mic.ToString(), false);
            return found == null ? double.NaN : found.SpeakerVolume;
        }

        public DateTime GetPhoneMicCalDate(string productName, PhoneMicrophoneTypes mic)
        {
            ProductMicrophoneType found = FindProductMicrophone(productName, mic.ToString(), false);
            return found == null ? DateTime.MinValue : found.CalibrationDate;
        }

        /// <summary>
        /// Replaces the microphone's frequency offsets and dates its calibration now.
        /// </summary>
        public void UpdateMicCalValues(string productName, PhoneMicrophoneTypes mic, List<double> frequencyList, List<double> offsetList)
        {
            ProductMicrophoneType found = FindProductMicrophone(productName, mic.ToString(), true);
            found.FrequencyOffset = frequencyList.Select((f, i) => new FrequencyOffsetType { Frequency = f, Offset = offsetList[i] }).ToArray();
            found.CalibrationDate = DateTime.Now;
        }

        public void SetMicVolume(string productName, PhoneMicrophoneTypes mic, double volume)
        {
            FindProductMicrophone(productName, mic.ToString(), true).SpeakerVolume = volume;
        }
    }
}
