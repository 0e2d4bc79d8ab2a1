/*
 * Bytes from the serial port are gathered into the shared ReadInfo list, cut into frames and
 * answered according to the State flags. The DataReceived handler appends each batch of bytes to
 * ReadInfo. It then walks the buffer from its head: it drops bytes that cannot start a frame,
 * skips frames of other types, and passes each whole answer frame to Data.GetData. Depending on
 * which State flags are set, the handler replies with an acknowledgement or with the next request
 * of a multi-step exchange: reading the log, loading or saving configuration, reading or writing
 * Touch Memory keys, setting the time, or a reset. A background loop shares the connection
 * counters with the handler under locker and turns them into a link indicator. Both stop when
 * m_bStop, guarded by lockerStop, is set.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using System.Data;
using Base;

namespace PU
{
  public partial class Form1: Form
  {
    #region События формы

    //обработчик события приема данных из порта
    void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      // One try wraps the whole handler, so an exception at any step is logged by the catch at the
      // end. An exception raised before the current frame is removed leaves that frame at the head
      // of ReadInfo, and the next DataReceived event parses it again.
      try
      {
        // nLen holds byte 4 of the frame at the head of the buffer, its payload length. A whole
        // frame is nLen + 6 bytes, so a length byte of 2 means the parser waits until 8 bytes are
        // buffered.
        int nLen = 0;
        // m_bParseMore is a field, not a local. Every path that must wait for more bytes sets it to
        // false, and the do/while below stops on that.
        m_bParseMore = true;
        // This stays 0 when the port is null or closed. The read buffer is then empty and nothing
        // is added to ReadInfo.
        int nCountReadByte = 0;

        //no read
        Monitor.Enter(lockerStop);
        if (m_bStop)
        {
          // Enter above has no finally, so Exit has to be called on this early-return path as well
          // as on the normal path just below.
          Monitor.Exit(lockerStop);
          return;
        }

        Monitor.Exit(lockerStop);

        if (serialPort1 != null && serialPort1.IsOpen)
        {
          // BytesToRead is sampled under locker together with the reset of nCountNotConnecting.
          // The monitoring loop raises that counter every 250 ms, so each event that gets this far
          // while the port is open restarts its no-link countdown.
          Monitor.Enter(locker);
          try
          {
            nCountReadByte = serialPort1.BytesToRead;
            nCountNotConnecting = 0;
          }
          finally
          {
            Monitor.Exit(locker);
          }
        }
        
        // The buffer is sized from the sample taken under the lock. Bytes that arrive after the
        // sample are left in the port for a later event.
        byte[] readBuffer = new byte[nCountReadByte];
        if (serialPort1.IsOpen)
        {
          serialPort1.Read(readBuffer, 0, nCountReadByte);
        }

        // ReadInfo is a field, so these bytes join any partial frame left over from earlier
        // events. The parser below always consumes the buffer from its head.
        for (int i = 0; i < nCountReadByte; i++)
        {
          ReadInfo.Add(readBuffer[i]);
        }

        // The dump covers all of ReadInfo, not only the bytes just read, so an unfinished frame
        // shows up again in the next event's line. Each byte is written in decimal followed by a
        // space: bytes 1, 2 and 255 give "1 2 255 ".
        if (CSettingProgramm.IsSaveReciveDataInFile())
        {
          string str = null;
          for (int i = 0; i < ReadInfo.Count; i++)
          {
            str += Convert.ToString(ReadInfo[i], 10);
            str += " ";
          }

          //запись принятой информации в файл
          CError.WriteRecivelFile(str);
        }

        // A continue inside this loop jumps to the while test. With m_bParseMore true, the buffer is
        // parsed again from its head. With m_bParseMore false, the handler returns and waits for more
        // data.
        do
        {
          // A frame is accepted only when byte 0 is PORTOCOL, byte 1 is one of the two type codes,
          // byte 2 is zero and nLen + 6 bytes are present. Each check that lacks enough bytes sets
          // m_bParseMore to false, so the loop ends and waits for the next event.
          if (ReadInfo.Count > 0)
          {
            // If the head byte is not PORTOCOL, the else branch at the bottom drops that one byte
            // and parses again. Leading garbage is therefore removed one byte per pass until a
            // PORTOCOL byte reaches the head.
            if (PORTOCOL == ReadInfo[0])
            {
              if (ReadInfo.Count > 1)
              {
                // A frame whose byte 1 matches neither code is skipped whole by the else branch
                // further down and is never passed to Data.GetData.
                if (ANSVER_FOR_POWER_MODULE == ReadInfo[1] || SERVER_POWER_MODULE == ReadInfo[1])
                {
                  if (ReadInfo.Count > 2)
                  {
                    // A non-zero byte 2 means the head is not treated as a frame start. The else
                    // branch for this test drops two or three bytes and retries.
                    if (0 == ReadInfo[2])
                    {
                      if (ReadInfo.Count > 4)
                      {
                        if (ReadInfo[4] >= 0)
                        {
                          nLen = ReadInfo[4];
                          // Worked example: a length byte of 18 needs 24 bytes. With 20 bytes
                          // buffered, the else branch stops parsing until more data arrives.
                          if (nLen + 6 <= ReadInfo.Count)
                          {
                            // The frame is copied out for Data.GetData, but ReadInfo keeps its
                            // bytes until the RemoveRange at the end of this block. Any continue
                            // taken before that point parses the same frame again, against
                            // whatever State the block has just changed.
                            Byte[] frame = new Byte[nLen + 6];
                            // Reply buffers for the blocks below. In every frame this handler
                            // builds, byte 4 plus 6 equals the array length, which matches the
                            // nLen + 6 rule the parser uses. The config request, for example, has
                            // length byte 0x02 and 8 bytes.
                            Byte[] ArrayGetConfig = new Byte[8];
                            Byte[] ArrayRequest = new Byte[9];

                            // bAccepted stays false for SERVER_POWER_MODULE frames whatever
                            // GetData returns for them. So only the close-dialog block and the
                            // set-time block, which don't test it, can act on such a frame.
                            bool bAccepted = false;
                            for (int i = 0; i < nLen + 6; i++)
                            {
                              frame[i] = ReadInfo[i];
                            }

                            if (SERVER_POWER_MODULE != ReadInfo[1])
                            {
                              // bAccepted is what Data.GetData returns for the received frame.
                              // Every operation block below acts only when it is true, so a frame
                              // it rejects gets no reply from them.
                              bAccepted = Data.GetData(frame, TypeDeviceGM.PU, ListDataGrid, ListData);
                              // The received frame's byte 3 is stored in the acknowledgement.
                              // Every outgoing frame built below takes its byte 3 from
                              // Data.IncCounter of this value, so each reply is numbered from the
                              // frame it answers.
                              Port.ArrayOk[3] = frame[3];

                              if (serialPort1.IsOpen)
                              {
                                // nCountConnecting is raised for every frame of the answer type,
                                // whether or not GetData accepted it. The monitoring loop reads
                                // this counter to decide whether the link is up.
                                Monitor.Enter(locker);
                                nCountConnecting++;
                                Monitor.Exit(locker);
                              }
                            }
                            else
                            {
                              // A server-type frame goes through Data.GetData with no grids or
                              // data lists. Only when that returns true does Data.GetTime update
                              // the status strip and toolbar from the frame.
                              if (Data.GetData(frame, TypeDeviceGM.PU, null, null))
                              {
                                Data.GetTime(statusStrip1, frame, toolStrip1, TypeDeviceGM.PU);
                              }
                            }

                            // With none of these operation flags set, the handler is idle and only
                            // answers accepted frames. bTransledLog and bReadLog act differently
                            // here: bReadLog is in the list and so blocks the idle replies, while
                            // bTransledLog is not and changes what the idle reply is.
                            if (!State.bSaveKeyTM && !State.bGetKeyFromDevice
                             && !State.bResstDevice && !State.bDefaultConfig
                             && !State.bSaveConfig && !State.bReadLog
                             && !State.bCloseDlgTime && !State.bSetTimeDevice
                             && !State.bLoadKeyTM && !State.bLoadConfig && !State.bGetInfoSystem)
                            {
                              if (bAccepted)
                              {                                
                                if (State.bTransledLog)
                                {
                                  // While log records are shown, every fifth accepted frame gets a
                                  // log request instead of an acknowledgement. Worked example:
                                  // m_lCounter goes 0→1, 1→2, 2→3 and 3→4, each followed by an
                                  // acknowledgement; at 4 the test passes, the request is sent and
                                  // the counter goes back to 0.
                                  if (m_lCounter > 3)
                                  {
                                    ArrayRequest[0] = PORTOCOL;
                                    ArrayRequest[1] = PAKET_TO_POWER_MODULE;
                                    ArrayRequest[2] = ANSVER_FOR_POWER_MODULE;
                                    ArrayRequest[3] = Data.IncCounter(Port.ArrayOk[3]);
                                    ArrayRequest[4] = LENGH_ONE_WINPU;
                                    ArrayRequest[5] = COMMAND_GET_NEW_LOG;

                                    // Data.IncItemLog turns State.lAdrressRecord into a low and a
                                    // high byte, which go into bytes 6 and 7 of the request.
                                    ItemsLog address = Data.IncItemLog((int)State.lAdrressRecord);

                                    ArrayRequest[6] = (Byte)address.low;
                                    ArrayRequest[7] = (Byte)address.higt;
                                    // The last byte is set to CHECK_SYMBOLS before Data.GetCrc
                                    // reads the array, so that position holds a fixed value while
                                    // the checksum is taken. The result then replaces it. Every
                                    // frame built in this handler follows this two-step pattern.
                                    ArrayRequest[8] = CHECK_SYMBOLS;
                                    ArrayRequest[8] = Data.GetCrc(ArrayRequest);

                                    //запись в порт                                    
                                    if (serialPort1.IsOpen)
                                    {
                                      serialPort1.Write(ArrayRequest, 0, ArrayRequest.Length);
                                    }                                    

                                    // In Debug builds the repeat request is recorded with the
                                    // record address and the count shown so far.
                                    if (CSettingProgramm.GetTypeProgram() == TypeProgramm.Debug)
                                    {
                                      CError.WriteDebugeProtocolFile("  Repition " + State.lAdrressRecord.ToString()
                                                                               + "  " + State.lShowRecord.ToString());
                                    }

                                    // The frame is removed here because this continue skips the
                                    // RemoveRange at the end of the frame block. Without it, the
                                    // same frame would be parsed again and would trigger a second
                                    // request.
                                    if (ReadInfo.Count > 0)
                                    {
                                      ReadInfo.RemoveRange(0, nLen + 6);
                                    }

                                    m_lCounter = 0;
                                    continue;
                                  }
                                  else
                                  {
                                    m_lCounter++;
                                  }
                                }

                                // Data.CrcOk receives Port.ArrayOk by reference before every send
                                // of the acknowledgement, after byte 3 has been set from the
                                // received frame.
                                Data.CrcOk(ref Port.ArrayOk);

                                if (serialPort1.IsOpen)
                                {
                                  serialPort1.Write(Port.ArrayOk, 0, Port.ArrayOk.Length);
                                }

                              }
                            }

                            // bReadLog is cleared before the request goes out, so this block sends
                            // one request for each time the flag is set. m_lCounter is reset so
                            // the idle repeat cycle starts from zero.
                            if (State.bReadLog)
                            {
                              if (bAccepted)
                              {
                                State.bReadLog = false;
                                m_lCounter = 0;

                                //фиксация номера записи
                                if (State.lShowRecord > Control.MAX_SHOW_RECORD || LogDialog.m_bCansel)
                                {
                                  State.bReadLog = false;//признак чтения журнала                                    
                                  Control.DialogForm(LogDialog, StatusDialog.NO, "", LogDialog.button1, null, null);
                                  Control.SetActionControlButton(toolStrip1, TypWindows.Log, false, null, TypeActionForControl.Enable, null, null, null);
                                  State.bTransledLog = false;//признак отображения записей
                                  LogDialog.m_bCansel = false;
                                  continue;
                                }

                                // After an error message the same address is requested again one
                                // step lower, with wrap-around. Worked example: lAdrressRecord 1
                                // becomes 0, and the test resets it to MAX_SHOW_RECORD;
                                // lShowRecord still goes up by one.
                                if (State.bMessageError)
                                {
                                  State.lAdrressRecord--;
                                  if (0 == State.lAdrressRecord || State.lAdrressRecord < 0)
                                  {
                                    State.lAdrressRecord = Control.MAX_SHOW_RECORD;
                                  }
                                  State.lShowRecord++;
                                }

                                //увеличиваем прогрессбар
                                Data.UpdateProgressBar(LogDialog.progressBar1, State.lShowRecord, TypeUpdateProgressBar.Step);
                                // The progress bar steps and the label shows lShowRecord, so the
                                // dialog counts records requested, including retried ones.
                                Data.UpdateText(LogDialog.label1, State.lShowRecord.ToString(), TypWindows.Log, null);

                                // This request has the same layout as the repeat request in the
                                // idle block: command COMMAND_GET_NEW_LOG with the address bytes
                                // from Data.IncItemLog.
                                ArrayRequest[0] = PORTOCOL;
                                ArrayRequest[1] = PAKET_TO_POWER_MODULE;
                                ArrayRequest[2] = ANSVER_FOR_POWER_MODULE;
                                ArrayRequest[3] = Data.IncCounter(Port.ArrayOk[3]);
                                ArrayRequest[4] = LENGH_ONE_WINPU;
                                ArrayRequest[5] = COMMAND_GET_NEW_LOG;

                                ItemsLog address = Data.IncItemLog((int)State.lAdrressRecord);
                                ArrayRequest[6] = (Byte)address.low;
                                ArrayRequest[7] = (Byte)address.higt;
                                ArrayRequest[8] = CHECK_SYMBOLS;

                                if (CSettingProgramm.GetTypeProgram() == TypeProgramm.Debug)
                                {
                                  CError.WriteDebugeProtocolFile(" Load " + State.lAdrressRecord.ToString()
                                                                       + "  " + State.lShowRecord.ToString());
                                }

                                ArrayRequest[8] = Data.GetCrc(ArrayRequest);

                                //запись в порт                                
                                if (serialPort1.IsOpen)
                                {
                                  serialPort1.Write(ArrayRequest, 0, ArrayRequest.Length);
                                }

                                // bMessageError is cleared after the request, so the address
                                // step-back above runs once for each error that is flagged.
                                State.bMessageError = false;

                              }
                            }//если командой чтения журнала

                            // Для закрытия формы после записи графика работы
                            if (State.bCloseDlgTime && !State.bSetTimeDevice)
                            {
                              // This block does not test bAccepted, so any frame that passes the
                              // frame checks can close ReadConfig. It waits until bSetTimeDevice
                              // is false, then clears bCloseDlgTime so the dialog is closed once.
                              Control.DialogForm(ReadConfig, StatusDialog.NO, "", ReadConfig.button1, null, null);
                              State.bCloseDlgTime = false;
                            }

                            //установка времени
                            if (State.bSetTimeDevice)
                            {
                              // An 11-byte time frame: length byte 5, command COMMAND_TIME, bytes
                              // 6 to 10 zeroed before Data.SetDateTime fills the array, and byte
                              // 10 then overwritten by the checksum. The block does not test
                              // bAccepted and does not clear bSetTimeDevice, so it sends for every
                              // parsed frame while the flag stays set, server-type frames
                              // included.
                              Byte[] ArrayTime = new Byte[11];
                              ArrayTime[0] = PORTOCOL;
                              ArrayTime[1] = PAKET_TO_POWER_MODULE;
                              ArrayTime[2] = ANSVER_FOR_POWER_MODULE;
                              ArrayTime[3] = Data.IncCounter(Port.ArrayOk[3]);
                              ArrayTime[4] = 0x05;
                              ArrayTime[5] = COMMAND_TIME;
                              ArrayTime[6] = 0x00;
                              ArrayTime[7] = 0x00;
                              ArrayTime[8] = 0x00;
                              ArrayTime[9] = 0x00;
                              ArrayTime[10] = 0x00;


                              Data.SetDateTime(ref ArrayTime);
                              ArrayTime[10] = Data.GetCrc(ArrayTime);

                              //запись в порт                              
                              if (serialPort1.IsOpen)
                              {
                                serialPort1.Write(ArrayTime, 0, ArrayTime.Length);
                              }

                            }//if (State.bSetTimeDevice)

                            //читаем ключи из ПУ
                            if (State.bLoadKeyTM)
                            {
                              if (bAccepted)
                              {                                
                                // The key read ends once nNumberSh has moved past group 1. The
                                // continue leaves the frame in ReadInfo, so it is parsed again
                                // with bLoadKeyTM cleared. In Release builds the dialog is closed
                                // by a second DialogForm call right after the success state is
                                // shown.
                                if (State.nNumberSh > 1)
                                {
                                  string strDone = "Настройки прочитаны";

                                  State.bOpenWindow = false;
                                  State.bLoadKeyTM = false;
                                  Data.UpdateText(ReadConfig.label1, strDone, TypWindows.IdentificationKey, null);
                                  Data.UpdateProgressBar(ReadConfig.progressBar1, ReadConfig.progressBar1.Maximum - 1, TypeUpdateProgressBar.Value);
                                  Control.DialogForm(ReadConfig, StatusDialog.IsOK, "", ReadConfig.button1, null, null);

                                  if (CSettingProgramm.GetTypeProgram() == TypeProgramm.Release)
                                  {
                                    Control.DialogForm(ReadConfig, StatusDialog.NO, "", null, null, null);
                                  }

                                  continue;
                                }

                                string str = "Ключи Touch Memory управления ШС";


                                Data.UpdateProgressBar(ReadConfig.progressBar1, State.lShowRecord, TypeUpdateProgressBar.Value);
                                Data.UpdateText(ReadConfig.label1, str, TypWindows.IdentificationKey, null);

                                // The request asks for the key in slot nNumberSh / nNumberImemTM.
                                // This block only reads those indexes and never advances them.
                                ArrayRequest[0] = PORTOCOL;
                                ArrayRequest[1] = PAKET_TO_POWER_MODULE;
                                ArrayRequest[2] = ANSVER_FOR_POWER_MODULE;
                                ArrayRequest[3] = Data.IncCounter(Port.ArrayOk[3]);
                                ArrayRequest[4] = LENGH_ONE_WINPU;
                                ArrayRequest[5] = COMMAND_GET_TOUCH_MEMORY;
                                ArrayRequest[6] = (Byte)State.nNumberSh;
                                ArrayRequest[7] = (Byte)State.nNumberImemTM;
                                ArrayRequest[8] = CHECK_SYMBOLS;
                                ArrayRequest[8] = Data.GetCrc(ArrayRequest);
                                //запись в порт                              
                                if (serialPort1.IsOpen)
                                {
                                  serialPort1.Write(ArrayRequest, 0, ArrayRequest.Length);
                                }
                              }
                            }                           

                            //загрузка настроек
                            if (State.bLoadConfig)
                            {
                              if (bAccepted)
                              {
                                // AutoStartDialogOrUpdate runs on every accepted frame during the
                                // load, before the end test.
                                AutoStartDialogOrUpdate(toolStrip1, "", this, 2);

                                // The load ends when nNumberSh passes m_nMaxRowsSaveOrLoadConfig.
                                // The ONLY_GSM_SETTING address is the exception: it is still
                                // requested even though it lies past that limit.
                                if (State.nNumberSh > State.m_nMaxRowsSaveOrLoadConfig && State.nNumberSh != ONLY_GSM_SETTING)
                                {
                                  if (Data.IsCheckGSMDevice(TypeDeviceGM.PU))
                                  {
                                    Control.AddItemsModulAutoCall(treeView1, 6);
                                  }

                                  //наименование ключей для учета активных проводов
                                  for (int i=0; i< NUMBER_KEY_PU; i++)
                                  {
                                    // Row 0 of the key and relay grids gets short names from Data,
                                    // one cell per column, for NUMBER_KEY_PU and NUMBER_RELAY_PU
                                    // columns.
                                    dataGridView6.Rows[0].Cells[i].Value = Data.GetTypeKeyTextReduction(i);
                                  }

                                  //наименование реле для учета активных проводов
                                  for (int i = 0; i < NUMBER_RELAY_PU; i++)
                                  {
                                    dataGridView5.Rows[0].Cells[i].Value = Data.GetTypeRelayTextReduction(i);
                                  }

                                  // The load hands over to the key read, starting from slot 1/1
                                  // with a zero offset. The continue parses the same frame again;
                                  // the bLoadKeyTM block then sends the first Touch Memory request
                                  // within this same event, and the idle reply is skipped because
                                  // bLoadKeyTM is set.
                                  State.bOpenWindow = false;
                                  State.bLoadConfig = false;
                                  State.bLoadKeyTM = true;
                                  State.nNumberSh = 1;
                                  State.nNumberImemTM = 1;
                                  State.offsetForSaveKey = 0;  //очищаем отступ
                                  continue;
                                }
                                else
                                {

                                  String str = null;
                                  // The label text is chosen by address range; the save block
                                  // below uses the same boundaries. Worked example: 42 to 77 are
                                  // key parameters and 216 alone is the limit threshold. An
                                  // address outside every range, such as 120 or 170, leaves str
                                  // null.
                                  if (State.nNumberSh >= 42 && State.nNumberSh < 78)
                                  {
                                    str = "Чтение Параметров эл. ключей";
                                  }
                                  else if (State.nNumberSh >= 78 && State.nNumberSh < 113)
                                  {
                                    str = "Чтение Параметров реле";
                                  }
                                  else if (State.nNumberSh >= 129 && State.nNumberSh < 160)
                                  {
                                    str = "Чтение Добавленых устройств";
                                  }
                                  else if (State.nNumberSh >= 200 && State.nNumberSh < 208)
                                  {
                                    str = "Чтение Номеров телефонов";
                                  }
                                  else if (State.nNumberSh >= 208 && State.nNumberSh < 216)
                                  {
                                    str = "Чтение признаков управления телефонов";
                                  }
                                  else if (State.nNumberSh >= 216 && State.nNumberSh < 217)
                                  {
                                    str = "Чтение порога лимита";
                                  }
                                  else if (State.nNumberSh >= 217 && State.nNumberSh < 248)
                                  {
                                    str = "Чтение текстовых имена для SMS";
                                  }

                                  Data.UpdateProgressBar(ReadConfig.progressBar1, State.lShowRecord, TypeUpdateProgressBar.Value);
                                  Data.UpdateText(ReadConfig.label1, str, TypWindows.IdentificationKey, null);

                                  // An 8-byte request for one configuration address: length byte
                                  // 0x02, command COMMAND_GET_CONFIG, the address in byte 6 and
                                  // the checksum in byte 7.
                                  ArrayGetConfig[0] = PORTOCOL;
                                  ArrayGetConfig[1] = PAKET_TO_POWER_MODULE;
                                  ArrayGetConfig[2] = ANSVER_FOR_POWER_MODULE;
                                  ArrayGetConfig[3] = Data.IncCounter(Port.ArrayOk[3]);
                                  ArrayGetConfig[4] = 0x02;
                                  ArrayGetConfig[5] = COMMAND_GET_CONFIG;
                                  ArrayGetConfig[6] = (Byte)State.nNumberSh;
                                  ArrayGetConfig[7] = CHECK_SYMBOLS;
                                  ArrayGetConfig[7] = Data.GetCrc(ArrayGetConfig);

                                  //запись в порт                                  
                                  if (serialPort1.IsOpen)
                                  {
                                    serialPort1.Write(ArrayGetConfig, 0, ArrayGetConfig.Length);
                                  }
                                }
                              }
                            }//if (State.bLoadConfig)

                            if (State.bGetKeyFromDevice)
                            {
                              // Read-back step after a key delete or write. While m_lCounter is
                              // below 5, the current slot is requested from the device. Otherwise
                              // bSaveKeyTM is set again, and since the save block comes later in
                              // this same pass, it runs for this frame at once.
                              if (bAccepted)
                              {
                                if (m_lCounter < 5)
                                {
                                  ArrayRequest[0] = PORTOCOL;
                                  ArrayRequest[1] = PAKET_TO_POWER_MODULE;
                                  ArrayRequest[2] = ANSVER_FOR_POWER_MODULE;
                                  ArrayRequest[3] = Data.IncCounter(Port.ArrayOk[3]);
                                  ArrayRequest[4] = LENGH_ONE_WINPU;
                                  ArrayRequest[5] = COMMAND_GET_TOUCH_MEMORY;
                                  ArrayRequest[6] = (Byte)State.nNumberSh;
                                  ArrayRequest[7] = (Byte)State.nNumberImemTM;
                                  ArrayRequest[8] = CHECK_SYMBOLS;
                                  ArrayRequest[8] = Data.GetCrc(ArrayRequest);
                                  //запись в порт                              
                                  if (serialPort1.IsOpen)
                                  {
                                    serialPort1.Write(ArrayRequest, 0, ArrayRequest.Length);
                                  }
                                }
                                else
                                {
                                  State.bSaveKeyTM = true;//пакет для записи ключей в ПУ
                                }
                              }
                            }//if (State.bGetKeyFromDevice)

                            //сохраняем ключи
                            if (State.bSaveKeyTM)
                            {
                              // The key save walks the slot grid one accepted frame at a time.
                              // nNumberImemTM is the row (1 to 8) and nNumberSh the column. In
                              // each slot the key in the grid cell is compared with the device
                              // copy from Data.GetKeyTM. Equal slots are acknowledged and skipped;
                              // a differing slot gets a delete or write frame and hands over to
                              // bGetKeyFromDevice.
                              if (bAccepted)
                              {
                                //Создаем пакет для записи ключей
                                Byte[] ArrayKey_TM = new Byte[16];

                                // The pass ends once slot 8 of group 1 has been handled and the
                                // slot has wrapped to group 2. Setting bResstDevice and then
                                // continuing makes the reset block below send its frame when this
                                // frame is parsed again.
                                if (State.nNumberSh > 1)
                                {
                                  State.bResstDevice = true;

                                  State.bSaveKeyTM = false;
                                  Data.ClearFindKeyTm();
                                  State.bOpenWindow = false;
                                  Data.UpdateText(ReadConfig.label1, "Настройки сохранены", TypWindows.Stuff_ReadData, null);

                                  Data.UpdateProgressBar(ReadConfig.progressBar1, ReadConfig.progressBar1.Maximum - 1, TypeUpdateProgressBar.Value);
                                  Control.DialogForm(ReadConfig, StatusDialog.IsOK, "", ReadConfig.button1, null, null);

                                  if (CSettingProgramm.GetTypeProgram() == TypeProgramm.Release)
                                  {
                                    Control.DialogForm(ReadConfig, StatusDialog.NO, "", null, null, null);
                                  }

                                  // This pauses the serial event thread for 100 ms before the
                                  // frame is parsed again and the reset block sends its frame.
                                  Thread.Sleep(100);

                                  continue;
                                }

                                String str = null;
                                // The label text is set only when offsetForSaveKey is 0. For any
                                // other offset, UpdateText below receives null.
                                if (0 == State.offsetForSaveKey)
                                {
                                  str = "Сохранение ключей ТМ";
                                }

                                // A hidden cell skips its whole column: nNumberSh advances, not
                                // the row index. For group 1, that means the next parse of this
                                // frame already ends the pass.
                                if (!ListDataGrid[ThreeColumnDataGridView].Rows[State.nNumberImemTM - 1].Cells[State.nNumberSh - 1].Visible)
                                {
                                  State.nNumberSh++;
                                  State.lShowRecord++;
                                  Data.UpdateProgressBar(ReadConfig.progressBar1, State.lShowRecord, TypeUpdateProgressBar.Value);

                                  Data.CrcOk(ref Port.ArrayOk);
                                  if (serialPort1.IsOpen)
                                  {
                                    serialPort1.Write(Port.ArrayOk, 0, Port.ArrayOk.Length);
                                  }

                                  continue;
                                }

                                Data.UpdateProgressBar(ReadConfig.progressBar1, State.lShowRecord, TypeUpdateProgressBar.Value);

                                Data.UpdateText(ReadConfig.label1, str, TypWindows.Stuff_ReadData, null);

                                //пишем ключи
                                String write = null;
                                String read = null;
                                bool IsExistingKeyFound = false;

                                // If the cell is empty or holds something other than a Passport,
                                // write stays null and the slot is treated as having no key.
                                PassportEditControl.Passport Number = ListDataGrid[ThreeColumnDataGridView].Rows[State.nNumberImemTM - 1].Cells[State.nNumberSh - 1].Value as PassportEditControl.Passport;

                                if (null != Number)
                                {
                                  write = Number.Number.ToString();
                                }
                                
                                // The duplicate search runs only on the first visit to a slot. The
                                // remembered pair of indexes, set to -1 when the save pass starts,
                                // stops it from running again while the slot is revisited after
                                // read-backs. When a duplicate is found, the grid cell is cleared
                                // and write becomes null, so the slot is treated as empty.
                                if (State.nSaveOldStateIndexSensor125 != State.nNumberImemTM
                                  || State.nSaveOldStateIndexDevice125 != State.nNumberSh)
                                {
                                  IsExistingKeyFound = Data.FindKeyTM(write, State.nNumberImemTM - 1, State.nNumberSh - 1);
                                  if (IsExistingKeyFound)
                                  {
                                    write = null;
                                    ListDataGrid[ThreeColumnDataGridView].Rows[State.nNumberImemTM - 1].Cells[State.nNumberSh - 1].Value = null;
                                  }

                                  State.nSaveOldStateIndexSensor125 = State.nNumberImemTM;
                                  State.nSaveOldStateIndexDevice125 = State.nNumberSh;
                                }

                                read = Data.GetKeyTM(State.nNumberImemTM - 1, State.nNumberSh - 1);

                                // Equal values, including both null, move on to the next slot.
                                // Worked example: row 8 of column 1 becomes row 9, which wraps to
                                // row 1 of column 2, and the next frame then ends the pass.
                                if (write == read)
                                {
                                  State.nNumberImemTM++;
                                  if (State.nNumberImemTM > 8)
                                  {
                                    State.nNumberImemTM = 1;
                                    State.nNumberSh++;
                                  }

                                  State.lShowRecord++;
                                  Data.UpdateProgressBar(ReadConfig.progressBar1, State.lShowRecord, TypeUpdateProgressBar.Value);

                                  Data.CrcOk(ref Port.ArrayOk);
                                  if (serialPort1.IsOpen)
                                  {
                                    serialPort1.Write(Port.ArrayOk, 0, Port.ArrayOk.Length);
                                  }
                                }
                                else
                                {
                                  
                                  //удалить ключ
                                  if (String.IsNullOrEmpty(write) && !String.IsNullOrEmpty(read)
                                    || (write != read && !String.IsNullOrEmpty(read) && !String.IsNullOrEmpty(write)))
                                  {
                                    Byte[] Array_NoKey = new Byte[9];
                                    Array_NoKey[0] = PORTOCOL;
                                    Array_NoKey[1] = PAKET_TO_POWER_MODULE;
                                    Array_NoKey[2] = ANSVER_FOR_POWER_MODULE;
                                    Array_NoKey[3] = Data.IncCounter(Port.ArrayOk[3]);
                                    Array_NoKey[4] = LENGH_ONE_WINPU;
                                    Array_NoKey[5] = COMMAND_DELETE_TOUCH_MEMORY;
                                    // The slot byte here adds offsetForSaveKey to nNumberSh. The
                                    // write frame below sends nNumberSh alone.
                                    Array_NoKey[6] = (Byte)(State.nNumberSh + State.offsetForSaveKey);
                                    Array_NoKey[7] = (Byte)State.nNumberImemTM;
                                    Array_NoKey[8] = CHECK_SYMBOLS;
                                    Array_NoKey[8] = Data.GetCrc(Array_NoKey);

                                    if (serialPort1.IsOpen)
                                    {
                                      serialPort1.Write(Array_NoKey, 0, Array_NoKey.Length);

                                      if (CSettingProgramm.GetTypeProgram() == TypeProgramm.Debug)
                                      {
                                        CError.WriteProtocolFile(" Удаление ключа ТМ " + read + " ШС"
                                                                        + State.nNumberSh.ToString() + " ТМ"
                                                                        + State.nNumberImemTM.ToString());
                                      }

                                      // The hand-over to read-back happens only when the frame was
                                      // actually written. With the port closed, bSaveKeyTM stays
                                      // set and the same slot is compared again on the next
                                      // accepted frame.
                                      State.bGetKeyFromDevice = true;
                                      State.bSaveKeyTM = false; 
                                      State.bDeleteKeyTM = true;
                                      m_lCounter = 0;
                                    }
                                  }
                                  else
                                  {
                                    //сохранить ключ
                                    Byte[] HexKey_TM = new Byte[6];
                                    // A key that Data.KeyToInt cannot convert is skipped just like
                                    // an equal slot. The continue parses the frame again at the
                                    // next slot, so a run of unconvertible slots is worked through
                                    // within one event, with one acknowledgement per slot.
                                    if (!Data.KeyToInt(write, ref HexKey_TM))
                                    {
                                      State.nNumberImemTM++;
                                      if (State.nNumberImemTM > 8)
                                      {
                                        State.nNumberImemTM = 1;
                                        State.nNumberSh++;
                                      }

                                      State.lShowRecord++;
                                      Data.UpdateProgressBar(ReadConfig.progressBar1, State.lShowRecord, TypeUpdateProgressBar.Value);

                                      Data.CrcOk(ref Port.ArrayOk);
                                      if (serialPort1.IsOpen)
                                      {
                                        serialPort1.Write(Port.ArrayOk, 0, Port.ArrayOk.Length);
                                      }

                                      continue;
                                    }
                                  
                                    ArrayKey_TM[0] = PORTOCOL;
                                    ArrayKey_TM[1] = PAKET_TO_POWER_MODULE;
                                    ArrayKey_TM[2] = ANSVER_FOR_POWER_MODULE;
                                    ArrayKey_TM[3] = Data.IncCounter(Port.ArrayOk[3]);

                                    // A 16-byte write frame: length byte 0x0A (10 + 6 = 16), row
                                    // and column in bytes 6 and 7, group 1 in byte 8. The six key
                                    // bytes are written in reverse order: HexKey_TM[5] goes to
                                    // byte 9 and HexKey_TM[0] to byte 14.
                                    ArrayKey_TM[4] = 0x0A;
                                    ArrayKey_TM[5] = COMMAND_SET_TOUCH_MEMORY_KEY;
                                    ArrayKey_TM[6] = (Byte)State.nNumberSh;
                                    ArrayKey_TM[7] = (Byte)State.nNumberImemTM;
                                    ArrayKey_TM[8] = 1;//group
                                    ArrayKey_TM[9] = HexKey_TM[5];
                                    ArrayKey_TM[10] = HexKey_TM[4];
                                    ArrayKey_TM[11] = HexKey_TM[3];
                                    ArrayKey_TM[12] = HexKey_TM[2];
                                    ArrayKey_TM[13] = HexKey_TM[1];
                                    ArrayKey_TM[14] = HexKey_TM[0];
                                    ArrayKey_TM[15] = CHECK_SYMBOLS;
                                    ArrayKey_TM[15] = Data.GetCrc(ArrayKey_TM);

                                    //если такой ключ еще не найден
                                    if (!IsExistingKeyFound)
                                    {
                                      //запись в порт
                                     if (serialPort1.IsOpen)
                                      {
                                        serialPort1.Write(ArrayKey_TM, 0, ArrayKey_TM.Length);

                                        if (CSettingProgramm.GetTypeProgram() == TypeProgramm.Debug)
                                        {
                                          String strKey = null;
                                          // The Debug record lists bytes from index 9 to the end
                                          // of the frame, each in hex without leading zeros.
                                          for (int i = 9; i < ArrayKey_TM.Length; i++)
                                          {
                                            strKey += Convert.ToString(ArrayKey_TM[i], 16);
                                          }

                                          CError.WriteProtocolFile(" Сохранение ключа ТМ " + strKey + " ШС"
                                                                          + State.nNumberSh.ToString() + " ТМ"
                                                                          + State.nNumberImemTM.ToString());
                                        }
                                      }                                    
                                    }
                                    else
                                    {
                                      Data.CrcOk(ref Port.ArrayOk);
                                      Data.UpdateProgressBar(ReadConfig.progressBar1, State.lShowRecord, TypeUpdateProgressBar.Value);
                                      if (serialPort1.IsOpen)
                                      {
                                        serialPort1.Write(Port.ArrayOk, 0, Port.ArrayOk.Length);
                                      }
                                    }


                                    // After a write or acknowledgement, control always passes to
                                    // the read-back block, whether or not the port was open.
                                    State.bGetKeyFromDevice = true;
                                    State.bSaveKeyTM = false;
                                  }
                                }
                              }
                            }//if (State.bSaveKeyTM)

                            //сохранение настроек
                            if (State.bSaveConfig)
                            {
                              if (bAccepted)
                              {
                                // The save ends after the last configuration address. The state
                                // switches to the key save at slot 1/1, the acknowledgement is
                                // sent, and the continue parses the frame again; the bSaveKeyTM
                                // block then handles slot 1/1 in the same event.
                                if (State.nNumberSh > State.m_nMaxRowsSaveOrLoadConfig)
                                {
                                  State.bSaveKeyTM = true;
                                  State.bSaveConfig = false;
                                  State.bDefaultConfig = false;
                                  State.nNumberSh = 1;
                                  State.nNumberImemTM = 1;

                                  // -1 never equals a slot number, which starts at 1, so the first
                                  // slot of the key save gets its duplicate check.
                                  State.nSaveOldStateIndexSensor125 = -1;
                                  State.nSaveOldStateIndexDevice125 = -1;

                                  if (Data.IsCheckGSMDevice(TypeDeviceGM.PU))
                                  {
                                    Control.AddItemsModulAutoCall(treeView1, 6);
                                  }
                                  

                                  Data.CrcOk(ref Port.ArrayOk);
                                  if (serialPort1.IsOpen)
                                  {
                                    serialPort1.Write(Port.ArrayOk, 0, Port.ArrayOk.Length);
                                  }

                                  continue;
                                }

                                Data.UpdateProgressBar(ReadConfig.progressBar1, State.lShowRecord, TypeUpdateProgressBar.Value);

                                String str = "Сохранение настроек";
                                if (State.nNumberSh >= 42 && State.nNumberSh < 78)
                                {
                                  str = "Сохранение Параметров эл. ключей";
                                }
                                else if (State.nNumberSh >= 78 && State.nNumberSh < 113)
                                {
                                  str = "Сохранение Параметров реле";
                                }
                                else if (State.nNumberSh >= 129 && State.nNumberSh < 160)
                                {
                                  str = "Сохранение Добавленых устройств";
                                }
                                else if (State.nNumberSh >= 200 && State.nNumberSh < 208)
                                {
                                  str = "Сохранение Номеров телефонов";
                                }
                                else if (State.nNumberSh >= 208 && State.nNumberSh < 216)
                                {
                                  str = "Сохранение признаков управления телефонов";
                                }
                                else if (State.nNumberSh >= 216 && State.nNumberSh < 217)
                                {
                                  str = "Сохранение порога лимита";
                                }
                                else if (State.nNumberSh >= 217 && State.nNumberSh < 248)
                                {
                                  str = "Сохранение текстовых имена для SMS";
                                }

                                String read = null;
                                // A 24-byte frame: header in bytes 0 to 6, the payload for the
                                // current address in bytes 7 to 22, the checksum in byte 23, and
                                // length byte 0x12 (18 + 6 = 24). A new Byte array starts
                                // zero-filled, so any byte a branch doesn't set is sent as 0.
                                Byte[] Option_Array = new Byte[24];

                                //записываем адреса процедур
                                Option_Array[0] = PORTOCOL;
                                Option_Array[1] = PAKET_TO_POWER_MODULE;
                                Option_Array[2] = ANSVER_FOR_POWER_MODULE;
                                Option_Array[3] = Data.IncCounter(Port.ArrayOk[3]);
                                Option_Array[4] = 0x12;
                                Option_Array[5] = COMMAND_SET_CONFIG;
                                Option_Array[6] = (Byte)State.nNumberSh;

                                Option_Array[8] = 0x00;
                                Option_Array[9] = 0x00;
                                Option_Array[15] = 0x00;
                                Option_Array[16] = 0x00;
                                Option_Array[17] = 0x00;
                                Option_Array[19] = 0x00;

                                if (ADDRESS_DEVICE_PU == State.nNumberSh)
                                {
                                  // At the device address, byte 7 is the first cell of the first
                                  // grid, converted to an integer and cast to a byte.
                                  Option_Array[7] = (Byte)Convert.ToInt32(ListDataGrid[FirstColumnDataGridView].Rows[0].Cells[0].Value);
                                  Option_Array[9] = 0x00;
                                  Option_Array[10] = 0x00;
                                  Option_Array[11] = 0x00;
                                  Option_Array[12] = 0x00;
                                  Option_Array[13] = 0x00;
                                  Option_Array[14] = 0x00;
                                }
                                else if (ONLY_GSM_SETTING == State.nNumberSh)
                                {
                                  Option_Array[7] = (Byte)ListData[0];
                                  Option_Array[8] = 0x00;
                                  Option_Array[9] = 0x04;
                                  // The key count is the amount in ListData minus the number of
                                  // key types for device 1. A result above Data.MAX_KEY_PU is
                                  // replaced by that limit. The comparison is made on the byte
                                  // after the cast. The relay count below is handled the same way.
                                  if ((Option_Array[10] = (Byte)(ListData[INDEX_FOR_AMOUNT_KEY_PU] - Data.GetTypeKeyForDevice(1).Count())) > Data.MAX_KEY_PU)
                                  {
                                    // Количество точек безопасности (шлейфов сигнализации) не может быть больше 36!
                                    Option_Array[10] = Data.MAX_KEY_PU;
                                  }
                                  if ((Option_Array[12] = (Byte)(ListData[INDEX_FOR_AMOUNT_RELAY_PU] - Data.GetTypeRelayForDevice(1).Count())) > Data.MAX_RELAY_PU)
                                  {
                                    // Количество управляющих  выходов (реле)  не может быть больше 35!
                                    Option_Array[12] = Data.MAX_RELAY_PU;
                                  }

                                  // Byte 11 holds the relay types counted for device 1, the count
                                  // that is subtracted from the relay amount above.
                                  Option_Array[11] = (Byte)Data.GetTypeRelayForDevice(1).Count();

                                  string strLines = null;
                                  for (int i = MAX_INPUT_LINE_PU; i > 0; i--)
                                  {
                                    if (Data.GetCodeTypeDeviceInputLinePU(i) != 255)
                                    {
                                      strLines += "1";
                                    }
                                    else
                                    {
                                      strLines += "0";
                                    }
                                  }
                                  Option_Array[13] = (Byte)Convert.ToInt32(strLines, 2);

                                  Option_Array[14] = 0x00;
                                }
                                else if (State.nNumberSh >= FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_KEY_PU
                                         && State.nNumberSh < FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_KEY_PU + ((ListData[INDEX_FOR_AMOUNT_KEY_PU] > Data.MAX_KEY_PU) ? Data.MAX_KEY_PU : ListData[INDEX_FOR_AMOUNT_KEY_PU]))
                                {
                                  // Key parameters occupy one address per key column, up to
                                  // ListData's key count capped at Data.MAX_KEY_PU. The column is
                                  // nNumberSh minus the first key address: the first address plus
                                  // 3 gives column 3.
                                  Option_Array[7] = Data.GetCodeTypeKey(State.nNumberSh - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_KEY_PU);
                                  Option_Array[8] = 0x00;
                                  Option_Array[9] = 0x00;

                                  // The cell in row usOffsetForShKeyPU - 1 is cast to bool, so it
                                  // must hold a bool value. True sets 0x20 in byte 10.
                                  Option_Array[10] = (Byte)((bool)ListDataGrid[FiveColumnDataGridView].Rows[State.usOffsetForShKeyPU - 1].Cells[State.nNumberSh - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_KEY_PU].Value ? 0x20 : 0x00);

                                  int nCount = 0;
                                  // Data.CheckGroup returns a bit string and sets nCount. If
                                  // nCount equals the number of input lines whose type is not
                                  // InLoopBP, byte 11 becomes 0xFF; otherwise it holds the parsed
                                  // bit string.
                                  read = Data.CheckGroup(ListDataGrid[FiveColumnDataGridView], 0x01, ref nCount, FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_KEY_PU, State.usOffsetForShKeyPU, 0);

                                  int n = 0;
                                  for (int i = 0; i < Data.COUNT_INPUT_LINE_PU; i++)
                                  {
                                    n += (Data.GetTypeDeviceInputLinePU(i + 1) == TypeDeviceInputLineGMPU.InLoopBP) ? 0 : 1;
                                  }

                                  if (nCount != n)
                                  {
                                    Option_Array[11] = (Byte)Convert.ToInt32(read, 2);
                                  }
                                  else
                                  {
                                    Option_Array[11] = 0xFF;
                                  }

                                  Option_Array[12] = 0x00;
                                  Option_Array[13] = 0x00;
                                  Option_Array[14] = 0x00;

                                  int nDevice = 0;
                                  int nKey = 0;
                                  // The device and key numbers are parsed from the column's header
                                  // text.
                                  Data.GetNumberKeyAndDevicePU(ListDataGrid[FiveColumnDataGridView].Columns[State.nNumberSh - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_KEY_PU].HeaderCell.Value.ToString(), ref nDevice, ref nKey);
                                  if (nDevice > 1)
                                  {
                                    // For devices above 1, sensor numbers are counted along the
                                    // columns. A change of device restarts the count at
                                    // INDEX_SENSOR_125 - 1, and each change of key number adds
                                    // one, so a run of columns with the same device gets
                                    // consecutive numbers.
                                    if (State.nIndexDevice125 != nDevice)
                                    {
                                      State.nIndexDevice125 = nDevice;
                                      State.lIndexSensor125 = INDEX_SENSOR_125 - 1;
                                      m_nOldKey = INDEX_SENSOR_125 - 1;
                                    }

                                    if (m_nOldKey != nKey)
                                    {
                                      m_nOldKey = nKey;
                                      State.lIndexSensor125++;
                                    }

                                    // The device byte is nDevice + 0x31: device 2 gives 0x33. The
                                    // sensor number goes into byte 16.
                                    Option_Array[15] = (Byte)(nDevice + 0x30 + 1);
                                    Option_Array[16] = (Byte)State.lIndexSensor125;
                                  }
                                  else
                                  {
                                    // Setting -1 here makes the next column with a device above 1
                                    // restart the sensor count.
                                    State.nIndexDevice125 = -1;
                                  }
                                }
                                else if (State.nNumberSh >= FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU
                                         && State.nNumberSh < FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU + ((ListData[INDEX_FOR_AMOUNT_RELAY_PU] > Data.MAX_RELAY_PU) ? Data.MAX_RELAY_PU : ListData[INDEX_FOR_AMOUNT_RELAY_PU]))
                                {
                                  // Relay parameters follow the same addressing as keys, capped at
                                  // Data.MAX_RELAY_PU. Bytes 8 and 9 come from grid rows 8 and 9
                                  // as decimal text, and an empty cell is written back to the grid
                                  // as 0 so the grid matches what was sent.
                                  Option_Array[7] = Data.GetCodeTypeRelay(State.nNumberSh - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU);

                                  if (!String.IsNullOrEmpty(ListDataGrid[FourColumnDataGridView].Rows[8].Cells[State.nNumberSh - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU].Value?.ToString()))
                                  {
                                    Option_Array[8] = (Byte)Convert.ToInt32(ListDataGrid[FourColumnDataGridView].Rows[8].Cells[State.nNumberSh - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU].Value.ToString(), 10);
                                  }
                                  else
                                  {
                                    Option_Array[8] = 0;

                                    ListDataGrid[FourColumnDataGridView].Rows[8].Cells[State.nNumberSh - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU].Value = 0;
                                  }

                                  if (!String.IsNullOrEmpty(ListDataGrid[FourColumnDataGridView].Rows[9].Cells[State.nNumberSh - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU].Value?.ToString()))
                                  {
                                    Option_Array[9] = (Byte)Convert.ToInt32(ListDataGrid[FourColumnDataGridView].Rows[9].Cells[State.nNumberSh - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU].Value.ToString(), 10);
                                  }
                                  else
                                  {
                                    Option_Array[9] = 0;

                                    ListDataGrid[FourColumnDataGridView].Rows[9].Cells[State.nNumberSh - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU].Value = 0;
                                  }

                                  // Row 7 of the relay column is cast to bool. True sets 0x20 in
                                  // byte 10.
                                  Option_Array[10] = (Byte)((bool)ListDataGrid[FourColumnDataGridView].Rows[7].Cells[State.nNumberSh - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU].Value ? 0x20 : 0x00);

                                  int nCount = 0;
                                  read = Data.CheckGroup(ListDataGrid[FourColumnDataGridView], 0x01, ref nCount, FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU, State.usOffsetForShReleayPU, 0);
                                  // Unlike the key branch, the relay mask has no 0xFF case: byte
                                  // 11 is always the parsed bit string.
                                  Option_Array[11] = (Byte)Convert.ToInt32(read, 2);

                                  Option_Array[12] = 0x00;
                                  Option_Array[13] = 0x00;
                                  Option_Array[14] = 0x00;

                                  int nDevice = 0;
                                  int nRelay = 0;
                                  // The relay branch numbers sensors the same way and shares
                                  // nIndexDevice125, lIndexSensor125 and m_nOldKey with the key
                                  // branch. A device change between the two kinds of column
                                  // restarts the count.
                                  Data.GetNumberRelayAndDevicePU(ListDataGrid[FourColumnDataGridView].Columns[State.nNumberSh - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU].HeaderCell.Value.ToString(), ref nDevice, ref nRelay);
                                  if (nDevice > 1)
                                  {
                                    if (State.nIndexDevice125 != nDevice)
                                    {
                                      State.nIndexDevice125 = nDevice;
                                      State.lIndexSensor125 = INDEX_SENSOR_125 - 1;
                                      m_nOldKey = INDEX_SENSOR_125 - 1;
                                    }

                                    if (m_nOldKey != nRelay)
                                    {
                                      m_nOldKey = nRelay;
                                      State.lIndexSensor125++;
                                    }

                                    Option_Array[15] = (Byte)(nDevice + 0x30 + 1);
                                    Option_Array[16] = (Byte)State.lIndexSensor125;
                                  }
                                  else
                                  {
                                    State.nIndexDevice125 = -1;
                                  }
                                }
                                else if (State.nNumberSh >= FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_INPUT_LINE_PU
                                         && State.nNumberSh < 149)
                                {
                                  int first = 127;
                                  int last = 129;
                                  Option_Array[9] = (Byte)(0x33 + (State.nNumberSh - last));

                                  if (State.nNumberSh >= 137 && State.nNumberSh < 148)
                                  {
                                    first = 128;
                                  }
                                  else if (State.nNumberSh == 148)
                                  {
                                    first = 148;
                                    Option_Array[9] = 0x46;
                                    Option_Array[11] = 0xFF;
                                    Option_Array[12] = 0xFF;
                                    Option_Array[13] = 0xFF;
                                    Option_Array[14] = 0xFF;
                                  }
                                  else
                                  {
                                    Option_Array[15] = 0x03;
                                  }

                                  // Byte 7 is the line's type code. 255 marks an unused line, and
                                  // an unused line takes the zeroing branch below.
                                  Option_Array[7] = Data.GetCodeTypeDeviceInputLinePU(State.nNumberSh - first);

                                  if (Option_Array[7] != 255)
                                  {
                                    Option_Array[8] = Data.GetCodeSubTypeDeviceInputLinePU(State.nNumberSh - first);

                                    // Byte 10 is 0x00 for an InLoopBP line and 0x1C for any other
                                    // type in use.
                                    Option_Array[10] = (Byte)((Data.GetTypeDeviceInputLinePU(State.nNumberSh - first) == TypeDeviceInputLineGMPU.InLoopBP) ? 0x00 : 0x1c);                                    

                                    if ((Data.GetTypeDeviceInputLinePU(State.nNumberSh - first) == TypeDeviceInputLineGMPU.InAlphaBP)
                                      || (Data.GetTypeDeviceInputLinePU(State.nNumberSh - first) == TypeDeviceInputLineGMPU.InAlpha)) 
                                    {
                                      // For InAlpha and InAlphaBP lines, byte 9 is cleared except
                                      // at address 148, and byte 10 becomes 0x04: neither type is
                                      // InLoopBP, so the inner test always gives 0x04.
                                      if (State.nNumberSh != 148)
                                      {
                                        Option_Array[9] = 0x00;
                                      }
                                    
                                      Option_Array[10] = (Byte)((Data.GetTypeDeviceInputLinePU(State.nNumberSh - first) == TypeDeviceInputLineGMPU.InLoopBP) ? 0x00 : 0x04); 
                                    }                                    
                                  }
                                  else
                                  {
                                    // For an unused line, bytes 8 to 14 are zeroed. At address 148
                                    // this also replaces the 0x46 and 0xFF values set above.
                                    Option_Array[8] = 0x00;
                                    Option_Array[9] = 0x00;
                                    Option_Array[10] = 0x00;
                                    Option_Array[11] = 0x00;
                                    Option_Array[12] = 0x00;
                                    Option_Array[13] = 0x00;
                                    Option_Array[14] = 0x00;
                                  }
                                }
                                else if (State.nNumberSh >= FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_NUMBER_TELEPHONE_PU
                                         && State.nNumberSh < FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_NUMBER_TELEPHONE_PU + 8)
                                {
                                  // Phone-number addresses cover eight columns of row 0 in the
                                  // telephone grid, one number per address.
                                  DataGridView dgw = ListDataGrid[Data.INDEX_FOR_TELEPHONE_SETTING_GRIDVIEW];
                                  read = null;
                                  String str_number = null;

                                  //номер
                                  TelefonEditControl.Telefon telefon_number = dgw.Rows[0].Cells[State.nNumberSh - FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_NUMBER_TELEPHONE_PU].Value as TelefonEditControl.Telefon;
                                  if (null != telefon_number)
                                  {
                                    str_number = telefon_number.Number;

                                    // Dashes are removed by changing the Telefon object in the
                                    // grid itself, one dash per pass, and the text saved in
                                    // str_number is put back afterwards. Worked example: "12-34"
                                    // becomes "1234", which is sent as four ASCII bytes at indexes
                                    // 7 to 10.
                                    while (true)
                                    {
                                      int n = telefon_number.Number.IndexOf("-");
                                      if (-1 == n)
                                      {
                                        break;
                                      }

                                      read = telefon_number.Number.Remove(n, 1);
                                      telefon_number.Number = read;
                                    }

                                    Byte[] Str = System.Text.Encoding.ASCII.GetBytes(telefon_number.Number);
                                    for (int i = 0; i < Str.Length; i++)
                                    {
                                      Option_Array[7 + i] = Str[i];
                                    }
                                    telefon_number.Number = str_number;
                                  }
                                }
                                else if (State.nNumberSh >= FIRST_ADDRESS_READ_PARAMETERS_CONTROL_TELEPHONE_PU
                                        && State.nNumberSh < FIRST_ADDRESS_READ_PARAMETERS_CONTROL_TELEPHONE_PU + 8)
                                {
                                  // The control flags for the eight telephones come as bit strings
                                  // from Data and are parsed into bytes 7 (settings) and 8
                                  // (channel). An empty string leaves the byte 0.
                                  DataGridView dgw = ListDataGrid[Data.INDEX_FOR_TELEPHONE_SETTING_GRIDVIEW];
                                  read = Data.GetSettngSMS(TypeDeviceGM.PU, dgw, Data.OFFSET_FOR_SETTING_PARAMETERS_CONTROL_TELEPHONE, State.nNumberSh - FIRST_ADDRESS_READ_PARAMETERS_CONTROL_TELEPHONE_PU);
                                  if (!String.IsNullOrEmpty(read))
                                  {
                                    Option_Array[7] = (Byte)Convert.ToInt32(read, 2);
                                  }

                                  //канал
                                  read = Data.GetKanal(TypeDeviceGM.PU, dgw, Data.OFFSET_FOR_SETTING_CHANNEL_CONTROL_TELEPHONE, State.nNumberSh - FIRST_ADDRESS_READ_PARAMETERS_CONTROL_TELEPHONE_PU);
                                  if (!String.IsNullOrEmpty(read))
                                  {
                                    Option_Array[8] = (Byte)Convert.ToInt32(read, 2);
                                  }

                                  Option_Array[9] = 0x00;

                                  int nStart = FIRST_ADDRESS_READ_PARAMETERS_CONTROL_TELEPHONE_PU;
                                  int nCount = 5;
                                  int nOnGroup = 0;
                                  // The same group check on the telephone grid runs twice from the
                                  // same start, with 5 and then 20 as its fifth argument. The
                                  // results go into bytes 11 and 15.
                                  read = Data.CheckGroup(dgw, 0x01, ref nOnGroup, nStart, nCount, 0);
                                  Option_Array[11] = (Byte)Convert.ToInt32(read, 2);

                                  Option_Array[12] = 0x00;
                                  Option_Array[13] = 0x00;
                                  Option_Array[14] = 0x00;

                                  nCount = 20;
                                  nOnGroup = 0;
                                  read = Data.CheckGroup(dgw, 0x01, ref nOnGroup, nStart, nCount, 0);
                                  Option_Array[15] = (Byte)Convert.ToInt32(read, 2);

                                  Option_Array[16] = 0x00;
                                  Option_Array[17] = 0x00;
                                  Option_Array[18] = 0x00;
                                }
                                else if (State.nNumberSh == FIRST_ADDRESS_READ_PARAMETERS_LIMIT_THRESHOLD_PU)
                                {
                                  // Grid 8 holds the limit text in row 0, the limit value in row 1
                                  // and the SMS names from row 2 on.
                                  DataGridView dgw = ListDataGrid[8];

                                  ItemsLog Limit;

                                  // An empty limit cell is converted as "0". The converted value
                                  // is sent low byte first in bytes 7 and 8.
                                  if (dgw.Rows[1].Cells[0].Value == null)
                                  {
                                    Limit = Data.ConvertLimitTextToByte("0");
                                  }
                                  else
                                  {
                                    Limit = Data.ConvertLimitTextToByte(dgw.Rows[1].Cells[0].Value.ToString());
                                  }

                                  Option_Array[7] = (Byte)Limit.low;
                                  Option_Array[8] = (Byte)Limit.higt;

                                  if (null != dgw.Rows[0].Cells[0].Value)
                                  {
                                    // The limit text is encoded with Data.ENCODING_MODULE and
                                    // written from byte 9 onward.
                                    Byte[] Str = System.Text.Encoding.GetEncoding(Data.ENCODING_MODULE).GetBytes(dgw.Rows[0].Cells[0].Value.ToString());
                                    for (int i = 0; i < Str.Length; i++)
                                    {
                                      Option_Array[9 + i] = Str[i];
                                    }
                                  }
                                }
                                else if (State.nNumberSh >= FIRST_ADDRESS_READ_TEXT_NAME_TELEPHONE_PU
                                         && State.nNumberSh < FIRST_ADDRESS_READ_TEXT_NAME_TELEPHONE_PU + 9)
                                {
                                  DataGridView dgw = ListDataGrid[8];
                                  // The name row is the address offset plus 2, which steps over
                                  // the two limit rows: the first name address reads row 2.
                                  if (dgw.Rows[State.nNumberSh - FIRST_ADDRESS_READ_TEXT_NAME_TELEPHONE_PU + 2].Cells[0].Value != null)
                                  {
                                    Byte[] Str = System.Text.Encoding.GetEncoding(Data.ENCODING_MODULE).GetBytes(dgw.Rows[State.nNumberSh - FIRST_ADDRESS_READ_TEXT_NAME_TELEPHONE_PU + 2].Cells[0].Value.ToString());
                                    for (int i = 0; i < Str.Length; i++)
                                    {
                                      Option_Array[7 + i] = Str[i];
                                    }
                                  }
                                }
                                else
                                {
                                  // Addresses outside every range send only the header, with the
                                  // payload left zero.
                                  Option_Array[10] = 0x00;
                                  Option_Array[11] = 0x00;
                                  Option_Array[12] = 0x00;
                                  Option_Array[13] = 0x00;
                                  Option_Array[14] = 0x00;
                                }

                                // These zeros are written after every branch, so they replace
                                // anything a branch put at bytes 18 and 20 to 23. Byte 23 is then
                                // overwritten by the checksum.
                                Option_Array[18] = 0x00;
                                Option_Array[20] = 0x00;
                                Option_Array[21] = 0x00;
                                Option_Array[22] = 0x00;
                                Option_Array[23] = 0x00;

                                Data.UpdateText(ReadConfig.label1, str, TypWindows.Stuff_ReadData, null);

                                // This is a resend guard. A frame goes out only when the address
                                // differs from the last one recorded, or after more than 10
                                // accepted frames without a send. Worked example: address 50 is
                                // sent and m_lCounter reset to 0; the next ten frames raise it to
                                // 10 and send nothing; at the eleventh it reaches 11, the guard is
                                // cleared and the frame is sent again.
                                m_lCounter++;
                                if (m_lCounter > 10)
                                {
                                  State.nSaveOldStateIndexDevice125 = -1;
                                }

                                Option_Array[23] = Data.GetCrc(Option_Array);
                                if (serialPort1.IsOpen
                                 && State.nSaveOldStateIndexDevice125 != State.nNumberSh)
                                {
                                  serialPort1.Write(Option_Array, 0, Option_Array.Length);
                                  m_lCounter = 0;
                                }

                                //увеличиваем счетчик защита от повторного помещения в очередь чтения
                                State.nSaveOldStateIndexDevice125 = State.nNumberSh;
                              }
                            }//if (State.bSaveConfig)              

                            //было нажато reset
                            if (State.bDefaultConfig || State.bResstDevice)
                            {
                              // A reset or default-configuration request is sent once: both flags
                              // are cleared after the send.
                              if (bAccepted)
                              {
                                //сообщение
                                Byte[] Array_RESET = new Byte[7];
                                // Data.SetDefaultReset fills the 7-byte frame using the received
                                // counter. Byte 3 is then replaced by Data.IncCounter of that
                                // counter, as in every other reply.
                                Data.SetDefaultReset(ref Array_RESET, Port.ArrayOk[3]);
                                Array_RESET[3] = Data.IncCounter(Port.ArrayOk[3]);
                                Array_RESET[6] = Data.GetCrc(Array_RESET);

                                //запись в порт                                
                                if (serialPort1.IsOpen)
                                {
                                  serialPort1.Write(Array_RESET, 0, Array_RESET.Length);
                                }

                                if (State.bResstDevice)
                                {//очистка журнала
                                  // When the reset follows a key save, the dialog shows the
                                  // log-clear text with the record count and the success state.
                                  Data.UpdateText(ReadConfig.label1, State.lShowRecord.ToString(), TypWindows.ClearLog, null);
                                  Control.DialogForm(ReadConfig, StatusDialog.IsOK, "", ReadConfig.button1, null, null);
                                }

                                State.bDefaultConfig = false;
                                State.bResstDevice = false;
                              }
                            }

                            //проверка раннее добавленного объекта при помощи GSM
                            if (State.bGetInfoSystem)
                            {
                              if (bAccepted)
                              {
                                // The system-info frame copies byte 1 from Port.ArrayOk and keeps
                                // the byte 3 that SetDefaultReset set. This block does not clear
                                // bGetInfoSystem, so the frame is sent for each accepted frame
                                // while the flag is set.
                                Byte[] Array_RESET = new Byte[7];
                                Data.SetDefaultReset(ref Array_RESET, Port.ArrayOk[3]);
                                Array_RESET[1] = Port.ArrayOk[1];
                                Array_RESET[6] = Data.GetCrc(Array_RESET);

                                //запись в порт                                
                                if (serialPort1.IsOpen)
                                {
                                  serialPort1.Write(Array_RESET, 0, Array_RESET.Length);
                                }
                              }
                            }

                            if (ReadInfo.Count > 0)
                            {
                              // The handled frame is dropped only here, after every block has run.
                              // m_bParseMore stays true, so the loop goes on to any frame behind
                              // it.
                              ReadInfo.RemoveRange(0, nLen + 6);
                            }
                          }//if (nLen + 6 <= ReadInfo.Count)
                          else
                          {
                            // The frame is not complete yet. Parsing stops and the buffered bytes
                            // wait for the next event.
                            m_bParseMore = false;
                            continue;
                          }
                        }//if (ReadInfo[4] >= 0)
                        else
                        {
                          m_bParseMore = false;
                          continue;
                        }
                      }//if (ReadInfo.Count > 4)
                      else
                      {
                        m_bParseMore = false;
                        continue;
                      }
                    }//if (0 == ReadInfo[2])
                    else
                    {
                      if (ReadInfo.Count > 2)
                      {
                        // When the third byte is PORTOCOL, only the first two bytes are dropped,
                        // so that byte becomes the new head. Otherwise three bytes are dropped.
                        // Either way, parsing goes on with the bytes that follow.
                        if (ReadInfo[2] == PORTOCOL)
                        {
                          ReadInfo.RemoveRange(0, 2);
                        }
                        else
                        {
                          if (ReadInfo[2] != 0)
                          {
                            ReadInfo.RemoveRange(0, 3);
                          }
                        }
                      }

                      continue;
                    }//else (0 != ReadInfo[2])
                  }//if (ReadInfo.Count > 2)
                  else
                  {
                    m_bParseMore = false;
                    continue;
                  }
                }
                else
                {
                  // A frame of another type is skipped whole once its length byte can be read,
                  // which needs 6 bytes. Worked example: length 10 needs 16 bytes. If fewer are
                  // buffered, the whole buffer is cleared, including any bytes that follow.
                  if (ReadInfo.Count >= 6)
                  {
                    int nPaketLen = ReadInfo[4];

                    if (ReadInfo.Count >= 6 + nPaketLen)
                    {
                      ReadInfo.RemoveRange(0, nPaketLen + 6);
                    }
                    else
                    {
                      ReadInfo.Clear();
                      m_bParseMore = false;
                    }
                  }
                  else
                  {
                    m_bParseMore = false;
                  }
                }//если пакет не для этой программы
              }//if (ReadInfo.Count > 1)
              else
              {
                m_bParseMore = false;
              }
            }
            else //нет 170 в начале
            {
              // Bytes before a PORTOCOL byte are dropped one per pass while m_bParseMore stays
              // true.
              if (ReadInfo.Count > 0)
              {
                ReadInfo.RemoveAt(0);
              }
              else
              {
                m_bParseMore = false;
              }
            }
          }//if (ReadInfo.Count > 0)
          else
          {
            // The buffer is empty, so the loop ends and the handler returns.
            m_bParseMore = false;
          }

        } while (m_bParseMore);

      }
      catch (Exception exp)
      {
        // The error is logged and the handler returns. ReadInfo keeps whatever was not removed,
        // and the next DataReceived event starts parsing from its head.
        CError.WriteErrorFile(exp, true);
      }

    }//void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)   

    /// <summary>
    /// Поток контроля связи: раз в 250 мс считает опрос без принятых байтов и показывает в
    /// строке состояния, есть ли связь с прибором. Завершается, когда окно закрывается.
    /// </summary>
    private void Transmission(object form)
    {
      // The form passed in is used for the handle checks and BeginInvoke below. The counters and
      // the port are read through this instance's fields.
      Form1 main = (Form1)form;
      while (true)
      {
        // The same stop flag and lock as in the receive handler. Returning here ends the loop.
        Monitor.Enter(lockerStop);
        bool bStop = m_bStop;
        Monitor.Exit(lockerStop);
        if (bStop)
        {
          return;
        }

        bool bOpen = serialPort1.IsOpen;
        bool bLink = false;
        Monitor.Enter(locker);
        // A closed port zeroes both counters, so after it reopens the indicator shows no link
        // until an answer frame arrives.
        if (!bOpen)
        {
          nCountConnecting = 0;
          nCountNotConnecting = 0;
        }
        else
        {
          // Две секунды без байтов от прибора - связи нет, кадры считаются заново.
          nCountNotConnecting++;
          if (nCountNotConnecting > 8)
          {
            nCountConnecting = 0;
          }

          // The link counts as up only after at least one answer frame since the last reset of
          // nCountConnecting.
          bLink = nCountConnecting > 0;
        }

        Monitor.Exit(locker);

        // There are three texts: port closed, link up and no link. Green is used only for a
        // working link; a closed port is shown in red like no link.
        string text = !bOpen ? "Порт закрыт" : bLink ? "Связь с прибором есть" : "Нет связи";
        System.Drawing.Color color = bLink ? System.Drawing.Color.FromArgb(0, 128, 0) : System.Drawing.Color.FromArgb(255, 0, 0);
        try
        {
          // BeginInvoke posts the update to the UI thread without waiting. The delegate uses the
          // text and color already computed here, so it reads no shared counter.
          if (main.IsHandleCreated && !main.IsDisposed)
          {
            main.BeginInvoke((MethodInvoker)delegate
            {
              toolStripStatusLabel5.Text = text;
              toolStripStatusLabel5.ForeColor = color;
            });
          }
        }
        catch (InvalidOperationException)
        {
          // окно закрылось между проверкой и вызовом
        }

        // The 250 ms period sets the length of each tick that the no-link count is measured in.
        Thread.Sleep(250);
      }
    }
    #endregion События формы
  }//Form1
}
