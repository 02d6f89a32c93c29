/*
 * Rewrites Access-style SQL into SQL Server syntax and runs it through a DataConnector. SQLConv
 * calls ParseSQL, which expands global help columns and report settings and then hands the text to
 * SQLReplace for function, date-literal, IIF, Format and reserved-word rewrites. SplittOppSQL
 * separately breaks a select list whose aliases build on each other into levels. It materialises
 * each level above zero as a ZTempViewN view copied into a TempViewN table and records the table
 * names in TempViewCollection so DeleteTempViews can drop them. The rewrites lean on the helpers
 * InStr, FindArgument, FindExpressionEnd and ReplaceEx, whose positions are zero-based with -1 for
 * not found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CommonUtilsCore;
using DBConnectionCore;

namespace DatabaseDefinitionCore
{
    /// <summary>
    /// Simple SQL parser converting MS Access SQL to MSSQL.
    /// </summary>
    public partial class SQLParser : ISQLParser
    {
        public const string CHR34 = "\"";
        public const string CHR39 = "'";
        public const string CHR250 = "ú";
        public const string CHAR_COMMA = ",";
        public const string STR_1SPACE = " ";

        #region variables for new dynamic TempView

        /// <summary>
        /// Alias of columns
        /// </summary>
        private Dictionary<string, FormulaPart> ColAlias = new();
        /// <summary>
        /// Alias of Tables
        /// </summary>
        private Dictionary<string, string> AliasList;
        /// <summary>
        /// The temp view collection.
        /// </summary>
        private ArrayList TempViewCollection;
  
        #endregion

        /// <summary>
        /// The connection
        /// </summary>
        public DataConnector Connection
        {
            get;
            set;
        }
 
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLParser"/> class.
        /// </summary>
        /// <param name="DC">The data connection</param>
        public SQLParser(DataConnector DC)
        {
            // This connector is used by SplittOppSQL, ViewExists, DeleteTempViews and
            // ReplaceFormat. SQLConv and ParseSQL query through their own argument, but the Format
            // rewrite reached from ParseSQL still reads the server version from this property.
            Connection = DC;
        }

        #endregion
        
        #region Main Functions

        /// <summary>
        /// Main public function called to convert SQL Expression from MS Access to MSSQL
        /// </summary>
        /// <param name="DC">Database connection</param>
        /// <param name="IGSC">Clsss containing settings</param>
        /// <param name="SQLExpr">The expression to convert</param>
        /// <returns></returns>
        public DataTable SQLConv(DataConnector DC, IReportSettings IGSC, string SQLExpr)
        {
            // Any exception from parsing, querying or dropping temp objects is logged as critical
            // and turned into a null result, so callers must test for null. DC.SQLStatement is
            // only set when everything succeeded.
            try
            {
                string SQLExpression = ParseSQL(DC, IGSC, SQLExpr);
                
                // Now we are finished converting and we can get the data!
                DataTable GetTB;
                // The data is read first. The DeleteTempViews call that follows drops only the
                // TempView tables and ZTempView views recorded by earlier SplittOppSQL calls on
                // this instance, and empties that list.
                GetTB = DC.OpenDataTable(SQLExpression);
                // ------------------- Delete Temporary Views now (Only the created during this session) ----------

                DeleteTempViews();

                DC.SQLStatement = SQLExpression;
                return GetTB;
            }
            catch (Exception ex)
            {
                GlobalLog.StaticLog.Log("Error in SQLConv:" + Environment.NewLine + ex.Message, Logger.LogLevel.Critical, "SQLConv");
                return null;
            }
            
        }
  
        /// <summary>
        /// Parses the SQL expression.
        /// </summary>
        /// <param name="DC">The connection to the database</param>
        /// <param name="IGSC">Report settings</param>
        /// <param name="SQLExpr">The SQL expression to parse</param>
        /// <returns>A parsed string</returns>
        public string ParseSQL(DataConnector DC, IReportSettings IGSC, string SQLExpr)
        {
            // Order matters here: global help columns are expanded first, then the report settings
            // and helper calls, and last the Access-to-SQL Server rewrite, which also converts the
            // Access forms that the helper calls expand to.
            string sSQLExpr = SQLExpr;
            if (HelpColumnUtils.HelpColumns != null)
            {
                // Global help-column names are substituted only once the shared HelpColumns
                // collection has been loaded.
                sSQLExpr = HelpColumnUtils.ReplaceGlobalColumns(SQLExpr, HelpColumnUtils.HelpColumns);
            }

            // A null settings object is replaced by a default ReportSettings, so SettInnSQL always
            // receives an instance.
            if (IGSC == null)
            {
                IGSC = new ReportSettings();
            }

            ReportParser pr = new ReportParser(DC);
            sSQLExpr = pr.SettInnSQL(sSQLExpr, IGSC);

            sSQLExpr = SQLReplace(sSQLExpr);
            // ========== Finished Parsing ---------

            return sSQLExpr;
        }

        #endregion Main Functions

        #region public string SQLReplace(string SQLExpr)

        /// <summary>
        /// Replaces the common functions from MS Access to MSSQL
        /// </summary>
        /// <param name="SQLExpr">The SQL expression.</param>
        /// <returns></returns>
        public string SQLReplace(string SQLExpr)
        {
            Regex wordMatch;            
            
            #region Parse Access-SQL to MSSQL

            #region extremely static replaces

            string SQLTmp = SQLExpr;
            int p1=0, p2=0, p3;

            string sOrgExpr = SQLExpr;
            SQLExpr = sOrgExpr;
            string[] SQLStrings;
            // SQLTmp starts empty so the first ISNULL pass always runs; afterwards it holds the
            // text as it was before the latest rewrite.
            SQLTmp = "";

            // Each pass takes the first argument of the first ISNULL( call and rewrites every
            // ISNULL(arg) with that argument, e.g. WHERE ISNULL(Price) becomes WHERE Price IS
            // NULL. The loop stops when no ISNULL( is found after index 0 or when a pass changes
            // nothing. The second condition ends it when FindArgument cannot parse the call and
            // returns "".
            while (InStr(SQLExpr, "ISNULL(", true) > 0 && SQLTmp != SQLExpr )
            {
                string NTemp = FindArgument(SQLExpr, "ISNULL(", 1);
                SQLTmp = SQLExpr;
                SQLExpr = ReplaceEx(SQLExpr, "ISNULL(" + NTemp + ")", NTemp + " IS NULL");
            }
            // Done after the ISNULL loop so the two-argument IsNull( produced here is not turned
            // into an IS NULL test.
            SQLExpr = ReplaceEx(SQLExpr, "IsSQLNull(", "IsNull(");
            SQLExpr = ReplaceEx(SQLExpr, "DISTINCTROW", "DISTINCT");

            // Fix ISDATE() function
           p1 = InStr(SQLExpr, "ISDATE(");
           while (p1 > 1)
            {
                p2 = InStr((p1 - 5), SQLExpr, "ISDATE(", true) + 7;
                p3 = FindExpressionEnd(SQLExpr, p2);
                SQLExpr = SQLExpr.Substring(0, p2 - 7) + "(" + SQLExpr.Substring(p2 - 7, p3 - (p2 - 8)) + "=1)" + SQLExpr.Substring(p3 + 1);
            p1 = InStr(p1 + 5, SQLExpr, "ISDATE(", true) + 1;
            }

            // Fix some IsNull issues
          if (SQLExpr.Contains("Val(Mid('0'&Str("))
            {
                SQLExpr = ReplaceEx(SQLExpr, "Val(Mid('0'&Str(", "IsNull(");
                SQLExpr = ReplaceEx(SQLExpr, "),2,50)", ",0");
            }
            
              // Replace INSTR(a,'b') with PatIndex('%b%',a)
            while (InStr(SQLExpr, "INSTR(", true) > 0) { 

                // Each pass replaces the first INSTR( call, from p2-6 through its closing
                // parenthesis p3, with a PatIndex call that takes the pattern from the second
                // argument and the searched text from the first. FindArgument keeps quotes, so for
                // a quoted second argument sC and sD hold its opening and closing quote
                // characters. The loop runs until no INSTR( remains after index 0.
                p2 = InStr(SQLExpr, "INSTR(", true) + 6;
                p3 = FindExpressionEnd(SQLExpr, p2);
                string sA, sB, sC, sD;
                sA = FindArgument(SQLExpr, "INSTR(", 1);
                sB = FindArgument(SQLExpr, "INSTR(", 2);
                sC = sD = "";
                if (sB.StartsWith("'") || sB.StartsWith("\""))
                    sC = sB.Substring(0, 1);
                if (sB.EndsWith("'") || sB.EndsWith("\""))
                    sD = sB.Substring(sB.Length - 1);
                if (sC.Length == 0)
                    sC = sB.Substring(2);
                if (sD.Length == 0)
                    sD = sB.Substring(0, sB.Length - 1);
                if (!sB.StartsWith("%"))
                    if (sC.Length != 0)
                        sB = "%" + sB;
                    else sB = "'%'+" + sB;
                if (!sB.EndsWith("%"))
                    if (sD.Length != 0)
                        sB = sB + "%";
                    else sB = sB + "'%'";
                    SQLExpr = SQLExpr.Substring(0, p2 - 6) + "PatIndex(" + sC + sB + sD + "," + sA + ")" + SQLExpr.Substring(p3 + 1);
            }
              // Replace DateSerial(2003,1,1) with CONVERT(datetime, CONVERT(varchar(4),(2003))+'-'+CONVERT(varchar(2),(1))+'-'+CONVERT(varchar(2),(1)), 120)
            while (InStr(SQLExpr, "DATESERIAL(", true) > 0) {
                
                    // Each pass splices the first DATESERIAL(y,m,d), from p2-11 through its
                    // closing parenthesis, into a CONVERT of the text y-m-d using style 120
                    // (yyyy-mm-dd). Nested calls left inside the arguments are handled by later
                    // passes. The output contains no DATESERIAL(, so the loop ends once all calls
                    // are rewritten.
                    p2 = InStr(SQLExpr, "DATESERIAL(", true) + 11;
                    p3 = FindExpressionEnd(SQLExpr, p2);
                    string sA, sB, sC;
                    sA = FindArgument(SQLExpr, "DATESERIAL(", 1);
                    sB = FindArgument(SQLExpr, "DATESERIAL(", 2);
                    sC = FindArgument(SQLExpr, "DATESERIAL(", 3);
                    string sFind = "CONVERT(datetime,CONVERT(varchar(4),("+sA+"))+'-'+CONVERT(varchar(2),("+sB+"))+'-'+CONVERT(varchar(2),("+sC+")),120)";
                    
                    SQLExpr = SQLExpr.Substring(0, p2 - 11) + sFind + SQLExpr.Substring(p3 + 1);
            }

            //Replace DATEDIFF('d' with DATEDIFF(d
            SQLExpr =RegExReplace(SQLExpr, "DATEDIFF\\('(\\w)(')", "DateDiff($1");

            //Replace Date() with GetDate()
            SQLExpr = RegExReplace(SQLExpr, "\\bDate\\b\\(\\)", "GetDate()");

            //Replace Now and Time
            SQLExpr = RegExReplace(SQLExpr, "\\bNow\\b\\(\\)|\\bTime\\b\\(\\)", "SUBSTRING(CONVERT(char,CURRENT_TIMESTAMP),13,8)");

            //Replace date in #mm/dd/yyyy#
            SQLExpr = RegExReplace(SQLExpr, "#(\\d+)/(\\d+)/(\\d+)#", "'$3-$1-$2'");
            // These rules match a whole function name followed by "(" regardless of case and keep
            // the original argument and closing parenthesis. Order matters: Datevalue( first
            // becomes CDbl( and is then caught by the CDbl( rule further down, ending as
            // Convert(float,.
            SQLExpr = RegExReplace(SQLExpr, "\\bMid\\b\\(", "SubString(");
            SQLExpr = RegExReplace(SQLExpr, "\\bFirst\\b\\(", "Min(");
            SQLExpr = RegExReplace(SQLExpr, "\\bLast\\b\\(", "Max(");
            SQLExpr = RegExReplace(SQLExpr, "\\bDatevalue\\b\\(", "CDbl(");
            SQLExpr = RegExReplace(SQLExpr, "\\bSgn\\b\\(", "Sign(");
            SQLExpr = RegExReplace(SQLExpr, "\\bSqr\\b\\(", "Sqrt(");
            SQLExpr = RegExReplace(SQLExpr, "\\bAsc\\b\\(", "Ascii(");
            SQLExpr = RegExReplace(SQLExpr, "\\bChr\\b\\(", "Char(");
            SQLExpr = RegExReplace(SQLExpr, "\\bUCase\\b\\(", "Upper(");
            SQLExpr = RegExReplace(SQLExpr, "\\bLCase\\b\\(", "Lower(");
            // Str(Qty) and CStr(Qty) both become Convert(varchar(255),Qty), since only the name
            // and its "(" are replaced.
            SQLExpr = RegExReplace(SQLExpr, "\\bCStr\\b\\(|\\bStr\\b\\(", "Convert(varchar(255),");
            SQLExpr = RegExReplace(SQLExpr, "\\bCInt\\b\\(|\\bCLng\\b\\(", "Convert(int,");
            SQLExpr = RegExReplace(SQLExpr, "\\bCDbl\\b\\(|\\bVal\\b\\(", "Convert(float,");
            // The (.*) group is greedy and runs to the last ")" on the line. For example,
            // Int(Price) standing alone becomes Round(Price,0).
            SQLExpr = RegExReplace(SQLExpr, "\\bInt\\b\\((.*)\\)", "Round($1,0)");
                                    
            // Replace IIF functions
            while (InStr(SQLExpr, "IIF(",true) >= 0)
            {
                if (InStr(SQLExpr, "IIF(", true) > 0)
                {
                    InStr(SQLExpr, "IIF(", true);
                }
                p2 = InStr(SQLExpr, "IIF(", true) + 4;
                p3 = FindExpressionEnd(SQLExpr, p2);
                string sIIF1, Atemp, ssIIF2;
                sIIF1 = FindArgument(SQLExpr, "IIF(", 1);
                ssIIF2 = FindArgument(SQLExpr, "IIF(", 2);
                Atemp = FindArgument(SQLExpr, "IIF(", 3);
                if (sIIF1 == "" || ssIIF2 == "" || Atemp == "" || p3 <= p2)
                {
                    SQLExpr = "";
                }
                // p2-4 is where "IIF(" starts and p3 its closing parenthesis, so the whole call is
                // swapped out. For example, IIF(Qty>0,1,0) gives (CASE WHEN Qty>0 THEN 1 ELSE 0
                // END).
                SQLExpr = SQLExpr.Substring(0, p2 - 4) + "(CASE WHEN " + sIIF1 + " THEN " + ssIIF2 + " ELSE " + Atemp + " END)" + SQLExpr.Substring(p3 + 1);
                #endregion
            }
            #endregion

            #region Temp replaces for handling MSSQL built-in "Functions" (class, name, data, etc)

            // Format( calls go through ReplaceFormat, which keeps them unchanged on SQL Server
            // major version 11 and later.
            if (InStr(SQLExpr, "Format(", true) > 0) {
                SQLExpr = ReplaceFormat(SQLExpr);
            }

            // Reserved words outside string literals are bracketed, e.g. Name -> [Name]
            wordMatch = new Regex(@"\b(Module|Name|Language|Type|Number|Options|User|Date|Public|Code)\b(?!\])",RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // Splitting on single quotes puts text outside string literals at even indexes and
            // literal contents at odd ones, as long as the quotes are balanced. Outside literals,
            // reserved words are bracketed per comma-separated piece and & becomes +. Inside
            // literals, the Access wildcard * becomes %. Example: Name LIKE 'A*' & x turns into
            // [Name] LIKE 'A%' + x.
            SQLStrings = SQLExpr.Split('\'');

            for (int j = 0; j < SQLStrings.Length; j++)
                if (j % 2 == 0)
                {
                    string[] Ss = SQLStrings[j].Split(',');
                    for (int i = 0; i < Ss.Length; i++)
                    {
                        // A piece that already contains any "[" is left untouched as a whole, even
                        // if other reserved words in it are unbracketed.
                        if (!Ss[i].Contains('['))
                            Ss[i] = wordMatch.Replace(Ss[i], "[$&]");
                    }
                    SQLStrings[j] = string.Join(",", Ss);
                    SQLStrings[j]=ReplaceEx(SQLStrings[j], "&", "+");
                }
                else SQLStrings[j] = SQLStrings[j].Replace('*', '%');

            SQLExpr = string.Join("'", SQLStrings);
            #endregion

        return SQLExpr;
        }

        #endregion public string SQLReplace(string SQLExpr)

        #region public string SplittOppSQL(string SQLExp)

        /// <summary>
        /// Splitts the opp SQL.
        /// If the driver do not handle multiple nested subselects, this function can break down the expression into multiple views.
        /// </summary>
        /// <param name="SQLExp">The SQL expression to tunr into views</param>
        /// <returns></returns>
        public string SplittOppSQL(string SQLExp)
        {
            int nMxLvl = 0; // Maximal level of sub-queries!
            bool DOBREAK = false;
            string Spacers = " ";
            bool InnerLeftRight = false;
            string SQLAliasName = "";
            string Additono;
            bool bViewCreated;

            // UNION, INSERT INTO and UPDATE statements are returned unchanged; only a plain SELECT
            // is split. The UNION test ignores case, while the other two compare against the
            // upper-cased text.
            if (InStr(SQLExp, " UNION ") > 0)
            {
                return SQLExp;
            }

            if (SQLExp.ToUpper().StartsWith("INSERT INTO "))
            {
                return SQLExp;
            }

            if (SQLExp.ToUpper().StartsWith("UPDATE "))
            {
                return SQLExp;
            }


            string FF;

            string SQLE = SQLExp;
            int n1 = 1;
            int Lvl = 1;

            // nF is the main query's FROM (see FindFirstFrom). The boundaries after it are then
            // located in order: WHERE, or HAVING when there is no WHERE; then GROUP BY, or else
            // ORDER BY, or else the end of the text.
            int nF = FindFirstFrom(SQLE.ToUpper());
            int nW=0, nG=0, nP=0, ns=0, nst = 0;
            nW = InStr(nF + 1, SQLE, " WHERE ", true);
            if (nW < 0)
            {
                nW = InStr(nF + 1, SQLE, " HAVING ", true);
            }
            ns = InStr(nW + 1, SQLE, " GROUP BY ", true);
            if (ns < 0)
            {
                ns = InStr(nW + 1, SQLE, " ORDER BY ", true);
            }
            if (ns < 0)
            {
                ns = SQLE.Length;
            }
            // Without WHERE or HAVING, nW takes the tail position, so A2 comes out empty.
            if (nW < 0)
            {
                nW = ns;
            }

            // A1 holds the FROM clause, A2 the WHERE/HAVING clause and G1 the GROUP BY/ORDER BY
            // tail. For SELECT a FROM t WHERE x=1 ORDER BY a, nF is 8, nW 15 and ns 25. That gives
            // A1 " FROM t", A2 " WHERE x=1" and G1 " ORDER BY a".
            string A1="", A2="", G1="";
            if (nF >= 0)
            {
                A1 = SQLE.Substring(nF, Math.Abs(nW - nF)).TrimEnd();
            }
            if (nW >= 0)
            {
                   A2 = SQLE.Substring(nW, ns - nW);
               }
            if (ns >= 0)
            {
                G1 = SQLE.Substring(ns);
            }

            // ----------------------------------- Preparation for inner and outer joins
            if (InStr(SQLE, " INNER JOIN ") > 0 || InStr(SQLE, " LEFT JOIN ") > 0 || InStr(SQLE, " RIGHT JOIN ") > 0)
            {
                // With joins, SQLAliasName must name the row source whose AutoID the temp tables
                // are joined back on. The first join kind found after the FROM is used for every
                // search below, checking INNER, then LEFT, then RIGHT.
                nst = SQLE.Length;
                ns = nF;
                if (InStr(ns, SQLE, " INNER JOIN ", true) > 0)
                {
                    Spacers = " INNER ";
                }
                else if (InStr(ns, SQLE, " LEFT JOIN ", true) > 0)
                {
                    Spacers = " LEFT ";
                }
                else { Spacers = " RIGHT "; }

                // Scans join keywords from ns, moving ns on by one character per pass, until it
                // finds a join whose ON comes before any " (" or runs out of joins. The alias is
                // the text just left of that join. If a " (" lies after the last " FROM ", it is
                // taken after the last "(", otherwise after " FROM ", and anything up to " AS " is
                // dropped. For FROM Orders AS o INNER JOIN Customers c ON ... the alias is o.
                while (!InnerLeftRight && nst >= 1)
                {
                    nst = InStr(ns, SQLE, Spacers + "JOIN ", true);

                    if (nst >= 0)
                    {
                        nW = InStr(nst, SQLE, " ON ", true);
                        nG = InStr(nst, SQLE, " (", true);
                        if (nW < nG || nG < 0)
                        {
                            nW = SQLE.ToUpper().LastIndexOf(" (", nst);
                            nG = SQLE.ToUpper().LastIndexOf(" FROM ", nst);
                            if (nW > nG)
                            {
                                nW = InStr(nst, SQLE, Spacers, true);

                                nG = SQLE.ToUpper().LastIndexOf("(", nW) + 1;
                                SQLAliasName = SQLE.Substring(nG, nW - nG);
                                if (InStr(SQLAliasName, " AS ") > 0)
                                {
                                    SQLAliasName = SQLAliasName.Substring(InStr(SQLAliasName, " AS ") + 4);
                                }
                            }
                            else
                            {
                                SQLAliasName = SQLE.Substring(nG + 6, nst - nG - 6);
                                if (InStr(SQLAliasName, " AS ") > 0)
                                {
                                    SQLAliasName = SQLAliasName.Substring(InStr(SQLAliasName, " AS ") + 4);
                                }
                            }

                            InnerLeftRight = true;
                        }
                        ns++;
                    }
                }
            }
            else
            {
                // Without joins, the alias is the first word after FROM, or the word after a
                // case-sensitive " AS " that directly follows it. FROM Orders AS o WHERE ... gives
                // o, and FROM Orders WHERE ... gives Orders. Nothing is set when the FROM starts
                // at index 0 or 1.
                ns = nF;
                if (ns > 1)
                {
                    nW = InStr(ns + 7, SQLE, " ", true);
                    if (nW < 0)
                    {
                        nW = SQLE.Length;
                    }

                    SQLAliasName = SQLE.Substring(ns + 6, nW - ns - 6);

                    if (SQLE.Length > (ns + 6 + SQLAliasName.Length + 4) && SQLE.Substring((ns + 6) + SQLAliasName.Length, 4) == " AS ")
                    {
                        nst = InStr((ns + 6 + SQLAliasName.Length) + 4, SQLE, " ", true);

                        SQLAliasName = SQLE.Substring((ns + 6 + SQLAliasName.Length) + 4, nst - nW - 4);
                    }
                }
            }

            if (InStr(SQLAliasName, " AS ") > 0)
                SQLAliasName = SQLAliasName.Substring(InStr(SQLAliasName, " AS ") + 4);

            // ------------ Initiate
            string[] SQLXX = new string[1];
            string[] SQLStrings = new string[2];
            string[] NH = new string[2];
            int n;
            int nLengte;
            int W, nV;

            //Select and replace 
            AliasList = new Dictionary<string, string>();
            // The body runs once, because DOBREAK is set at its end.
            while (!DOBREAK)
            {
                // Per-pass counters: nV numbers the columns, W is the parenthesis depth starting
                // at 1, and n counts quote characters.
                nV = W = n1 = 1;
                n = 0;
                Array.Resize<string>(ref SQLXX, 2);
                SQLXX[1] = "";

                // n1 is the first select-list character: just after "SELECT ", or after the
                // following word when DISTINCT appears anywhere in the statement.
                n1 = InStr(SQLE, " ") + 1;
                if (InStr(SQLE, "DISTINCT") > 0)
                {
                    n1 = InStr(n1 + 1, SQLE, " ", true) + 1;
                }

                FF = SQLE.Substring(0, n1 - 1).ToUpper();
                if (Lvl == 1)
                { nP = FindFirstFrom(SQLE); }
                else
                { nP = SQLE.Length; }
                if (nP < 0)
                {
                    nP = SQLE.Length;
                }
                // Splits the select list into SQLXX[1..nV] at commas that are at depth 1 and
                // outside quotes; SQLXX[0] stays empty. SELECT a, f(x,y) AS d FROM t gives "a" and
                // " f(x,y) AS d", with the leading space kept and the inner comma left alone.
                while (n1 < nP)
                {
                    if (SQLE.Substring(n1, 1) == "'" || SQLE.Substring(n1, 1) == "\"")
                    {
                        ++n;
                    }

                    if (SQLE.Substring(n1, 1) == "(")
                    {
                        ++W;
                    }

                    if (SQLE.Substring(n1, 1) == ")")
                    {
                        --W;
                    }

                    if (SQLE.Substring(n1, 1) == "," && W == 1 && n % 2 == 0)
                    {
                        ++nV;
                        Array.Resize<string>(ref SQLXX, nV + 1);
                        SQLXX[nV] = "";
                    }
                    else { SQLXX[nV] = SQLXX[nV] + SQLE.Substring(n1, 1); }
                    n1++;
                }

                Array.Resize<string>(ref SQLStrings, nV + 1);
                Array.Resize<string>(ref NH, nV + 1);
                AliasList = new Dictionary<string, string>();

                for (int i = 1; i <= nV; i++)
                {
                    if (SQLXX[i].ToUpper().LastIndexOf(" AS ") > 0)
                    {
                        if (SQLXX[i].ToUpper().LastIndexOf(" AS ") > SQLXX[i].ToUpper().LastIndexOf(")"))
                        {
                            SQLStrings[i] = SQLXX[i].Substring(0, SQLXX[i].ToUpper().LastIndexOf(" AS "));
                            NH[i] = SQLXX[i].Substring((SQLXX[i].ToUpper().LastIndexOf(" AS ") + 4));
                        }
                        else
                        {
                            SQLStrings[i] = SQLXX[i];
                            NH[i] = "";
                        }
                    }
                    else
                    {
                        SQLStrings[i] = SQLXX[i];
                        NH[i] = "";
                    }
                }

                // ColAlias is rebuilt from the raw column texts. FormulaPart splits only on a
                // case-sensitive " As ", and unaliased columns get "[EXPR]" plus their index. A
                // repeated alias keeps the first column, and a column aliased [Type] is left out.
                ColAlias.Clear();
                for (int i = 0; i < NH.GetLength(0); i++)
                {
                    if (SQLXX[i] != null && SQLXX[i].Length > 0)
                    {
                        FormulaPart FP = new FormulaPart(SQLXX[i]);
                        
                        if (FP.Alias.Length == 0)
                           FP.Alias = "[EXPR]" + i.ToString();

                        if ((!ColAlias.ContainsKey(FP.Alias)) && (FP.Alias != "[Type]"))
                            ColAlias.Add(FP.Alias, FP);

                    }
                }

                // Links each column to the columns whose formula text contains its alias,
                // following those links recursively through AddDepend.
                foreach(KeyValuePair<string, FormulaPart> kvp in ColAlias)
                {
                    var FP = kvp.Value;
                    AddDepend(FP);
                }
                // ---- Now sort with dependence

                int nMax = 0;
                // Each column's declaration goes into SQLStrings at its DependLevel (0 to 100 in
                // this 200-slot array), so a column that others build on lands higher. Every lower
                // level also selects that column's alias, unless it already appears there as a
                // whole word, so the query one level down can read it as a plain column. With a As
                // x, x*2 As y and y+1 As z, x gets level 2, y level 1 and z level 0.
                nMxLvl = 200;
                SQLStrings = new string[nMxLvl];
                nMxLvl = 0;
                    foreach (KeyValuePair<string, FormulaPart> kvp in ColAlias)
                    {
                        nMax = kvp.Value.DependLevel();

                        if (nMax > nMxLvl) nMxLvl = nMax;

                        if (SQLStrings[nMax] != null && SQLStrings[nMax].Length>0)
                            SQLStrings[nMax] += ",";
                        else SQLStrings[nMax] = "SELECT ";

                        SQLStrings[nMax] += kvp.Value.FullDeclaration();
                        if (nMax > 0)
                        {
                            for (int i = (nMax - 1); i >= 0; i--)
                            {
                                if (SQLStrings[i] == null) SQLStrings[i] = "SELECT ";
                                Regex wordMatch = new Regex(@"\b" + kvp.Value.Alias + @"\b");
                                if (!wordMatch.Match(SQLStrings[i]).Success)
                                {
                                    if (SQLStrings[i] != "SELECT ")
                                        SQLStrings[i]+=",";
                                    SQLStrings[i]+= kvp.Value.Alias;                                }
                            }
                        }

                    }
                DOBREAK = true;
                Lvl = nMxLvl;
            }

            // nLengte is the candidate number for the next TempView/ZTempView pair. FF starts as
            // the original FROM clause and, after each materialised level, becomes a FROM that
            // joins that level's table back to the original source.
            nLengte = 1;
            string TempS = "";
            FF = A1;

            if (Lvl > 1)
            {
                TempViewCollection = new ArrayList();                
            }

            string TempViewName="";
            string sCreateView="";
            bViewCreated = false;
            try
            {
                // Levels are built from the highest down to 1. Level 0 is not materialised: the
                // final statement keeps the original select list and only swaps in the last FF.
                for (int i = SQLStrings.GetUpperBound(0); i >= 1; i--)
                {

                    if (SQLStrings[i] != null && SQLStrings[i].Length > 0)
                    {

                        DOBREAK = false;

                        DataTable GetTB2 = null;

                        string TempViewAlias;
                        string TempName;
                        // Moves nLengte past every number for which a user table named TempView
                        // plus that number already exists. The query answers with a single row
                        // reading TRUE or FALSE.
                        while (!DOBREAK)
                        {
                            TempName = "IF EXISTS (SELECT * FROM dbo.sysobjects WHERE xtype = 'U' AND [name] like 'TempView" + nLengte.ToString() + "') SELECT 'TRUE' AS RetVal ELSE SELECT 'FALSE' AS RetVal;";

                            GetTB2 = Connection.OpenDataTable(TempName);

                            if (GetTB2.Rows[0][0].ToString() == "FALSE")
                            {
                                DOBREAK = true;
                            }
                            else
                            {
                                nLengte++;
                            }
                        }
                        if (GetTB2 != null)
                        {
                            GetTB2.Dispose();
                        }

                        // Appends the row key and the current FROM clause. Each level therefore
                        // reads the previous level's table joined to the original source on
                        // AutoID, which means the source named by SQLAliasName must have an AutoID
                        // column.
                        SQLStrings[i] += "," + SQLAliasName + ".AutoID " + FF;


                        do
                        {
                            TempViewAlias = "ZTempView" + nLengte.ToString();

                            // Every level query is turned into SELECT DISTINCT unless it already
                            // is one.
                            if (SQLStrings[i].Substring(0, 7) == "SELECT " && SQLStrings[i].Substring(0, 15) != "SELECT DISTINCT")
                            {
                                SQLStrings[i] = "SELECT DISTINCT " + SQLStrings[i].Substring(7);
                            }

                            // A number whose ZTempView view already exists is skipped. Otherwise
                            // CREATE VIEW is tried; if it fails while a view with that ZTempView
                            // or TempView name exists, the next number is tried, up to 1000. Any
                            // other failure sets nLengte to 1001, which stops both loops without a
                            // view.
                            if (ViewExists(Connection, (TempViewAlias)))
                            {
                                nLengte++;
                            }
                            else
                                while (true)
                                {
                                    sCreateView = "CREATE VIEW dbo." + TempViewAlias + " AS (" + SQLStrings[i] + A2 + ")";
                                    
                                    try
                                    {
                                        Connection.Execute(sCreateView);
                                        bViewCreated = true;
                                        break;
                                    }
                                    catch (Exception)
                                    {
                                        string TempViewName2 = ReplaceEx(TempViewAlias, "ZTempView", "TempView");
                                        if (ViewExists(Connection, (TempViewAlias)) || ViewExists(Connection, (TempViewName2)))
                                        {
                                            nLengte++;
                                            TempViewAlias = "ZTempView" + nLengte.ToString();
                                            if (nLengte > 1000)
                                            {
                                                break;
                                            }
                                            continue;
                                        }
                                        nLengte = 1001;
                                        break;
                                    }
                                }
                        } while (!bViewCreated && nLengte < 1000);

                        // Tables already created for higher levels stay listed in
                        // TempViewCollection when this throws, so DeleteTempViews can still drop
                        // them.
                        if (!bViewCreated)
                        {
                            throw new TempViewException(666, "TempView Error:\r\n" + sCreateView);
                        }

                        // The table takes the view's number without the Z prefix, and
                        // DeleteTempViews relies on that pairing to drop both.
                        TempViewName = ReplaceEx(TempViewAlias, "ZTempView", "TempView");
                        if (TempViewCollection == null) { 
                            TempViewCollection = new ArrayList(); }
                        TempViewCollection.Add(TempViewName);

                        // SELECT INTO copies the view's rows into the new table; the next level
                        // and the final statement read this table through FF, not the view.
                        Connection.Execute("SELECT * INTO dbo." + TempViewName + " FROM dbo." + TempViewAlias);

                        TempS = TempS + TempViewName + ";";

                        // Wraps the original source in parentheses when the FROM clause holds more
                        // than one word, detected by a space in A1 past " FROM " and its first
                        // character. For A1 " FROM Orders AS o" with number 3, FF becomes " FROM
                        // TempView3 INNER JOIN (Orders AS o) ON TempView3.AutoID = o.AutoID".
                        if (A1.ToUpper().Substring(7).IndexOf(" ") >= 0)
                        {
                            Spacers = "(";
                            Additono = ")";
                        }
                        else
                        {
                            Spacers = "";
                            Additono = "";
                        }
                        FF = " FROM " + TempViewName + " INNER JOIN " + Spacers + A1.Substring(6) + Additono + " ON " + TempViewName + ".AutoID = " + SQLAliasName + ".AutoID";
                    }
                }

                TempS = "--Converted SQL:" + TempS + "\r\n";

                nF = FindFirstFrom(SQLExp.ToUpper());

                // The result is the original text up to its main FROM, followed by the last FF and
                // the original WHERE/HAVING and GROUP BY/ORDER BY parts. With no level above 0, FF
                // is still A1, so the statement is reassembled apart from trailing spaces trimmed
                // off the FROM clause.
                SQLExp = SQLExp.Substring(0, nF) + FF + A2 + G1;
                return SQLExp;
            }
            catch (TempViewException e)
            {
                // Callers get the exception's message text in place of SQL when a temp view could
                // not be created.
                TempS = e.ErrorMessage;
            }
            return TempS;
        }

        #endregion public string SplittOppSQL(string SQLExp)

        #region private bool ViewExists(DataConnector SQLConnection, object sViewName)

        private bool ViewExists(DataConnector SQLConnection, object sViewName)
        {
            // Answers 1 or 0 through IF EXISTS over sysobjects with xtype 'V', so only views
            // count. The name is placed into the query as literal text.
            string SQLExpression = "IF EXISTS (SELECT * FROM dbo.sysobjects WHERE name='" + sViewName + "' AND xtype='V') SELECT 1 AS RetVal ELSE SELECT 0 AS RetVal";
            DataTable dt = SQLConnection.OpenDataTable(SQLExpression);
            if ((int)dt.Rows[0].ItemArray.GetValue(0) == 1)
                return true;
            else
                return false;
        }

        #endregion private bool ViewExists(DataConnector SQLConnection, object sViewName)

        #region public void DeleteTempViews()

        public void DeleteTempViews()
        {
            // Drops only what this instance recorded and empties that record.
            DeleteTempViews(false);
        }

        #endregion public void DeleteTempViews()

        #region public void DeleteTempViews(bool DeleteAll)

        public void DeleteTempViews(bool DeleteAll)
        {
            string SQLExpression;

            // With DeleteAll, every object in sysobjects whose name matches LIKE '%tempview%' is
            // dropped, tables with DROP TABLE and views with DROP VIEW, whichever instance created
            // it. Otherwise each recorded TempView table is dropped together with its ZTempView
            // view and the list is cleared. A failing DROP throws before the clear, so the list is
            // kept.
            if (DeleteAll)
            {
                SQLExpression = "SELECT name,xtype FROM sysobjects WHERE name LIKE '%tempview%'";
                DataTable dt = Connection.OpenDataTable(SQLExpression);
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i][1].ToString().Trim() == "U")
                        {
                            SQLExpression = "DROP TABLE " + dt.Rows[i][0].ToString();
                        }
                        else if (dt.Rows[i][1].ToString().Trim() == "V")
                        {
                            SQLExpression = "DROP VIEW " + dt.Rows[i][0].ToString();
                        }
                        Connection.Execute(SQLExpression);
                    }
                }
            }
            else if (TempViewCollection != null)
            {
                for (int i = 0; i < TempViewCollection.Count; i++)
                {
                    // The table goes first, then the view with the same number and a Z prefix.
                    SQLExpression = "DROP TABLE dbo." + TempViewCollection[i];
                    Connection.Execute(SQLExpression);
                    SQLExpression = "DROP VIEW dbo.Z" + TempViewCollection[i];
                    Connection.Execute(SQLExpression);
                }

                TempViewCollection.Clear();
            }
        }

        #endregion public void DeleteTempViews(bool DeleteAll)
        
        #region Utility Functions

        #region public static int InStr(string String1, string String2)
        /// <summary>
        /// Finds the specified string from the first character.
        /// </summary>
        /// <param name="String1">The string to search in.</param>
        /// <param name="String2">The substring to search for.</param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static int InStr(string String1, string String2)
        {
            return SQLParser.InStr(0, String1, String2, true);
        }
        #endregion public static int InStr(string String1, string String2)

        #region public static int InStr(string String1, string String2, bool IgnoreCase)
        /// <summary>
        /// Finds the specified string from the first character.
        /// </summary>
        /// <param name="String1">The string to search in.</param>
        /// <param name="String2">The substring to search for.</param>
        /// <param name="IgnoreCase">Perform a caseless search.</param>
        /// <returns></returns>
        public static int InStr(string String1, string String2, bool IgnoreCase)
        {
            return SQLParser.InStr(0, String1, String2, IgnoreCase);
        }
        #endregion public static int InStr(string String1, string String2, bool IgnoreCase)

        #region public static int InStr(int start, string String1, string String2, bool IgnoreCase)
        /// <summary>
        /// Finds the specified string from the zero based index.
        /// </summary>
        /// <param name="start">Zero based index to start the search.</param>
        /// <param name="String1">The string to search in.</param>
        /// <param name="String2">The substring to search for.</param>
        /// <param name="IgnoreCase">Perform a caseless search.</param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static int InStr(int start, string String1, string String2, bool IgnoreCase = true)
        {
            // Returns the zero-based index or -1 using current-culture comparison; the overloads
            // without the flag ignore case. Several callers test "> 0", so for them a match at
            // index 0 counts as absent.
            if (IgnoreCase == true)
                return String1.IndexOf(String2, start, StringComparison.CurrentCultureIgnoreCase);
            else
                return String1.IndexOf(String2, start, StringComparison.CurrentCulture);
        }
        #endregion public static int InStr(int start, string String1, string String2, bool IgnoreCase)

        #region B(object v)
        /// <summary>
        /// Converts obj to its Boolean equvalent.
        /// </summary>
        /// <param name="v">The obj.</param>
        /// <returns></returns>
        public static bool B(object v)
        {
            // null, DBNull and empty text give false. Anything else goes to Convert.ToBoolean,
            // where a nonzero number is true and a string must read True or False or it throws.
            if (v == null || v == DBNull.Value || v.ToString() == "")
                return false;

            return Convert.ToBoolean(v);
        }
        #endregion B(object v)

        #region D(object v)
        /// <summary>
        /// Converts \a obj to its DateTime equvalent.
        /// </summary>
        /// <param name="v">The obj.</param>
        /// <returns></returns>
        public static string D(object v)
        {
            // Round-trips through DateTime, so the result uses the current culture's default
            // date-time format. A value that cannot be read as a date throws.
            if (v == null || v == DBNull.Value || v.ToString() == "")
                return "";

            return Convert.ToString(Convert.ToDateTime(v));
        }
        #endregion D(object v)

        #region d2(object vDate)

        /// <summary>
        /// Converts \a obj to its DateTime equvalent and retuns as yyyyMMdd enclosed between single quotation marks.
        /// </summary>
        /// <param name="vDate">The obj.</param>
        /// <returns></returns>
        public static string d2(object vDate)
        {
            // Values already wrapped in # or single quotes pass through unchanged. Others go
            // through D and are rebuilt from Year, Month and Day with no separators, so 31 Dec
            // 2003 gives '20031231'. Anything that cannot be read as a date, including empty text,
            // gives '19010101'.
            if (vDate == DBNull.Value)
                return "";

            DateTime newDate;
            string sDate = vDate.ToString();
            if (sDate.StartsWith("#") && sDate.EndsWith("#"))
                return sDate;

            if (sDate.StartsWith("'") && sDate.EndsWith("'"))
                return sDate;

            sDate = D(sDate);
            try
            {
                newDate = Convert.ToDateTime(sDate);
                return "'" + newDate.Year + newDate.Month + newDate.Day + "'";
            }
            catch
            {
                    return "'19010101'";
            }
        }
        #endregion d2(object vDate)
        
        #region d2Old(object vDate)

        /// <summary>
        /// Converts \a obj to its DateTime equvalent and retuns as yyyy-MM-dd enclosed between single quotation marks.
        /// </summary>
        /// <param name="vDate">The obj.</param>
        /// <returns></returns>
        public static string d2Old(object vDate)
        {
            // Same rules as d2 but with dashes between the parts: 31 Dec 2003 gives '2003-12-31',
            // and an unreadable date gives '1901-01-01'.
            if (vDate == DBNull.Value)
                return "";

            DateTime newDate;
            string sDate = vDate.ToString();
            if (sDate.StartsWith("#") && sDate.EndsWith("#"))
                return sDate;

            if (sDate.StartsWith("'") && sDate.EndsWith("'"))
                return sDate;

            sDate = D(sDate);
            try
            {
                newDate = Convert.ToDateTime(sDate);
                return "'" + newDate.Year + "-" + newDate.Month + "-" + newDate.Day + "'";
            }
            catch
            {
                    return "'1901-01-01'"; 
            }
        }
        #endregion d2Old(object vDate)

        #region FindArgument(string UtrStr, string FunkStr, int ArgNr)

        /// <summary>
        /// Finds the argument.
        /// </summary>
        /// <param name="UtrStr">The UTR string.</param>
        /// <param name="FunkStr">The funk string.</param>
        /// <param name="ArgNr">The argument number.</param>
        /// <returns></returns>
        public static string FindArgument(string UtrStr, string FunkStr, int ArgNr)
        {
            int p1;
            int pp;
            int p4;
            int nJJ;
			int nTelleTilde;
            string sLoopChar;
            string sUtrStr;
            string sOrgUtr;

            bool fin = false;
            // Returns the ArgNr-th (1-based) argument of the first call whose opening text
            // FunkStr, including its "(", occurs in any case. Inner parentheses and quotes are
            // kept. pp is the depth (1 inside the call), p4 the number of the argument being read,
            // and sUtrStr collects it. Commas separate arguments only at depth 1 after an even
            // number of quotes. For "IIF(a>1,'y',f(b,c))" and ArgNr 3 the result is "f(b,c)".
            p1 = InStr(UtrStr, FunkStr, true);
            if (p1 < 0)
            {
                // No such call gives an empty string, which callers treat as not found.
                return "";
            }
			p1 = p1 + FunkStr.Length ;

			nTelleTilde = nJJ=0;
			p4 = pp = 1;
			int nX = p1;
			sLoopChar = sOrgUtr = sUtrStr = "";
			// nJJ caps the scan at 10000 characters; hitting the cap before finishing returns an
			// empty string.
			while (fin == false && p1 <= UtrStr.Length && nJJ < 10000)
			{
				nJJ++;
				sLoopChar = UtrStr.Substring(p1, 1);
                if (sLoopChar == "'" || sLoopChar == "\"")
				    nTelleTilde ++;
				else if (sLoopChar == "("){
                    pp++;
                    sUtrStr += sLoopChar;
                    sOrgUtr += sLoopChar;
				}
				else if (sLoopChar == ")")
				{
					pp--;
					if (pp>0) {
					    sUtrStr += sLoopChar;
                        sOrgUtr += sLoopChar;
					} else if (p4 == ArgNr-1) {
						fin = true;
						sUtrStr = UtrStr.Substring(nX, p1 - nX);
						return sUtrStr;
					}
				}
                // A separator comma clears sUtrStr as long as the wanted argument has not ended,
                // so the text restarts at each argument up to the wanted one and is kept once past
                // it. The closing parenthesis at depth 0 also advances p4, ending the last
                // argument.
                if ((sLoopChar == "," && pp == 1 && nTelleTilde % 2 == 0))
                {
                    ++p4;
				    if (p4 < (ArgNr + 1))
	    					sUtrStr = "";
				}
				else if (sLoopChar == ")" && pp == 0)
			        	p4++;
                else if (sLoopChar != "(" && sLoopChar != ")")
                {
                    if ((sLoopChar != "," || pp > 1 || nTelleTilde % 2 == 1))
                    {
                        sUtrStr += sLoopChar;
                        sOrgUtr += sLoopChar;
                    }
                }

				if (p4 == ArgNr + 1)
					fin = true;

                p1++;
			}
			// Reaching the end of a text that ends with ")" also counts as finished and returns
			// what was collected.
			if (p1 == UtrStr.Length && UtrStr.EndsWith(")"))
				fin = true;
			
			if (fin == true)
			{
				return sUtrStr;
			}
			else
			{
                return "";
			}
        }
        #endregion FindArgument(string UtrStr, string FunkStr, int ArgNr)


        #region ReplaceEx(string original, string pattern, string replacement)
        /// <summary>
        /// Replaces the specified pattern with the replacement string.
        /// </summary>
        /// <param name="original">The original string.</param>
        /// <param name="pattern">The pattern to replace.</param>
        /// <param name="replacement">The replacement.</param>
        /// <returns></returns>
        public static string ReplaceEx(string original, string pattern, string replacement)
        {
            return ReplaceEx(original, pattern, replacement, 0);
        }
        #endregion ReplaceEx(string original, string pattern, string replacement)

        #region ReplaceEx(string original, string pattern, string replacement, int replacecount)
        /// <summary>
        /// Replaces the specified pattern with the replacement string.
        /// </summary>
        /// <param name="original">The original string.</param>
        /// <param name="pattern">The pattern to replace.</param>
        /// <param name="replacement">The replacement.</param>
        /// <param name="replacecount">The amount of replacements.</param>
        /// <returns></returns>
        public static string ReplaceEx(string original, string pattern, string replacement, int replacecount)
        {
            return ReplaceEx(0, original, pattern, replacement, replacecount);
        }
        #endregion ReplaceEx(string original, string pattern, string replacement, int replacecount)

        #region ReplaceEx(int start, string original, string pattern, string replacement, int replacecount)
        /// <summary>
        /// Replaces the specified pattern with the replacement string.
        /// </summary>
        /// <param name="start">Index to start replace.</param>
        /// <param name="original">The original string.</param>
        /// <param name="pattern">The pattern to replace.</param>
        /// <param name="replacement">The replacement.</param>
        /// <param name="replacecount">The amount of replacements.</param>
        /// <returns></returns>
        /// <remarks>
        /// This method is much faster than string.Replace used in a loop.
        /// </remarks>
        public static string ReplaceEx(
            int start,
            string original,
            string pattern,
            string replacement,
            int replacecount)
        {
            int count = 0,
                pos = 0,
                startpos,
                endpos,
                orglen = original.Length,
                patlen = pattern.Length;

            // Let's cap replacecount to avoid runtime over int limit
            if (replacecount <= 0)
                replacecount = int.MaxValue;

            // Every allocation can be costly, so let's get it in one allocation
            // Watch out for negative values when pattern is longer than replacement
            int maxlen = orglen / pattern.Length * (replacement.Length - pattern.Length);
            // maxlen is the growth needed if every non-overlapping slot matched. A 10-character
            // text with pattern "ab" and replacement "xyz" allows 10/2*1 = 5 extra characters, a
            // 15-character buffer; replacements no longer than the pattern add no room.
            char[] replaced = new char[orglen + Math.Max(0, maxlen)];

            /*
             * Turning these to upper once saves comparing the characters
             * in upper and lower case. This is faster than doing two checks
             * on every incrementation and doesn't have any effect on
             * performance when not used for comparing with replacement
             */
            string uOrig = original.ToUpper(),
                   uPat = pattern.ToUpper();

            // Matching is case-insensitive through the upper-cased copies, but characters are
            // copied from the original, so unmatched text keeps its case. Matches are taken left
            // to right and do not overlap.
            startpos = start;

            // Do this replacecount or find all matches
            while ((endpos = uOrig.IndexOf(uPat, startpos)) != -1
                     && count < replacecount)
            {
                // Add all characters until pattern starts
                for (int i = startpos; i < endpos; i++)
                    replaced[pos++] = original[i];

                // Then add the replacement
                for (int i = 0; i < replacement.Length; i++)
                    replaced[pos++] = replacement[i];

                // Update "skip" to the char after pattern ends
                startpos = endpos + patlen;

                //Ensure that we don't replace too many
                count++;
            }

            // Avoid extra operations if not found
            if (startpos == 0)
                return original;

            // Add the rest of the original string
            for (int i = startpos; i < original.Length; i++)
                replaced[pos++] = original[i];

            // Create a new string from the filled characters
            return new string(replaced, 0, pos);
        }

        #endregion ReplaceEx(int start, string original, string pattern, string replacement, int replacecount)
        
       #region public int FindExpressionEnd(string SQLUtr, int p1)
       /// <summary>
       /// Finds the expression end.
       /// </summary>
       /// <param name="SQLUtr">The SQL utr.</param>
       /// <param name="p1">The p1.</param>
       /// <returns></returns>
        public int FindExpressionEnd(string SQLUtr, int p1)
        {
                int pp;

                 pp = 0;
                int nX = p1;
                // Counts parentheses from p1 and returns the index of the first ")" that closes a
                // parenthesis opened before p1, i.e. the end of the enclosing call. Without one it
                // returns the last index. For "F(a(b))x" with p1 = 2 the result is 6.
                while (pp >= 0 && nX < SQLUtr.Length)
                {
                    if (SQLUtr.Substring(nX, 1) == "(")
                        pp++ ;
                    if (SQLUtr.Substring(nX, 1) == ")")
                            pp-- ;
                     nX++;
                }

                return nX - 1;
            }

        #endregion public int FindExpressionEnd(string SQLUtr, int p1)

        #region public static string RegExReplace(string original, string pattern, string replacement)
        /// <summary>
        /// Replaces the specified pattern with the replacement string.
        /// </summary>
        /// <param name="original">The original string.</param>
        /// <param name="pattern">The pattern to replace.</param>
        /// <param name="replacement">The replacement.</param>
        /// <returns></returns>
        public static string RegExReplace(string original, string pattern, string replacement)
        {
            // Builds a new case-insensitive, multiline Regex on every call; $1-style references in
            // the replacement are expanded by Regex.Replace.
            Regex wordMatch = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return wordMatch.Replace(original, replacement);
        }

        #endregion public static string RegExReplace(string original, string pattern, string replacement)


        private string ReplaceFormat(string SQLExpr)
        {
            Regex wordMatch;
            Match matcha;
            
            bool bMatch=true;

            // ServerVersion is read as "major.minor..." and only the major part is used. Major 11
            // or later has a native FORMAT function, so the text is returned untouched. A version
            // string without a dot is treated as 0 and converted.
            string sConnectionVersion = ((DbConnection)this.Connection.Connection).ServerVersion;
            if (sConnectionVersion.Contains("."))
            {
                sConnectionVersion = Parse.Left(sConnectionVersion, sConnectionVersion.IndexOf("."));
            }
            else
                sConnectionVersion = "0";

            if (int.Parse(sConnectionVersion) >= 11)
                {
                    return SQLExpr;
            }            

            // Replace Format() with appropriate MSSQL functions
            wordMatch = new Regex(@"\bFormat\b\((.*),('.*')\)",RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // Both groups are greedy: group 1 runs to the last comma before a quoted string and
            // group 2 to the last quote before a ")". Matches come from the text before any
            // replacement, and each replacement finds its target by the matched text, not by
            // position.
            matcha = wordMatch.Match(SQLExpr);
            string ss = "";

            while (matcha.Success)
            {
                bMatch = true;
                // Numeric masks, compared without quotes and upper-cased, map to decimal(20,n)
                // with n the number of decimal places. For example, Format(Amount,'#,##0.00')
                // becomes Convert(decimal(20,2),Amount).
                switch (matcha.Groups[2].Value.Replace("'","").ToUpper())
                {
                    // Number
                    case "0":
                    case "#,##0":
                        ss = "decimal(20,0)";
                        break;
                        
                    case "0.0":
                    case "#,##0.0":
                        ss = "decimal(20,1)";
                        break;
                    
                    case "0.00":
                    case "#,##0.00":
                    case "STANDARD":
                        ss = "decimal(20,2)";
                        break;
                    
                    case "0.000":
                    case "#,##0.000":
                        ss = "decimal(20,3)";
                        break;
                    
                    case "0.0000":
                    case "#,##0.0000":
                        ss = "decimal(20,4)";
                        break;
                    
                    case "0.00000":
                    case "#,##0.00000":
                        ss = "decimal(20,5)";
                        break;
                    
                    case "0.000000":
                    case "#,##0.000000":
                        ss = "decimal(20,6)";
                        break;                    
                    
                    default:
                        bMatch = false;
                        break;

                }
                if (bMatch)
                {
                    SQLExpr = ReplaceEx(SQLExpr, matcha.Value, "Convert(" + ss + "," + matcha.Groups[1].ToString() + ")");
                }

                #region if D

                else if (InStr(matcha.Groups[2].Value, "D") > 0 || InStr(matcha.Groups[2].Value, "M") > 0 || InStr(matcha.Groups[2].Value, "Y") > 0 || InStr(matcha.Groups[2].Value, "HH") > 0 || InStr(matcha.Groups[2].Value, "MM") > 0 || InStr(matcha.Groups[2].Value, "SS") > 0)
                {
                    // Masks holding date or time letters are rebuilt token by token. ss starts as
                    // the quoted mask, and each token is replaced by +CONVERT(...) of a DATEPART
                    // or DATENAME of the value. For Format(d,'yyyy'), ss goes from 'yyyy' to
                    // '+CONVERT(varchar(4),DATEPART(yyyy,d))', and the trimming below drops the
                    // leading '+ and trailing ' to leave CONVERT(varchar(4),DATEPART(yyyy,d)).
                    bMatch = true;
                    ss = matcha.Groups[2].Value;
                    Regex wordMatch2 = new Regex(@"(\bm{4}|m{3}|m{2}|m{1}|m\b)|(\bd{4}|d{3}|d{2}|d\b)|(\by{4}|y{3}|y{2}|y\b)|(\.|\-|\/|\s)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    
                    for (Match matchb = wordMatch2.Match(matcha.Groups[2].Value); matchb.Success; matchb = matchb.NextMatch())
                    {
                        switch (matchb.Value.ToUpper())
                        {
                            // Month
                            case "M":
                                ss = ReplaceEx(ss, matchb.Value, "+CONVERT(varchar(2),DATEPART(m," + matcha.Groups[1].Value + "))");
                                break;
                            case "MM":
                                ss = ReplaceEx(ss, matchb.Value, "+CONVERT(varchar(2),DATEPART(mm," + matcha.Groups[1].Value + "))");
                                break;
                            case "MMM":
                                ss = ReplaceEx(ss, matchb.Value, "+CONVERT(varchar(3),LEFT(DATENAME(month," + matcha.Groups[1].Value + "),3))");
                                break;
                            case "MMMM":
                                ss = ReplaceEx(ss, matchb.Value, "+CONVERT(varchar(10),DATENAME(month," + matcha.Groups[1].Value + "))");
                                break;
                            // Day
                            case "D":
                                ss = ReplaceEx(ss, matchb.Value, "+CONVERT(varchar(2),DATEPART(d," + matcha.Groups[1].Value + "))");
                                break;
                            case "DD":
                                ss = ReplaceEx(ss, matchb.Value, "+CONVERT(varchar(2),DATEPART(dd," + matcha.Groups[1].Value + "))");
                                break;
                            case "DDD":
                                ss = ReplaceEx(ss, matchb.Value, "+CONVERT(varchar(3),LEFT(DATENAME(dw," + matcha.Groups[1].Value + "),3))");
                                break;
                            case "DDDD":
                                ss = ReplaceEx(ss, matchb.Value, "+CONVERT(varchar(9),DATENAME(dw," + matcha.Groups[1].Value + "))");
                                break;
                            // Year
                            case "Y":
                            case "YY":
                                ss = ReplaceEx(ss, matchb.Value, "+CONVERT(varchar(3),RIGHT(DATENAME(dw," + matcha.Groups[1].Value + "),2))");
                                break;
                            case "YYYY":
                                ss = ReplaceEx(ss, matchb.Value, "+CONVERT(varchar(4),DATEPART(yyyy," + matcha.Groups[1].Value + "))");
                                break;

                            // HH
                            case "HH":
                                ss = ReplaceEx(ss, matchb.Value, "+CONVERT(varchar(2),DATEPART(hh," + matcha.Groups[1].Value + "))");
                                break;
                            // Minutes
                            case "MI":
                                ss = ReplaceEx(ss, matchb.Value, "+CONVERT(varchar(2),DATEPART(mi," + matcha.Groups[1].Value + "))");
                                break;
                            // SS
                            case "SS":
                                ss = ReplaceEx(ss, matchb.Value, "+CONVERT(varchar(2),DATEPART(ss," + matcha.Groups[1].Value + "))");
                                break;
                            // Quote the dot separator
                            case ".":
                            case "-":
                            case "/":
                            case " ":

                                // Every separator case runs this same dot-only rule, turning a.b
                                // into a+'.'b where neither neighbour is a quote.
                                ss = RegExReplace(ss, @"([^'])(\.)([^'])", @"$1+'$2'$3");
                                break;

                            default:
                                bMatch = false;
                                break;
                        }
                    }
                    // A token with no matching case sets bMatch to false, which leaves the whole
                    // Format call unchanged.
                    if (bMatch)
                    {
                        if (ss.StartsWith("'+"))
                            ss = ss.Substring(2);
                        if (ss.EndsWith("'"))
                            ss = ss.Substring(0,ss.Length-1);
                            SQLExpr = ReplaceEx(SQLExpr, matcha.Value, ss);
                    }
                }


                #endregion
                matcha = matcha.NextMatch();
            }
            return SQLExpr;
        }
        private int FindFirstFrom(string UtrStr)
        {
            int P1, nIP;
            bool bUF;

            // Without any " FROM " the result is 0. Otherwise candidates are tried from the last
            // one backwards. The first whose following text has as many "(" as ")" and an even
            // number of quotes wins, so FROMs inside a trailing subquery are skipped. In SELECT a
            // FROM t1 WHERE x IN (SELECT c FROM t3) the FROM before t1 is returned; when every
            // candidate fails, -1 comes back.
            if (UtrStr.ToUpper().IndexOf(" FROM ") < 0)
            {
                return 0;
            }

            bUF = false;
            int nc, no, ny;

            P1 = nIP = UtrStr.Length;
            do
            {
                nIP = UtrStr.ToUpper().LastIndexOf(" FROM ",nIP);
                
                ny = StringOccurrences(nIP, UtrStr, "(");
                no = StringOccurrences(nIP, UtrStr, ")");
                nc = StringOccurrences(nIP, UtrStr, "'");

                P1 = nIP; 
                if ((ny == no) && (nc % 2 == 0))
                    bUF = true;
            } while (!(bUF == true || (P1 < 0)));
            return P1;
        }

        private int StringOccurrences(int nStart, string sExpression, string sSearch)
        {
            // Counts non-overlapping occurrences from nStart, with a negative start treated as 0.
            // Because the loop tests "> 0", an occurrence at index 0 of the whole string is not
            // counted.
            int nK = 0;
            if (nStart < 0) { nStart = 0; }
            while (InStr(nStart, sExpression, sSearch, true) > 0)
            {
                nK++;
                nStart = InStr(nStart, sExpression, sSearch, true) + sSearch.Length;
            }
            return nK;
        }

        private void AddDepend(FormulaPart cF)
        {
            // Adds to cF.Depends every column whose formula contains cF's alias, using a plain
            // case-sensitive substring test rather than a word match, and recurses into each newly
            // added column. DependsOn keeps a column from being added twice. Depends thus lists
            // the columns that build on cF, and DependLevel measures how far that chain reaches.
            foreach (KeyValuePair<string, FormulaPart> kvp in ColAlias)
            {
                FormulaPart FP = kvp.Value;
                if (FP.Contains(cF.Alias))
                {
                    if (cF.Depends == null)
                        cF.Depends = new Dictionary<string, FormulaPart>();
                    if (!cF.DependsOn(FP.Alias))
                    { 
                        cF.Depends.Add(FP.Alias, FP);
                        AddDepend(FP);
                    }
                }

            }
        }

        #region public static string T(object v)
        /// <summary>
        /// Converts an object to its string equivalent.
        /// </summary>
        /// <param name="v">The obj.</param>
        /// <returns></returns>
        public static string T(object v)
        {
            // null and DBNull give an empty string; other values use Convert.ToString.
            if (v == null || v == DBNull.Value)
                return "";

            return Convert.ToString(v);
        }
        #endregion public static string T(object v)


        #region public static DateTime ToDate(object v)
        /// <summary>
        /// Converts object to its DateTime equivalent.
        /// </summary>
        /// <param name="v">The obj.</param>
        /// <returns></returns>
        public static DateTime ToDate(object v)
        {
            // null, DBNull or empty text gives DateTime.MinValue. Other values go through D's
            // culture-formatted string and are parsed back.
            string tmpD = D(v);
            if (tmpD.Length != 0)
            {
                return Convert.ToDateTime(tmpD);
            }
            else
            {
                return DateTime.MinValue;
            }
        }

        #endregion public static DateTime ToDate(object v)

        #region public static string Tall2(object v)
        /// <summary>
        /// Converts object to its text numeric equivalent.
        /// </summary>
        /// <param name="v">The obj.</param>
        /// <returns></returns>
        public static string Tall2(object v)
        {
            string sTemp = "";

            // DBNull gives an empty string, while null gives "0" through Tall. A decimal comma
            // becomes a dot so the text reads as a SQL number; for example, 1234,5 under a
            // comma-decimal culture becomes 1234.5.
            if (v == DBNull.Value)
                return "";

            sTemp = Tall(v).ToString();
            if (InStr(sTemp, ",") < 0 && InStr(sTemp, ".") < 0)
                return sTemp.ToString();
            else
                sTemp = ReplaceEx(sTemp, ",", ".");

            return sTemp;
        }
        #endregion public static string Tall2(object v)

        #region public static decimal Tall(object v)
        /// <summary>
        /// Converts object to its decimal equivalent.
        /// </summary>
        /// <param name="v">The obj.</param>
        /// <returns></returns>
        public static decimal Tall(object v)
        {
            // Parses with decimal.TryParse in the current culture; null, DBNull, empty or
            // unparsable input gives 0.
            if (v == null || v == DBNull.Value || v.ToString() == "")
                return 0;
            decimal res;
            if (decimal.TryParse(v.ToString(), out res))
            {
                return res;
            }
            else
            {
                return 0;
            }
        }
        #endregion public static decimal Tall(object v)

        private void AddAlias(string sAlias)
        {
            // AliasList is only created inside SplittOppSQL, so AddAlias and AliasUsed need that
            // call first. An alias already present is not added again.
            if (!(AliasList.ContainsKey(sAlias)))
            {
                AliasList.Add(sAlias, sAlias);
            }
        }

        private bool AliasUsed(string sAlias)
        {
            if (AliasList.ContainsKey(sAlias)) { return true; }
            return false;
        }

        public static int FindColumnStart(string sFormula, int nPos)
        {
            int nOpen = 0;
            int nClosed = 0;
            string sIteChar = "";
            // Walks left from nPos, counting ")" up and "(" down and tracking quotes, and returns
            // the index of the first comma at depth 0 outside quotes, or 0 if there is none. For
            // "a, f(b,c)" from index 8 the result is 1, passing over the comma inside f(...).
            for (int i = nPos; i >= 0; i--)
            {
                sIteChar = sFormula.Substring(i, 1);
                if (sIteChar == ")") { nOpen++; }
                else if (sIteChar == "(") { nOpen--; }
                else if (sIteChar == "'") { nClosed++; }
                else if (sFormula.Substring(i, 1) == "," && nOpen == 0 && nClosed % 2 == 0)
                { return i; }
            }
            return 0;
        }

        #endregion Utility Functions
    }
}
