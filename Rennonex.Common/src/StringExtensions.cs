/*
 * Extension methods on string that slice text around marker sequences, convert text to numbers and
 * Base64, strip file-name characters and HTML tags, and build or strip "(n)" suffixes for unique
 * names. GetNameWithIndex adds a suffix that GetNameWithoutIndex removes. Otherwise the methods
 * stand alone, and the only shared state is the compiled tag regex used by HtmlToText. Several of
 * them catch exceptions and return null or an empty string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Rennonex.Common
{
	public static class StringExtensions
	{
		/// <summary>
		/// Lazily matches from "&lt;" to the nearest "&gt;". The newline alternative is needed
		/// because "." alone does not match "\n".
		/// </summary>
		static readonly Regex HtmlToTextExp = new Regex("<(.|\n)*?>");

		public static string JustBefore(this string str, string seq)
		{
			var source = str;
			try
			{
				str = str.ToLower();
				seq = seq.ToLower();
				// The arithmetic reduces to the match index. The index is found in the lowercased
				// copy but cut from the original, so casing is kept. For "Hello World" and "WORLD"
				// it gives 6, so the result is "Hello ". A missing seq gives -1, Substring throws,
				// and "" is returned.
				return source.Substring(0, str.Length - (str.Length - str.IndexOf(seq, StringComparison.Ordinal)));
			}
			catch (Exception)
			{
				return "";
			}
		}

		public static string JustAfter(this string str, string seq, string seqEnd)
		{
			try
			{
				var startIndex = str.IndexOf(seq, StringComparison.Ordinal);
				if (startIndex >= 0)
				{
					startIndex += seq.Length;
					var endIndex = str.IndexOf(seqEnd, startIndex, StringComparison.Ordinal);
					// The end test is "> 0", so when seqEnd is absent (-1) the rest of the string
					// is taken. For "id=42&x", "id=" and "&": start 3, end 5, length 2, result
					// "42".
					var len = (endIndex > 0 ? endIndex : str.Length) - startIndex;
					return str.Substring(startIndex, len);
				}

				// A missing seq gives null, while an exception gives an empty string.
				return null;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// startIndex is the caller's position of seq; seq itself is only used for its length.
		/// </summary>
		public static string JustAfter(this string str, int startIndex, string seq, string seqEnd)
		{
			try
			{
				if (startIndex >= 0)
				{
					startIndex += seq.Length;
					// Returns empty when skipping seq reaches or passes the end.
					if (startIndex >= str.Length) return string.Empty;
					var endIndex = str.IndexOf(seqEnd, startIndex);
					var length = (endIndex > 0 ? endIndex : str.Length) - startIndex;
					return str.Substring(startIndex, length);
				}

				return string.Empty;
			}
			catch
			{
				return string.Empty;
			}
		}

		public static string JustAfter(this string str, string seq)
		{
			var source = str;
			try
			{
				str = str.ToLower();
				seq = seq.ToLower();
				var startIndex = str.IndexOf(seq, StringComparison.Ordinal);
				// The match is case-insensitive because both strings are lowercased; a missing seq
				// gives null.
				if (startIndex < 0)
					return null;
				startIndex += seq.Length;
				var length = str.Length - startIndex;
				return source.Substring(startIndex, length);
			}
			catch (Exception)
			{
				return "";
			}
		}

		public static bool IsValidFileName(this string path)
		{
			// Returns whether a file exists at the path, so a well-formed path to an absent file
			// gives false.
			return File.Exists(path);
		}

		public static bool IsFileAudioFormat(this string path)
		{
			// GetExtension includes the dot, and lowercasing lets ".MP3" match.
			var extension = Path.GetExtension(path).ToLower();
			if(extension == ".mp3" || extension == ".m4a" || extension == ".wav")
				return true;
			return false;
		}

		/// <summary>
		/// Parses a string for an integer
		/// </summary>
		/// <param name="text">String to parse</param>
		/// <returns>The integer value within the string, if found, otherwise -1
		/// </returns>
		public static int GetIntegerValueFromText(this string text)
		{
			var val = -1;
			if (!string.IsNullOrWhiteSpace(text))
			{
				// remove all non numeric characters
				try
				{
					// Digits and dots are kept, so "ab12c3" becomes 123. Input like "1.5", an
					// empty remainder, or an overflow throws inside Convert, and the result stays
					// -1.
					val = Convert.ToInt32(System.Text.RegularExpressions.Regex.Replace(text, "[^.0-9]", string.Empty));
				}
				catch
				{

				}
			}

			return val;
		}

		public static string Truncate(this string source, int limitLength)
		{
			if (string.IsNullOrWhiteSpace(source) || limitLength <= 0) return source;
			// Trimming happens before measuring, and the "..." suffix makes the result up to
			// limitLength + 3 characters long.
			source = source.Trim();
			if (source.Length > limitLength)
				return source.Substring(0, limitLength) + "...";
			return source;
		}

		public static int ToInt32(this string str)
		{
			return Convert.ToInt32(str);
		}

		public static long ToInt64(this string str)
		{
			return Convert.ToInt64(str);
		}

		public static ulong ToUInt64(this string str)
		{
			return Convert.ToUInt64(str);
		}

		public static string Remove(this string source, string strToRemove)
		{
			return source.Replace(strToRemove, string.Empty);
		}

		public static string RemoveInvalidFileNameCharacters(this string givenString)
		{
			var invalidFileNameChars = Path.GetInvalidFileNameChars();
			// Capacity is the input length because filtering never lengthens the text.
			var sb = new StringBuilder(givenString.Length);
			foreach (var symbol in givenString.Where(symbol => !invalidFileNameChars.Contains(symbol)))
			{
				sb.Append(symbol);
			}
			return sb.ToString();
		}

		public static string GetNameWithIndex(this string givenName, List<string> namesTaken)
		{
			if (namesTaken.Count <= 0) return givenName;
			if (!namesTaken.Any(name => name.Equals(givenName)))
				return givenName;
			var index = 1;
			// Equality is ordinal and case-sensitive. With "a" and taken names ["a", "a(1)"],
			// index rises to 2 and the result is "a(2)".
			while (namesTaken.Any(filename => filename.Equals(string.Format("{0}({1})", givenName, index))))
				++index;
			givenName = string.Format("{0}({1})", givenName, index);
			return givenName;

		}

		public static string GetNameWithoutIndex(this string givenName)
		{
			// Greedy (.+) leaves only the last parenthesized group, so "a(1)(2)" becomes "a(1)". A
			// bare "(2)" has no prefix character and is unchanged.
			return Regex.Replace(givenName, "(.+)(\\(.+\\))$", "$1");
		}

		public static string ToBase64(this string plainText)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
		}

		public static string FromBase64(this string base64Encoded)
		{
			var bytes = Convert.FromBase64String(base64Encoded);
			return Encoding.UTF8.GetString(bytes);
		}

		public static bool IsNumber(this string givenString)
		{
			if (string.IsNullOrEmpty(givenString))
				return false;
			// char.IsDigit also accepts non-ASCII decimal digits, while a sign or decimal point
			// makes the result false.
			return givenString.All(char.IsDigit);
		}

		public static string HtmlToText(this string htmlString)
		{
			return HtmlToTextExp.Replace(htmlString, string.Empty);
		}

		public static string UnescapeHtmlEntities(this string givenString)
		{
			if (string.IsNullOrEmpty(givenString))
				return string.Empty;
			// "&amp;" is replaced after the other entities, so "&amp;quot;" becomes the text
			// "&quot;" rather than a quote character.
			return givenString.Replace("&#x27;", "'").Replace("&quot;", "\"").Replace("&amp;", "&").Replace("&nbsp;", " ").Trim();
		}

		public static string RemoveFromEnd(this string givenString, string strToRemove)
		{
			if (string.IsNullOrEmpty(givenString))
				return givenString;
			if (givenString.EndsWith(strToRemove))
			{
				// Only one trailing occurrence is removed: "file.txt.txt" with ".txt" gives
				// "file.txt".
				var index = givenString.LastIndexOf(strToRemove, StringComparison.InvariantCulture);
				return givenString.Substring(0, index);
			}

			return givenString;
		}

		public static string Append(this string givenString, string stringToAppend)
		{
			// Null or empty input is returned as is, with nothing appended.
			if (string.IsNullOrEmpty(givenString))
				return givenString;

			return givenString + stringToAppend;
		}
	}
}
