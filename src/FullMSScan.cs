namespace Brimerel.Xcalibur.External.DataProcess
{
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public class FullMSScan {

        private double firstMassField;

        private bool firstMassFieldSpecified;

        private double lastMassField;

        private bool lastMassFieldSpecified;

        private int microscansField;

        private bool microscansFieldSpecified;

        private double maxITTimeInMSField;

        private bool maxITTimeInMSFieldSpecified;

        private double agcTargetField;

        private bool agcTargetFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double FirstMass {
            get {
                return this.firstMassField;
            }
            set {
                this.firstMassField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstMassSpecified {
            get {
                return this.firstMassFieldSpecified;
            }
            set {
                this.firstMassFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double LastMass {
            get {
                return this.lastMassField;
            }
            set {
                this.lastMassField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LastMassSpecified {
            get {
                return this.lastMassFieldSpecified;
            }
            set {
                this.lastMassFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int Microscans {
            get {
                return this.microscansField;
            }
            set {
                this.microscansField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MicroscansSpecified {
            get {
                return this.microscansFieldSpecified;
            }
            set {
                this.microscansFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double MaxITTimeInMS {
            get {
                return this.maxITTimeInMSField;
            }
            set {
                this.maxITTimeInMSField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxITTimeInMSSpecified {
            get {
                return this.maxITTimeInMSFieldSpecified;
            }
            set {
                this.maxITTimeInMSFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double AgcTarget {
            get {
                return this.agcTargetField;
            }
            set {
                this.agcTargetField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AgcTargetSpecified {
            get {
                return this.agcTargetFieldSpecified;
            }
            set {
                this.agcTargetFieldSpecified = value;
            }
        }
    }
}
