/*
 * Reads and writes key=value lines grouped under [section] headers in a plain text file. GetString
 * and WriteValue both reload the whole file, and WriteValue also rewrites all of it, so nothing
 * but the path is kept between calls. Both go through findKey, which matches section and key names
 * trimmed and case-insensitively. findKey also reports where a new key of the section goes. A
 * missing file reads as empty and is created by the first write.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace HydraCompanySetting
{
    /// <summary>
    /// profile file (ini) reader and writer, in managed code as Mono has no profile-file API
    /// </summary>
    class IniFile
    {
        private string iniPath = String.Empty;

        public IniFile(string path)
        {
            iniPath = path;
        }

        public string GetString(string section, string key, string defaultValue)
        {
            List<string> lines = readLines();
            int insertLine;
            // A missing section and a missing key both give -1 here, so either returns the
            // default.
            int keyLine = findKey(lines, section, key, out insertLine);
            if (keyLine < 0)
            {
                return defaultValue;
            }
            // findKey only matches lines with '=' past index 0, so the value is the trimmed text
            // after the first '='; " SiteId =  7 " gives "7".
            return lines[keyLine].Substring(lines[keyLine].IndexOf('=') + 1).Trim();
        }

        public void WriteValue(string section, string key, string value)
        {
            List<string> lines = readLines();
            int insertLine;
            int keyLine = findKey(lines, section, key, out insertLine);
            // The key is written as passed, so a match differing in case takes the new spelling:
            // "key=old" becomes "KEY=new".
            string keyValue = String.Format("{0}={1}", key, value);
            if (keyLine >= 0)
            {
                lines[keyLine] = keyValue;
            }
            else if (insertLine >= 0)
            {
                // The new key goes after the section's last nonblank line, ahead of any blank
                // lines before the next header.
                lines.Insert(insertLine, keyValue);
            }
            else
            {
                // With no such section at all, a new header and the key are appended at the end of
                // the file.
                lines.Add(String.Format("[{0}]", section));
                lines.Add(keyValue);
            }
            File.WriteAllLines(iniPath, lines);
        }

        private List<string> readLines()
        {
            if (File.Exists(iniPath))
            {
                return new List<string>(File.ReadAllLines(iniPath));
            }
            return new List<string>();
        }

        // returns the line of the key in the section, or -1; insertLine is where a new key of the section goes, -1 when there is no section
        private static int findKey(List<string> lines, string section, string key, out int insertLine)
        {
            insertLine = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (inSection)
                    {
                        // Reaching a second header after the matching section ends the search, so
                        // only the first section with that name is used.
                        break;
                    }
                    // A header that does not match resets inSection, so a section's keys are only
                    // checked while it is the current one.
                    inSection = 0 == string.Compare(line.Substring(1, line.Length - 2).Trim(), section, true);
                    if (inSection)
                    {
                        // For an empty section, new keys go straight after its header.
                        insertLine = i + 1;
                    }
                }
                else if (inSection && line.Length > 0)
                {
                    int equalIndex = line.IndexOf('=');
                    if (equalIndex > 0 && 0 == string.Compare(line.Substring(0, equalIndex).Trim(), key, true))
                    {
                        return i;
                    }
                    // Every nonblank line that is not the key moves insertLine past itself. In
                    // "[Config]", " SiteId =  7 ", "" at indexes 1 to 3, insertLine ends at 3, the
                    // blank line.
                    insertLine = i + 1;
                }
            }
            return -1;
        }
    }
}
