/*
 * Removes accents and other combining marks from a string.
 */
using System;
using System.Text;
using System.Globalization;

namespace Controllers
{
	public static class ExtensionMethods
	{
		public static string RemoveDiacritics(this string s)
		{
			// FormD splits "é" into "e" plus a combining mark, which the loop drops, leaving "e".
			string normalizedString = s.Normalize(NormalizationForm.FormD);
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < normalizedString.Length; i++)
			{
				char c = normalizedString[i];
				if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
					stringBuilder.Append(c);
			}

			return stringBuilder.ToString();
		}


	}
}
