/*
 * Keeps per-user settings in a UserSettings table and hands out next sequence numbers for several
 * record types. Both setting methods key rows by the current user name, or by the machine name
 * when no user is set, plus the setting number as SettingType. GetNextTransnumber picks a table
 * and a start value for each TransnumberType and takes the existing maximum plus one. For three of
 * the types it then writes that number back to a counter column. All reads and writes go through
 * the shared DatabaseHandler.Databases handles.
 */
using CommonUtilsCore;
using DatabaseDefinitionCore;
using Dapper.Contrib.Extensions;
using System;
using System.Data.SqlClient;
using Dapper;
using Microsoft.Data.SqlClient;
using System.Data;
using System.ComponentModel;
using static BusinessBaseCore.Models.CommonRepository;
using System.Net.NetworkInformation;

namespace BusinessBaseCore.Models
{
	public static class CommonRepository
	{
		/// <summary>
		/// GetUserSetting and SetUserSetting take the setting as an int and store it as
		/// SettingType, so a member's number, not its name, identifies a saved row. Renumbering a
		/// member would detach it from rows already stored. The numbers fall into ranges: 1 to 19
		/// for form layout, the 1000s for search types, the 2000s for browse forms, 3000 to 4220
		/// for GL export and misc options, and the 5000s for drill and data reader state.
		/// </summary>
		public enum EUserSetting
		{
			[Description("Narrow/wide number of columns in Email form")]
			eusDetailColumns = 1,
			[Description("Narrow/wide number of columns in Memo form")]
			eusMemoColumns = 2,
			[Description("Desides what type of search is chosen")]
			eusSearchType = 3,
			[Description("Desides what type of grouping is chosen")]
			eusGroupType = 4,
			[Description("Visibility of tree list in Email form")]
			eusTreeVisible = 5,
			[Description("Visibility of attention list in Email form")]
			eusAttentionVisible = 6,
			[Description("Narrow/wide number of columns in attention list")]
			eusAttentionColumns = 7,
			[Description("REPO trade were repaired for Attention")]
			eusAttentionRepaired = 8,
			[Description("width of text in Memo window")]
			eusMemoTextWidth = 9,
			[Description("Visibility of certain options GB in Currency tab")]
			eusCurrencyShowAdvanced = 10,
			[Description("Visibility of memos list in Email form")]
			eusMemoVisible = 11,
			[Description("Visibility of categories list in Email form")]
			eusCategoryVisible = 12,
			[Description("Visibility of items that requires attention in lists")]
			eusIncludeAttention = 13,
			[Description("Narrow/wide number of columns in currency list")]
			eusCurrencyColumns = 14,
			[Description("Visibility of OLE container in Memo form")]
			eusMemoShowOLE = 15,
			[Description("Width of Tree list in Email form")]
			eusAddressTreeWidth = 16,
			[Description("Previous choice in receiver tabs for memo")]
			eusMemoLastReceiver = 17,
			[Description("Narrow/wide number of columns in portfolio list")]
			eusPortfolioColumns = 18,
			[Description("Visibility of portfolio list in Memo form")]
			eusPortfolioVisible = 19,

			[Description("SearchForm searchtype")]
			eusSearchUndefined = 1000,
			[Description("SearchForm searchtype")]
			eusSearchBonds = 1001,
			[Description("SearchForm searchtype")]
			eusSearchBondBuy = 1002,
			[Description("SearchForm searchtype")]
			eusSearchBondSale = 1003,
			[Description("SearchForm searchtype")]
			eusSearchBondsREPO = 1004,
			[Description("SearchForm searchtype")]
			eusSearchBondsDEPO = 1005,
			[Description("SearchForm searchtype")]
			eusSearchStocks = 1010,
			[Description("SearchForm searchtype")]
			eusSearchStockBuy = 1011,
			[Description("SearchForm searchtype")]
			eusSearchStockSale = 1012,
			[Description("SearchForm searchtype")]
			eusSearchDerivatOptions = 1020,
			[Description("SearchForm searchtype")]
			eusSearchDerivatTrans = 1021,
			[Description("SearchForm searchtype")]
			eusSearchMoneyAccount = 1030,
			[Description("SearchForm searchtype")]
			eusSearchMoneyManual = 1031,
			[Description("SearchForm searchtype")]
			eusSearchServiceAddress = 1040,
			[Description("SearchForm searchtype")]
			eusSearchForexTrans = 1051,
			[Description("SearchForm searchtype")]
			eusSearchFundTransactions = 1060,
			[Description("SearchForm searchtype")]
			eusSearchFundTrans = 1061,
			[Description("SearchForm searchtype")]
			eusSearchReports = 1062,
			[Description("SearchForm searchtype")]
			eusSearchRateBands = 1063,
			[Description("SearchForm searchtype")]
			eusSearchPaymentAgreement = 1064,

