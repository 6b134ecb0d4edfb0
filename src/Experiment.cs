namespace Brimerel.Xcalibur.External.DataProcess
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class Experiment
    {
        private MassListFilter massListFilterField;

        private string targetLabelField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public MassListFilter MassListFilter
        {
            get
            {
                return this.massListFilterField;
            }
            set
            {
                this.massListFilterField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TargetLabel
        {
            get
            {
                return this.targetLabelField;
            }
            set
            {
                this.targetLabelField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class MassListFilter
    {
        private MassList massListField;

        private MassListType massListTypeField;

        private bool aboveField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public MassList MassList
        {
            get
            {
                return this.massListField;
            }
            set
            {
                this.massListField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public MassListType MassListType
        {
            get
            {
                return this.massListTypeField;
            }
            set
            {
                this.massListTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Above
        {
            get
            {
                return this.aboveField;
            }
            set
            {
                this.aboveField = value;
            }
        }
    }
}
