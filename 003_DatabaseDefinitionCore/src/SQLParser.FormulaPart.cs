/*
 * Holds one select-list column as its formula text and alias, for SplittOppSQL. AddDepend fills
 * Depends with the columns whose formulas use this alias. DependLevel then follows those links to
 * get the depth that decides which level the column is placed in.
 */
using System;
using System.Collections.Generic;

namespace DatabaseDefinitionCore
{
    public partial class SQLParser 
    {
        class FormulaPart
        {
            public Dictionary<string, FormulaPart> Depends;
            public string Alias = "";
            public string Formula = "";
            int nLevel;
            /// <summary>
            /// Splits at the first case-sensitive " As ": "a+b As Total" gives Formula "a+b" and
            /// Alias "Total". Without it, Alias stays empty.
            /// </summary>
            public FormulaPart(string sFormula)
            {
                if (sFormula.Contains(" As "))
                {
                    Formula = sFormula.Substring(0, sFormula.IndexOf(" As "));
                    Alias = sFormula.Substring(sFormula.IndexOf(" As ")+4);
                }
                else
                    Formula = sFormula;

                Depends = new Dictionary<string, FormulaPart>();
            }

            public bool DependsOn(string sAlias)
            {

                if (Depends.ContainsKey(sAlias))
                    return true;
                return false;

            }

            /// <summary>
            /// Returns the longest chain below this part, capped at 100. An empty Depends gives 0.
            /// If y is in Depends and z is in y's Depends, the result is 2.
            /// </summary>
            public int DependLevel()
            {
                nLevel = 0;
                if (Depends != null)
                {
                    foreach (KeyValuePair<string, FormulaPart> kvp in Depends)
                    {
                        FormulaPart FP = kvp.Value;
                        SetLevel(FP, 1);
                    }
                }
                return nLevel;
            }

            private void SetLevel(FormulaPart cD, int CurLvl)
            {
                if (CurLvl > nLevel)
                    nLevel = CurLvl;
                if (nLevel > 100)
                    nLevel = 100;
                if (cD.Depends != null)
                {
                    foreach (KeyValuePair<string, FormulaPart> kvp in cD.Depends)
                    {
                        FormulaPart FP = kvp.Value;
                        SetLevel(FP, CurLvl + 1);
                    }
                }
            }
            internal bool Contains(string p)
            {
                return (Formula.Contains(p)); 
            }
            /// <summary>
            /// Aliases holding "[EXPR]" are generated names, so only the bare formula is emitted.
            /// </summary>
            internal string FullDeclaration()
            {
                if (Alias.Contains("[EXPR]"))
                    return Formula;
                return Formula + " As " + Alias;
            }
        }
    }
}
