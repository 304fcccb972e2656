using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SoloShared;

/// <summary>Translates captions from lang/&lt;Language&gt;.txt beside the plug-in's DLL, one "English text = translation" a line.</summary>
internal static class Loc
{
    /// <summary>Loads the table of the game's language when it changes; looks at most about once a second.</summary>
    internal static void Tick(float now)
    {
        if (now < _nextCheck) return;
        _nextCheck = now + 1f;
        var language = Application.systemLanguage;
        if (language == _language) return;
        _language = language;
        _table.Clear();
        var file = Path.Combine(Path.GetDirectoryName(typeof(Loc).Assembly.Location), "lang", language + ".txt");
        if (!File.Exists(file)) return;
        foreach (var line in File.ReadAllLines(file))
        {
            int eq = line.IndexOf('=');
            if (eq > 0) _table[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
        }
    }

    /// <summary>The loaded table's translation of text, else text itself.</summary>
    internal static string T(string text) => _table.TryGetValue(text, out var translated) ? translated : text;

    private static SystemLanguage? _language;
    private static float _nextCheck;
    private static readonly Dictionary<string, string> _table = new();
}