			[Description("BrowseForm")]
			eusBrowseBondGrouping = 2000,
			[Description("BrowseForm")]
			eusBrowseBondBuySorting = 2001,
			[Description("BrowseForm")]
			eusBrowseBondSaleSorting = 2002,
			[Description("BrowseForm")]
			eusBrowseBondAddressInfo = 2003,
			[Description("BrowseForm")]
			eusBrowseStockGrouping = 2010,
			[Description("BrowseForm")]
			eusBrowseStockBuySorting = 2011,
			[Description("BrowseForm")]
			eusBrowseStockSaleSorting = 2012,
			[Description("BrowseForm")]
			eusBrowseStockAddressInfo = 2013,

			[Description("GL")]
			eusGLModules = 3000,
			[Description("GL")]
			eusGLDetails = 3001,
			[Description("GL")]
			eusGLInvestor = 3002,
			[Description("GL")]
			eusGLFromDate = 3003,
			[Description("GL")]
			eusGLToDate = 3004,
			[Description("GL")]
			eusGLExternalSystem = 3005,
			[Description("GL")]
			eusGLAgressoCatalog = 3100,
			[Description("GL")]
			eusGLAgressoStatus = 3101,
			[Description("GL")]
			eusGLAgressoVoucher = 3102,
			[Description("GL")]
			eusGLAgressoV50 = 3103,
			[Description("GL")]
			eusGLAgressoConvertAll = 3104,
			[Description("GL")]
			eusGLAgressoInvestor = 3105,
			[Description("GL")]
			eusGLAgressoCompanyCode = 3106,
			[Description("GL")]
			eusGLAgressoVoucherType = 3107,
			[Description("GL")]
			eusGLIncludeDateInFile = 3108,
			[Description("GL")]
			eusGLVismaCatalog = 3200,
			[Description("GL")]
			eusGLVismaStatus = 3201,
			[Description("GL")]
			eusGLVismaConvertAll = 3202,
			[Description("GL")]
			eusGLVismaInvestor = 3203,
			[Description("GL")]
			eusGLVismaNotIncludeBndNo = 3204,
			[Description("GL")]
			eusGLVismaAddIDinR1Field = 3205,
			[Description("GL")]
			eusGLVismaAddNumberInQtyField = 3206,
			[Description("GL")]
			eusGLVismaAddSymbolInR9Field = 3207,
			[Description("GL")]
			eusGLVismaAddSymbolInExtRef1Field = 3208,
			[Description("GL")]
			eusGLVismaAddBrokerInR12Field = 3209,
			[Description("GL")]
			eusGLVismaAddFIRM_BEGINLine = 3210,
			[Description("GL")]
			eusGLVismaAddIMPORT_METHODLine = 3211,
			[Description("GL")]
			eusGLVismaInvestorID = 3212,
			[Description("GL")]
			eusGLVismaAddSymbolIntxt2Field = 3213,
			[Description("GL")]
			eusGLVismaOverrideVoucherType = 3214,
			[Description("GL")]
			eusGLVismaVoucherType = 3215,
			[Description("Multisoft")]
			eusGLMultisoftCatalog = 3300,
			[Description("Multisoft")]
			eusGLMultisoftStatus = 3301,
			[Description("Multisoft")]
			eusGLMultisoftConvertAll = 3302,
			[Description("Multisoft")]
			eusGLMultisoftInvestor = 3303,
			[Description("GL")]
			eusGLRubiconCatalog = 3400,
			[Description("GL")]
			eusGLRubiconStatus = 3401,
			[Description("GL")]
			eusGLRubiconVoucher = 3402,
			[Description("GL")]
			eusGLRubiconConvertAll = 3403,
			[Description("GL")]
			eusGLRubiconCompanyCode = 3404,
			[Description("GL")]
			eusGLRubiconInvestor = 3405,
			[Description("GL")]
			eusGLRubiconVoucherType = 3406,
			[Description("Scope")]
			eusGLErgosoftCatalog = 3500,
			[Description("Scope")]
			eusGLErgosoftStatus = 3501,
			[Description("Scope")]
			eusGLErgosoftVoucher = 3502,
			[Description("Scope")]
			eusGLErgosoftConvertAll = 3503,
			[Description("Scope")]
			eusGLErgosoftInvestor = 3504,
			[Description("Scope")]
			eusGLErgosoftCompanyCode = 3505,
			[Description("Scope")]
			eusGLErgosoftVoucherType = 3506,
			[Description("Scope")]
			eusGLNor22Catalog = 3600,
			[Description("Scope")]
			eusGLNor22Status = 3601,
			[Description("Scope")]
			eusGLNor22ConvertAll = 3602,
			[Description("Scope")]
			eusGLNor22Investor = 3603,
			[Description("Scope")]
			eusGLOrigoCatalog = 3700,
			[Description("Scope")]
			eusGLOrigoStatus = 3701,
			[Description("Scope")]
			eusGLOrigoConvertAll = 3702,
			[Description("Scope")]
			eusGLOrigoInvestor = 3703,
			[Description("Scope")]
			eusGLSNACSCatalog = 3800,
			[Description("Scope")]
			eusGLSNACSStatus = 3801,
			[Description("Scope")]
			eusGLSNACSVoucher = 3802,
			[Description("Scope")]
			eusGLSNACSConvertAll = 3803,
			[Description("Scope")]
			eusGLSNACSInvestor = 3804,
			[Description("Scope")]
			eusGLSNACSCompanyCode = 3805,
			[Description("Scope")]
			eusGLAlfaCatalog = 3900,
			[Description("Scope")]
			eusGLAlfaStatus = 3901,
			[Description("Scope")]
			eusGLAlfaConvertAll = 3902,
			[Description("Scope")]
			eusGLAlfaInvestor = 3903,
			[Description("Scope")]
			eusGLAlfaCompanyCode = 3904,
			[Description("Scope")]
			eusGLConcordeCatalog = 4000,
			[Description("Scope")]
			eusGLConcordeStatus = 4001,
			[Description("Scope")]
			eusGLConcordeConvertAll = 4002,
			[Description("Scope")]
			eusGLConcordeInvestor = 4003,
			[Description("Scope")]
			eusGLConcordeCompanyCode = 4004,
			[Description("Scope")]
			eusGLConcordeVoucherType = 4005,
			[Description("Scope")]
			eusGLConcordeSpecialFormat = 4006,
			[Description("Scope")]
			eusGLUniqueCatalog = 4100,
			[Description("Scope")]
			eusGLUniqueStatus = 4101,
			[Description("Scope")]
			eusGLUniqueConvertAll = 4102,
			[Description("Scope")]
			eusGLUniqueInvestor = 4103,
			[Description("Scope")]
			eusGLUniqueCompanyCode = 4104,
			[Description("Scope")]
			eusGLUniqueVoucherType = 4105,
			[Description("SROIBT")]
			eusGLSROIBTCatalog = 4200,
			[Description("SROIBT")]
			eusGLSROIBTStatus = 4201,
			[Description("SROIBT")]
			eusGLSROIBTVoucher = 4202,
			[Description("SROIBT")]
			eusGLSROIBTConvertAll = 4210,
			[Description("SROIBT")]
			eusGLSROIBTInvestor = 4203,
			[Description("SROIBT")]
			eusGLSROIBTCompanyCode = 4204,
			[Description("SROIBT")]
			eusGLSROIBTVoucherType = 4205,
			[Description("NAV")]
			eusGLAddRounding = 4206,


