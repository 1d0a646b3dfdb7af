/*
 * Splits a parameter string into a case-insensitive name-to-value dictionary, replacing earlier
 * contents.
 */
using System;
using System.Collections.Generic;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Parametry wywołania programu przekazane w linii komend jako "nazwa=wartość;nazwa=wartość"
    /// </summary>
    public class JPK_V7Parameters
    {
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void DecodeFromString(string parameters)
        {
            Values.Clear();
            // Null counts as empty; empty segments such as ";;" are dropped.
            foreach (var pair in (parameters ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var index = pair.IndexOf('=');
                // A segment with no name, like "x" or "=1", throws; pairs parsed before it stay in
                // Values.
                if (index <= 0)
                {
                    throw new FormatException($"Błędny parametr wywołania '{pair}'.");
                }
                // Only the first '=' splits, so "k=a=b" stores "a=b"; a repeated name keeps its
                // last value.
                Values[pair.Substring(0, index).Trim()] = pair.Substring(index + 1).Trim();
            }
        }
    }
}
