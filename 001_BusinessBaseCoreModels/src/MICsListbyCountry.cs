namespace BusinessBaseCore.Models
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute("MICs List by Country", Namespace = "", IsNullable = false)]
    public class MICsListbyCountry
    {
        private string cOUNTRYField;

        private string iSOCOUNTRYCODEISO3166Field;

        private string mICField;

        private string oPERATINGMICField;

        private string osField;

        private string nAMEINSTITUTIONDESCRIPTIONField;

        private string aCRONYMField;

        private string cITYField;

        private string wEBSITEField;

        private string sTATUSDATEField;

        private string sTATUSField;

        private string cREATIONDATEField;

        private string cOMMENTSField;

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string COUNTRY
        {
            get
            {
                return this.cOUNTRYField;
            }
            set
            {
                this.cOUNTRYField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("ISO COUNTRY CODE (ISO 3166)", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ISOCOUNTRYCODEISO3166
        {
            get
            {
                return this.iSOCOUNTRYCODEISO3166Field;
            }
            set
            {
                this.iSOCOUNTRYCODEISO3166Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MIC
        {
            get
            {
                return this.mICField;
            }
            set
            {
                this.mICField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("OPERATING MIC", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string OPERATINGMIC
        {
            get
            {
                return this.oPERATINGMICField;
            }
            set
            {
                this.oPERATINGMICField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("O/S", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string OS
        {
            get
            {
                return this.osField;
            }
            set
            {
                this.osField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("NAME-INSTITUTION DESCRIPTION", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string NAMEINSTITUTIONDESCRIPTION
        {
            get
            {
                return this.nAMEINSTITUTIONDESCRIPTIONField;
            }
            set
            {
                this.nAMEINSTITUTIONDESCRIPTIONField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ACRONYM
        {
            get
            {
                return this.aCRONYMField;
            }
            set
            {
                this.aCRONYMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CITY
        {
            get
            {
                return this.cITYField;
            }
            set
            {
                this.cITYField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string WEBSITE
        {
            get
            {
                return this.wEBSITEField;
            }
            set
            {
                this.wEBSITEField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("STATUS DATE", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string STATUSDATE
        {
            get
            {
                return this.sTATUSDATEField;
            }
            set
            {
                this.sTATUSDATEField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string STATUS
        {
            get
            {
                return this.sTATUSField;
            }
            set
            {
                this.sTATUSField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("CREATION DATE", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CREATIONDATE
        {
            get
            {
                return this.cREATIONDATEField;
            }
            set
            {
                this.cREATIONDATEField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string COMMENTS
        {
            get
            {
                return this.cOMMENTSField;
            }
            set
            {
                this.cOMMENTSField = value;
            }
        }
        public MICsListbyCountry()
        {
        }
    }
}
