using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Base;

namespace BaseWinForm
{
  /// <summary>
  /// Чтение и запись ini-файла настроек: строки [Раздел] и Ключ=Значение, UTF-8
  /// </summary>
  public class CReadAndSaveConfig
  {
    private const string SECTION_FORM = "Form";
    private const string SECTION_PROGRAMM = "Programm";

    /// <summary>
    /// Один замок на все файлы: запись идет целиком (прочитать - изменить - записать)
    /// </summary>
    private static readonly object m_Locker = new object();

    /// <summary>
    /// Файл, с которым работают остальные методы
    /// </summary>
    private string m_strPath = string.Empty;

    /// <summary>
    /// Задает ini-файл
    /// </summary>
    public void PathIniFile(string path)
    {
      m_strPath = NormalizePath(path);
    }

    /// <summary>
    /// Размер и положение окна из раздела [Form]: Width, Height, Left, Top
    /// </summary>
    public void ReadSizeDialog(Form form)
    {
      if (form == null || form.IsDisposed)
      {
        return;
      }

      int nWidth, nHeight, nLeft, nTop;
      bool bSize = ReadInt(SECTION_FORM, "Width", out nWidth) & ReadInt(SECTION_FORM, "Height", out nHeight);
      bool bLeft = ReadInt(SECTION_FORM, "Left", out nLeft);
      bool bTop = ReadInt(SECTION_FORM, "Top", out nTop);

      Action act = delegate
      {
        if (form.IsDisposed)
        {
          return;
        }

        if (bSize && nWidth > 0 && nHeight > 0)
        {
          form.Size = new Size(nWidth, nHeight);
        }

        if (bLeft || bTop)
        {
          Point pt = new Point(bLeft ? nLeft : form.Left, bTop ? nTop : form.Top);
          if (IsOnScreen(new Rectangle(pt, form.Size)))
          {
            form.StartPosition = FormStartPosition.Manual;
            form.Location = pt;
          }
        }
      };

      if (form.InvokeRequired)
      {
        form.Invoke(act);
        return;
      }
      act();
    }

    /// <summary>
    /// Положение разделителя из раздела [Form], ключ Spliter
    /// </summary>
    public void ReadSizeSpliter(ref SplitContainer split)
    {
      SplitContainer container = split;
      if (container == null || container.IsDisposed)
      {
        return;
      }

      int nDistance;
      if (!ReadInt(SECTION_FORM, "Spliter", out nDistance) || nDistance <= 0)
      {
        return;
      }

      Action act = delegate
      {
        if (container.IsDisposed)
        {
          return;
        }

        try
        {
          container.SplitterDistance = nDistance;
        }
        catch (ArgumentOutOfRangeException)
        {
          // значение не помещается в текущий размер окна: остается положение по умолчанию
        }
        catch (InvalidOperationException)
        {
        }
      };

      if (container.InvokeRequired)
      {
        container.Invoke(act);
        return;
      }
      act();
    }

    /// <summary>
    /// Тип программы и признаки из раздела [Programm] в CSettingProgramm
    /// </summary>
    public void ReadTypeProgram()
    {
      TypeProgramm type = TypeProgramm.Standart;
      string strType = ReadValue(SECTION_PROGRAMM, "TypeProgramm");
      if (strType != null)
      {
        foreach (string strName in Enum.GetNames(typeof(TypeProgramm)))
        {
          if (string.Equals(strName, strType, StringComparison.OrdinalIgnoreCase))
          {
            type = (TypeProgramm)Enum.Parse(typeof(TypeProgramm), strName);
            break;
          }
        }
      }

      CSettingProgramm.m_TypeProgramm = type;
      CSettingProgramm.m_bUpdateSoft = ReadBool(SECTION_PROGRAMM, "UpdateSoft");
      CSettingProgramm.m_bSaveKonfig = ReadBool(SECTION_PROGRAMM, "SaveKonfig");
      CSettingProgramm.m_bSaveRecive = ReadBool(SECTION_PROGRAMM, "SaveRecive");
      CSettingProgramm.bShowAllPort = ReadBool(SECTION_PROGRAMM, "ShowAllPort");
    }

    /// <summary>
    /// [Programm] Version
    /// </summary>
    public void SaveIniFileVersion(string strVersion)
    {
      WriteValue(SECTION_PROGRAMM, "Version", strVersion);
    }

    /// <summary>
    /// [Programm] NameProgramm
    /// </summary>
    public void SaveIniFileNameProgramm(string strName)
    {
      WriteValue(SECTION_PROGRAMM, "NameProgramm", strName);
    }

    /// <summary>
    /// [Programm] TypeDevice
    /// </summary>
    public void SaveIniFileTypeProgramm(string strType)
    {
      WriteValue(SECTION_PROGRAMM, "TypeDevice", strType);
    }

    /// <summary>
    /// [Programm] ProductName
    /// </summary>
    public void SaveIniFileProductName(string strName)
    {
      WriteValue(SECTION_PROGRAMM, "ProductName", strName);
    }

    /// <summary>
    /// [Programm] UpdateSoft = 0/1, и признак обновления в CSettingProgramm
    /// </summary>
    public void SaveUpdateSoft(bool bUpdate)
    {
      WriteValue(SECTION_PROGRAMM, "UpdateSoft", bUpdate ? "1" : "0");
      CSettingProgramm.m_bUpdateSoft = bUpdate;
    }

