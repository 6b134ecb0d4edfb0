using System;

namespace Brimerel.Xcalibur.External.DataProcess
{
    class Options
    {
        public string ExperimentPath { get; set; }
        public string OutputXml { get; set; }
        public string InputXml { get; set; }
        public string RawFileName { get; set; }
        public double IntensityFactor { get; set; }
        public bool IsInclusionMode { get; set; }
        public string SelectedPreferredIons { get; set; }
        public string AlgorithmPath { get; set; }
        public bool Append { get; set; }
        public int BlockId { get; set; }
        public string ExhaustType { get; set; }
        public double ExclusionWindow { get; set; }
        public bool AutomaticallyAddIsotopes { get; set; }
        public string InstrumentFamily { get; set; }
        public string SupportedModel { get; set; }
        public double PeakExtensionSeconds { get; set; }
        public string ProcessingParameters { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class MethodModifications
    {
        private Modification[] modificationField;

        private Version versionField;

        private string familyField;

        private string modelField;

        private Type typeField;
        
        [System.Xml.Serialization.XmlElementAttribute("Modification")]
        public Modification[] Modification
        {
            get
            {
                return this.modificationField;
            }
            set
            {
                this.modificationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public Version Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Family
        {
            get
            {
                return this.familyField;
            }
            set
            {
                this.familyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Model
        {
            get
            {
                return this.modelField;
            }
            set
            {
                this.modelField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public Type Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class Modification
    {
        private CopyAndAppendExperiment[] copyAndAppendExperimentField;

        private Experiment[] experimentField;

        private int orderField;

        [System.Xml.Serialization.XmlElementAttribute("CopyAndAppendExperiment")]
        public CopyAndAppendExperiment[] CopyAndAppendExperiment
        {
            get
            {
                return this.copyAndAppendExperimentField;
            }
            set
            {
                this.copyAndAppendExperimentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Experiment")]
        public Experiment[] Experiment
        {
            get
            {
                return this.experimentField;
            }
            set
            {
                this.experimentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Order
        {
            get
            {
                return this.orderField;
            }
            set
            {
                this.orderField = value;
            }
        }
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class CopyAndAppendExperiment
    {
        private int sourceExperimentIndexField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SourceExperimentIndex
        {
            get
            {
                return this.sourceExperimentIndexField;
            }
            set
            {
                this.sourceExperimentIndexField = value;
            }
        }
    }
}
