namespace CfcNexTest.Data{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pritatro.com/globaltest/nextest2010/cfcrecipe")]
    public class EquipmentType {
        
        private string equipmentNameField;
        
        private string equipmentLibraryField;
        
        private string equipmentVersionField;

        private string equipmentSHA1Field;
        
        public string EquipmentName {
            get {
                return this.equipmentNameField;
            }
            set {
                this.equipmentNameField = value;
            }
        }
        
        public string EquipmentLibrary {
            get {
                return this.equipmentLibraryField;
            }
            set {
                this.equipmentLibraryField = value;
            }
        }
        
        public string EquipmentVersion {
            get {
                return this.equipmentVersionField;
            }
            set {
                this.equipmentVersionField = value;
            }
        }

        public string EquipmentSHA1
        {
            get
            {
                return this.equipmentSHA1Field;
            }
            set
            {
                this.equipmentSHA1Field = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pritatro.com/globaltest/nextest2010/cfcrecipe")]
    public class TestType {
        
        private string testNameField;
        
        private string testCodeField;
        
        private string apiToExecuteField;
        
        private string testDescriptionField;
        
        private uint maxAttemptsField;
        
        private bool stopOnFailField;
        
        private double highSpecField;
        
        private double lowSpecField;
        
        private string preConditionTestNameField;
        
        private string preConditionValueField;
        
        private bool skipField;
        
        private bool powerCycleBetweenAttemptsField;

        private TestParam[] parametersField;

        public TestType() {
            this.maxAttemptsField = ((uint)(1));
            this.stopOnFailField = true;
            this.highSpecField = 0D;
            this.lowSpecField = 0D;
            this.skipField = false;
            this.powerCycleBetweenAttemptsField = false;
        }

        public string TestName {
            get {
                return this.testNameField;
            }
            set {
                this.testNameField = value;
            }
        }
        
        public string TestCode {
            get {
                return this.testCodeField;
            }
            set {
                this.testCodeField = value;
            }
        }
        
        public string ApiToExecute {
            get {
                return this.apiToExecuteField;
            }
            set {
                this.apiToExecuteField = value;
            }
        }
        
        public string TestDescription {
            get {
                return this.testDescriptionField;
            }
            set {
                this.testDescriptionField = value;
            }
        }
        
        public uint MaxAttempts {
            get {
                return this.maxAttemptsField;
            }
            set {
                this.maxAttemptsField = value;
            }
        }
        
        public bool StopOnFail {
            get {
                return this.stopOnFailField;
            }
            set {
                this.stopOnFailField = value;
            }
        }
        
        public double HighSpec {
            get {
                return this.highSpecField;
            }
            set {
                this.highSpecField = value;
            }
        }
        
        public double LowSpec {
            get {
                return this.lowSpecField;
            }
            set {
                this.lowSpecField = value;
            }
        }
        
        public string PreConditionTestName {
            get {
                return this.preConditionTestNameField;
            }
            set {
                this.preConditionTestNameField = value;
            }
        }
        
        public string PreConditionValue {
            get {
                return this.preConditionValueField;
            }
            set {
                this.preConditionValueField = value;
            }
        }
        
        public bool Skip {
            get {
                return this.skipField;
            }
            set {
                this.skipField = value;
            }
        }
        
        public bool PowerCycleBetweenAttempts {
            get {
                return this.powerCycleBetweenAttemptsField;
            }
            set {
                this.powerCycleBetweenAttemptsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("TestParameter", IsNullable=false)]
        public TestParam[] Parameters {
            get {
                return this.parametersField;
            }
            set {
                this.parametersField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pritatro.com/globaltest/nextest2010/cfcrecipe")]
    public class TestParam {
        
        private string testNameField;
        
        private string paramNameField;
        
        private string paramTypeField;

        private string valueField;
        
        private string defaultValueField;
        
        private string paramDescriptionField;
        
        public string TestName {
            get {
                return this.testNameField;
            }
            set {
                this.testNameField = value;
            }
        }
        
        public string ParamName {
            get {
                return this.paramNameField;
            }
            set {
                this.paramNameField = value;
            }
        }
        
        public string ParamType {
            get {
                return this.paramTypeField;
            }
            set {
                this.paramTypeField = value;
            }
        }
        
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        public string DefaultValue {
            get {
                return this.defaultValueField;
            }
            set {
                this.defaultValueField = value;
            }
        }
        
        public string ParamDescription {
            get {
                return this.paramDescriptionField;
            }
            set {
                this.paramDescriptionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.pritatro.com/globaltest/nextest2010/cfcrecipe")]
    public class RecipeRecipeSections {
        
        private TestType[] setupField;
        
        private TestType[] preEntryField;
        
        private TestType[] postEntryField;
        
        private TestType[] mainEntryField;
        
        private TestType[] preExitField;

        private TestType[] postExitField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Test", IsNullable=false)]
        public TestType[] Setup {
            get {
                return this.setupField;
            }
            set {
                this.setupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Test", IsNullable=false)]
        public TestType[] PreEntry {
            get {
                return this.preEntryField;
            }
            set {
                this.preEntryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Test", IsNullable=false)]
        public TestType[] PostEntry {
            get {
                return this.postEntryField;
            }
            set {
                this.postEntryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Test", IsNullable=false)]
        public TestType[] MainEntry {
            get {
                return this.mainEntryField;
            }
            set {
                this.mainEntryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Test", IsNullable=false)]
        public TestType[] PreExit {
            get {
                return this.preExitField;
            }
            set {
                this.preExitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Test", IsNullable=false)]
        public TestType[] PostExit {
            get {
                return this.postExitField;
            }
            set {
                this.postExitField = value;
            }
        }
    }
}
