/*
 * Holds only the path and rereads the whole file on every call. A read returns the trimmed text
 * after the first '=' of the key's line. A write replaces that line, inserts the key after the
 * section's last entry, or appends a new section at the end, and then rewrites the whole file.
 * Both rely on FindKey for the key's line and that insertion point.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace selreBex
{
    // Reads and writes Windows profile (.ini) files in managed code, as GetPrivateProfileString
    // and WritePrivateProfileString do: sections and keys match whatever their case.
    public class IniFile
    {
        string m_strPath;

        public IniFile(string strPath)
        {
            m_strPath = strPath;
        }

        public string IniReadValue(string strSection, string strKey)
        {
            List<string> lines = ReadLines();
            int iInsert;
            int iKey = FindKey(lines, strSection, strKey, out iInsert);
            // A missing file, section or key all read as an empty string, the same as a key with
            // an empty value.
            if (iKey < 0) { return ""; }
            return lines[iKey].Substring(lines[iKey].IndexOf('=') + 1).Trim();
        }

        public void IniWriteValue(string strSection, string strKey, string strValue)
        {
            List<string> lines = ReadLines();
            int iInsert;
            int iKey = FindKey(lines, strSection, strKey, out iInsert);
            if (iKey >= 0)
            {
                lines[iKey] = strKey + "=" + strValue;
            }
            else
            {
                if (iInsert < 0)
                {
                    lines.Add("[" + strSection + "]");
                    iInsert = lines.Count;
                }
                lines.Insert(iInsert, strKey + "=" + strValue);
            }
            File.WriteAllLines(m_strPath, lines);
        }

        List<string> ReadLines()
        {
            return File.Exists(m_strPath) ? new List<string>(File.ReadAllLines(m_strPath)) : new List<string>();
        }

        // returns the line of the key in the first matching section, or -1;
        // iInsert is the line after the section's last entry, or -1 when there is no such section
        int FindKey(List<string> lines, string strSection, string strKey, out int iInsert)
        {
            iInsert = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string strLine = lines[i].Trim();
                if (strLine.StartsWith("[") && strLine.IndexOf(']') > 0)
                {
                    // The next header after a match ends the scan, so only the first section of
                    // that name is searched or extended, and later duplicates are left alone.
                    if (iInsert >= 0) { break; }
                    if (String.Equals(strLine.Substring(1, strLine.IndexOf(']') - 1).Trim(), strSection, StringComparison.OrdinalIgnoreCase))
                    {
                        iInsert = i + 1;
                    }
                }
                else if (iInsert >= 0 && strLine != "")
                {
                    // Every non-blank line in the section moves iInsert, so new keys go after its
                    // last entry but before trailing blank lines. For example, a header at 0,
                    // entries at 1 and 2 and a blank at 3 give iInsert 3.
                    iInsert = i + 1;
                    int iEquals = strLine.IndexOf('=');
                    if (iEquals > 0 && String.Equals(strLine.Substring(0, iEquals).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