			[Description("TotalBasis")]
			eusTotalTransactions = 4207,
			[Description("TotalBasis")]
			eusTotalBasisReport = 4208,
			[Description("TotalBasis")]
			eusTotalPortfolioServer = 4209,


			[Description("Misc.")]
			eusDatabaseSymbolLength = 4220,

			[Description("Drillfile")]
			eusDrillDownFields = 5001,
			[Description("Drillfile")]
			eusDrillDownGrouping = 5002,

			[Description("DrillPositions")]
			eusDrillPositionsFields = 5011,
			[Description("DrillPositions")]
			eusDrillPositionsGrouping = 5012,

			[Description("DataReader")]
			eusDataReaderLastTransactionID = 5100,
			[Description("DataReader")]
			eusDataReaderLastCheckedCustomers = 5101,
			[Description("DataReader")]
			eusDataReaderLastCheckedDateCreateNewLink = 5102,
			[Description("DataReader")]
			eusDataReaderLastTransNoNewAcc = 5103,
			[Description("DataReader")]
			eusDataReaderLastTransNoManualAcc = 5104,
			[Description("DataReader")]
			eusDataReaderLastCheckedDateInstruments = 5105,
			[Description("DataReader")]
			eusDataReaderLastConversionEndDate = 5106,

			[Description("Settlements")]
			eusPaymentIgnoreEndDate = 5200,
		}

