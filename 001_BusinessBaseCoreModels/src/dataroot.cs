using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.Generic;
using CommonUtilsCore;
using Microsoft.VisualBasic;

#pragma warning disable 1591

namespace BusinessBaseCore.Models
{

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class dataroot
    {

        private MICsListbyCountry[] mICsListbyCountryField;

        private System.DateTime generatedField;

        private bool generatedFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MICs List by Country")]
        public MICsListbyCountry[] MICsListbyCountry
        {
            get
            {
                return this.mICsListbyCountryField;
            }
            set
            {
                this.mICsListbyCountryField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime generated
        {
            get
            {
                return this.generatedField;
            }
            set
            {
                this.generatedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool generatedSpecified
        {
            get
            {
                return this.generatedFieldSpecified;
            }
            set
            {
                this.generatedFieldSpecified = value;
            }
        }
    }

}

#pragma warning restore 1591
