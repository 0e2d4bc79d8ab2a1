using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Base
{
  /// <summary>
  /// Данные прибора: разбор кадров прибора, кадры для прибора, типы линий, реле и ключей
  /// </summary>
  public class ReadData
  {
    /// <summary>
    /// Start byte of every frame (0xAA).
    /// </summary>
    public const byte PORTOCOL = 170;
    public const byte PAKET_TO_POWER_MODULE = 0x02;
    public const byte ANSVER_FOR_POWER_MODULE = 0x01;
    public const byte SERVER_POWER_MODULE = 0x03;
    public const byte CHECK_SYMBOLS = 0x5A;

    public const byte COMMAND_STATUS = 0x01;
    public const byte COMMAND_OK = 0x80;
    public const byte COMMAND_GET_CONFIG = 0x81;
    public const byte COMMAND_SET_CONFIG = 0x82;
    public const byte COMMAND_GET_TOUCH_MEMORY = 0x83;
    public const byte COMMAND_SET_TOUCH_MEMORY_KEY = 0x84;
    public const byte COMMAND_TIME = 0x85;
    public const byte COMMAND_DELETE_TOUCH_MEMORY = 0x86;
    public const byte COMMAND_GET_NEW_LOG = 0x87;
    public const byte COMMAND_RESET = 0x88;

    public const int ADDRESS_DEVICE_PU = 127;
    public const int ONLY_GSM_SETTING = 128;
    public const int FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_KEY_PU = 42;
    public const int FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU = 78;
    public const int FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_INPUT_LINE_PU = 129;
    public const int LAST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_INPUT_LINE_PU = 148;
    public const int FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_NUMBER_TELEPHONE_PU = 200;
    public const int FIRST_ADDRESS_READ_PARAMETERS_CONTROL_TELEPHONE_PU = 208;
    public const int FIRST_ADDRESS_READ_PARAMETERS_LIMIT_THRESHOLD_PU = 216;
    public const int FIRST_ADDRESS_READ_TEXT_NAME_TELEPHONE_PU = 217;

    public int COUNT_INPUT_LINE_PU = 8;
    public int ENCODING_MODULE = 1251;
    public int INDEX_FOR_TELEPHONE_SETTING_GRIDVIEW = 7;
    public int OFFSET_FOR_SETTING_CHANNEL_CONTROL_TELEPHONE = 1;
    public int OFFSET_FOR_SETTING_PARAMETERS_CONTROL_TELEPHONE = 13;
    public byte MAX_KEY_PU = 36;
    public byte MAX_RELAY_PU = 35;

    private const int COUNT_LINE = 20;
    /// <summary>
    /// Touch Memory storage is 8 groups of 8 slots, numbered 1-8 in frames.
    /// </summary>
    private const int COUNT_SLOT_TM = 8;

    /// <summary>
    /// Short names indexed by the numeric value of TypeRelayDevice and TypeKeyDevice.
    /// </summary>
    private static readonly string[] m_TextRelay = { "Не исп.", "Вним.", "Пожар", "Старт", "Пуск", "Неиспр.", "Сирена" };
    private static readonly string[] m_TextKey = { "Не исп.", "Сир.", "Сир.5м", "БРО", "БРО 5м", "Вним.", "Пожар", "Старт", "Пуск", "Авт.откл", "Уходи", "Не вх.", "Вых.1", "Вых.2", "Неиспр." };

    private TypeDeviceGM m_Device;
    private TypeDeviceInputLineGMPU[] m_Line = new TypeDeviceInputLineGMPU[COUNT_LINE];
    private CInfoAboutRelay[] m_RelayDevice = new CInfoAboutRelay[COUNT_LINE];
    private CInfoAboutKey[] m_KeyDevice = new CInfoAboutKey[COUNT_LINE];
    /// <summary>
    /// One entry per relay column, up to MAX_RELAY_PU = 35; m_TypeKey likewise holds 36 key
    /// columns.
    /// </summary>
    private TypeRelayDevice[] m_TypeRelay = new TypeRelayDevice[35];
    private TypeKeyDevice[] m_TypeKey = new TypeKeyDevice[36];

    /// <summary>
    /// Ключи ТМ, записанные в приборе: [ячейка, группа]
    /// </summary>
    private string[,] m_KeyTM = new string[COUNT_SLOT_TM, COUNT_SLOT_TM];

    /// <summary>
    /// Ключи, уже встреченные при записи: ключ и его ячейка
    /// </summary>
    private List<KeyValuePair<string, int>> m_FindKeyTM = new List<KeyValuePair<string, int>>();

    /// <summary>
    /// Настройки ключей и реле, прочитанные до линий: применяются, когда прочитаны все линии
    /// </summary>
    private Dictionary<int, byte[]> m_ReadBeforeLine = new Dictionary<int, byte[]>();

    /// <summary>
    /// Адреса записей журнала, уже показанные за это чтение
    /// </summary>
    private HashSet<long> m_ShowLog = new HashSet<long>();

    public ReadData(TypeDeviceGM device)
    {
      m_Device = device;
      for (int i = 0; i < COUNT_LINE; i++)
      {
        // A new model has no device on any line, so every line owns zero relays and keys until the
        // InitType methods run.
        m_Line[i] = TypeDeviceInputLineGMPU.ПУС;
        m_RelayDevice[i] = new CInfoAboutRelay(0);
        m_KeyDevice[i] = new CInfoAboutKey(0);
      }
    }

    #region Кадры

    /// <summary>
    /// Контрольный байт (CRC-8, полином 0x31 отраженный) по всем байтам кадра, кроме последнего
    /// </summary>
    public byte GetCrc(byte[] frame)
    {
      byte crc = 0;
      // The loop stops before the last byte, so a frame can be passed with its CRC slot in place.
      // For example, a frame whose only covered byte is 0x01 gives 0x5E.
      for (int i = 0; i < frame.Length - 1; i++)
      {
        crc ^= frame[i];
        for (int k = 0; k < 8; k++)
        {
          crc = (byte)(((crc & 0x01) != 0) ? ((crc >> 1) ^ 0x8C) : (crc >> 1));
        }
      }

      return crc;
    }

    public byte IncCounter(byte counter)
    {
      // Wraps from 255 to 0.
      return (byte)(counter + 1);
    }

    /// <summary>
    /// Завершает кадр подтверждения: номер кадра ответа и контрольный байт
    /// </summary>
    public void CrcOk(ref byte[] arrayOk)
    {
      // The counter byte is bumped before the CRC is computed, so the CRC covers the new value;
      // the caller's array is changed in place.
      arrayOk[3] = IncCounter(arrayOk[3]);
      arrayOk[arrayOk.Length - 1] = GetCrc(arrayOk);
    }

    /// <summary>
    /// Кадр перезапуска прибора (7 байт)
    /// </summary>
    public void SetDefaultReset(ref byte[] array, byte counter)
    {
      array[0] = PORTOCOL;
      array[1] = PAKET_TO_POWER_MODULE;
      array[2] = ANSVER_FOR_POWER_MODULE;
      array[3] = counter;
      array[4] = 0x01;
      array[5] = COMMAND_RESET;
      // The CRC is written to byte 6 but covers every byte except the last, so the array is
      // expected to be exactly 7 bytes long.
      array[6] = GetCrc(array);
    }

    /// <summary>
    /// Дата и время ПК в байтах 6-9 кадра
    /// </summary>
    public void SetDateTime(ref byte[] array)
    {
      DateTime now = DateTime.Now;
      // Fields are packed from the low bits up: seconds in bits 0-5, minutes 6-11, hours 12-16,
      // day 17-21, month 22-25 and years since 2000 in 26-31. For example, 10:30:15 gives 15 +
      // 30*64 + 10*4096 = 42895 in the low bits.
      uint t = (uint)now.Second | (uint)now.Minute << 6 | (uint)now.Hour << 12 | (uint)now.Day << 17
             | (uint)now.Month << 22 | (uint)(now.Year - 2000) << 26;
      for (int i = 0; i < 4; i++)
      {
        // Byte 6 gets the lowest 8 bits and byte 9 the highest.
        array[6 + i] = (byte)(t >> (8 * i));
      }
    }

    private static DateTime? ToDateTime(byte[] frame, int index)
    {
      // Reads the same bit layout back from four little-endian bytes starting at index.
      uint t = (uint)(frame[index] | frame[index + 1] << 8 | frame[index + 2] << 16 | frame[index + 3] << 24);
      try
      {
        return new DateTime(2000 + (int)(t >> 26), (int)((t >> 22) & 0x0F), (int)((t >> 17) & 0x1F),
                            (int)((t >> 12) & 0x1F), (int)((t >> 6) & 0x3F), (int)(t & 0x3F));
      }
      catch (ArgumentOutOfRangeException)
      {
        // A field outside its range, such as month 0 or day 0, yields null instead of an
        // exception.
        return null;
      }
    }

    /// <summary>
    /// Время прибора из его кадра часов - в первую надпись строки состояния
    /// </summary>
    public void GetTime(StatusStrip strip, byte[] frame, ToolStrip tool, TypeDeviceGM device)
    {
      DateTime? time = ToDateTime(frame, 6);
      // Nothing is shown without a status strip item or a valid time.
      if (strip == null || strip.Items.Count == 0 || time == null)
      {
        return;
      }

      string text = "Время прибора: " + time.Value.ToString("dd.MM.yyyy HH:mm:ss");
      OnControl(strip, delegate { strip.Items[0].Text = text; });
    }

    public ItemsLog IncItemLog(int address)
    {
      ItemsLog item = new ItemsLog();
      // Splits a 16-bit value, so 300 gives low 44 and high 1; bits above 16 are dropped.
      item.low = address & 0xFF;
      item.higt = (address >> 8) & 0xFF;
      return item;
    }

    /// <summary>
    /// Порог лимита (0-9999): младший и старший байты
    /// </summary>
    public ItemsLog ConvertLimitTextToByte(string text)
    {
      int value;
      if (!int.TryParse(text.Trim(), out value) || value < 0)
      {
        value = 0;
      }

      // Text that is not a number, or is negative, becomes 0, and larger values are capped. For
      // example, "12345" gives 9999, which is low 15 and high 39.
      return IncItemLog(Math.Min(value, 9999));
    }

    #endregion

    #region Разбор кадров прибора

    /// <summary>
    /// Принимает кадр прибора с верным контрольным байтом и разбирает ответ на текущий запрос
    /// </summary>
    public bool GetData(byte[] frame, TypeDeviceGM device, List<DataGridView> grids, List<int> listData)
    {
      // Byte 4 counts the command and data bytes, so the whole frame is that count plus 6;
      // ArrayOk, for example, has 1 there and is 7 bytes long. A frame that fails the length or
      // CRC check returns false and changes nothing.
      if (frame.Length < 7 || frame[4] + 6 != frame.Length || GetCrc(frame) != frame[frame.Length - 1])
      {
        return false;
      }

      if (grids == null)
      {
        // Without grids, the frame is only validated, never parsed.
        return true;
      }

      switch (frame[5])
      {
        case COMMAND_STATUS:
          // Status answers shorter than 15 bytes are accepted but not parsed.
          if (frame.Length >= 15)
          {
            InfoDevice info = new InfoDevice();
            info.nTypeDevice = frame[6];
            info.nCounterSh = frame[7];
            info.nNumberRevisionProgramSoft = frame[8];
            info.nNumberProgramSoft = frame[9];
            info.nNumberRevisionDevice = frame[10];
            info.nNumberRevisionHardware = frame[11];
            InfoAboutDevice.SetInfoAboutDevice(info);
            // While a log read is under way, the record address is left alone, so status answers
            // cannot move the read position.
            if (!State.bTransledLog)
            {
              // Bytes 12-13 hold the log record address, little-endian.
              State.lAdrressRecord = frame[12] | frame[13] << 8;
            }
          }
          break;

        case COMMAND_GET_CONFIG:
          // Only the answer for the address being asked for, State.nNumberSh, is taken; a frame
          // for any other address is dropped. A length of 24 means 16 data bytes follow the
          // address byte.
          if (State.bLoadConfig && frame.Length == 24 && frame[6] == State.nNumberSh)
          {
            byte[] data = new byte[16];
            Array.Copy(frame, 7, data, 0, 16);
            if (CSettingProgramm.IsSaveKonfigInFile())
            {
              // Saved as the address followed by dash-separated hex, for example "42: 01-00-...".
              File.AppendAllText("KonfigData.txt", frame[6].ToString() + ": " + BitConverter.ToString(data) + Environment.NewLine);
            }

            ReadConfig(frame[6], data, grids, listData);
            // Advancing nNumberSh moves the read on to the next address; lShowRecord counts the
            // accepted records.
            State.nNumberSh++;
            State.lShowRecord++;
          }
          break;

        case COMMAND_SET_CONFIG:
          // A write is acknowledged by echoing the address, and only then does the write move to
          // the next address.
          if (State.bSaveConfig && frame[6] == State.nNumberSh)
          {
            State.nNumberSh++;
            State.lShowRecord++;
          }
          break;

        case COMMAND_GET_TOUCH_MEMORY:
          // The group in byte 6 and the slot in byte 7 must both match the request and lie in 1-8.
          if (frame.Length == 16 && frame[6] == State.nNumberSh && frame[7] == State.nNumberImemTM
           && frame[7] >= 1 && frame[7] <= COUNT_SLOT_TM && frame[6] >= 1 && frame[6] <= COUNT_SLOT_TM)
          {
            string key = null;
            // key stays null only when all six bytes 9-14 are zero, which marks an empty slot.
            for (int i = 14; i >= 9; i--)
            {
              if (frame[i] != 0)
              {
                key = string.Empty;
              }
            }

            if (key != null)
            {
              for (int i = 14; i >= 9; i--)
              {
                // The hex text is built from byte 14 down to byte 9, so byte 14 gives the first
                // two characters.
                key += frame[i].ToString("X2");
              }
            }

            // Frame numbers are 1-based, while the array and the grid are 0-based.
            int nSlot = frame[7] - 1, nGroup = frame[6] - 1;
            if (State.bLoadKeyTM)
            {
              m_KeyTM[nSlot, nGroup] = key;
              DataGridView grid = grids[3];
              OnControl(grid, delegate
              {
                // In the key grid (grids[3]), the row is the slot and the column is the group.
                grid.Rows[nSlot].Cells[nGroup].Value = (key == null) ? null : new PassportEditControl.Passport { Number = key };
              });
              State.nNumberImemTM++;
              // Slots run 1-8 inside a group; after slot 8 the next group starts again at slot 1.
              if (State.nNumberImemTM > COUNT_SLOT_TM)
              {
                State.nNumberImemTM = 1;
                State.nNumberSh++;
              }

              State.lShowRecord++;
            }
            else if (State.bGetKeyFromDevice)
            {
              // A single-key read stores the slot, then switches the State flags from reading and
              // deleting to bSaveKeyTM.
              m_KeyTM[nSlot, nGroup] = key;
              State.bGetKeyFromDevice = false;
              State.bDeleteKeyTM = false;
              State.bSaveKeyTM = true;
            }
          }
          break;

        case COMMAND_TIME:
          // Any time frame clears the request, whatever its content.
          State.bSetTimeDevice = false;
          break;

        case COMMAND_GET_NEW_LOG:
          // The record address in bytes 6-7 must equal the one requested. While bMessageError is
          // set, further records are ignored until something else clears it.
          if (State.bTransledLog && !State.bMessageError && frame.Length == 15
           && (frame[6] | frame[7] << 8) == State.lAdrressRecord)
          {
            if (State.lShowRecord == 0)
            {
              // lShowRecord 0 marks the first record of a new read, so the set of shown addresses
              // is reset.
              m_ShowLog.Clear();
            }

            // Event code 0 is an empty record and is skipped. Add returns false for an address
            // already shown, so a repeated answer adds no second row.
            if (frame[12] != 0 && m_ShowLog.Add(State.lAdrressRecord))
            {
              DataGridView grid = grids[6];
              DateTime? time = ToDateTime(frame, 8);
              // Codes past the name table show as "Событие" plus the code number.
              string strEvent = (frame[12] < DescriptionTypDevice.NameEventLog.Length) ? DescriptionTypDevice.NameEventLog[frame[12]] : "Событие " + frame[12].ToString();
              object[] row = { State.lAdrressRecord.ToString(), (time == null) ? string.Empty : time.Value.ToString("dd.MM.yyyy HH:mm:ss"), strEvent, frame[13].ToString() };
              OnControl(grid, delegate { grid.Rows.Add(row); });
            }

            // These flags are set even for empty or repeated records, so every matching answer
            // marks the record as read.
            State.bMessageError = true;
            State.bReadLog = true;
          }
          break;
      }

      // Any valid frame returns true, including unknown commands and answers that were ignored.
      return true;
    }

    /// <summary>
    /// Кладет настройку адреса туда, откуда ее берет запись настроек
    /// </summary>
    private void ReadConfig(int address, byte[] data, List<DataGridView> grids, List<int> listData)
    {
      // Each address range fills its own place; the ranges are checked in this order.
      if (address == ADDRESS_DEVICE_PU)
      {
        DataGridView grid = grids[0];
        // The value is capped at 30 before it is displayed.
        OnControl(grid, delegate { grid.Rows[0].Cells[0].Value = Math.Min((int)data[0], 30).ToString(); });
      }
      else if (address == ONLY_GSM_SETTING)
      {
        listData[0] = data[0];
        listData[4] = Math.Min(data[3] + GetTypeKeyForDevice(1).Count(), MAX_KEY_PU);
        listData[1] = Math.Min(data[5] + GetTypeRelayForDevice(1).Count(), MAX_RELAY_PU);
      }
      else if (address >= FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_KEY_PU && address < FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU + MAX_RELAY_PU)
      {
        // Key addresses 42-77 and relay addresses 78-112 cannot be placed yet. Which device a
        // relay or key belongs to depends on the line types, which arrive only at addresses
        // 129-148.
        m_ReadBeforeLine[address] = data;
      }
      else if (address >= FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_INPUT_LINE_PU && address <= LAST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_INPUT_LINE_PU)
      {
        // Адрес линии - как при записи: 129-136 -> 2-9, 137-147 -> 9-19, 148 -> 0
        int nLine = address - 127;
        if (address >= 137 && address < 148)
        {
          nLine = address - 128;
        }
        else if (address == 148)
        {
          nLine = 0;
        }

        // A code of 255, or a value with no TypeDeviceInputLineGMPU member, means there is no
        // device on the line.
        TypeDeviceInputLineGMPU type = TypeDeviceInputLineGMPU.ПУС;
        if (data[0] != 255 && Enum.IsDefined(typeof(TypeDeviceInputLineGMPU), (int)data[0]))
        {
          type = (TypeDeviceInputLineGMPU)data[0];
        }

        SetTypeDeviceInputLinePU(nLine, type);
        // These calls replace the line's relay and key objects, so any earlier settings for the
        // line are dropped.
        InitTypeRelayForDevice(nLine, type);
        InitTypeKeyForDevice(nLine, type);
        DataGridView grid = grids[1];
        string text = DescriptionTypDevice.NameTypeDevicePU[GetCodeSubTypeDeviceInputLinePU(nLine)];
        OnControl(grid, delegate { grid.Rows[nLine].Cells[0].Value = text; });

        // Relay and key addresses must be read before this last line address, or their settings
        // are missing when placement runs.
        if (address == LAST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_INPUT_LINE_PU)
        {
          ReadRelayAndKey(grids, listData);
        }
      }
      else if (address >= FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_NUMBER_TELEPHONE_PU && address < FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_NUMBER_TELEPHONE_PU + 8)
      {
        // Phone numbers are ASCII padded with zero bytes; an all-zero block leaves the cell empty.
        string number = Encoding.ASCII.GetString(data).TrimEnd('\0');
        DataGridView grid = grids[INDEX_FOR_TELEPHONE_SETTING_GRIDVIEW];
        // Addresses 200-207 map to columns 0-7.
        int nColumn = address - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_NUMBER_TELEPHONE_PU;
        OnControl(grid, delegate { grid.Rows[0].Cells[nColumn].Value = (number.Length == 0) ? null : new TelefonEditControl.Telefon { Number = number }; });
      }
      else if (address >= FIRST_ADDRESS_READ_PARAMETERS_CONTROL_TELEPHONE_PU && address < FIRST_ADDRESS_READ_PARAMETERS_CONTROL_TELEPHONE_PU + 8)
      {
        DataGridView grid = grids[INDEX_FOR_TELEPHONE_SETTING_GRIDVIEW];
        int nColumn = address - FIRST_ADDRESS_READ_PARAMETERS_CONTROL_TELEPHONE_PU;
        OnControl(grid, delegate
        {
          for (int i = 0; i < 6; i++)
          {
            // Bits 0-5 of data[0] go to rows 13-18.
            grid.Rows[OFFSET_FOR_SETTING_PARAMETERS_CONTROL_TELEPHONE + i].Cells[nColumn].Value = (data[0] & (1 << i)) != 0;
          }

          string[] kanal = DescriptionTypDevice.NameKanalDeviceAutamaticCall;
          for (int i = 0; i < 3; i++)
          {
            // Each channel has a 2-bit code in data[1], with the first channel row in the low
            // bits. Code 0 maps to the last name and code c > 0 to name c - 1, the inverse of
            // GetKanal.
            grid.Rows[OFFSET_FOR_SETTING_CHANNEL_CONTROL_TELEPHONE + i].Cells[nColumn].Value = kanal[(((data[1] >> (2 * i)) & 0x03) + kanal.Length - 1) % kanal.Length];
          }

          // data[4] fills the group at row 4, with zones in rows 5-12; data[8] fills the group at
          // row 19, with zones in rows 20-27.
          SetGroup(grid, nColumn, 4, data[4]);
          SetGroup(grid, nColumn, 19, data[8]);
        });
      }
      else if (address == FIRST_ADDRESS_READ_PARAMETERS_LIMIT_THRESHOLD_PU)
      {
        DataGridView grid = grids[8];
        // The limit is little-endian in data[0..1], and its text is the two bytes after it.
        string limit = (data[0] | data[1] << 8).ToString();
        string text = GetText(data, 2, 2);
        OnControl(grid, delegate
        {
          grid.Rows[0].Cells[0].Value = text;
          grid.Rows[1].Cells[0].Value = limit;
        });
      }
      else if (address >= FIRST_ADDRESS_READ_TEXT_NAME_TELEPHONE_PU && address < FIRST_ADDRESS_READ_TEXT_NAME_TELEPHONE_PU + 9)
      {
        DataGridView grid = grids[8];
        // Addresses 217-225 fill rows 2-10; row 2 is the one GetExternTextPUForGSM names "Прибор".
        int nRow = address - FIRST_ADDRESS_READ_TEXT_NAME_TELEPHONE_PU + 2;
        string text = GetText(data, 0, 12);
        OnControl(grid, delegate { grid.Rows[nRow].Cells[0].Value = text; });
      }
    }

    private string GetText(byte[] data, int index, int count)
    {
      int n = 0;
      // The text ends at the first zero byte or after count bytes, whichever comes first.
      while (n < count && data[index + n] != 0)
      {
        n++;
      }

      // Bytes are decoded with code page ENCODING_MODULE, 1251 by default.
      return Encoding.GetEncoding(ENCODING_MODULE).GetString(data, index, n);
    }

    /// <summary>
    /// Строка группы и 8 строк зон телефона по маске (зона 1 - младший бит)
    /// </summary>
    private static void SetGroup(DataGridView grid, int nColumn, int nRow, byte mask)
    {
      for (int i = 0; i < 8; i++)
      {
        // Zone i+1 is bit i, so mask 0x05 ticks zones 1 and 3.
        grid.Rows[nRow + 1 + i].Cells[nColumn].Value = (mask & (1 << i)) != 0;
      }

      // The group box is ticked only when all eight zones are ticked.
      grid.Rows[nRow].Cells[nColumn].Value = (mask == 0xFF);
    }

    /// <summary>
    /// Ключи и реле, прочитанные до линий, - в устройства линий и в таблицы
    /// </summary>
    private void ReadRelayAndKey(List<DataGridView> grids, List<int> listData)
    {
      int nRelay = 0, nKey = 0;
      for (int j = 1; j < COUNT_LINE; j++)
      {
        for (int k = 0; k < m_RelayDevice[j].Count(); k++, nRelay++)
        {
          byte[] data;
          // A relay with no buffered frame keeps its current settings; numbers past the maximum
          // are counted but not read.
          if (nRelay < MAX_RELAY_PU && m_ReadBeforeLine.TryGetValue(FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU + nRelay, out data))
          {
            ParameterRelay relay = m_RelayDevice[j].Get(k);
            relay.Relay = Enum.IsDefined(typeof(TypeRelayDevice), (int)data[0]) ? (TypeRelayDevice)data[0] : TypeRelayDevice.Не_используется;
            relay.uDelay = data[1];
            relay.uValue = data[2];
            // Byte 1 is the delay, byte 2 the value, bit 0x20 of byte 3 the level flag and byte 4
            // the zone mask.
            relay.bUpLevel = (data[3] & 0x20) != 0;
            SetZone(relay.CheckZone, data[4]);
          }
        }

        for (int k = 0; k < m_KeyDevice[j].Count(); k++, nKey++)
        {
          byte[] data;
          if (nKey < MAX_KEY_PU && m_ReadBeforeLine.TryGetValue(FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_KEY_PU + nKey, out data))
          {
            ParameterKey key = m_KeyDevice[j].Get(k);
            key.Key = Enum.IsDefined(typeof(TypeKeyDevice), (int)data[0]) ? (TypeKeyDevice)data[0] : TypeKeyDevice.Не_используется;
            key.bUpLevel = (data[3] & 0x20) != 0;
            SetZone(key.CheckZone, data[4]);
          }
        }
      }

      // Emptied so that settings from this read cannot carry into the next one.
      m_ReadBeforeLine.Clear();
      // The counts follow the lines just read, replacing what address 128 stored, and never exceed
      // the grid limits.
      listData[1] = Math.Min(nRelay, MAX_RELAY_PU);
      listData[4] = Math.Min(nKey, MAX_KEY_PU);
      ShowRelayAndKey(grids[4], grids[5], listData);
    }

    private static void SetZone(byte[] zone, byte mask)
    {
      for (int i = 0; i < 8; i++)
      {
        zone[i] = (byte)(((mask & (1 << i)) != 0) ? 1 : 0);
      }
    }

    /// <summary>
    /// Реле и ключи устройств - в столбцы таблиц реле и ключей
    /// </summary>
    private void ShowRelayAndKey(DataGridView gridRelay, DataGridView gridKey, List<int> listData)
    {
      OnControl(gridRelay, delegate
      {
        int l = 0;
        for (int j = 1; j < COUNT_LINE; j++)
        {
          for (int k = 0; k < m_RelayDevice[j].Count() && l < MAX_RELAY_PU; k++, l++)
          {
            ParameterRelay relay = m_RelayDevice[j].Get(k);
            // The flat type array is refreshed from the devices before the header text below reads
            // it.
            m_TypeRelay[l] = relay.Relay;
            // Rows 7, 8 and 9 hold level, delay and value; the zone rows start at
            // State.usOffsetForShReleayPU.
            gridRelay.Rows[7].Cells[l].Value = relay.bUpLevel;
            gridRelay.Rows[8].Cells[l].Value = (int)relay.uDelay;
            gridRelay.Rows[9].Cells[l].Value = (int)relay.uValue;
            for (int g = 0; g < 8; g++)
            {
              gridRelay.Rows[State.usOffsetForShReleayPU + g].Cells[l].Value = relay.CheckZone[g] != 0;
            }
          }
        }

        for (int i = 0; i < gridRelay.ColumnCount; i++)
        {
          // Columns past the counted relays are hidden but keep their values.
          gridRelay.Columns[i].Visible = i < listData[1];
          gridRelay.Rows[0].Cells[i].Value = GetTypeRelayTextReduction(i);
        }

        // The nested OnControl runs directly, because this code is already on the grid's thread.
        UpdateStateRelay(gridRelay, m_Device, TypeMAGLine.Serial, 0);
      });

      OnControl(gridKey, delegate
      {
        int l = 0;
        for (int j = 1; j < COUNT_LINE; j++)
        {
          for (int k = 0; k < m_KeyDevice[j].Count() && l < MAX_KEY_PU; k++, l++)
          {
            ParameterKey key = m_KeyDevice[j].Get(k);
            m_TypeKey[l] = key.Key;
            // The level row sits just above the first zone row.
            gridKey.Rows[State.usOffsetForShKeyPU - 1].Cells[l].Value = key.bUpLevel;
            for (int g = 0; g < 8; g++)
            {
              gridKey.Rows[State.usOffsetForShKeyPU + g].Cells[l].Value = key.CheckZone[g] != 0;
            }
          }
        }

        for (int i = 0; i < gridKey.ColumnCount; i++)
        {
          gridKey.Columns[i].Visible = i < listData[4];
          gridKey.Rows[0].Cells[i].Value = GetTypeKeyTextReduction(i);
        }

        UpdateStateKey(gridKey, m_Device, TypeMAGLine.Serial, 0);
      });
    }

    #endregion

    #region Линии прибора

    public void SetTypeDeviceInputLinePU(int nLine, TypeDeviceInputLineGMPU type)
    {
      // Out-of-range lines are ignored, and the getter returns Null for them.
      if (nLine >= 0 && nLine < COUNT_LINE)
      {
        m_Line[nLine] = type;
      }
    }

    public TypeDeviceInputLineGMPU GetTypeDeviceInputLinePU(int nLine)
    {
      return (nLine >= 0 && nLine < COUNT_LINE) ? m_Line[nLine] : TypeDeviceInputLineGMPU.Null;
    }

    /// <summary>
    /// Код типа линии для прибора; 255 - на линии нет устройства
    /// </summary>
    public byte GetCodeTypeDeviceInputLinePU(int nLine)
    {
      TypeDeviceInputLineGMPU type = GetTypeDeviceInputLinePU(nLine);
      // No device and an out-of-range line both give 255, the code that ReadConfig reads back as
      // ПУС.
      return (type == TypeDeviceInputLineGMPU.ПУС || type == TypeDeviceInputLineGMPU.Null) ? (byte)255 : (byte)type;
    }

    /// <summary>
    /// Подтип линии: индекс ее названия в NameTypeDevicePU
    /// </summary>
    public byte GetCodeSubTypeDeviceInputLinePU(int nLine)
    {
      // Any type not listed here, ПУС and Null included, counts as ПК.
      switch (GetTypeDeviceInputLinePU(nLine))
      {
        case TypeDeviceInputLineGMPU.ПУ:
          return (byte)TypeSubTypeDevicePU.ПУ;
        case TypeDeviceInputLineGMPU.ПЦН:
        case TypeDeviceInputLineGMPU.InLoopBP:
          return (byte)TypeSubTypeDevicePU.ПЦН;
        case TypeDeviceInputLineGMPU.InAlpha:
        case TypeDeviceInputLineGMPU.InAlphaBP:
          return (byte)TypeSubTypeDevicePU.GSM;
        case TypeDeviceInputLineGMPU.RIO:
          return (byte)TypeSubTypeDevicePU.Сирена;
        case TypeDeviceInputLineGMPU.OS1:
        case TypeDeviceInputLineGMPU.OS2:
        case TypeDeviceInputLineGMPU.OS1mp:
        case TypeDeviceInputLineGMPU.OS2mp:
        case TypeDeviceInputLineGMPU.DIOR:
          return (byte)TypeSubTypeDevicePU.БРО;
        case TypeDeviceInputLineGMPU.DIO:
          return (byte)TypeSubTypeDevicePU.Клавиатура;
        default:
          return (byte)TypeSubTypeDevicePU.ПК;
      }
    }

    /// <summary>
    /// Есть ли на линиях модуль GSM
    /// </summary>
    public bool IsCheckGSMDevice(TypeDeviceGM device)
    {
      for (int i = 0; i < COUNT_LINE; i++)
      {
        if (m_Line[i] == TypeDeviceInputLineGMPU.InAlpha || m_Line[i] == TypeDeviceInputLineGMPU.InAlphaBP)
        {
          return true;
        }
      }

      return false;
    }

    public void InitTypeRelayForDevice(int nLine, TypeDeviceInputLineGMPU type)
    {
      int nCount = 0;
      // Relay counts per type: RIO 1, OS1 3, OS2 7, OS1mp 11, OS2mp 19 and DIOR 8; any other type
      // owns none.
      switch (type)
      {
        case TypeDeviceInputLineGMPU.RIO: nCount = 1; break;
        case TypeDeviceInputLineGMPU.OS1: nCount = 3; break;
        case TypeDeviceInputLineGMPU.OS2: nCount = 7; break;
        case TypeDeviceInputLineGMPU.OS1mp: nCount = 11; break;
        case TypeDeviceInputLineGMPU.OS2mp: nCount = 19; break;
        case TypeDeviceInputLineGMPU.DIOR: nCount = 8; break;
      }

      if (nLine >= 0 && nLine < COUNT_LINE)
      {
        // A new object replaces the line's list on every call, so the line's earlier relay
        // settings are lost.
        m_RelayDevice[nLine] = new CInfoAboutRelay(nCount);
      }
    }

    public void InitTypeKeyForDevice(int nLine, TypeDeviceInputLineGMPU type)
    {
      int nCount = 0;
      // RIO and the OS types own 4 keys each, DIO owns 8 and any other type owns none.
      switch (type)
      {
        case TypeDeviceInputLineGMPU.RIO:
        case TypeDeviceInputLineGMPU.OS1:
        case TypeDeviceInputLineGMPU.OS2:
        case TypeDeviceInputLineGMPU.OS1mp:
        case TypeDeviceInputLineGMPU.OS2mp:
          nCount = 4;
          break;
        case TypeDeviceInputLineGMPU.DIO:
          nCount = 8;
          break;
      }

      if (nLine >= 0 && nLine < COUNT_LINE)
      {
        m_KeyDevice[nLine] = new CInfoAboutKey(nCount);
      }
    }

    public CInfoAboutRelay GetTypeRelayForDevice(int nLine)
    {
      // There is no range check, so nLine must be 0-19.
      return m_RelayDevice[nLine];
    }

    public CInfoAboutKey GetTypeKeyForDevice(int nLine)
    {
      return m_KeyDevice[nLine];
    }

    #endregion

    #region Реле и ключи

    public void SetTypeRelay(int nColumn, TypeRelayDevice type)
    {
      // Both the flat array and the owning device are updated, so the next ShowRelayAndKey, which
      // rebuilds the array from the devices, keeps the choice.
      m_TypeRelay[nColumn] = type;
      int nDevice, nIndex;
      if (FindColumn(nColumn, true, out nDevice, out nIndex))
      {
        m_RelayDevice[nDevice].Get(nIndex).Relay = type;
      }
    }

    public void SetTypeKey(int nColumn, TypeKeyDevice type)
    {
      m_TypeKey[nColumn] = type;
      int nDevice, nIndex;
      if (FindColumn(nColumn, false, out nDevice, out nIndex))
      {
        m_KeyDevice[nDevice].Get(nIndex).Key = type;
      }
    }

    /// <summary>
    /// Устройство и номер его реле (ключа) для столбца таблицы
    /// </summary>
    private bool FindColumn(int nColumn, bool bRelay, out int nDevice, out int nIndex)
    {
      int nFirst = 0;
      for (nDevice = 1; nDevice < COUNT_LINE; nDevice++)
      {
        int nCount = bRelay ? m_RelayDevice[nDevice].Count() : m_KeyDevice[nDevice].Count();
        if (nColumn < nFirst + nCount)
        {
          nIndex = nColumn - nFirst;
          return true;
        }

        nFirst += nCount;
      }

      nIndex = -1;
      // A column past all devices returns false, with nDevice equal to COUNT_LINE.
      return false;
    }

    public byte GetCodeTypeRelay(int nColumn)
    {
      return (byte)m_TypeRelay[nColumn];
    }

    public byte GetCodeTypeKey(int nColumn)
    {
      return (byte)m_TypeKey[nColumn];
    }

    public string GetTypeRelayTextReduction(int nColumn)
    {
      // Indexes the short-name table by the enum value; nColumn must be below 35.
      return m_TextRelay[(int)m_TypeRelay[nColumn]];
    }

    public string GetTypeKeyTextReduction(int nColumn)
    {
      return m_TextKey[(int)m_TypeKey[nColumn]];
    }

    /// <summary>
    /// Строки функций реле (1-6): отмечена только функция столбца
    /// </summary>
    public void UpdateStateRelay(DataGridView grid, TypeDeviceGM device, TypeMAGLine line, int nOffset)
    {
      OnControl(grid, delegate
      {
        for (int i = 0; i < grid.ColumnCount && i < m_TypeRelay.Length; i++)
        {
          for (int j = 1; j < 7; j++)
          {
            // Row j is ticked when the type value is j - 1, so type 2 ticks only row 3.
            grid.Rows[j + nOffset].Cells[i].Value = ((int)m_TypeRelay[i] == j - 1);
          }
        }
      });
    }

    /// <summary>
    /// Строки типов ключа (1-15): отмечен только тип столбца
    /// </summary>
    public void UpdateStateKey(DataGridView grid, TypeDeviceGM device, TypeMAGLine line, int nOffset)
    {
      OnControl(grid, delegate
      {
        for (int i = 0; i < grid.ColumnCount && i < m_TypeKey.Length; i++)
        {
          // Key type rows run from row 1 up to two rows before the first zone row.
          for (int j = 1; j < State.usOffsetForShKeyPU - 1; j++)
          {
            grid.Rows[j + nOffset].Cells[i].Value = ((int)m_TypeKey[i] == j - 1);
          }
        }
      });
    }

    /// <summary>
    /// Номер устройства и ключа из заголовка "Блок N\nКлюч M"
    /// </summary>
    public void GetNumberKeyAndDevicePU(string header, ref int nDevice, ref int nKey)
    {
      GetNumberFromHeader(header, ref nDevice, ref nKey);
    }

    /// <summary>
    /// Номер устройства и реле из заголовка "Блок N\nРеле M"
    /// </summary>
    public void GetNumberRelayAndDevicePU(string header, ref int nDevice, ref int nRelay)
    {
      GetNumberFromHeader(header, ref nDevice, ref nRelay);
    }

    private static void GetNumberFromHeader(string header, ref int nDevice, ref int nNumber)
    {
      nDevice = 0;
      nNumber = 0;
      int n = header.IndexOf('\n');
      // A header without a line break, or not starting with "Блок", gives 0 for both numbers.
      if (n < 0 || !header.StartsWith("Блок"))
      {
        return;
      }

      // "Блок 3\nКлюч 2" gives device 3 from the text after the four letters and number 2 from the
      // text after the last space. Unparsable parts stay 0.
      int.TryParse(header.Substring(4, n - 4).Trim(), out nDevice);
      string last = header.Substring(n + 1);
      int.TryParse(last.Substring(last.LastIndexOf(' ') + 1), out nNumber);
    }

    /// <summary>
    /// Сохраняет зону ключа столбца с заголовком header: bValue - отмечена ли зона строки nRow
    /// </summary>
    public void UpdateSettingKey(string header, bool bValue, int nRow, int nOffset, ref bool bOldValue)
    {
      int nDevice = 0, nKey = 0;
      GetNumberKeyAndDevicePU(header, ref nDevice, ref nKey);
      int nZone = nRow - State.usOffsetForShKeyPU - nOffset;
      int nFound, nIndex;
      // The key number is counted across all devices and starts at 1. The edit is kept only when
      // that key belongs to the device named in the header and the row is one of the 8 zone rows.
      if (nKey < 1 || nZone < 0 || nZone > 7 || !FindColumn(nKey - 1, false, out nFound, out nIndex) || nFound != nDevice)
      {
        return;
      }

      ParameterKey key = m_KeyDevice[nDevice].Get(nIndex);
      // bOldValue receives the previous tick; when the edit is rejected, it is left untouched.
      bOldValue = key.CheckZone[nZone] != 0;
      key.CheckZone[nZone] = (byte)(bValue ? 1 : 0);
    }

    /// <summary>
    /// 8 строк зон столбца State.nNumberSh - nFirstAddress от строки nFirstRow: битовая строка (зона 8 первая)
    /// и число отмеченных зон
    /// </summary>
    public string CheckGroup(DataGridView grid, int nMask, ref int nCount, int nFirstAddress, int nFirstRow, int nOffset)
    {
      // The column is the position of the address being written, State.nNumberSh, counted from
      // nFirstAddress and shifted by nOffset.
      int nColumn = State.nNumberSh - nFirstAddress + nOffset;
      string bits = string.Empty;
      nCount = 0;
      for (int i = 7; i >= 0; i--)
      {
        bool bCheck = IsCheck(grid.Rows[nFirstRow + i].Cells[nColumn].Value);
        // A ticked zone writes the low bit of nMask and an unticked one writes "0". With zones 1
        // and 3 ticked, nMask 1 gives "00000101" and nCount 2, while nMask 0 gives all zeros but
        // nCount is still 2.
        bits += bCheck ? Convert.ToString(nMask & 0x01) : "0";
        if (bCheck)
        {
          nCount++;
        }
      }

      return bits;
    }

    private static bool IsCheck(object value)
    {
      // Anything other than a boolean true, null included, counts as unticked.
      return (value is bool) && (bool)value;
    }

    /// <summary>
    /// Признаки SMS телефона (6 строк от nOffsetRow): битовая строка, признак 6 первый
    /// </summary>
    public string GetSettngSMS(TypeDeviceGM device, DataGridView grid, int nOffsetRow, int nColumn)
    {
      string bits = string.Empty;
      for (int i = 5; i >= 0; i--)
      {
        // Row nOffsetRow + 5 gives the first character, so with only the first row ticked the
        // result is "000001".
        bits += IsCheck(grid.Rows[nOffsetRow + i].Cells[nColumn].Value) ? "1" : "0";
      }

      return bits;
    }

    /// <summary>
    /// Каналы телефона (3 строки от nOffsetRow): по 2 бита кода канала, канал 3 первый;
    /// код 0 - последнее название ("Нет"), далее названия по порядку
    /// </summary>
    public string GetKanal(TypeDeviceGM device, DataGridView grid, int nOffsetRow, int nColumn)
    {
      string bits = string.Empty;
      for (int i = 2; i >= 0; i--)
      {
        object value = grid.Rows[nOffsetRow + i].Cells[nColumn].Value;
        // An unknown or empty cell is taken as the last name, which encodes as 00.
        int n = Array.IndexOf(DescriptionTypDevice.NameKanalDeviceAutamaticCall, value as string);
        if (n < 0)
        {
          n = DescriptionTypDevice.NameKanalDeviceAutamaticCall.Length - 1;
        }

        // Index n encodes as n + 1 modulo the table length, written as two binary digits, so index
        // 0 gives "01".
        bits += Convert.ToString((n + 1) % DescriptionTypDevice.NameKanalDeviceAutamaticCall.Length, 2).PadLeft(2, '0');
      }

      return bits;
    }

    /// <summary>
    /// Текст строки j таблицы GSM по умолчанию: наименование прибора и зон
    /// </summary>
    public string GetExternTextPUForGSM(int j)
    {
      // Rows 0 and 1 are not names; row 2 gives "Прибор", row 3 "Зона 1" and so on.
      return (j == 2) ? "Прибор" : "Зона " + (j - 2).ToString();
    }

    #endregion

    #region Ключи Touch Memory

    /// <summary>
    /// 12 шестнадцатеричных цифр ключа - в 6 байт (первая пара - байт 0)
    /// </summary>
    public bool KeyToInt(string key, ref byte[] hex)
    {
      // Only exactly 12 characters are accepted, and hex is left unchanged on any failure.
      if (string.IsNullOrEmpty(key) || key.Length != 12)
      {
        return false;
      }

      byte[] result = new byte[6];
      for (int i = 0; i < 6; i++)
      {
        // Pair i becomes byte i, so "0123456789AB" gives 01 23 45 67 89 AB; lower-case digits
        // parse too.
        if (!byte.TryParse(key.Substring(2 * i, 2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out result[i]))
        {
          return false;
        }
      }

      hex = result;
      return true;
    }

    /// <summary>
    /// true, если ключ уже встречался в другой ячейке при этой записи; иначе запоминает его
    /// </summary>
    public bool FindKeyTM(string key, int nSlot, int nGroup)
    {
      if (string.IsNullOrEmpty(key))
      {
        return false;
      }

      // Cells are numbered group by group, so group 1, slot 2 is cell 10.
      int nCell = nGroup * COUNT_SLOT_TM + nSlot;
      foreach (KeyValuePair<string, int> item in m_FindKeyTM)
      {
        if (string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase))
        {
          // The same key seen again in the same cell is not a duplicate; the comparison ignores
          // case.
          return item.Value != nCell;
        }
      }

      // The first sighting is remembered, so ClearFindKeyTm must run before each new write pass.
      m_FindKeyTM.Add(new KeyValuePair<string, int>(key, nCell));
      return false;
    }

    /// <summary>
    /// Ключ, записанный в приборе в ячейке; null - ячейка пуста
    /// </summary>
    public string GetKeyTM(int nSlot, int nGroup)
    {
      // Both indices are 0-based, slot and group each 0-7.
      return m_KeyTM[nSlot, nGroup];
    }

    public void ClearFindKeyTm()
    {
      m_FindKeyTM.Clear();
    }

    #endregion

    #region Окна

    public void UpdateProgressBar(ProgressBar bar, long value, TypeUpdateProgressBar type)
    {
      OnControl(bar, delegate
      {
        if (type == TypeUpdateProgressBar.Step)
        {
          // Step advances the bar by its own Step value.
          bar.PerformStep();
        }
        else
        {
          // The value is clamped into the bar's range before the cast.
          bar.Value = (int)Math.Max(bar.Minimum, Math.Min(bar.Maximum, value));
        }
      });
    }

    public void UpdateText(Label label, string text, TypWindows window, string strMore)
    {
      OnControl(label, delegate
      {
        if (window == TypWindows.Log)
        {
          label.Text = "Прочитано записей: " + text;
        }
        else if (window == TypWindows.ClearLog)
        {
          // ClearLog appends a line to the existing text instead of replacing it.
          label.Text += Environment.NewLine + "Журнал прибора очищен";
        }
        else
        {
          label.Text = text + strMore;
        }
      });
    }

    /// <summary>
    /// Значения по умолчанию: линии, реле, ключи, ключи ТМ и таблицы телефонов
    /// </summary>
    public void DefaultDevice(ref ReadData data, ref List<DataGridView> grids, ref List<int> listData, TypeDeviceGM device)
    {
      for (int i = 0; i < COUNT_LINE; i++)
      {
        TypeDeviceInputLineGMPU type = (i == 0) ? TypeDeviceInputLineGMPU.ПУ : (i == 1) ? TypeDeviceInputLineGMPU.ПЦН : TypeDeviceInputLineGMPU.ПУС;
        SetTypeDeviceInputLinePU(i, type);
        InitTypeRelayForDevice(i, type);
        InitTypeKeyForDevice(i, type);
      }

      for (int i = 0; i < m_TypeRelay.Length; i++)
      {
        m_TypeRelay[i] = TypeRelayDevice.Не_используется;
      }

      for (int i = 0; i < m_TypeKey.Length; i++)
      {
        m_TypeKey[i] = TypeKeyDevice.Не_используется;
      }

      // A fresh array marks every slot empty.
      m_KeyTM = new string[COUNT_SLOT_TM, COUNT_SLOT_TM];
      m_FindKeyTM.Clear();
      m_ReadBeforeLine.Clear();
      // Zero relay and key counts make the ShowRelayAndKey call at the end hide every column.
      listData[1] = 0;
      listData[4] = 0;

      List<DataGridView> list = grids;
      OnControl(list[0], delegate
      {
        list[0].Rows[0].Cells[0].Value = "0";
        for (int i = 0; i < COUNT_LINE; i++)
        {
          list[1].Rows[i].Cells[0].Value = DescriptionTypDevice.NameTypeDevicePU[GetCodeSubTypeDeviceInputLinePU(i)];
        }

        // Only the first column of the key grid is cleared.
        for (int i = 0; i < list[3].RowCount; i++)
        {
          list[3].Rows[i].Cells[0].Value = null;
        }

        for (int i = 0; i < list[8].RowCount; i++)
        {
          // Rows 0 and 1 (text and limit) are emptied, and the other rows get default names.
          list[8].Rows[i].Cells[0].Value = (i > 1) ? GetExternTextPUForGSM(i) : string.Empty;
        }
      });

      ShowRelayAndKey(grids[4], grids[5], listData);
    }

    /// <summary>
    /// Выполняет действие с элементом в его потоке
    /// </summary>
    internal static void OnControl(Control control, MethodInvoker action)
    {
      // A null or disposed control is skipped without any error.
      if (control == null || control.IsDisposed)
      {
        return;
      }

      if (control.InvokeRequired)
      {
        // Invoke blocks the calling thread until the UI thread has run the action.
        control.Invoke(action);
      }
      else
      {
        action();
      }
    }

    #endregion
  }
}