		/// <summary>
		/// Chooses which table, counter column and start value GetNextTransnumber uses.
		/// </summary>
		public enum TransnumberType
		{
			ProTransactions = 0,
			FundTransactions = 1,
			ShareholderTransactions = 2,
			GeneralImportFiles = 3,
			Orders = 4,
			Address = 5,
			Portfolio = 6,
		}

		/// <summary>
		/// Returns sDefaultValue when the lookup yields an empty string, so a stored empty value
		/// cannot be told apart from a missing row.
		/// </summary>
		public static string GetUserSetting(int eSetting, string sDefaultValue = "", string sUserAll = "")
		{
			string sCurrentUser;
			string mRes = "";
			// A null CurrentUser does not match "" and is kept, then becomes an empty user name
			// through the null-coalescing below.
			if (SettingsRepository.CurrentUser == "")
			{
				sCurrentUser = GetComputerName();
			}
			else
			{
				sCurrentUser = SettingsRepository.CurrentUser;
			}
			// Single quotes in the user name are doubled before they go into the filter. For user
			// ab'c and setting 3 the filter is UserName='ab''c' AND SettingType=3.
			mRes = DatabaseHandler.Databases.ServiceBase.GetFieldValue("UserSettings", "SettingValue", "UserName='" + (sCurrentUser ?? "").Replace("'", "''") + "' AND SettingType=" + eSetting.ToString(), "", "", "");
			if (mRes == "")
			{
				mRes = sDefaultValue;
			}
			return mRes;
		}

		/// <summary>
		/// Uses the same user resolution as GetUserSetting, so a value saved here is found there. A
		/// null sSetValue is stored as '', which GetUserSetting then reports as the default.
		/// </summary>
		public static void SetUserSetting(int eSetting, string sSetValue)
		{
			string sCurrentUser;
			if (SettingsRepository.CurrentUser == "")
			{
				sCurrentUser = GetComputerName();
			}
			else
			{
				sCurrentUser = SettingsRepository.CurrentUser;
			}
			string fieldList = "SettingType,SettingValue,UserName";
			// SettingType goes in unquoted as a number, while the value and the user name are
			// quoted with their single quotes doubled. The order matches fieldList.
			string valuesList = string.Format("{0},'{1}','{2}'", eSetting.ToString(), (sSetValue ?? "").Replace("'", "''"), (sCurrentUser ?? "").Replace("'", "''"));
			// The filter picks the row by user and setting type, the same pair GetUserSetting
			// reads.
			DatabaseHandler.Databases.ServiceBase.UpdateRecord("UserSettings", "UserName='" + (sCurrentUser ?? "").Replace("'", "''") + "' AND SettingType=" + eSetting.ToString(), fieldList, valuesList);
		}

		/// <summary>
		/// Serves as the user key when no user is set, so such settings are shared by everyone on
		/// that machine.
		/// </summary>
		public static string GetComputerName()
		{
			return System.Environment.MachineName;
		}
		
