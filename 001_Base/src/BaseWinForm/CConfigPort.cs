using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using Base;

namespace BaseWinForm
{
  /// <summary>
  /// Порты компьютера и кадр подтверждения обмена
  /// </summary>
  public class CConfigPort
  {
    /// <summary>
    /// Кадр подтверждения (7 байт): [3] - принятый номер посылки, последний байт - CRC (ReadData.CrcOk)
    /// </summary>
    public byte[] ArrayOk = { 170, 0x02, 0x01, 0, 0x01, 0x80, 0 };

    /// <summary>
    /// Тип программы, для которой собран список
    /// </summary>
    private readonly TypeProgramm m_TypeProgramm;

    /// <summary>
    /// Все порты системы по порядку
    /// </summary>
    private readonly List<string> m_ListPort = new List<string>();

    /// <summary>
    /// Порты адаптеров ПК (подмножество m_ListPort)
    /// </summary>
    private readonly List<string> m_ListAdapter = new List<string>();

    public CConfigPort(TypeProgramm type)
    {
      m_TypeProgramm = type;
    }

    /// <summary>
    /// Читает список портов системы
    /// </summary>
    public void GetSystemNameCom()
    {
      m_ListPort.Clear();
      m_ListAdapter.Clear();

      string[] names;
      try
      {
        names = SerialPort.GetPortNames();
      }
      catch (Win32Exception ex)
      {
        CError.WriteErrorFile(ex, true);
        return;
      }
      catch (IOException ex)
      {
        CError.WriteErrorFile(ex, true);
        return;
      }
      catch (UnauthorizedAccessException ex)
      {
        CError.WriteErrorFile(ex, true);
        return;
      }

      foreach (string name in names)
      {
        string str = name == null ? string.Empty : name.Trim();
        if (str.Length != 0 && !m_ListPort.Contains(str))
        {
          m_ListPort.Add(str);
        }
      }
      m_ListPort.Sort(ComparePortName);

      foreach (string name in m_ListPort)
      {
        if (IsAdapter(name))
        {
          m_ListAdapter.Add(name);
        }
      }

      if (m_TypeProgramm == TypeProgramm.Debug)
      {
        CError.WriteDebugeProtocolFile("Порты: " + string.Join(", ", m_ListPort) + "; адаптеры ПК: " + m_ListAdapter.Count);
      }
    }

    /// <summary>
    /// Число портов системы
    /// </summary>
    public int CountPort()
    {
      return m_ListPort.Count;
    }

    /// <summary>
    /// Имя порта i; TRUE, если порт показывается в списке (адаптер ПК или показ всех портов)
    /// </summary>
    public bool SearchNameComPort(int i, ref string name)
    {
      if (i < 0 || i >= m_ListPort.Count)
      {
        name = null;
        return false;
      }

      name = m_ListPort[i];
      return IsAdapter(name) || CSettingProgramm.bShowAllPort;
    }

    /// <summary>
    /// Число портов адаптеров ПК
    /// </summary>
    public int CountPortPK()
    {
      return m_ListAdapter.Count;
    }

    /// <summary>
    /// Число строк информации о портах (по строке на адаптер ПК)
    /// </summary>
    public int CountPortInfo()
    {
      return m_ListAdapter.Count;
    }

    /// <summary>
    /// Строка информации об адаптере i
    /// </summary>
    public string GetSystemInfoPort(int i)
    {
      if (i < 0 || i >= m_ListAdapter.Count)
      {
        return string.Empty;
      }
      return m_ListAdapter[i] + " - адаптер ПК\r\n";
    }

    /// <summary>
    /// Порт адаптера ПК: USB-порт (ttyUSB, ttyACM); в Windows - любой COM-порт
    /// </summary>
    public static bool IsAdapter(string name)
    {
      if (string.IsNullOrEmpty(name))
      {
        return false;
      }

      if (IsWindows())
      {
        return name.StartsWith("COM", StringComparison.OrdinalIgnoreCase);
      }

      return name.IndexOf("ttyUSB", StringComparison.Ordinal) >= 0 || name.IndexOf("ttyACM", StringComparison.Ordinal) >= 0;
    }

    private static bool IsWindows()
    {
      switch (Environment.OSVersion.Platform)
      {
        case PlatformID.Win32NT:
        case PlatformID.Win32Windows:
        case PlatformID.Win32S:
        case PlatformID.WinCE:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Сравнение имен портов с учетом номера: COM2 раньше COM10
    /// </summary>
    private static int ComparePortName(string a, string b)
    {
      int nA = a.Length;
      while (nA > 0 && char.IsDigit(a[nA - 1]))
      {
        nA--;
      }
      int nB = b.Length;
      while (nB > 0 && char.IsDigit(b[nB - 1]))
      {
        nB--;
      }

      int result = string.Compare(a.Substring(0, nA), b.Substring(0, nB), StringComparison.OrdinalIgnoreCase);
      if (result != 0)
      {
        return result;
      }

      string strNumberA = a.Substring(nA).TrimStart('0');
      string strNumberB = b.Substring(nB).TrimStart('0');
      result = strNumberA.Length.CompareTo(strNumberB.Length);
      if (result != 0)
      {
        return result;
      }

      result = string.CompareOrdinal(strNumberA, strNumberB);
      if (result != 0)
      {
        return result;
      }
      return string.CompareOrdinal(a, b);
    }
  }
}
