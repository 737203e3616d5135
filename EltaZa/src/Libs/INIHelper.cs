/*
 * Keeps settings in UTF-8 text files made of [section] headers and key=value lines. Read and Write
 * scan the file line by line. They track the current section from the latest header and match
 * trimmed section and key names case-insensitively. Write saves the whole file again after
 * changing one line. UserID reads config.ini in the program root on every access.
 */
using Libs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EltaZa.Libs
{
    /// <summary>
    /// Reads and writes INI files ([section] and key=value lines) in managed code.
    /// </summary>
    public class INIHelper
    {
        #region UserID
        /// <summary>
        /// 当前登录用户ID, the [UserId] userId of config.ini
        /// </summary>
        public static string UserID
        {
            // Gives an empty string when the file, the section or the key is missing.
            get { return Read("UserId", "userId", "", SimpleFilesTool.ProgramRootDirectory + "\\config.ini"); }
        }
        #endregion

        #region Read
        /// <summary>
        /// 读取INI; a missing path, file, section or key gives def
        /// </summary>
        public static string Read(string section, string key, string def, string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return def;
            string current = null;
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.Trim();
                // A trimmed line in brackets switches the current section, and the key lines that
                // follow belong to it until the next header.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                // eq > 0 skips lines with no '=' or with an empty key. The first match wins, so a
                // repeated key is never returned. Example: '[UserId]' followed by ' userId = 42 '
                // gives '42'.
                if (eq > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            return def;
        }
        #endregion

        #region Write
        /// <summary>
        /// 写入INI; creates the file, section or key when missing and keeps the other lines. A null
        /// or empty path writes nothing.
        /// </summary>
        public static void Write(string section, string key, string value, string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.UTF8)) : new List<string>();
            string current = null;
            // sectionEnd is where a new key goes. It starts just after the header and moves past
            // each non-blank line of the section. Example: ['[A]','x=1','','[B]'] with A.y=2
            // inserts at index 2, before the blank line.
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                        sectionEnd = i + 1;
                    continue;
                }
                if (!string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                    continue;
                int eq = line.IndexOf('=');
                if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    // The line is rebuilt as key=value, which drops its own spacing and key
                    // casing.
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(path, lines, Encoding.UTF8);
                    return;
                }
                if (line != "")
                    sectionEnd = i + 1;
            }
            // When no header matched, the section is appended at the end of the file with the key
            // right after it.
            if (sectionEnd < 0)
            {
                lines.Add("[" + section + "]");
                sectionEnd = lines.Count;
            }
            lines.Insert(sectionEnd, key + "=" + value);
            File.WriteAllLines(path, lines, Encoding.UTF8);
        }
        #endregion
    }
}
