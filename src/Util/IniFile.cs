/*
 * Rewrites the whole file on each write. It reads all lines and looks for the section header. It
 * then replaces the key's line inside that section, inserts the key at the section's end, or
 * appends a new section holding the key when the header is absent.
 */
using System.Collections.Generic;
using System.IO;

namespace GallaZa.Util
{
    /// <summary>
    /// Writes keys into an INI file such as a phonebook; a key already in its section is replaced.
    /// </summary>
    class IniFile
    {
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        public void IniWriteValue(string section, string key, string value)
        {
            var lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            string entry = key + "=" + value;
            // Surrounding spaces around the header are ignored, but the name match is
            // case-sensitive; a missing file gives no lines, so a new section is appended.
            int start = lines.FindIndex(l => l.Trim() == "[" + section + "]");
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(entry);
                File.WriteAllLines(path, lines);
                return;
            }
            int end = start + 1;
            // The section runs up to the next line starting with '['; for example [a], x=1, [b]
            // with key y inserts y= at index 2, just before [b].
            while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
            {
                // Keys are compared by the text before the first '=', trimmed.
                if (lines[end].Split('=')[0].Trim() == key)
                {
                    lines[end] = entry;
                    File.WriteAllLines(path, lines);
                    return;
                }
                end++;
            }
            lines.Insert(end, entry);
            File.WriteAllLines(path, lines);
        }
    }
}
