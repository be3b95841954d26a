/*
 * Loads a tab-separated translation table on first lookup and maps source strings to translations,
 * returning the source unchanged when no entry exists. Escape and Unescape turn line breaks and
 * tabs into backslash sequences so text fits one field, and TT with a count picks a singular or
 * plural form split by a bar.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using System.Collections.Generic;

namespace SOLRETOR {

	public class LocalizedAttribute : Attribute {
		
	}

public class Localization
{
	/// <summary>
	/// Null until the first lookup; afterwards the table is never reloaded.
	/// </summary>
	private static Dictionary<string, string> dict = null;

	private static void LoadDictIdNeeded()
    {
		if (dict == null) {
			dict = new Dictionary<string, string> ();
			// The path is relative to the working directory; if reading throws, dict is already
			// set, so later lookups see an empty table and return their source text.
			string[] lines = File.ReadAllLines ("lang_base.txt", System.Text.Encoding.UTF8);
			foreach (string line in lines) {
				if (line.StartsWith ("#"))
					continue;
				// Column 0 is ignored, column 1 is the key and column 2 the value; lines with
				// fewer than three columns are skipped.
				string[] split = line.Split (new char[] {'\t'});
				if (split.Length > 2) {
					string key = Unescape(split[1]);
					if (!string.IsNullOrEmpty(key)) {
						string value = Unescape (split [2]);
						// only set if not set, as duplicates happen
						if (!dict.ContainsKey(key)) {
							dict [key] = value;
						}
					}
				}
			}
		}
    }

	public static string GetLocalizedText(string sourceWithContext)
	{
		LoadDictIdNeeded();
		string text;
		return dict.TryGetValue(sourceWithContext, out text) ? text : sourceWithContext;
	}
	
	public static string Escape(string s)
	{
		if (string.IsNullOrEmpty (s))
			return s;
		// The leading quote is stripped again by Unescape; a line break inside the text becomes
		// the two characters backslash and n.
		return "'" + s.Replace("\r", "\\r")
			.Replace("\n", "\\n")
			.Replace("\t", "\\t");
	}

	public static string Unescape(string s)
	{
		if (string.IsNullOrEmpty (s))
			return s;
		if (s [0] == '\'')
			s = s.Substring (1);
		return s.Replace("\\r", "\r")
			.Replace("\\n", "\n")
			.Replace("\\t", "\t");
	}

	public static string TT(string localizableString)
	{
		return GetLocalizedText (localizableString);
	}

	public static string TT(int count, string localizableString)
	{
		var options = GetLocalizedText(localizableString).Split(new char[]{'|'});
		// "ship|ships" gives "1 ship" and "3 ships"; text without a bar gives "3 ship"; options
		// after the second are ignored.
		return options.Length == 1 ? count + " " + options[0] : count + " " + (count == 1 ? options[0] : options[1]);
	}

	public static string tt(string localizableString) {
		return localizableString;
	}
}

}
