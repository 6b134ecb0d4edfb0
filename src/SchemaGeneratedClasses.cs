namespace Brimerel.Xcalibur.External.DataProcess {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public enum ActivationType {
        
        /// <remarks/>
        CID,
        
        /// <remarks/>
        HCD,
        
        /// <remarks/>
        ETD,
        
        /// <remarks/>
        UVPD,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public enum ETDSupplementalActivationType {
        
        /// <remarks/>
        None,
        
        /// <remarks/>
        ETciD,
        
        /// <remarks/>
        EThcD,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public enum Family {
        
        /// <remarks/>
        Calcium,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public enum MassListType {
        
        /// <remarks/>
        TargetedMassInclusion,
        
        /// <remarks/>
        TargetedMassExclusion,
        
        /// <remarks/>
        TargetedMassTrigger,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public enum OrbitrapResolutionType {
        
        /// <remarks/>
        R15K,
        
        /// <remarks/>
        R30K,
        
        /// <remarks/>
        R50K,
        
        /// <remarks/>
        R60K,
        
        /// <remarks/>
        R120K,
        
        /// <remarks/>
        R240K,
        
        /// <remarks/>
        R500K,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public enum Type {
        
        /// <remarks/>
        SL,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public enum Version {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("2")]
        Item2,
    }
}
