namespace Brimerel.Xcalibur.External.DataProcess
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class MassListRecord
    {
        private string compoundNameField;

        private string formulaField;

        private string adductPositiveField;

        private double mOverZField;

        private bool mOverZSpecifiedField;

        private double massField;

        private bool massSpecifiedField;

        private double firstChargeField;

        private bool firstChargeSpecifiedField;

        private double lastChargeField;

        private bool lastChargeSpecifiedField;

        private double zField;

        private bool zSpecifiedField;

        private double startTimeField;

        private bool startTimeSpecifiedField;

        private double endTimeField;

        private bool endTimeSpecifiedField;

        private double intensityThresholdField;

        private bool intensityThresholdSpecifiedField;

        private double eTDReactionTimeField;

        private bool eTDReactionTimeSpecifiedField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public string CompoundName
        {
            get
            {
                return this.compoundNameField;
            }
            set
            {
                this.compoundNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public string Formula
        {
            get
            {
                return this.formulaField;
            }
            set
            {
                this.formulaField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public string AdductPositive
        {
            get
            {
                return this.adductPositiveField;
            }
            set
            {
                this.adductPositiveField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public double MOverZ
        {
            get
            {
                return this.mOverZField;
            }
            set
            {
                this.mOverZField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MOverZSpecified
        {
            get
            {
                return this.mOverZSpecifiedField;
            }
            set
            {
                this.mOverZSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public double Mass
        {
            get
            {
                return this.massField;
            }
            set
            {
                this.massField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MassSpecified
        {
            get
            {
                return this.massSpecifiedField;
            }
            set
            {
                this.massSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public double FirstCharge
        {
            get
            {
                return this.firstChargeField;
            }
            set
            {
                this.firstChargeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstChargeSpecified
        {
            get
            {
                return this.firstChargeSpecifiedField;
            }
            set
            {
                this.firstChargeSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public double LastCharge
        {
            get
            {
                return this.lastChargeField;
            }
            set
            {
                this.lastChargeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LastChargeSpecified
        {
            get
            {
                return this.lastChargeSpecifiedField;
            }
            set
            {
                this.lastChargeSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public double Z
        {
            get
            {
                return this.zField;
            }
            set
            {
                this.zField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZSpecified
        {
            get
            {
                return this.zSpecifiedField;
            }
            set
            {
                this.zSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public double StartTime
        {
            get
            {
                return this.startTimeField;
            }
            set
            {
                this.startTimeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StartTimeSpecified
        {
            get
            {
                return this.startTimeSpecifiedField;
            }
            set
            {
                this.startTimeSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public double EndTime
        {
            get
            {
                return this.endTimeField;
            }
            set
            {
                this.endTimeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EndTimeSpecified
        {
            get
            {
                return this.endTimeSpecifiedField;
            }
            set
            {
                this.endTimeSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public double IntensityThreshold
        {
            get
            {
                return this.intensityThresholdField;
            }
            set
            {
                this.intensityThresholdField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntensityThresholdSpecified
        {
            get
            {
                return this.intensityThresholdSpecifiedField;
            }
            set
            {
                this.intensityThresholdSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public double ETDReactionTime
        {
            get
            {
                return this.eTDReactionTimeField;
            }
            set
            {
                this.eTDReactionTimeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ETDReactionTimeSpecified
        {
            get
            {
                return this.eTDReactionTimeSpecifiedField;
            }
            set
            {
                this.eTDReactionTimeSpecifiedField = value;
            }
        }
    }
}
