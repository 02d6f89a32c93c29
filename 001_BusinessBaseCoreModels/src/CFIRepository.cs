using CommonUtilsCore;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace BusinessBaseCore.Models
{
	/// <summary>
	/// Static lookups over the classification tables in CFIStruct, keyed by cumulative prefixes of
	/// a code of up to six characters.
	/// </summary>
	public static class CFIRepository
	{
		/// <summary>
		/// Returns null for a null, empty or over-long code; otherwise each level is filled only as
		/// far as the code reaches, and a level whose key is not found is left at its default.
		/// </summary>
		public static CFIInfo GetCFIInfo(string CFICode)
		{
			if (CFICode == null || CFICode == "")
			{
				return null;
			}
			if (CFICode.Length > 6)
			{
				return null;
			}
			CFIInfo mRes = new CFIInfo();

			CFIStruct cfiStruct = new CFIStruct();
			// These "X" starting values are never read before being overwritten; each key is
			// rebuilt from the code itself.
			string categoryChar = "X";
			string groupChars = "X";
			string attribute1Chars = "X";
			string attribute2Chars = "X";
			string attribute3Chars = "X";
			string attribute4Chars = "X";
			if (CFICode.Length >= 1)
			{
				categoryChar = CFICode.Substring(0, 1);
				mRes.Category = cfiStruct.Categories.FirstOrDefault(c => c.Key == categoryChar);
			}
			if (CFICode.Length >= 2)
			{
				groupChars = CFICode.Substring(0, 2);
				mRes.Group = cfiStruct.Groups.FirstOrDefault(c => c.Key == groupChars);
			}
			if (CFICode.Length >= 3)
			{
				attribute1Chars = CFICode.Substring(0, 3);
				mRes.Attribute1 = cfiStruct.Attribute1.FirstOrDefault(c => c.Key == attribute1Chars);
			}
			if (CFICode.Length >= 4)
			{
				// The attribute keys keep the two-character group and pad with spaces up to the
				// attribute's position, so "ESVUFR" gives the keys "ESV", "ES U", "ES  F" and "ES
				// R". The third character is not part of these keys.
				attribute2Chars = CFICode.Substring(0, 2) + " " + CFICode.Substring(3, 1);
				mRes.Attribute2 = cfiStruct.Attribute2.FirstOrDefault(c => c.Key == attribute2Chars);
			}
			if (CFICode.Length >= 5)
			{
				attribute3Chars = CFICode.Substring(0, 2) + "  " + CFICode.Substring(4, 1);
				mRes.Attribute3 = cfiStruct.Attribute3.FirstOrDefault(c => c.Key == attribute3Chars);
			}
			if (CFICode.Length >= 6)
			{
				attribute4Chars = CFICode.Substring(0, 2) + "   " + CFICode.Substring(5, 1);
				mRes.Attribute4 = cfiStruct.Attribute4.FirstOrDefault(c => c.Key == attribute4Chars);
			}
			return mRes;
		}

		/// <summary>
		/// Returns the characters that may follow the typed code, each mapped to a display text
		/// such as "V (description)". Null is treated as an empty code.
		/// </summary>
		public static Dictionary<string, string> GetSubValues(string CFICode)
		{
			Dictionary<string, string> mRes = new Dictionary<string, string>();
			// The blank entry only survives when the code is longer than six characters; every
			// other path replaces the dictionary, and a six-character code returns an empty one.
			mRes.Add("", "");
			if ((CFICode ?? "").Length > 6)
			{
				return mRes;
			}
			CFICode = CFICode ?? "";
			CFIStruct cfiStruct = new CFIStruct();
			if (CFICode.Length == 0)
			{
				mRes = cfiStruct.Categories.ToDictionary(v => Parse.Right(v.Key, 1), v => v.Value);
			}
			else if (CFICode.Length == 1)
			{
				// StartsWith is ordinal here, so a lower-case prefix matches nothing. Parse.Right
				// takes the last key character, which for the padded attribute keys is the
				// attribute letter itself.
				mRes = cfiStruct.Groups.Where(c => c.Key.StartsWith(CFICode)).ToDictionary(v => Parse.Right(v.Key, 1), v => v.Value);
			}
			else if (CFICode.Length == 2)
			{
				mRes = cfiStruct.Attribute1.Where(c => c.Key.StartsWith(CFICode)).ToDictionary(v => Parse.Right(v.Key, 1), v => v.Value);
			}
			else if (CFICode.Length == 3)
			{
				// For lengths 3 to 5 the keys keep the group and pad with spaces up to the attribute,
				// so "ESV" lists the "ES U" keys.
				mRes = cfiStruct.Attribute2.Where(c => c.Key.StartsWith(CFICode.Substring(0, 2) + " ")).ToDictionary(v => Parse.Right(v.Key, 1), v => v.Value);
			}
			else if (CFICode.Length == 4)
			{
				mRes = cfiStruct.Attribute3.Where(c => c.Key.StartsWith(CFICode.Substring(0, 2) + "  ")).ToDictionary(v => Parse.Right(v.Key, 1), v => v.Value);
			}
			else if (CFICode.Length == 5)
			{
				mRes = cfiStruct.Attribute4.Where(c => c.Key.StartsWith(CFICode.Substring(0, 2) + "   ")).ToDictionary(v => Parse.Right(v.Key, 1), v => v.Value);
			}
			else
			{
				mRes = new Dictionary<string, string>();
			}
			// The keys are copied first because assigning through the indexer while enumerating
			// the live Keys collection would throw.
			foreach (string keyValue in new List<string>(mRes.Keys))
			{
				if (keyValue != "")
				{
					mRes[keyValue] = keyValue + " (" + mRes[keyValue] + ")";
				}
			}
			return mRes;
		}

		/// <summary>
		/// Maps a code to the module that owns it. A null or empty code falls back to Stocks, and a
		/// code matching none of the letters returns an empty string.
		/// </summary>
		public static string GetModule(string cfiCode)
		{
			if ((cfiCode ?? "") == "")
			{
				return Modules.Stocks;
			}

			string mRes = "";

			//Aksjer
			if (cfiCode.StartsWith("E", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Stocks;
			}
			//Vedtrufne aksjer
			if (cfiCode.StartsWith("C", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Stocks;
			}
			//Gjeld. Ogs brukt i mange instrumenttyper
			if (cfiCode.StartsWith("D", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Bonds;
			}
			//Retter/subscription rights
			if (cfiCode.StartsWith("R", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Stocks;
			}
			//Opsjoner
			if (cfiCode.StartsWith("O", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Derivat;
			}
			//Futures/forward/framtid. Ogs brukt i mange instrumenttyper
			if (cfiCode.StartsWith("F", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Derivat;
			}
			//Sver. Kan vre lesebekreftelser, interesebevis etc.
			if (cfiCode.StartsWith("S", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Bonds;
			}
			//Aksjeswapper (denne lages av VPS). Dette er eiendelssvere, de har posisjon, brukes kun intern hos VPS
			if (cfiCode.StartsWith("SE", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Stocks;
			}
			//Valutasvere (redescount notes etc). Kan vre eiendelssvere eller eiendeler
			if (cfiCode.StartsWith("SF", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Forex;
			}
			//er en swapper. Kan vre eiendelssvere eller eiendeler
			if (cfiCode.StartsWith("H", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Derivat;
			}
			//valutaforward/framtid (dette brukes som oppgjrsprodukt i andre instrumenter, p svensk aksje, opsjon etc)
			if (cfiCode.StartsWith("I", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Forex;
			}
			//Valuta
			if (cfiCode.StartsWith("J", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Forex;
			}
			//Verdipapirfond rentefond. X-offshore=Andre, F-Fixed income fond
			if (cfiCode.StartsWith("JR", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Bonds;
			}
			//Futures p varer
			if (cfiCode.StartsWith("K", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Stocks;
			}
			//Varer. Brukes sjelden
			if (cfiCode.StartsWith("L", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Stocks;
			}
			//Edelmetaller Diverse fysiske varer
			if (cfiCode.StartsWith("LL", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Stocks;
			}
			//Opsjon p varer
			if (cfiCode.StartsWith("T", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Stocks;
			}
			//Opsjon p metals
			if (cfiCode.StartsWith("TC", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Forex;
			}
			//Option on debt securities
			if (cfiCode.StartsWith("TR", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Bonds;
			}
			//Multiple f.eks for utlndske aksjeindekser
			if (cfiCode.StartsWith("M", System.StringComparison.OrdinalIgnoreCase))
			{
				mRes = Modules.Stocks;
			}
			return mRes;
		}
	}
}
