using System.Diagnostics;
using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class ImportSet {
    
    private string sourceTypeField;
    
    private string sourceFileNameField;
    
    private string sourceFileHasHeaderField;
    
    private string decimalSeparatorField;
    
    private string importFromLineField;
    
    private string sourceServerField;
    
    private string sourceDatabaseField;
    
    private string sourceIsTableField;
    
    private string sourceTableField;
    
    private string sourceQueryField;
    
    private string destinationTypeField;
    
    private string investorLinkFileNameField;
    
    private string destinationDatabaseField;
    
    private string destinationTableNameField;
    
    private string importCriteriaField;
    
    private string sourceUserField;
    
    private string sourcePasswordField;
    
    private string sourceTrustedConnectionField;
    
    private string importTypeField;
    
    private string createDestinationTableField;
    
    private string overwriteDestinationTableField;
    
    private string insertTableDirectField;
    
    private string changeDateField;
    
    private string referenceFieldField;
    
    private string sourceSeparatorField;
    
    private string startDateField;
    
    private string endDateField;
    
    private string logFileField;
    
    private string incompleteSetField;
    
    private ImportSet[] importSet1Field;
    
    private ImportSetExportField[] exportFieldField;
    
    private string nameField;

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceType {
        get {
            return this.sourceTypeField;
        }
        set {
            this.sourceTypeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceFileName {
        get {
            return this.sourceFileNameField;
        }
        set {
            this.sourceFileNameField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceFileHasHeader {
        get {
            return this.sourceFileHasHeaderField;
        }
        set {
            this.sourceFileHasHeaderField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DecimalSeparator {
        get {
            return this.decimalSeparatorField;
        }
        set {
            this.decimalSeparatorField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ImportFromLine {
        get {
            return this.importFromLineField;
        }
        set {
            this.importFromLineField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceServer {
        get {
            return this.sourceServerField;
        }
        set {
            this.sourceServerField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceDatabase {
        get {
            return this.sourceDatabaseField;
        }
        set {
            this.sourceDatabaseField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceIsTable {
        get {
            return this.sourceIsTableField;
        }
        set {
            this.sourceIsTableField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceTable {
        get {
            return this.sourceTableField;
        }
        set {
            this.sourceTableField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceQuery {
        get {
            return this.sourceQueryField;
        }
        set {
            this.sourceQueryField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DestinationType {
        get {
            return this.destinationTypeField;
        }
        set {
            this.destinationTypeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string InvestorLinkFileName {
        get {
            return this.investorLinkFileNameField;
        }
        set {
            this.investorLinkFileNameField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DestinationDatabase {
        get {
            return this.destinationDatabaseField;
        }
        set {
            this.destinationDatabaseField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DestinationTableName {
        get {
            return this.destinationTableNameField;
        }
        set {
            this.destinationTableNameField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ImportCriteria {
        get {
            return this.importCriteriaField;
        }
        set {
            this.importCriteriaField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceUser {
        get {
            return this.sourceUserField;
        }
        set {
            this.sourceUserField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourcePassword {
        get {
            return this.sourcePasswordField;
        }
        set {
            this.sourcePasswordField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceTrustedConnection {
        get {
            return this.sourceTrustedConnectionField;
        }
        set {
            this.sourceTrustedConnectionField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ImportType {
        get {
            return this.importTypeField;
        }
        set {
            this.importTypeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string CreateDestinationTable {
        get {
            return this.createDestinationTableField;
        }
        set {
            this.createDestinationTableField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string OverwriteDestinationTable {
        get {
            return this.overwriteDestinationTableField;
        }
        set {
            this.overwriteDestinationTableField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string InsertTableDirect {
        get {
            return this.insertTableDirectField;
        }
        set {
            this.insertTableDirectField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ChangeDate {
        get {
            return this.changeDateField;
        }
        set {
            this.changeDateField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ReferenceField {
        get {
            return this.referenceFieldField;
        }
        set {
            this.referenceFieldField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceSeparator {
        get {
            return this.sourceSeparatorField;
        }
        set {
            this.sourceSeparatorField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string StartDate {
        get {
            return this.startDateField;
        }
        set {
            this.startDateField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string EndDate {
        get {
            return this.endDateField;
        }
        set {
            this.endDateField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string LogFile {
        get {
            return this.logFileField;
        }
        set {
            this.logFileField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string IncompleteSet {
        get {
            return this.incompleteSetField;
        }
        set {
            this.incompleteSetField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("ImportSet")]
    public ImportSet[] ImportSet1 {
        get {
            return this.importSet1Field;
        }
        set {
            this.importSet1Field = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("ExportField", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ImportSetExportField[] ExportField {
        get {
            return this.exportFieldField;
        }
        set {
            this.exportFieldField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
public class ImportSetExportField {
    
    private string ref_ImportHeaderField;
    
    private string ref_ImportSetHeaderField;
    
    private string fieldNumberField;
    
    private string sourceFieldNameField;
    
    private string sourceFieldPosField;
    
    private string sourceFieldLengthField;
    
    private string sourceFormulaField;
    
    private string destinationFieldTypeField;
    
    private string destinationFieldNameField;
    
    private string destinationTableNameField;
    
    private string destinationFieldPosField;
    
    private string conditionField;
    
    private string dataFormatField;
    
    private string requiredInvestorLinkFieldField;
    
    private string fieldKeyField;
    
    private string isDecimalFieldField;
    
    private string isLinkFieldField;
    
    private string investorLinkFieldTypeField;
    
    private string nameField;

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string Ref_ImportHeader {
        get {
            return this.ref_ImportHeaderField;
        }
        set {
            this.ref_ImportHeaderField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string Ref_ImportSetHeader {
        get {
            return this.ref_ImportSetHeaderField;
        }
        set {
            this.ref_ImportSetHeaderField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string FieldNumber {
        get {
            return this.fieldNumberField;
        }
        set {
            this.fieldNumberField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceFieldName {
        get {
            return this.sourceFieldNameField;
        }
        set {
            this.sourceFieldNameField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceFieldPos {
        get {
            return this.sourceFieldPosField;
        }
        set {
            this.sourceFieldPosField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceFieldLength {
        get {
            return this.sourceFieldLengthField;
        }
        set {
            this.sourceFieldLengthField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SourceFormula {
        get {
            return this.sourceFormulaField;
        }
        set {
            this.sourceFormulaField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DestinationFieldType {
        get {
            return this.destinationFieldTypeField;
        }
        set {
            this.destinationFieldTypeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DestinationFieldName {
        get {
            return this.destinationFieldNameField;
        }
        set {
            this.destinationFieldNameField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DestinationTableName {
        get {
            return this.destinationTableNameField;
        }
        set {
            this.destinationTableNameField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DestinationFieldPos {
        get {
            return this.destinationFieldPosField;
        }
        set {
            this.destinationFieldPosField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string Condition {
        get {
            return this.conditionField;
        }
        set {
            this.conditionField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DataFormat {
        get {
            return this.dataFormatField;
        }
        set {
            this.dataFormatField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string RequiredInvestorLinkField {
        get {
            return this.requiredInvestorLinkFieldField;
        }
        set {
            this.requiredInvestorLinkFieldField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string FieldKey {
        get {
            return this.fieldKeyField;
        }
        set {
            this.fieldKeyField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string IsDecimalField {
        get {
            return this.isDecimalFieldField;
        }
        set {
            this.isDecimalFieldField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string IsLinkField {
        get {
            return this.isLinkFieldField;
        }
        set {
            this.isLinkFieldField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string InvestorLinkFieldType {
        get {
            return this.investorLinkFieldTypeField;
        }
        set {
            this.investorLinkFieldTypeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class GeneralImport {
    
    private ImportSet[] itemsField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("ImportSet")]
    public ImportSet[] Items {
        get {
            return this.itemsField;
        }
        set {
            this.itemsField = value;
        }
    }
}
