/*
 * Parses key=value files and reads integer settings from them.
 */
using System.Collections.Generic;
using System.IO;

namespace Biocius.Utilities {
  public class ConfigFile {
    private Dictionary<string, string> _vals = new Dictionary<string, string>();

    public ConfigFile(string path) {
      foreach (string line in File.ReadAllLines(path)) {
        int i = line.IndexOf('=');
        // Lines without '=' or starting with it are skipped; keys and values are trimmed, and a
        // repeated key keeps its last value.
        if (i > 0) {
          _vals[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
        } //if
      } //foreach
    } //FN -- constructor

    public bool GetConfigVal(string key, out int val) {
      string s;
      val = 0;
      return _vals.TryGetValue(key, out s) && int.TryParse(s, out val);
    } //FN -- GetConfigVal

    public bool GetConfigValDefault(string key, out int val, int def) {
      val = def;
      // An absent key yields true with def; a present but non-integer value yields false and
      // leaves val at 0.
      return !_vals.ContainsKey(key) || GetConfigVal(key, out val);
    } //FN -- GetConfigValDefault
  }
} //NS - Biocius.Utilities
