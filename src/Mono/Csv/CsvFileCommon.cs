/*
 * Holds the characters that CSV handling treats as special. Delimiter and Quote read and write the
 * first two slots of one shared array.
 */
namespace Mono.Csv
{
	public abstract class CsvFileCommon
	{
		// Constants
		private const int DelimiterIndex = 0;
		private const int QuoteIndex = 1;

		/// <summary>
		/// The order is fixed: delimiter, quote, then carriage return and line feed. Setting
		/// Delimiter or Quote changes this array in place.
		/// </summary>
		protected char [] SpecialChars = new char [] {',', '"', '\r', '\n'};

		// Properties
		public char Delimiter
		{
			get
			{
				return SpecialChars [DelimiterIndex];
			}
			set
			{
				SpecialChars [DelimiterIndex] = value;
			}
		}

		public char Quote
		{
			get
			{
				return SpecialChars [QuoteIndex];
			}
			set
			{
				SpecialChars [QuoteIndex] = value;
			}
		}
	}
}
