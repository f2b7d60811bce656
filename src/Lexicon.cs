/*
 * Loads the translation table embedded in the assembly the first time the class is used and checks
 * that the header row lists exactly the expected languages in order. It also checks that every row
 * has a key plus one non-blank text for each language. Import accepts only a flat JSON object of
 * "wg_" keys mapped to short plain strings, and any deviation throws and rejects the whole input.
 * ValidName is a separate check for short display names.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Ellavex.ValhAllFlora;

static class Lexicon
{
    /// <summary>
    /// The order must match the header columns of the embedded table, because each Labels array is
    /// indexed by these positions: index 1 is French.
    /// </summary>
    internal static readonly string[] Languages = ["English", "French", "Russian", "Chinese", "Chinese_Trad", "German", "Spanish"];
    /// <summary>
    /// Built once during type initialization, so a malformed table makes the first use of Lexicon
    /// fail with a TypeInitializationException.
    /// </summary>
    internal static readonly Dictionary<string, string[]> Labels = Read();

    internal static Dictionary<string, string> Import(string json)
    {
        // The limit counts UTF-16 characters rather than bytes: 524288 characters.
        if (json.Length > 512 * 1024)
            throw new InvalidDataException("JSON > 512 KiB");
        Dictionary<string, string> values = new(System.StringComparer.Ordinal);
        using JsonTextReader reader = new(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
        if (!reader.Read() || reader.TokenType != JsonToken.StartObject)
            throw new InvalidDataException("JSON");
        // The loop stops at the first token that is not a property name, which must be the closing
        // brace.
        while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
        {
            string key = (string)reader.Value;
            // The condition also reads the value token. Nested objects, numbers, blank text, text
            // over 2048 characters, or text containing <, >, $ or NUL all throw.
            if (!key.StartsWith("wg_", System.StringComparison.Ordinal) || key.Length > 160 || (!reader.Read() || reader.TokenType != JsonToken.String || reader.Value is not string value || string.IsNullOrWhiteSpace(value) || value.Length > 2048 || value.IndexOfAny(['<', '>', '$', '\0']) >= 0))
                throw new InvalidDataException(key);
            // A repeated key makes Add throw ArgumentException rather than InvalidDataException.
            values.Add(key, value);
        }
        // An empty object is rejected, and so is any content after the closing brace, because a
        // further Read then returns true.
        if (values.Count == 0 || reader.TokenType != JsonToken.EndObject || reader.Read())
            throw new InvalidDataException("JSON");
        return values;
    }

    /// <summary>
    /// "Oak 2" passes, while " Oak" fails the trim comparison and "Oak!" fails the character check.
    /// </summary>
    internal static bool ValidName(string name) => !string.IsNullOrWhiteSpace(name) && name.Length <= 48 && name.All(c => char.IsLetterOrDigit(c) || c is '_' or '-' or ' ') && name == name.Trim();

    static Dictionary<string, string[]> Read()
    {
        using Stream? source = typeof(Lexicon).Assembly.GetManifestResourceStream("ValhAllFlora.Localization");
        using StreamReader reader = new(source!);
        // Skip(1) drops the key column, so only the language names are compared.
        if (!reader.ReadLine()!.Split(['\t']).Skip(1).SequenceEqual(Languages))
            throw new InvalidDataException("Unexpected ValhAllFlora language columns");
        Dictionary<string, string[]> labels = new(System.StringComparer.Ordinal);
        for (string? row; (row = reader.ReadLine()) != null;)
        {
            string[] values = row.Split(['\t']);
            // Each row needs exactly 8 cells; a row missing its Spanish text has 7 and throws, and
            // a repeated key makes Add throw.
            if (values.Length != Languages.Length + 1 || values.Any(string.IsNullOrWhiteSpace))
                throw new InvalidDataException("Incomplete translation for " + values[0]);
            labels.Add(values[0], values.Skip(1).ToArray());
        }
        return labels;
    }
}
