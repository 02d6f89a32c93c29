/*
 * Finds help column names used as whole words in SQL or formula text and expands them.
 * ReplaceGlobalColumns inlines each used column's formula in parentheses, then its dependencies,
 * while GetGlobalColumns builds a select list of formulas with aliases. Both follow the Depending
 * links set by AddDependencies and share the ALPHA word-boundary rule.
 */
namespace CommonUtilsCore;

public static class HelpColumnUtils
{
    /// <summary>
    /// Characters counted as part of a name; after upper-casing, a neighbor in this set means the
    /// match sits inside a longer word, while spaces, operators and brackets act as boundaries.
    /// </summary>
    private const string ALPHA = "ABCDEFGHIJKLMNOPQRSTUVWXYZÆØÅ1234567890_";

    public static List<HelpColumn> HelpColumns { get; set; }

    /// <summary>
    /// True if sColName occurs in sColFunc with no ALPHA character directly before or after it; the
    /// search is case-sensitive. Example: SUM in XSUM+SUM fails at index 1 because of X, then
    /// succeeds at index 5, preceded by + and ending the string.
    /// </summary>
    public static bool HelpColumnUsed(string sColFunc, string sColName)
    {
        string sTemp = string.Empty;
        bool bFirstOK, bSecondOK;
        int iIndex = 0, iNextIndex = 0;

        bFirstOK = bSecondOK = false;

        // First try to find the word
        iIndex = sColFunc.IndexOf(sColName);

        if (iIndex < 0)
            return false;
        else
            sTemp = sColFunc;

        while (iIndex >= 0)
        {
            bFirstOK = false;
            bSecondOK = false;

            if (iIndex > 0)
            {
                if (ALPHA.IndexOf(Convert.ToString(sTemp[iIndex-1]).ToUpper()) < 0)
                    bFirstOK = true;
            }
            else
                bFirstOK = true;

            // Skip the colname
            iIndex = iIndex + sColName.Length;

            if (bFirstOK == true && iIndex >= sTemp.Length)
                bSecondOK = true;
            else if (iIndex < sTemp.Length && ALPHA.IndexOf(sTemp.Substring(iIndex, 1).ToUpper()) < 0)
                bSecondOK = true;

            if (bFirstOK && bSecondOK)
                return true;

            iIndex = sColFunc.IndexOf(sColName, iIndex);

            if (iIndex == iNextIndex)
                iIndex = sColFunc.IndexOf(sColName, (iIndex + sColName.Length));

            iNextIndex = iIndex;
        }

        return false;
    }

    [System.Diagnostics.DebuggerStepThrough]
    public static string ReplaceGlobalColumns(string sReportSQL, List<HelpColumn> helpColumns)
    {
        if (helpColumns.Count <= 0)
            return sReportSQL;

        foreach (HelpColumn cHC in helpColumns)
        {
            if (HelpColumnUsed(sReportSQL, cHC.HelpColName))
                sReportSQL = ReplaceSelectedColumn(sReportSQL, cHC);
        }

        return sReportSQL;
    }

    /// <summary>
    /// Parentheses keep the formula's operator precedence, and dependencies are expanded afterwards
    /// because the inserted formula may name them. Example: NET with formula GROSS-TAX turns NET*2
    /// into (GROSS-TAX)*2, and dependency GROSS with formula A+B then gives ((A+B)-TAX)*2.
    /// </summary>
    private static string ReplaceSelectedColumn(string sReportSQL, HelpColumn cHC)
    {
        sReportSQL = ReplaceWord(sReportSQL, cHC.HelpColName, "(" + cHC.HelpColFunc + ")");

        if (cHC.Depending.Count > 0)
        {
            foreach (HelpColumn cHelpCol in cHC.Depending.Values)
            {
                sReportSQL = ReplaceSelectedColumn(sReportSQL, cHelpCol);
            }
        }

        return sReportSQL;
    }

