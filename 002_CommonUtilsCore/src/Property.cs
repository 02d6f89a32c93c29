using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using CommonUtilsCore;

namespace CommonUtilsCore
{
	public static class Property
	{


		public static string PropertyGet(string sTag, string sProperty)
		{
			// Null or empty tags yield an empty string, the same result as a missing property.
			if (string.IsNullOrEmpty(sTag))
				return "";
			// Wrapping the tag in ';' lets the first key match ";name=" and gives the last value a
			// terminator, so "A=1;B='x'" becomes ";A=1;B='x';".
			if (Parse.Right(sTag, 1) != ";" )
				sTag += ";";
			if (Parse.Left(sTag, 1) != ";")
				sTag = ";" + sTag;
            string sReturn;
            // The leading ';' keeps "Size" from matching inside "FontSize=".
            int _Pos = sTag.IndexOf(";" + sProperty + "=");
			if (_Pos >= 0)
			{
				var PNRPos = sTag.IndexOf("=", _Pos) + 1;
				var StrEnd = sTag.IndexOf(";", PNRPos);
				sReturn = sTag.Substring(PNRPos, StrEnd - PNRPos);
				if (sReturn == "")
					return "";
				// A value quoted in single quotes loses only the outer pair, so "'x'" returns "x".
				if (Parse.Left(sReturn, 1) == "'" && Parse.Right(sReturn, 1) == "'") //trim off the '
				{
					sReturn = sReturn.Remove(0, 1);
					sReturn = sReturn.Substring(0, sReturn.Length - 1);
				}
				return sReturn;
			}

			else
				return (string.Empty);
		}

		public static string PropertySet(string sTag, string sProperty, string sValue)
		{
			string seperator = ";";
			string assignmentOperator = "=";

			// Empty entries are dropped, so doubled or trailing separators do not survive the
			// rewrite.
			IList<string> arrSource = (sTag ?? "").Split(new[] { seperator }, StringSplitOptions.RemoveEmptyEntries).ToList();
			// Only the first entry for the key is replaced; the value is written as given, without
			// quotes.
			string item = arrSource.FirstOrDefault(v => v.StartsWith(sProperty + assignmentOperator));
			if (item == null)
			{
				arrSource.Add(sProperty + "=" + sValue);
			}
			else
			{
				var index = arrSource.IndexOf(item);
				arrSource[index] = sProperty + "=" + sValue;
			}
			// The result always ends with ';', as PropertyGet expects.
			return (string.Join(seperator, arrSource) + ";");
		}

		/// <summary>
		/// provide a conversion from Property tags that used to use VB decorated colors, now they use C# names
		/// for example.  FontColor=&H00FF54FF; has VB decoration and was turned into bytes BGR
		/// whereas FontColor=
		/// </summary>
		public static Color ColorFromLegacyTag(string legacyColor, Color fallbackColor)
		{
			if (legacyColor.Trim() == "")
				return fallbackColor;

			if (legacyColor.StartsWith("&"))
			{
				// &HFFFFFF& is white... for example
				legacyColor = legacyColor.Substring(1);
				// "&HFFFFFF&" is read as a BGR integer once both the prefix and the trailing '&' are
				// removed.
				if(legacyColor.StartsWith("H"))
					legacyColor = legacyColor.Substring(1);
				if (legacyColor.EndsWith("&"))
					legacyColor = Parse.LeftBut(legacyColor, 1);
				if (int.TryParse(legacyColor, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int bgr))
					return ColorTranslator.FromWin32(bgr);
				if (legacyColor.StartsWith("#") == false)
					legacyColor = "#" + legacyColor;
			}

			if (legacyColor.EndsWith("&"))
			{
				legacyColor = Parse.LeftBut(legacyColor, 1);
			}

			// in VS6, a hex color is BGR not RGB.. so was backwards like &H00FFAA00 is the gold
			// stored as W:R:G:B whereas the rest of the world uses W:B:G:R 
			if ((legacyColor.StartsWith("-") == true) || (legacyColor == "0") || Parse.ParseInt(legacyColor) != 0)
			{
				// FromWin32 reads the integer as BGR, which matches the old stored order.
				return ColorTranslator.FromWin32(Parse.ParseInt(legacyColor));
			}

			{
				// This is the text that Color.ToString gives, so "Color [Red]" yields the name
				// "Red".
				if (legacyColor.StartsWith("Color [") && legacyColor.EndsWith("]"))
				{
					legacyColor = legacyColor.Substring(legacyColor.IndexOf("[") + 1);
					if (legacyColor.EndsWith("]"))
						legacyColor = Parse.LeftBut(legacyColor, 1);
					return Color.FromName(legacyColor);
				}
				else
				{
					try
					{
						return (Color)TypeDescriptor.GetConverter(typeof(Color)).ConvertFromString(legacyColor);
					}
					catch (Exception ex)
					{
						// Unparsable text is logged and never thrown to the caller.
						GlobalLog.StaticLog.Log(ex, ex.Message, Logger.LogLevel.Error, "ColorFromLegacyTag(" + legacyColor + ")");
						return fallbackColor;
					}
				}
			}

		}

		public static Dictionary<string, string> PropertyAlias = new Dictionary<string, string>() { { "Caption", "Text" }, { "FontName", "Font.Name" }, { "FontSize", "Font.Size" }, { "FontBold", "Font.Bold" }, { "FontUnderline", "Font.Underline" }, { "FontItalic", "Font.Italic" }, { "FontStrikethru", "Font.Strikethru" } };

	}

}