		/// <summary>
		/// Returns the maximum existing number plus one. When the lookup returns null it uses a
		/// start value for the type instead. ProTransactions, FundTransactions and
		/// ShareholderTransactions also store the result in a counter column before it is returned.
		/// </summary>
		public static long GetNextTransnumber(TransnumberType transnumberType)
		{
			string sField = "";
			string sTableField = "";
			if (transnumberType == TransnumberType.ProTransactions)
			{
				// The counter lives in ServiceBase, but the maximum is taken from the Transactions
				// table in TotalBase.
				sTableField = DatabaseHandler.Databases.ServiceBase.GetFieldValue("Options", "LastTransnumber", "");
				sField = DatabaseHandler.Databases.TotalBase.GetFieldValue("Transactions", "Max(Transnumber)", "", "", "", null);
				if (sField == null)
				{
					sField = "100000";
				}
				else
				{
					// For a maximum Transnumber of 123456 this gives "123457", which is written to
					// Options.LastTransnumber and returned as 123457.
					sField = (sField.ParseInt() + 1).ToString();
				}
			}
			else if (transnumberType == TransnumberType.FundTransactions)
			{
				// Fund numbers start at 800000 and are counted from FundBase.FundTransactions.
				sTableField = DatabaseHandler.Databases.FundBase.GetFieldValue("UserSetup", "FundTransnumber", "");
				sField = DatabaseHandler.Databases.FundBase.GetFieldValue("FundTransactions", "Max(Transnumber)", "", "", "", null);
				if (sField == null)
				{
					sField = "800000";
				}
				else
				{
					sField = (sField.ParseInt() + 1).ToString();
				}
			}
			else if (transnumberType == TransnumberType.ShareholderTransactions)
			{
				// These are counted from the Transactions table in FundBase, not the one in
				// TotalBase, and start at 700000.
				sTableField = DatabaseHandler.Databases.FundBase.GetFieldValue("UserSetup", "DealsTransnumber", "");
				sField = DatabaseHandler.Databases.FundBase.GetFieldValue("Transactions", "Max(Transnumber)", "", "", "", null);
				if (sField == null)
				{
					sField = "700000";
				}
				else
				{
					sField = (sField.ParseInt() + 1).ToString();
				}
			}
			else if (transnumberType == TransnumberType.GeneralImportFiles)
			{
				// No counter is written back for this type, so the next call again reads
				// Max(ImportFileId) from the table.
				sField = DatabaseHandler.Databases.ServiceBase.GetFieldValue("GeneralImportFiles", "Max(ImportFileId)", "", "", "", null);
				sTableField = sField;
				if (sField == null)
				{
					sField = "1";
				}
				else
				{
					sField = (sField.ParseInt() + 1).ToString();
				}
			}
			else if (transnumberType == TransnumberType.Orders)
			{
				// As with import files, the result comes only from Max(OrderNumber) and nothing is
				// stored.
				sField = DatabaseHandler.Databases.TotalBase.GetFieldValue("Orders", "Max(OrderNumber)", "", "", "", null);
				sTableField = sField;
				if (sField == null)
				{
					sField = "1";
				}
				else
				{
					sField = (sField.ParseInt() + 1).ToString();
				}
			}
			else if (transnumberType == TransnumberType.Address)
			{
				sTableField = DatabaseHandler.Databases.ServiceBase.GetFieldValue("Options", "NextShortCode", "");
				// Only addresses with AutoShortCode=1 count toward the maximum. ParseLong allows
				// codes beyond the int range.
				sField = DatabaseHandler.Databases.ServiceBase.GetFieldValue("Address", "Max(ShortCode)", "AutoShortCode=1", "", "", null);
				if (sField == null)
				{
					sField = "1000";
				}
				else
				{
					sField = (sField.ParseLong() + 1).ToString();
				}
			}
			else if (transnumberType == TransnumberType.Portfolio)
			{
				sTableField = DatabaseHandler.Databases.ServiceBase.GetFieldValue("Options", "NextPortfolioCode", "");
				// This branch uses the three-argument GetFieldValue and tests for "" rather than
				// null before starting at 10000.
				sField = DatabaseHandler.Databases.ServiceBase.GetFieldValue("Portfolio", "Max(Code)", "AutoCode=1");
				if (sField == "")
				{
					sField = "10000";
				}
				else
				{
					sField = (sField.ParseLong() + 1).ToString();
				}
			}
			// An enum value outside the seven members matches no branch and leaves sField empty,
			// so it gets 1000000 here.
			if (sField == "")
			{
				sField = "1000000";
			}
			if (sTableField == "")
			{
				sTableField = sField;
			}
			// The counter is updated before the value is returned, with "[ALL]" passed as the
			// UpdateTable condition.
			if (transnumberType == TransnumberType.ProTransactions)
			{
				DatabaseHandler.Databases.ServiceBase.UpdateTable("Options", "LastTransnumber=" + sField, "[ALL]");
			}
			else if (transnumberType == TransnumberType.FundTransactions)
			{
				DatabaseHandler.Databases.FundBase.UpdateTable("UserSetup", "FundTransnumber=" + sField, "[ALL]");
			}
			else if (transnumberType == TransnumberType.ShareholderTransactions)
			{
				DatabaseHandler.Databases.FundBase.UpdateTable("UserSetup", "DealsTransnumber=" + sField, "[ALL]");
			}
			// Every branch leaves sField as digits, either a start value or a parsed number plus
			// one, so the parse here sees a number.
			return long.Parse(sField);
		}
	}
}
