/*
 * Bundles the settings of a report definition, such as filters, output targets, sorting, grouping,
 * totals, graphs and layout properties, as a mix of public fields and auto-properties. Most
 * numbered settings exist twice, as separate properties such as SortField1 and as arrays such as
 * SortField, and nothing in this class copies values between the two forms. Several members are
 * created with the instance (repSettings, ReportBase, the lists and arrays), while
 * ReportColumnCollection stays null until assigned. The only computed member, ColumnSizeAll,
 * totals column widths from that collection.
 */
using System;
using CommonUtilsCore;
using DatabaseDefinitionCore;
using DBConnectionCore;

namespace BusinessBaseCore.Models;

    public class ReportClass
    {
        #region class variabler
        /// <summary>
        /// repSettings is typed by the IReportSettings interface but starts as a new
        /// ReportSettings, so it is non-null on a fresh instance.
        /// </summary>
        public IReportSettings repSettings = new ReportSettings();
        /// <summary>
        /// LastError, SelectStr and SortStr are public fields that start as empty strings rather
        /// than null.
        /// </summary>
        public string LastError = "";
        public bool AddToFavorites {get;set;}
        public bool ShowOnlyNotApproved {get;set;}
        public bool AddRateError {get;set;}
        public bool DeleteRateError {get;set;}
        /// <summary>
        /// StartDate and EndDate are nullable strings, not DateTime values, so any parsing or
        /// format checking happens wherever they are used.
        /// </summary>
        public string? StartDate {get;set;}
        public string? EndDate {get;set;}
        public string SelectStr = "";
        public bool SortByCode {get;set;}
        public bool UseDataBound {get;set;}
        public int Columns {get;set;}
        /// <summary>
        /// ReportBase is created with each ReportClass, so every instance owns its own BaseReport.
        /// </summary>
        public BaseReport ReportBase = new BaseReport();
        public string SortStr = "";
        /// <summary>
        /// InsertSum1 to InsertSum5, and the Descending and InsertHeader sets below, are
        /// independent booleans; they are not backed by the InsertSum, Decending or InsertHeader
        /// arrays declared further down.
        /// </summary>
        public bool InsertSum1 {get;set;}
        public bool InsertSum2 {get;set;}
        public bool InsertSum3 {get;set;}
        public bool InsertSum4 {get;set;}
        public bool InsertSum5 {get;set;}
        public bool Descending1 {get;set;}
        public bool Descending2 {get;set;}
        public bool Descending3 {get;set;}
        public bool Descending4 {get;set;}
        public bool Descending5 {get;set;}
        public bool InsertHeader1 {get;set;}
        public bool InsertHeader2 {get;set;}
        public bool InsertHeader3 {get;set;}
        public bool InsertHeader4 {get;set;}
        public bool InsertHeader5 {get;set;}
        public bool InsertGrandTotal {get;set;}
        public bool Aggregate {get;set;}
        public string? PageBreakField {get;set;}
        public string? SortColumn {get;set;}
        public bool SortColumnDescending {get;set;}
        /// <summary>
        /// TopN and the other int settings start at 0 when not set.
        /// </summary>
        public int TopN {get;set;}
        public bool CollectReminding {get;set;}
        public bool MultipleValues {get;set;}
        public bool InsertCash {get;set;}
        public bool InsertStock {get;set;}
        public bool InsertBond {get;set;}
        public bool InsertForeign {get;set;}
        public bool InsertOption {get;set;}
        public bool InsertFuture {get;set;}
        public bool InsertAccrued {get;set;}
        public bool InsertUnpaid {get;set;}
        public bool InsertTotalROI {get;set;}
        public bool TWR {get;set;}
        public string? TotalROIText {get;set;}
        public bool InsertROI {get;set;}
        public string? ROISymbol {get;set;}
        public string ?ROIText {get;set;}
        public bool ProfitLoss {get;set;}
        public string ?ProfitLossInterval {get;set;}
        public bool InsertAddress {get;set;}
        public bool PrintHeader {get;set;}
        public int ReportType {get;set;}
        public bool HorizontalGridlines {get;set;}
        public bool VerticalGridlines {get;set;}
        public bool OnlySelectedLanguage {get;set;}
        public bool UseLastUpdated {get;set;}
        public bool ShowHelpColumns {get;set;}
        public string ?CreatedByUser {get;set;}
        public string ?Password {get;set;}
        /// <summary>
        /// LastUsedDate is a non-nullable DateTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime LastUsedDate {get;set;}
        public long AutoID {get;set;} = 0;
        public bool ShowWarningWhenAll {get;set;}
        public bool AddMemo {get;set;}
        public string? HeaderName {get;set;}
        public string? GraphField {get;set;}
        public string? GraphColumn1 {get;set;}
        public string? GraphColumn2 {get;set;}
        public string? GraphColumn3 {get;set;}
        public string? GraphColumn4 {get;set;}
        public string? GraphLabelColumn {get;set;}
        public string? GraphSumText {get;set;}
        public bool GraphSumPercent {get;set;}
        public bool IncludeRateGraph {get;set;}
        public bool PercentFromStart {get;set;}
        /// <summary>
        /// HTMLSettings defaults to ehsDefault, the enum's zero value.
        /// </summary>
        public ReportClass.EHtmlSettings HTMLSettings {get;set;}
        /// <summary>
        /// The members are distinct powers of two, so several can be combined with bitwise OR, for
        /// example ehsDestinationIsFTP | ehsFolderPerInvestor gives 5; without a Flags attribute,
        /// ToString on such a combined value prints the number rather than member names.
        /// </summary>
        public enum EHtmlSettings
        {
            ehsDefault = 0, 
            ehsDestinationIsFTP = 1, 
            ehsFixedHTML = 2, 
            ehsFolderPerInvestor = 4
        }
        public bool InsertInvestorROI {get;set;}
        public bool RecalcInvestorValues {get;set;}
        public bool InvestorIsFund {get;set;}
        public bool ShowTrades {get;set;}
        public string? GraphSymbols {get;set;}
        public string? GraphStart {get;set;}
        public string? GraphEnd {get;set;}
        public string? GraphInterval {get;set;}
        public bool ShowGraphOnly {get;set;}
        public bool OutputToHtml {get;set;}
        public bool OutputToPrinter {get;set;}
        public bool OutputToTextFile {get;set;}
        public bool OutputAsFile {get;set;}
        public bool OutputPerPagebreak {get;set;}
        public bool SendMail {get;set;}
        public int eMailClient {get;set;}
        public int MailFormat {get;set;}
        public string? ReportQuery {get;set;}
        public string? HeaderQuery {get;set;}
        public string? AddressQuery {get;set;}
        public string? AddressCodeField {get;set;}
        #endregion

        /// <summary>
        /// InsertGraph has six slots, all false at construction.
        /// </summary>
        public bool[] InsertGraph = new bool[6];

        #region old fields
        /// <summary>
        /// The string settings in this region start as empty strings rather than null, though their
        /// nullable type still lets null be assigned.
        /// </summary>
        public string? ReportSet {get;set;} = "";
        public string ?Module {get;set;} = "";
        public string ?ReportName {get;set;} = "";
        public string ?InvestorCode {get;set;} = "";
        public string ?SymbolCode {get;set;} = "";
        public string ?PortfolioCode {get;set;} = "";
        public string ?CurrencyCode {get;set;} = "";
        public string ?InvestorGroup {get;set;} = "";
        public string ?ChooseType {get;set;} = "";
        public string ?ListInvestors {get;set;} = "";
        public string ?ListCategories {get;set;} = "";
        public string ?ListPortfolios {get;set;} = "";
        public string ?ListSymbols {get;set;} = "";
        public string ?ListCurrencies {get;set;} = "";
        public string ?ReportLanguage {get;set;} = "";
        public string ?Language {get;set;} = "";
        public string ?SourceType {get;set;} = "";
        public string ?ColName {get;set;} = "";
        public string ?ColSize {get;set;} = "";
        public string ?ColType {get;set;} = "";
        public string ?ColCaption {get;set;} = "";
        public string ?ColField {get;set;} = "";
        public string ?ColDescription {get;set;} = "";
        public string ?ColGroup {get;set;} = "";
        public string ?ColCaptionProperties {get;set;} = "";
        public string ?ColFormulaProperties {get;set;} = "";
        /// <summary>
        /// ReportColumnCollection has no initialiser and is null until set; ColumnSizeAll
        /// dereferences it, so reading that property before assignment throws
        /// NullReferenceException.
        /// </summary>
        public ColumnCollection ReportColumnCollection;
        /// <summary>
        /// GroupingFields starts as an empty list owned by the instance.
        /// </summary>
        public System.Collections.Generic.List<ReportColumn> GroupingFields = new System.Collections.Generic.List<ReportColumn>();
        public string ?SortField1 {get;set;} = "";
        public string ?SortField2 {get;set;} = "";
        public string ?SortField3 {get;set;} = "";
        public string ?SortField4 {get;set;} = "";
        public string ?SortField5 {get;set;} = "";
        public string ?SortField6 {get;set;} = "";
        /// <summary>
        /// SortField has seven slots against the six properties SortField1 to SortField6, and its
        /// elements start null, unlike those properties, which start empty.
        /// </summary>
        public string[] SortField = new string[7];
        /// <summary>
        /// Decending, InsertSum, SumProperties, InsertHeader and HeaderProperties each have six
        /// slots, one more than their five numbered properties; the bool arrays start all false and
        /// the string arrays all null.
        /// </summary>
        public bool[] Decending = new bool[6];
        public bool[] InsertSum = new bool[6];
        public string ?SumProperties1 {get;set;} = "";
        public string ?SumProperties2 {get;set;} = "";
        public string ?SumProperties3 {get;set;} = "";
        public string ?SumProperties4 {get;set;} = "";
        public string ?SumProperties5 {get;set;} = "";
        public string[] SumProperties = new string[6];
        public bool[] InsertHeader = new bool[6];
        public string ?HeaderProperties1 {get;set;} = "";
        public string ?HeaderProperties2 {get;set;} = "";
        public string ?HeaderProperties3 {get;set;} = "";
        public string ?HeaderProperties4 {get;set;} = "";
        public string ?HeaderProperties5 {get;set;} = "";
        public string[] HeaderProperties = new string[6];
        public string ?GroupField {get;set;} = "";
        public string ?GrandTotalProperties {get;set;} = "";
        public string ?LineSpacingProperties {get;set;} = "";
        public string ?StartTotalField {get;set;} = "";
        public string ?FirstStartValue {get;set;} = "";
        public string ?StartTotalText {get;set;} = "";
        public string ?CollectText {get;set;} = "";
        public string ?FieldName {get;set;} = "";
        public string ?Operator {get;set;} = "";
        public string ?ValueCombo {get;set;} = "";
        public string ?MultipleList {get;set;} = "";
        public string ?SQLString {get;set;} = "";
        public string ?Orientation {get;set;} = "";
        public string ?ReportTitleProperties {get;set;} = "";
        public string ?ReportSetProperties {get;set;} = "";
        public string ?CompanyNameProperties {get;set;} = "";
        public string ?LabelReportDateProperties {get;set;} = "";
        public string ?LabelStartDateProperties {get;set;} = "";
        public string ?LabelEndDateProperties {get;set;} = "";
        public string ?ReportDateProperties {get;set;} = "";
        public string ?StartDateProperties {get;set;} = "";
        public string ?EndDateProperties {get;set;} = "";
        public string ?ModuleProperties {get;set;} = "";
        public string ?DescriptionProperties {get;set;} = "";
        public string ?CompanyLogoProperties {get;set;} = "";
        public string ?ReportTableProperties {get;set;} = "";
        public string ?PageNoProperties {get;set;} = "";
        /// <summary>
        /// HeaderFields and AddressFields start as empty lists, so callers can add entries without
        /// creating the lists first.
        /// </summary>
        public System.Collections.Generic.List<HeaderField> HeaderFields = new System.Collections.Generic.List<HeaderField>();
        public string ?Address1Properties {get;set;} = "";
        public string ?Address2Properties {get;set;} = "";
        public string ?Address3Properties {get;set;} = "";
        public string ?Address4Properties {get;set;} = "";
        public string ?Address5Properties {get;set;} = "";
        public string ?Address6Properties {get;set;} = "";
        public System.Collections.Generic.List<HeaderField> AddressFields = new System.Collections.Generic.List<HeaderField>();
        public string ?GraphProperties {get;set;} = "";
        public string ?RateGraphProperties {get;set;} = "";
        public string ?FileFolder {get;set;} = "";
        public string ?PrinterName {get;set;} = "";
        public string ?OutputType {get;set;} = "";
        public string ?SMTPAccount {get;set;} = "";
        public string ?MsgSubject {get;set;} = "";
        public string ?MsgBody {get;set;} = "";
        /// <summary>
        /// RDLFile has no initialiser, so unlike the strings above it starts null.
        /// </summary>
        public string ?RDLFile {get;set;}
        #endregion

        /// <summary>
        /// ColumnSizeAll is recomputed on every read by adding ColSize of each column in
        /// ReportColumnCollection.ReportColumns; for columns of size 10, 25 and 15 it returns 50,
        /// and for an empty collection it returns 0.
        /// </summary>
        public double ColumnSizeAll
        {
            get
            {                
                double ColSizeAll = 0;
                foreach (ReportColumn column in ReportColumnCollection.ReportColumns)
                {
                    ColSizeAll = ColSizeAll + column.ColSize;
                }
                return ColSizeAll;
            }
        }
    }