    /// <summary>
    /// Replaces each whole-word match and resumes after the inserted text, so the replacement is
    /// not rescanned. Example: A in A+AB with (x) gives (x)+AB, since the second A is followed by
    /// B.
    /// </summary>
    public static string ReplaceWord(string Expression, string Word, string ReplaceWith)
    {
        string sTemp = Expression;
        bool bFirstOK, bSecondOK;
        int iIndex = 0;
        int iNextIndex = 0;


        iIndex = sTemp.IndexOf(Word);
        while (iIndex >= 0)
        {
            bFirstOK = false;
            bSecondOK = false;

            if (iIndex > 0)
            {
                if (ALPHA.IndexOf(sTemp.Substring((iIndex - 1), 1).ToUpper()) < 0)
                    bFirstOK = true;
            }
            else
                bFirstOK = true;

            iNextIndex = iIndex + Word.Length;

            if (bFirstOK == true && iNextIndex == sTemp.Length)
                bSecondOK = true;
            else if (iNextIndex == sTemp.Length)
                bSecondOK = true;
            else if (ALPHA.IndexOf(sTemp.Substring(iNextIndex, 1).ToUpper()) < 0)
                bSecondOK = true;

            if (bFirstOK && bSecondOK)
            {
                sTemp = Parse.Left(sTemp, iIndex) + ReplaceWith + sTemp.Substring(iNextIndex);
                iNextIndex = iIndex + ReplaceWith.Length;
            }

            // Find next HelpCol
            iIndex = sTemp.IndexOf(Word, iNextIndex);
        }

        return sTemp;

    }

    /// <summary>
    /// Each used column is added after its dependencies, giving entries of the form formula As
    /// name, each followed by a comma and space, the last included. Entries already in selColumns
    /// are output too, and the list is emptied before returning.
    /// </summary>
    public static string GetGlobalColumns(string sReportSQL, List<HelpColumn> helpColumns, List<HelpColumn> selColumns)
    {
        if (helpColumns.Count <= 0)
            return string.Empty;

        String sRet = String.Empty;
        HelpColumn cHCol = new HelpColumn();

        foreach (HelpColumn cHC in helpColumns)
        {
            cHCol = cHC;
            if (HelpColumnUsed(sReportSQL, cHCol.HelpColName))
            {
                AddSelectedColumn(cHCol, selColumns);
            }
        }


        foreach (HelpColumn cHC in selColumns)
        {
            sRet += cHC.HelpColFunc + " As " + cHC.HelpColName + ", ";
        }

        selColumns.Clear();

        return sRet;
    }

    /// <summary>
    /// Adds dependencies depth-first before the column itself and skips names already present, so a
    /// shared dependency appears once.
    /// </summary>
    public static void AddSelectedColumn(HelpColumn cHC, List<HelpColumn> selColumns)
    {
        if (selColumns == null)
            selColumns = new List<HelpColumn>();

        if (cHC.Depending != null)
        {
            foreach (HelpColumn cHelpCol in cHC.Depending.Values)
            {
                AddSelectedColumn(cHelpCol, selColumns);
            }
        }
        // Find helpcolumn
        if (selColumns.Find(c => c.HelpColName == cHC.HelpColName) == null)
        {
            selColumns.Add(cHC);
        }
    }

    /// <summary>
    /// Links each column to every other column whose name its formula uses as a whole word; only
    /// direct links are stored, and the recursive methods follow chains. An exception from the
    /// check is caught and only ERR is printed, leaving that pair unlinked.
    /// </summary>
    public static void AddDependencies(List<HelpColumn> selColumns)
    {
        HelpColumn cHCol = new HelpColumn();

        foreach (HelpColumn cHCurCol in selColumns)
        {
            cHCol = cHCurCol;

            foreach (HelpColumn cHC in selColumns)
            {
                if (cHCurCol.HelpColName != cHC.HelpColName)
                {
                    try
                    {
                        if (HelpColumnUsed(cHCurCol.HelpColFunc, cHC.HelpColName))
                        {
                            cHCol.AddDepend(cHC);
                        }
                    }
                    catch { Console.WriteLine("ERR"); }
                }
            }
        }
    }
}
