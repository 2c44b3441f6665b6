namespace Pritatro.NexTestEquipment.AudioTestSet
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.vendor.example/globaltest/nextest2010/audiocal")]
    public class BenchMicrophoneType
    {
        private string nameField;
        private string serialNumberField;
        private double pathCorrectionField;
        private double sensitivityField;

        public BenchMicrophoneType()
        {
            nameField = "";
            serialNumberField = "";
            pathCorrectionField = 0D;
            sensitivityField = 0D;
        }

        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        public string SerialNumber
        {
            get { return serialNumberField; }
            set { serialNumberField = value; }
        }

        public double PathCorrection
        {
            get { return pathCorrectionField; }
            set { pathCorrectionField = value; }
        }

        public double Sensitivity
        {
            get { return sensitivityField; }
            set { sensitivityField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.vendor.example/globaltest/nextest2010/audiocal")]
    public class ProductSpeakerType
    {
        private string nameField;
        private FrequencyOffsetType[] frequencyOffsetField;

        public ProductSpeakerType()
        {
            nameField = "";
        }

        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute("FrequencyOffset")]
        public FrequencyOffsetType[] FrequencyOffset
        {
            get { return frequencyOffsetField; }
            set { frequencyOffsetField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.vendor.example/globaltest/nextest2010/audiocal")]
    public class FrequencyOffsetType
    {
        private double frequencyField;
        private double offsetField;

        public FrequencyOffsetType()
        {
            frequencyField = 0D;
            offsetField = 0D;
        }

        public double Frequency
        {
            get { return frequencyField; }
            set { frequencyField = value; }
        }

        public double Offset
        {
            get { return offsetField; }
            set { offsetField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.vendor.example/globaltest/nextest2010/audiocal")]
    public class ProductMicrophoneType
    {
        private string nameField;
        private System.DateTime calibrationDateField;
        private double speakerVolumeField;
        private uint marginField;
        private FrequencyOffsetType[] frequencyOffsetField;

        public ProductMicrophoneType()
        {
            nameField = "";
            speakerVolumeField = 0D;
            marginField = 0;
        }

        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        public System.DateTime CalibrationDate
        {
            get { return calibrationDateField; }
            set { calibrationDateField = value; }
        }

        public double SpeakerVolume
        {
            get { return speakerVolumeField; }
            set { speakerVolumeField = value; }
        }

        public uint Margin
        {
            get { return marginField; }
            set { marginField = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute("FrequencyOffset")]
        public FrequencyOffsetType[] FrequencyOffset
        {
            get { return frequencyOffsetField; }
            set { frequencyOffsetField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.vendor.example/globaltest/nextest2010/audiocal")]
    public class ProductType
    {
        private string nameField;
        private ProductMicrophoneType[] productMicrophonesField;
        private ProductSpeakerType[] productSpeakersField;

        public ProductType()
        {
            nameField = "";
        }

        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute("ProductMicrophones")]
        public ProductMicrophoneType[] ProductMicrophones
        {
            get { return productMicrophonesField; }
            set { productMicrophonesField = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute("ProductSpeakers")]
        public ProductSpeakerType[] ProductSpeakers
        {
            get { return productSpeakersField; }
            set { productSpeakersField = value; }
        }
    }    
}
