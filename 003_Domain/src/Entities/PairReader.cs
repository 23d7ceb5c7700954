/*
 * Turns a text file of key:value lines into a dictionary.
 */
namespace Domain.Entities
{
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	internal static class PairReader
	{
		private static readonly char[] LanguageFileSplitSymbols = { ':' };

		public static IDictionary<string, string> Read(string filePath)
		{
			// Each line is split only at its first colon, so a value may itself contain colons.
			// Lines without a colon are skipped, and a repeated key makes ToDictionary throw.
			return LoadRaw(filePath)
				.Where(line => !string.IsNullOrEmpty(line))
				.Select(line => line.Split(LanguageFileSplitSymbols, 2))
				.Where(array => array.Length == 2)
				.ToDictionary(array => array[0], array => array[1]);
		}

		private static IEnumerable<string> LoadRaw(string langFile) 
			=> File.ReadAllLines(langFile);
	}
}
