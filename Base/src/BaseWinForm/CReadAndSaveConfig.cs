/*
 * Reads and writes a line-based ini file at the path set by PathIniFile. Every read or write
 * reloads the whole file, so lines changed elsewhere between calls are kept. Reads give 0 or null
 * for a missing file, section or key. Writers keep all other lines in place and insert a missing
 * key right under its section header. ReadTypeProgram copies the [Programm] values into the static
 * CSettingProgramm fields that the rest of the program queries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Base;

namespace BaseWinForm
{
  /// <summary>
  /// Чтение и запись ini-файла настроек: строки [Раздел] и Ключ=Значение
  /// </summary>
  public class CReadAndSaveConfig
  {
    private const string SECTION_FORM = "Form";
    private const string SECTION_PROGRAMM = "Programm";

    /// <summary>
    /// Файл, с которым работают остальные методы
    /// </summary>
    private string m_strPath = string.Empty;

    /// <summary>
    /// Must be set before the other methods are called, since they all open this path.
    /// </summary>
    public void PathIniFile(string path)
    {
      m_strPath = path;
    }

    /// <summary>
    /// Размер окна из раздела [Form]: Width, Height
    /// </summary>
    public void ReadSizeDialog(Form form)
    {
      int nWidth = ReadInt(SECTION_FORM, "Width");
      int nHeight = ReadInt(SECTION_FORM, "Height");
      // A missing or non-numeric key reads as 0, so the form keeps its current size unless both
      // values are positive.
      if (nWidth > 0 && nHeight > 0)
      {
        form.Size = new Size(nWidth, nHeight);
      }
    }

    /// <summary>
    /// Положение разделителя из раздела [Form], ключ Spliter
    /// </summary>
    public void ReadSizeSpliter(ref SplitContainer split)
    {
      int nDistance = ReadInt(SECTION_FORM, "Spliter");
      // 0 stands for an absent or unparsable key; any positive distance is applied as read.
      if (nDistance > 0)
      {
        split.SplitterDistance = nDistance;
      }
    }

    /// <summary>
    /// Тип программы и признаки из раздела [Programm] в CSettingProgramm
    /// </summary>
    public void ReadTypeProgram()
    {
      TypeProgramm type;
      // A missing key gives null, which TryParse rejects without throwing. The text must match an
      // enum member exactly, case included, or be its number.
      if (!Enum.TryParse(ReadValue(SECTION_PROGRAMM, "TypeProgramm"), out type))
      {
        type = TypeProgramm.Standart;
      }

      CSettingProgramm.m_TypeProgramm = type;
      // Each flag is on only for a nonzero integer; a missing or non-numeric value turns it off.
      CSettingProgramm.m_bUpdateSoft = ReadInt(SECTION_PROGRAMM, "UpdateSoft") != 0;
      CSettingProgramm.m_bSaveKonfig = ReadInt(SECTION_PROGRAMM, "SaveKonfig") != 0;
      CSettingProgramm.m_bSaveRecive = ReadInt(SECTION_PROGRAMM, "SaveRecive") != 0;
      CSettingProgramm.bShowAllPort = ReadInt(SECTION_PROGRAMM, "ShowAllPort") != 0;
    }

    public void SaveIniFileVersion(string strVersion)
    {
      WriteValue(SECTION_PROGRAMM, "Version", strVersion);
    }

    public void SaveIniFileNameProgramm(string strName)
    {
      WriteValue(SECTION_PROGRAMM, "NameProgramm", strName);
    }

    public void SaveIniFileTypeProgramm(string strType)
    {
      WriteValue(SECTION_PROGRAMM, "TypeDevice", strType);
    }

    public void SaveIniFileProductName(string strName)
    {
      WriteValue(SECTION_PROGRAMM, "ProductName", strName);
    }

    public void SaveUpdateSoft(bool bUpdate)
    {
      WriteValue(SECTION_PROGRAMM, "UpdateSoft", bUpdate ? "1" : "0");
      // Keeps the in-memory flag in step with the file, so GetUpdateSoft sees the change without
      // rereading.
      CSettingProgramm.m_bUpdateSoft = bUpdate;
    }

    #region Чтение и запись файла

    private int ReadInt(string strSection, string strKey)
    {
      int nValue;
      // A missing key and text such as "yes" both read as 0.
      return int.TryParse(ReadValue(strSection, strKey), out nValue) ? nValue : 0;
    }

    /// <summary>
    /// Значение ключа или null, если нет файла, раздела или ключа
    /// </summary>
    private string ReadValue(string strSection, string strKey)
    {
      List<string> lines = ReadLines();
      int nLine = FindKey(lines, strSection, strKey);
      // Everything after the first '=' is the value, so "Key = a=b" gives "a=b".
      return (nLine < 0) ? null : lines[nLine].Substring(lines[nLine].IndexOf('=') + 1).Trim();
    }

    /// <summary>
    /// Записывает ключ; остальные ключи и разделы файла сохраняются
    /// </summary>
    private void WriteValue(string strSection, string strKey, string strValue)
    {
      List<string> lines = ReadLines();
      int nLine = FindKey(lines, strSection, strKey);
      if (nLine >= 0)
      {
        // The rewritten line drops any spaces the file had around the key and value.
        lines[nLine] = strKey + "=" + strValue;
      }
      else
      {
        int nSection = lines.FindIndex(s => s.Trim() == "[" + strSection + "]");
        if (nSection < 0)
        {
          lines.Add("[" + strSection + "]");
          nSection = lines.Count - 1;
        }

        // Writing Version into an existing [Programm] puts "Version=x" on the line right after
        // "[Programm]". A missing section is appended at the end, with the key below it.
        lines.Insert(nSection + 1, strKey + "=" + strValue);
      }

      // The whole file is rewritten each time and is created if it did not exist.
      File.WriteAllLines(m_strPath, lines);
    }

    private List<string> ReadLines()
    {
      return File.Exists(m_strPath) ? new List<string>(File.ReadAllLines(m_strPath)) : new List<string>();
    }

    /// <summary>
    /// Строка ключа в разделе или -1
    /// </summary>
    private static int FindKey(List<string> lines, string strSection, string strKey)
    {
      bool bSection = false;
      for (int i = 0; i < lines.Count; i++)
      {
        string str = lines[i].Trim();
        // Any bracket line changes the current section, so a key is found only between its own
        // header and the next one. Lines before the first header belong to no section.
        if (str.StartsWith("["))
        {
          // Section names compare exactly after trimming, case included.
          bSection = str == "[" + strSection + "]";
        }
        else if (bSection && str.IndexOf('=') > 0 && str.Substring(0, str.IndexOf('=')).Trim() == strKey)
        {
          return i;
        }
      }

      // -1 makes ReadValue return null and WriteValue add the key.
      return -1;
    }

    #endregion
  }
}
