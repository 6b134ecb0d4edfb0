namespace Brimerel.Xcalibur.External.DataProcess
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// A Light weight class that represents the XML to be generated for the Exclusion and Inclusion Mass Lists.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
    [System.Xml.Serialization.XmlType(AnonymousType = true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public class MassList
    {
        private MassListRecord[] massListRecordField;

        private bool startEndTimeField;

        private bool collisionEnergyCIDField;

        private bool collisionEnergyHCDField;

        private bool intensityThresholdField;

        private bool eTDReactionTimeField;

        private bool scanRangeField;

        private bool appendField;

        public MassList()
        {
            this.startEndTimeField = false;
            this.collisionEnergyCIDField = false;
            this.collisionEnergyHCDField = false;
            this.intensityThresholdField = false;
            this.eTDReactionTimeField = false;
            this.scanRangeField = false;
            this.appendField = false;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MassListRecord")]
        public MassListRecord[] MassListRecord
        {
            get
            {
                return this.massListRecordField;
            }
            set
            {
                this.massListRecordField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool StartEndTime
        {
            get
            {
                return this.startEndTimeField;
            }
            set
            {
                this.startEndTimeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool CollisionEnergyCID
        {
            get
            {
                return this.collisionEnergyCIDField;
            }
            set
            {
                this.collisionEnergyCIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool CollisionEnergyHCD
        {
            get
            {
                return this.collisionEnergyHCDField;
            }
            set
            {
                this.collisionEnergyHCDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool IntensityThreshold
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
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ETDReactionTime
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
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ScanRange
        {
            get
            {
                return this.scanRangeField;
            }
            set
            {
                this.scanRangeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Append
        {
            get
            {
                return this.appendField;
            }
            set
            {
                this.appendField = value;
            }
        }
    }
}
