using System;
using System.Collections.Generic;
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
    public byte[] ArrayOk = { ReadData.PORTOCOL, ReadData.PAKET_TO_POWER_MODULE, ReadData.ANSVER_FOR_POWER_MODULE, 0, 0x01, ReadData.COMMAND_OK, 0 };

    /// <summary>
    /// Все порты системы по порядку
    /// </summary>
    private List<string> m_ListPort = new List<string>();

    /// <summary>
    /// Порты адаптеров ПК
    /// </summary>
    private List<string> m_ListAdapter = new List<string>();

    public CConfigPort(TypeProgramm type)
    {
    }

    /// <summary>
    /// Читает список портов системы
    /// </summary>
    public void GetSystemNameCom()
    {
      m_ListPort = new List<string>(SerialPort.GetPortNames());
      m_ListPort.Sort();
      m_ListAdapter = m_ListPort.FindAll(IsAdapter);
    }

    public int CountPort()
    {
      return m_ListPort.Count;
    }

    /// <summary>
    /// Имя порта i; TRUE, если порт показывается в списке (адаптер ПК или показ всех портов)
    /// </summary>
    public bool SearchNameComPort(int i, ref string name)
    {
      name = m_ListPort[i];
      return IsAdapter(name) || CSettingProgramm.bShowAllPort;
    }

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

    public string GetSystemInfoPort(int i)
    {
      return m_ListAdapter[i] + " - адаптер ПК\r\n";
    }

    /// <summary>
    /// Порт адаптера ПК: USB-порт (ttyUSB, ttyACM); в Windows - любой COM-порт
    /// </summary>
    public static bool IsAdapter(string name)
    {
      return name.StartsWith("COM") || name.Contains("ttyUSB") || name.Contains("ttyACM");
    }
  }
}
