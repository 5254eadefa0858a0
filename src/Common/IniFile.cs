/*
 * Reads and writes key=value entries in an INI-style text file. Every call loads the whole file
 * again, so edits made by others are seen on the next call. Section headers and key names match
 * case-insensitively after trimming. Write replaces the first matching key in its section.
 * Otherwise it inserts the entry at the end of the section, creating the section at the end of the
 * file if needed, and then rewrites every line.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Calleria.Tools.Common
{
    public class IniFile
    {
        /// <summary>
        /// The lock is static, so all IniFile instances share it, even instances on different
        /// paths.
        /// </summary>
        private static readonly object fileLock = new object();
        private string _path = string.Empty;

        public IniFile(string path)
        {
            _path = path;
        }

        public string Read(string keyName, string sectionName)
        {
            lock (fileLock)
            {
                List<string> lines = readLines();
                int index = findKey(lines, keyName, sectionName);
                // The value is everything after the first '=', trimmed, so "a = b=c" gives "b=c";
                // a missing key, section or file gives "".
                return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
        }

        public void Write(string keyName, string keyValue, string sectionName)
        {
            lock (fileLock)
            {
                List<string> lines = readLines();
                int index = findKey(lines, keyName, sectionName);
                if (index >= 0)
                {
                    // The rewritten line loses the line's original spacing and any indentation.
                    lines[index] = keyName + "=" + keyValue;
                }
                else
                {
                    // Only the first header with this name is used when duplicates exist.
                    int section = lines.FindIndex(l => isSection(l, sectionName));
                    if (section < 0)
                    {
                        lines.Add("[" + sectionName + "]");
                        section = lines.Count - 1;
                    }
                    int end = section + 1;
                    // Scanning stops at the next header, so the entry lands after the section's
                    // blank or comment lines; with lines "[A]", "x=1", "[B]", a new key for A is
                    // inserted at index 2.
                    while (end < lines.Count && !lines[end].Trim().StartsWith("["))
                    {
                        end++;
                    }
                    lines.Insert(end, keyName + "=" + keyValue);
                }
                File.WriteAllLines(_path, lines);
            }
        }

        private List<string> readLines()
        {
            // A missing file reads as empty, so Write creates the file with just this section and
            // key.
            return File.Exists(_path) ? new List<string>(File.ReadAllLines(_path)) : new List<string>();
        }

        private static bool isSection(string line, string sectionName)
        {
            return line.Trim().Equals("[" + sectionName + "]", StringComparison.OrdinalIgnoreCase);
        }

        private static int findKey(List<string> lines, string keyName, string sectionName)
        {
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                // Any line starting with '[' ends the current section, so key lines above the
                // first header never match.
                if (line.StartsWith("["))
                {
                    inSection = isSection(line, sectionName);
                }
                else if (inSection && line.Contains("=") && line.Substring(0, line.IndexOf('=')).Trim().Equals(keyName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
