/*
 * Keeps settings in an INI-style text file by loading every line into a list, finding the key with
 * FindKey and, for a write, replacing or inserting one line before writing the whole list back.
 * FindKey walks the lines once. It tracks whether it is inside the wanted section and where that
 * section's last non-blank line ends, so a new key lands right after the section's existing
 * entries. Section and key names match ignoring case and surrounding spaces.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Zenrelor
{
    /// <summary>
    /// INI设置文件读写（[节]行与 键=值 行）
    /// </summary>
    public static class ClaFile
    {
        #region 读设置
        //文件、节或键不存在时返回默认值
        public static string ReadIni(string section, string key, string def, string path)
        {
            if (!File.Exists(path)) return def;
            List<string> lines = new List<string>(File.ReadAllLines(path));
            int end;
            int n = FindKey(lines, section, key, out end);
            if (n < 0) return def;
            return lines[n].Substring(lines[n].IndexOf('=') + 1).Trim();
        }
        #endregion

        #region 写设置
        //按需新建文件、节或键，已有的键替换其值，其余行不变
        public static void WriteIni(string section, string key, string value, string path)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int end;
            int n = FindKey(lines, section, key, out end);
            if (n >= 0)
            {
                lines[n] = key + "=" + value;
            }
            else
            {
                if (end < 0)
                {
                    lines.Add("[" + section + "]");
                    end = lines.Count;
                }
                // For the lines [FrmData], Code1=1, a blank line, then [TimeServer], end is 2, so
                // a new FrmData key goes in before the blank line.
                lines.Insert(end, key + "=" + value);
            }
            File.WriteAllLines(path, lines);
        }
        #endregion

        //返回键所在行号，未找到返回-1；end为该节最后一个非空行之后的位置，无此节为-1
        static int FindKey(List<string> lines, string section, string key, out int end)
        {
            end = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string s = lines[i].Trim();
                if (s.StartsWith("[") && s.EndsWith("]"))
                {
                    inSection = string.Equals(s.Substring(1, s.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection) end = i + 1;
                    continue;
                }
                if (!inSection || s.Length == 0) continue;
                end = i + 1;
                int eq = s.IndexOf('=');
                if (eq > 0 && string.Equals(s.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }
    }
}
