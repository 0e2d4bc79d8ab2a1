using System.Collections.Generic;

namespace Base
{
  /// <summary>
  /// Тип прибора (PU и ПУ - один и тот же прибор)
  /// </summary>
  public enum TypeDeviceGM
  {
    ПУ = 0,
    PU = ПУ
  }

  /// <summary>
  /// Тип устройства на линии (блоке) прибора; значение - код, передаваемый в приборе
  /// </summary>
  public enum TypeDeviceInputLineGMPU
  {
    ПУ = 0,
    ПЦН = 1,
    InAlpha = 2,
    RIO = 3,
    OS1 = 4,
    OS2 = 5,
    OS1mp = 6,
    OS2mp = 7,
    DIO = 8,
    DIOR = 9,
    InAlphaBP = 10,
    InLoopBP = 11,
    ПУС = 254,
    Null = 255
  }

  /// <summary>
  /// Подтип устройства линии: индекс в DescriptionTypDevice.NameTypeDevicePU
  /// </summary>
  public enum TypeSubTypeDevicePU
  {
    ПУ = 0,
    ПЦН = 1,
    GSM = 2,
    ПК = 3,
    Сирена = 4,
    БРО = 5,
    Клавиатура = 6
  }

  /// <summary>
  /// Функция реле (строки 1-6 таблицы реле по порядку, Сирена - без строки)
  /// </summary>
  public enum TypeRelayDevice
  {
    Не_используется = 0,
    Внимание = 1,
    Пожар = 2,
    Старт = 3,
    Пуск = 4,
    Неисправность = 5,
    Сирена = 6
  }

  /// <summary>
  /// Тип ключа (строки 1-15 таблицы ключей по порядку)
  /// </summary>
  public enum TypeKeyDevice
  {
    Не_используется = 0,
    Сирена_постоянно,
    Сирена_5_минут,
    БРО,
    БРО_5_минут,
    Внимание,
    Пожар,
    Старт,
    Пуск,
    Автоматика_отключена,
    Уходи,
    Не_входи,
    Выход_1,
    Выход_2,
    Неисправность
  }

  public enum TypeProgramm
  {
    Standart,
    Release,
    Debug,
    Log
  }

  public enum TypWindows
  {
    Log,
    Stuff_ReadData,
    IdentificationKey,
    ClearLog
  }

  public enum StatusDialog
  {
    NO,
    IsOK,
    EnabledButton,
    EnabledProgressBar,
    TextLabel
  }

  public enum TypeUpdateProgressBar
  {
    Value,
    Step
  }

  public enum TypeActionForControl
  {
    Enable
  }

  public enum TypeMAGLine
  {
    Serial
  }

  /// <summary>
  /// Младший и старший байты значения
  /// </summary>
  public struct ItemsLog
  {
    public int low;
    public int higt;
  }

  public class ParameterRelay
  {
    public TypeRelayDevice Relay = TypeRelayDevice.Не_используется;
    public bool bUpLevel;
    public uint uDelay;
    public uint uValue;
    public byte[] CheckZone = new byte[8];
  }

  public class ParameterKey
  {
    public TypeKeyDevice Key = TypeKeyDevice.Не_используется;
    public bool bUpLevel;
    public byte[] CheckZone = new byte[8];
  }

  /// <summary>
  /// Реле одного устройства
  /// </summary>
  public class CInfoAboutRelay
  {
    private readonly List<ParameterRelay> m_List = new List<ParameterRelay>();

    public CInfoAboutRelay(int nCount)
    {
      for (int i = 0; i < nCount; i++)
      {
        m_List.Add(new ParameterRelay());
      }
    }

    public int Count()
    {
      return m_List.Count;
    }

    public ParameterRelay Get(int i)
    {
      return m_List[i];
    }
  }

  /// <summary>
  /// Ключи одного устройства
  /// </summary>
  public class CInfoAboutKey
  {
    private readonly List<ParameterKey> m_List = new List<ParameterKey>();

    public CInfoAboutKey(int nCount)
    {
      for (int i = 0; i < nCount; i++)
      {
        m_List.Add(new ParameterKey());
      }
    }

    public int Count()
    {
      return m_List.Count;
    }

    public ParameterKey Get(int i)
    {
      return m_List[i];
    }
  }

  /// <summary>
  /// Сведения о приборе из его кадра состояния
  /// </summary>
  public class InfoDevice
  {
    public int nTypeDevice;
    public int nCounterSh;
    public int nNumberRevisionProgramSoft;
    public int nNumberProgramSoft;
    public int nNumberRevisionDevice;
    public int nNumberRevisionHardware;
  }

  public static class InfoAboutDevice
  {
    private static InfoDevice m_Info = new InfoDevice();

    internal static void SetInfoAboutDevice(InfoDevice info)
    {
      m_Info = info;
    }

    public static InfoDevice GetAllInfoAboutDevice()
    {
      return m_Info;
    }

    public static string GetNameDeviceText()
    {
      if (m_Info.nTypeDevice == (int)TypeDeviceGM.ПУ)
      {
        return "ПУ";
      }

      return "Неизвестный прибор (" + m_Info.nTypeDevice.ToString() + ")";
    }
  }

  /// <summary>
  /// Названия устройств, модулей и каналов
  /// </summary>
  public class DescriptionTypDevice
  {
    public static string[] NameTypeDevicePU = { "ПУ", "ПЦН", "GSM", "ПК", "Сирена", "БРО", "Клавиатура" };

    public static string[] NameRelayModule = { "Реле 1", "Реле 2", "Реле 3", "Нет" };

    public static string[] NameKanalDeviceAutamaticCall = { "SMS", "Дозвон", "SMS и дозвон", "Нет" };

    public static string[] NameEventLog = { "", "Пожар", "Внимание", "Неисправность", "Взятие", "Снятие", "Норма", "Перезапуск" };
  }
}