    #region Чтение и запись файла

    /// <summary>
    /// Путь с '\' (так его собирает программа) приводится к разделителю системы
    /// </summary>
    private static string NormalizePath(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        return string.Empty;
      }

      if (Path.DirectorySeparatorChar != '\\')
      {
        path = path.Replace('\\', Path.DirectorySeparatorChar);
      }
      return path;
    }

    private static bool IsOnScreen(Rectangle rect)
    {
      foreach (Screen screen in Screen.AllScreens)
      {
        if (screen.WorkingArea.IntersectsWith(rect))
        {
          return true;
        }
      }
      return false;
    }

    private bool ReadInt(string strSection, string strKey, out int nValue)
    {
      nValue = 0;
      string str = ReadValue(strSection, strKey);
      return str != null && int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue);
    }

    private bool ReadBool(string strSection, string strKey)
    {
      string str = ReadValue(strSection, strKey);
      if (str == null)
      {
        return false;
      }

      int n;
      if (int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
      {
        return n != 0;
      }
      return string.Equals(str, "true", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Значение ключа или null, если нет файла, раздела или ключа
    /// </summary>
    private string ReadValue(string strSection, string strKey)
    {
      lock (m_Locker)
      {
        List<string> lines = ReadLines();
        int nStart, nEnd;
        if (!FindSection(lines, strSection, out nStart, out nEnd))
        {
          return null;
        }

        for (int i = nStart + 1; i < nEnd; i++)
        {
          string strValue;
          if (IsKey(lines[i], strKey, out strValue))
          {
            return strValue;
          }
        }
        return null;
      }
    }

    /// <summary>
    /// Записывает ключ, остальные ключи и разделы файла сохраняются
    /// </summary>
    private void WriteValue(string strSection, string strKey, string strValue)
    {
      if (string.IsNullOrEmpty(m_strPath))
      {
        return;
      }

      // значение в одну строку
      strValue = (strValue ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
      string strLine = strKey + "=" + strValue;

      lock (m_Locker)
      {
        List<string> lines = ReadLines();
        int nStart, nEnd;
        if (FindSection(lines, strSection, out nStart, out nEnd))
        {
          bool bFound = false;
          for (int i = nStart + 1; i < nEnd; i++)
          {
            string strOld;
            if (IsKey(lines[i], strKey, out strOld))
            {
              lines[i] = strLine;
              bFound = true;
              break;
            }
          }

          if (!bFound)
          {
            // после последней непустой строки раздела
            int nInsert = nEnd;
            while (nInsert > nStart + 1 && lines[nInsert - 1].Trim().Length == 0)
            {
              nInsert--;
            }
            lines.Insert(nInsert, strLine);
          }
        }
        else
        {
          if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length != 0)
          {
            lines.Add(string.Empty);
          }
          lines.Add("[" + strSection + "]");
          lines.Add(strLine);
        }

        try
        {
          File.WriteAllLines(m_strPath, lines, new UTF8Encoding(false));
        }
        catch (IOException ex)
        {
          CError.WriteErrorFile(ex, true);
        }
        catch (UnauthorizedAccessException ex)
        {
          CError.WriteErrorFile(ex, true);
        }
      }
    }

    private List<string> ReadLines()
    {
      List<string> lines = new List<string>();
      if (string.IsNullOrEmpty(m_strPath))
      {
        return lines;
      }

      try
      {
        if (File.Exists(m_strPath))
        {
          lines.AddRange(File.ReadAllLines(m_strPath, Encoding.UTF8));
        }
      }
      catch (IOException)
      {
        // нет доступа к файлу: значения по умолчанию
      }
      catch (UnauthorizedAccessException)
      {
      }
      return lines;
    }

    /// <summary>
    /// Строка заголовка раздела (nStart) и конец раздела (nEnd: следующий раздел или конец файла)
    /// </summary>
    private static bool FindSection(List<string> lines, string strSection, out int nStart, out int nEnd)
    {
      nStart = -1;
      nEnd = lines.Count;
      for (int i = 0; i < lines.Count; i++)
      {
        string strName;
        if (!IsSection(lines[i], out strName))
        {
          continue;
        }

        if (nStart >= 0)
        {
          nEnd = i;
          return true;
        }

        if (string.Equals(strName, strSection, StringComparison.OrdinalIgnoreCase))
        {
          nStart = i;
        }
      }
      return nStart >= 0;
    }

    private static bool IsSection(string strLine, out string strName)
    {
      strName = null;
      string str = strLine.Trim();
      if (str.Length < 2 || str[0] != '[' || str[str.Length - 1] != ']')
      {
        return false;
      }
      strName = str.Substring(1, str.Length - 2).Trim();
      return true;
    }

    private static bool IsKey(string strLine, string strKey, out string strValue)
    {
      strValue = null;
      string str = strLine.Trim();
      if (str.Length == 0 || str[0] == ';' || str[0] == '#')
      {
        return false;
      }

      int n = str.IndexOf('=');
      if (n <= 0 || !string.Equals(str.Substring(0, n).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
      {
        return false;
      }

      strValue = str.Substring(n + 1).Trim();
      return true;
    }

    #endregion
  }
}
