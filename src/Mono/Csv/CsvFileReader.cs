/*
 * Parses CSV text character by character into rows of fields, using the Delimiter and Quote of
 * CsvFileCommon.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mono.Csv
{
	/// <summary>
	/// Reads CSV rows: fields split by Delimiter, optionally quoted with Quote (a doubled quote
	/// stands for one, and line breaks may stand inside quotes).
	/// </summary>
	public class CsvFileReader : CsvFileCommon
	{
		public static List<List<string>> ReadAll(string path, Encoding encoding)
		{
			return new CsvFileReader().Parse(File.ReadAllText(path, encoding));
		}

		public List<List<string>> Parse(string text)
		{
			var rows = new List<List<string>>();
			var row = new List<string>();
			var field = new StringBuilder();
			bool quoted = false;
			// Marks a line with content, so blank lines are skipped but a line holding only a
			// delimiter or "" still becomes a row.
			bool rowStarted = false;

			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quoted)
				{
					// Inside quotes, a doubled quote adds one quote and a lone quote closes:
					// "a""b" gives a"b.
					if (c != Quote)
						field.Append(c);
					else if (i + 1 < text.Length && text[i + 1] == Quote)
						field.Append(text[++i]);
					else
						quoted = false;
				}
				else if (c == Quote)
				{
					// A quote opens quoting even mid-field: ab"c,d"e gives the one field abc,de.
					quoted = true;
					rowStarted = true;
				}
				else if (c == Delimiter)
				{
					row.Add(field.ToString());
					field.Clear();
					rowStarted = true;
				}
				else if (c == '\r' || c == '\n')
				{
					// \r\n counts as a single line break.
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
						i++;
					if (rowStarted || field.Length > 0)
					{
						row.Add(field.ToString());
						rows.Add(row);
					}
					row = new List<string>();
					field.Clear();
					rowStarted = false;
				}
				else
				{
					field.Append(c);
					rowStarted = true;
				}
			}

			// A last line without a line break is still added.
			if (rowStarted || field.Length > 0)
			{
				row.Add(field.ToString());
				rows.Add(row);
			}
			return rows;
		}
	}
}
