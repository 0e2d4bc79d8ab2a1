namespace PU
{
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using System.Windows.Forms;
  using System.Diagnostics;
  using System.Reflection;
  using System.Drawing;
  using System.IO;
  using PassportEditControl;
  using TelefonEditControl;
  using Base;
  using BaseWinForm;

  /// <summary>
  /// Класс Form1
  /// </summary>
  public partial class Form1 : Form
  {
    /// <summary>
    /// Строковая версия файла
    /// </summary>
    private string m_strVersion = string.Empty;

    /// <summary>
    /// Расположение файла
    /// </summary>
    private string m_strPathFile = string.Empty;

    /// <summary>
    /// Имя для сохранения файла конфигурации
    /// </summary>
    private string m_strSaveName = string.Empty;

    /// <summary>
    /// Переменная для загрузки/сохранения настроек из файла конфигурации
    /// </summary>
    private CReadAndSaveConfig SaveConfig = new CReadAndSaveConfig();

    /// <summary>
    /// Переменная интерфейса
    /// </summary>
    private Interface Control = new BaseWinForm.Interface();

    /// <summary>
    /// Если TRUE разбор принятых байтов продолжается
    /// </summary>
    private bool m_bParseMore = true;
    
    /// <summary>
    /// Размер таблицы SH
    /// </summary>
    private int m_CountSH = 6;
    
    /// <summary>
    /// Размер таблицы Relay
    /// </summary>
    private int m_CountRelay = 3;

    /// <summary>
    /// Размер таблицы MainRelay
    /// </summary>
    private int m_CountMainRelay = 3;

    /// <summary>
    /// Размер таблицы Key
    /// </summary>
    private int m_CountKey = 4;

    /// <summary>
    /// Предыдущий выбраный список 
    /// </summary>
    private int m_nOldKey = -1;

    private LightComPort Light = LightComPort.Adapter;

    /// <summary>
    /// Данные прибора
    /// </summary>
    private ReadData Data;

    /// <summary>
    /// Порты и кадр подтверждения
    /// </summary>
    private CConfigPort Port;

    /// <summary>
    /// Принятые и еще не разобранные байты
    /// </summary>
    private List<byte> ReadInfo;

    /// <summary>
    /// Таблицы: индекс - номер таблицы минус один
    /// </summary>
    private List<DataGridView> ListDataGrid;

    /// <summary>
    /// Размеры таблиц (порядок - в конструкторе)
    /// </summary>
    private List<int> ListData;

    private CFindDescriptio Descrip;

    /// <summary>
    /// Окно чтения и записи настроек
    /// </summary>
    private DialogMessage ReadConfig;

    /// <summary>
    /// Окно чтения журнала
    /// </summary>
    private DialogMessage LogDialog;

    private Form1 m_form;

    /// <summary>
    /// Поток контроля связи
    /// </summary>
    private Thread ThDataTransmission;

    private object locker = new object();
    private object lockerStop = new object();

    /// <summary>
    /// Если TRUE прием остановлен (окно закрывается)
    /// </summary>
    private bool m_bStop = false;

    /// <summary>
    /// Принятые кадры и опросы потока связи без принятых байтов
    /// </summary>
    private int nCountConnecting = 0;
    private int nCountNotConnecting = 0;

    private long m_lCounter = 0;
    private int m_RowIndex = -1;
    private int m_ColumnIndex = -1;
    private bool m_bResizeUser = false;
    private int m_nSplitPixel = 200;
    private int m_CountMoreRelay = 0;
    private int m_CountKeyBoard = 0;
    private int m_CountPortAccess = 0;

    /// <summary>
    /// Если TRUE таймер передает принятые байты обработчику приема
    /// </summary>
    private bool m_bTimerRead = false;

    private delegate void OnToolStrip(ToolStrip toolStrip, string moreText, Form1 form, int nIndex);

    private const byte PORTOCOL = ReadData.PORTOCOL;
    private const byte ANSVER_FOR_POWER_MODULE = ReadData.ANSVER_FOR_POWER_MODULE;
    private const byte SERVER_POWER_MODULE = ReadData.SERVER_POWER_MODULE;
    private const byte PAKET_TO_POWER_MODULE = ReadData.PAKET_TO_POWER_MODULE;
    private const byte CHECK_SYMBOLS = ReadData.CHECK_SYMBOLS;
    private const byte LENGH_ONE_WINPU = 3;
    private const byte COMMAND_GET_CONFIG = ReadData.COMMAND_GET_CONFIG;
    private const byte COMMAND_SET_CONFIG = ReadData.COMMAND_SET_CONFIG;
    private const byte COMMAND_GET_TOUCH_MEMORY = ReadData.COMMAND_GET_TOUCH_MEMORY;
    private const byte COMMAND_SET_TOUCH_MEMORY_KEY = ReadData.COMMAND_SET_TOUCH_MEMORY_KEY;
    private const byte COMMAND_DELETE_TOUCH_MEMORY = ReadData.COMMAND_DELETE_TOUCH_MEMORY;
    private const byte COMMAND_GET_NEW_LOG = ReadData.COMMAND_GET_NEW_LOG;
    private const byte COMMAND_TIME = ReadData.COMMAND_TIME;
    private const int ADDRESS_DEVICE_PU = ReadData.ADDRESS_DEVICE_PU;
    private const int ONLY_GSM_SETTING = ReadData.ONLY_GSM_SETTING;
    private const int FirstColumnDataGridView = 0;
    private const int ThreeColumnDataGridView = 3;
    private const int FourColumnDataGridView = 4;
    private const int FiveColumnDataGridView = 5;
    private const int INDEX_FOR_AMOUNT_RELAY_PU = 1;
    private const int INDEX_FOR_AMOUNT_KEY_PU = 4;
    private const int NUMBER_KEY_PU = 36;
    private const int NUMBER_RELAY_PU = 35;
    private const int MAX_INPUT_LINE_PU = 8;
    private const int INDEX_SENSOR_125 = 1;
    private const int FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_KEY_PU = ReadData.FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_KEY_PU;
    private const int FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU = ReadData.FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_RELAY_PU;
    private const int FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_INPUT_LINE_PU = ReadData.FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_INPUT_LINE_PU;
    private const int FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_NUMBER_TELEPHONE_PU = ReadData.FIRST_ADDRESS_READ_CONSEQUENTIAL_PARAMETERS_NUMBER_TELEPHONE_PU;
    private const int FIRST_ADDRESS_READ_PARAMETERS_CONTROL_TELEPHONE_PU = ReadData.FIRST_ADDRESS_READ_PARAMETERS_CONTROL_TELEPHONE_PU;
    private const int FIRST_ADDRESS_READ_PARAMETERS_LIMIT_THRESHOLD_PU = ReadData.FIRST_ADDRESS_READ_PARAMETERS_LIMIT_THRESHOLD_PU;
    private const int FIRST_ADDRESS_READ_TEXT_NAME_TELEPHONE_PU = ReadData.FIRST_ADDRESS_READ_TEXT_NAME_TELEPHONE_PU;

    #region Конструктор, деструктор

    /// <summary>
    /// Конструктор
    /// </summary>
    public Form1()
    {
      InitializeComponent();

      // записываем путь
      if (System.Windows.Forms.Application.StartupPath[System.Windows.Forms.Application.StartupPath.Length - 1] == '\\')
      {
        // добавляем свойство для определения пути
        Base.State.strPath_Direct = System.Windows.Forms.Application.StartupPath;
      }
      else
      {
        Base.State.strPath_Direct = System.Windows.Forms.Application.StartupPath + '\\'; 
      }

      CReadAndSaveConfig ReadSave = new CReadAndSaveConfig();

      // Window size and splitter position are restored from Config.ini before any grid is built.
      ReadSave.PathIniFile(Base.State.strPath_Direct + "Config.ini");
      ReadSave.ReadSizeDialog(this);
      ReadSave.ReadSizeSpliter(ref splitContainer1);

      m_form = this;

      // The port list is marked once before it is filled and again below, after the ini path
      // changes.
      Control.LightListComPort(this, toolStripComboBox1, LightComPort.Adapter);

      Data = new Base.ReadData(TypeDeviceGM.ПУ);

      // SaveConfig is pointed at TypeProgramm.cn and the program type is read here. This must come
      // before CConfigPort is built and before the program type checks below, because all of
      // them use GetTypeProgram().
      SaveConfig.PathIniFile(Base.State.strPath_Direct + "TypeProgramm.cn");
      SaveConfig.ReadTypeProgram();

      // The version is taken from this assembly and written to the ini file. It is also used in
      // the window title and stored in m_strVersion below.
      Base.CSettingProgramm.SetVersionProgramm(Assembly.GetExecutingAssembly().GetName().Version.ToString());
      SaveConfig.SaveIniFileVersion(Base.CSettingProgramm.GetVersionProgramm());

      this.Text = "ГМПУv2-Конфигуратор " + Base.CSettingProgramm.GetVersionProgramm() + "   " + Base.CSettingProgramm.GetNameTypeText(false);

      SaveConfig.SaveIniFileNameProgramm("GМPU-Config ");                                      // для текста
      SaveConfig.SaveIniFileTypeProgramm(TypeDeviceGM.ПУ.ToString());

      // Element 0 of GetCommandLineArgs is the program path. Its file name without extension is
      // saved as the product name.
      string[] args = Environment.GetCommandLineArgs();
      if (args.Length > 0)
      {
        SaveConfig.SaveIniFileProductName(Path.GetFileNameWithoutExtension(args[0]));          // для Key.ini
      }

      // A leftover Copy.exe is removed on each start.
      if (File.Exists("Copy.exe"))
      {
        File.Delete("Copy.exe");
      }

      // A pending update flag is cleared once the program has started.
      if (Base.CSettingProgramm.GetUpdateSoft() == true)
      {
        SaveConfig.SaveUpdateSoft(false);
      }

      ReadInfo = new List<byte>();

      ListDataGrid = new List<DataGridView>();
      ListData = new List<int>();
      Descrip = new CFindDescriptio();

      Port = new CConfigPort(Base.CSettingProgramm.GetTypeProgram());
      Port.GetSystemNameCom();
      
      for (int i = 0; i < Port.CountPort(); i++)
      {
        string strNameCOM = null;
        if (Port.SearchNameComPort(i, ref strNameCOM))
        {
          toolStripComboBox1.Items.Add(strNameCOM);
        }
      }

      // The first port is selected only if a PC adapter was found, or, when all ports are shown,
      // if any port exists. Otherwise nothing is selected.
      if (Port.CountPortPK() > 0)
      {
        toolStripComboBox1.SelectedIndex = 0;
      }

      if (Base.CSettingProgramm.bShowAllPort == true)
      {
        if (Port.CountPort() > 0)
        {
          toolStripComboBox1.SelectedIndex = 0;
        }
      }

      if (Port.CountPortPK() > 0)
      {
        Control.ShowListComPort(this, toolStripComboBox1);
      }      
      
      // DropDownList is set after the list is filled, so the user can only pick a listed port and
      // cannot type one.
      toolStripComboBox1.DropDownStyle = ComboBoxStyle.DropDownList;

      // Later SaveConfig calls use 1.ini, not TypeProgramm.cn. Any SaveConfig write placed below
      // this line goes to a different file than the writes above it.
      SaveConfig.PathIniFile(Base.State.strPath_Direct + "1.ini");
      Control.LightListComPort(this, toolStripComboBox1, LightComPort.Adapter);
      toolStripButton1.Image = imageList1.Images[0];
      
      // Table sizes are added in a fixed order: 0 SH, 1 Relay, 2 MainRelay, 3 MoreRelay, 4 Key, 5
      // KeyBoard, 6 PortAccess. A reader of ListData depends on this index order.
      ListData.Add(m_CountSH);
      ListData.Add(m_CountRelay);
      ListData.Add(m_CountMainRelay);
      ListData.Add(m_CountMoreRelay);
      ListData.Add(m_CountKey);
      ListData.Add(m_CountKeyBoard);
      ListData.Add(m_CountPortAccess);

      // создаем столбцы
      DataGridViewTextBoxColumn[] col = new DataGridViewTextBoxColumn[1];

      for (int i = 0; i < 1; i++)
      {
        col[i] = new DataGridViewTextBoxColumn();
        if (i == 0)
        {
          col[i].HeaderText = "Адрес прибора";
          col[i].Name = "Device";
        }
      }

      dataGridView1.Columns.AddRange(col);

      // создаем строки
      DataGridViewRow row;

      for (int k = 0; k < 1; k++)
      {
        row = new DataGridViewRow();

        for (int k1 = 0; k1 < 1; k1++)
        {
          DataGridViewComboBoxCell ComboBoxCell = new DataGridViewComboBoxCell();

          // Unit addresses run from 0 to 30 (31 items) and default to "0".
          for (int k2 = 0; k2 < 31; k2++)
          {
            ComboBoxCell.Items.Add(k2.ToString());
          }

          ComboBoxCell.Value = "0";
          row.Cells.Add(ComboBoxCell);
        }

        dataGridView1.Rows.Add(row);
      }

      // ListDataGrid is filled in a fixed order, dataGridView1 through dataGridView9, so a grid's
      // list index is its number minus one. Moving an Add changes those indexes.
      ListDataGrid.Add(dataGridView1);

      // создаем столбцы
      DataGridViewTextBoxColumn[] col2 = new DataGridViewTextBoxColumn[1];

      for (int i = 0; i < 1; i++)
      {
        col2[i] = new DataGridViewTextBoxColumn();
        if (i == 0)
        {
          col2[i].HeaderText = "Устройства";
          col2[i].Name = "Device";
        }
      }

      dataGridView2.Columns.AddRange(col2);

      // создаем столбец и ряды
      // создаем столбцы
      for (int i = 0; i < 20; i++)
      {
        row = new DataGridViewRow();

        for (int j = 0; j < 1; j++)
        {
          // Every unit line is first set to ПУС, then overwritten for row 0 (ПУ) and row 1 (ПЦН)
          // below.
          Data.SetTypeDeviceInputLinePU(i, TypeDeviceInputLineGMPU.ПУС);

          DataGridViewComboBoxCell ComboBoxCell = new DataGridViewComboBoxCell();

          // Row 0 is the panel itself and offers only item 0 or ПК. Rows 1-8 offer items 1 and 2;
          // row 1 defaults to item 1 as ПЦН, and rows 2-8 also allow ПК and default to it. Rows
          // 9-19 offer 0, Сирена, БРО, Клавиатура or ПК and default to ПК.
          if (i == 0)
          {
            Data.SetTypeDeviceInputLinePU(i, TypeDeviceInputLineGMPU.ПУ);

            ComboBoxCell.Items.Add(DescriptionTypDevice.NameTypeDevicePU[0]);
            ComboBoxCell.Items.Add(DescriptionTypDevice.NameTypeDevicePU[(int)TypeSubTypeDevicePU.ПК]);
            ComboBoxCell.Value = DescriptionTypDevice.NameTypeDevicePU[0];
            row.Cells.Add(ComboBoxCell);
          }
          else if (i > 0 && i < 9)
          {
            ComboBoxCell.Items.Add(DescriptionTypDevice.NameTypeDevicePU[1]);
            ComboBoxCell.Items.Add(DescriptionTypDevice.NameTypeDevicePU[2]);

            if (i == 1)
            {
              Data.SetTypeDeviceInputLinePU(i, TypeDeviceInputLineGMPU.ПЦН);

              Data.InitTypeRelayForDevice(i, TypeDeviceInputLineGMPU.ПЦН);
              Data.InitTypeKeyForDevice(i, TypeDeviceInputLineGMPU.ПЦН);
            
              ComboBoxCell.Value = DescriptionTypDevice.NameTypeDevicePU[1];
            }
            else
            {
              ComboBoxCell.Items.Add(DescriptionTypDevice.NameTypeDevicePU[(int)TypeSubTypeDevicePU.ПК]);
              ComboBoxCell.Value = DescriptionTypDevice.NameTypeDevicePU[(int)TypeSubTypeDevicePU.ПК];
            }

            row.Cells.Add(ComboBoxCell);
          }
          else
          {
            ComboBoxCell.Items.Add(DescriptionTypDevice.NameTypeDevicePU[0]);
            ComboBoxCell.Items.Add(DescriptionTypDevice.NameTypeDevicePU[(int)TypeSubTypeDevicePU.Сирена]);
            ComboBoxCell.Items.Add(DescriptionTypDevice.NameTypeDevicePU[(int)TypeSubTypeDevicePU.БРО]);
            ComboBoxCell.Items.Add(DescriptionTypDevice.NameTypeDevicePU[(int)TypeSubTypeDevicePU.Клавиатура]);
            ComboBoxCell.Items.Add(DescriptionTypDevice.NameTypeDevicePU[(int)TypeSubTypeDevicePU.ПК]);
            ComboBoxCell.Value = DescriptionTypDevice.NameTypeDevicePU[(int)TypeSubTypeDevicePU.ПК];
            row.Cells.Add(ComboBoxCell);
          }
        }
        dataGridView2.Rows.Add(row);
      }

      // Relay and key defaults are built for units 1-19 from the type now stored for each line.
      // Unit 0 is skipped. Unit 1 was already initialised as ПЦН above and gets the same type
      // again here.
      for (int i = 1; i < 20; i++)
      {
        Data.InitTypeRelayForDevice(i, Data.GetTypeDeviceInputLinePU(i));
        Data.InitTypeKeyForDevice(i, Data.GetTypeDeviceInputLinePU(i));
      }


      for (int i = 0; i < 20; i++)
      {
        dataGridView2.Rows[i].HeaderCell.Value = "Блок " + i.ToString();
      }
      dataGridView2.Columns[0].Width = 125;
      ListDataGrid.Add(dataGridView2);

      // создаем столбцы
      DataGridViewTextBoxColumn[] col3 = new DataGridViewTextBoxColumn[1];

      for (int i = 0; i < 1; i++)
      {
        col3[i] = new DataGridViewTextBoxColumn();
        if (i == 0)
        {
          col3[i].HeaderText = "Модуль реле";
          col3[i].Name = "Relay";
        }
      }

      dataGridView3.Columns.AddRange(col3);

      // создаем столбец и ряды
     // создаем столбцы
      for (int k = 0; k < 8; k++)
      {
        row = new DataGridViewRow();

        for (int k1 = 0; k1 < 1; k1++)
        {
          DataGridViewComboBoxCell ComboBoxCell = new DataGridViewComboBoxCell();

          ComboBoxCell.Items.Add(DescriptionTypDevice.NameRelayModule[0]);
          ComboBoxCell.Items.Add(DescriptionTypDevice.NameRelayModule[1]);
          ComboBoxCell.Items.Add(DescriptionTypDevice.NameRelayModule[2]);
          ComboBoxCell.Items.Add(DescriptionTypDevice.NameRelayModule[3]);
          ComboBoxCell.Value = DescriptionTypDevice.NameRelayModule[3];
          row.Cells.Add(ComboBoxCell);
        }
        dataGridView3.Rows.Add(row);
      }

      for (int i = 0; i < 8; i++)
      {
        dataGridView3.Rows[i].HeaderCell.Value = "Зона " + (i + 1).ToString();
      }
      dataGridView3.Columns[0].Width = 125;
      ListDataGrid.Add(dataGridView3);

      // создаем столбцы

      DataGridViewPassportColumn[] col4 = new DataGridViewPassportColumn[1];

      for (int i = 0; i < 1; i++)
      {
        col4[i] = new DataGridViewPassportColumn();
        col4[i].HeaderText = "Ключи Touch Memory";
        col4[i].Name = "Alarm";
      }

      dataGridView4.Columns.AddRange(col4);

      // создаем строки

      for (int j = 0; j < 8; j++)
      {
        dataGridView4.Rows.Add(1);
      }

      dataGridView4.Rows[0].HeaderCell.Value = "Ключ ТМ1";
      dataGridView4.Rows[1].HeaderCell.Value = "Ключ ТМ2";
      dataGridView4.Rows[2].HeaderCell.Value = "Ключ ТМ3";
      dataGridView4.Rows[3].HeaderCell.Value = "Ключ ТМ4";
      dataGridView4.Rows[4].HeaderCell.Value = "Ключ ТМ5";
      dataGridView4.Rows[5].HeaderCell.Value = "Ключ ТМ6";
      dataGridView4.Rows[6].HeaderCell.Value = "Ключ ТМ7";
      dataGridView4.Rows[7].HeaderCell.Value = "Ключ ТМ8";
      ListDataGrid.Add(dataGridView4);

      // создаем столбцы
      DataGridViewTextBoxColumn[] col5 = new DataGridViewTextBoxColumn[NUMBER_RELAY_PU];

      for (int i = 0; i < NUMBER_RELAY_PU; i++)
      {
        col5[i] = new DataGridViewTextBoxColumn();
        col5[i].HeaderText = "Реле " + (i + 1).ToString();
        col5[i].Name = "Header" + i;
      }

      this.dataGridView5.Columns.AddRange(col5);
      
      // The relay grid layout is: row 0 is a read-only text row with the short relay type, rows
      // 1-6 hold function check boxes, row 7 holds the upper-level command check box, rows 8-9
      // hold numeric delay and duration, and the zone rows start at usOffsetForShReleayPU. The "j
      // > 9" branch treats every row after 9 as a zone check box, so the offset is expected to be
      // 10 or more.
      for (int j = 0; j < (State.usOffsetForShReleayPU + 8); j++)
      {
      row = new DataGridViewRow();

        for (int k = 0; k < NUMBER_RELAY_PU; k++)
        {
          if (j == 0)
          {
            DataGridViewTextBoxCell cell0 = new DataGridViewTextBoxCell();
            row.ReadOnly = true;
            row.Cells.Add(cell0);
          }
          else if (j > 0 && j < 7)
          {
            DataGridViewCheckBoxCell cell0 = new DataGridViewCheckBoxCell();
            cell0.Value = false;
            row.Cells.Add(cell0);

            // Only columns 0, 1 and 2 get their own relay type and default row. Every other column
            // is typed "Не_используется" with row 1 checked. In each column exactly one of rows
            // 1-6 starts checked. SetTypeRelay is repeated for each of the six rows with the same
            // value.
            if (k == 0)
            {
              Data.SetTypeRelay(k, TypeRelayDevice.Внимание);

              if (j == 3)
              {
                cell0.Value = true;
              }
            }
            else if (k == 1)
            {
              Data.SetTypeRelay(k, TypeRelayDevice.Сирена);

              if (j == 5)
              {
                cell0.Value = true;
              }
            }
            else if (k == 2)
            {
              Data.SetTypeRelay(k, TypeRelayDevice.Пожар);

              if (j == 6)
              {
                cell0.Value = true;
              }
            }
            else
            {
              Data.SetTypeRelay(k, TypeRelayDevice.Не_используется);

              if (j == 1)
              {
                cell0.Value = true;
              }
            }
          }
          else if (j == 7 || (j > 9)) 
          {
            DataGridViewCheckBoxCell cell0 = new DataGridViewCheckBoxCell();
            cell0.Value = false;
            row.Cells.Add(cell0);
          }
          else if (j > 7 && j < 10) // задержка и длительность
          {
            DataGridViewTextBoxCell cell0 = new DataGridViewTextBoxCell();
            // Delay and duration cells are typed as int and start at 0. MaxInputLength 3 limits
            // input to three characters, which is enough for the 0-250 range in the row headers.
            cell0.ValueType = typeof(int);
            cell0.Value = 0;
            cell0.MaxInputLength = 3;
            row.Cells.Add(cell0);
          }
        }
        this.dataGridView5.Rows.Add(row);
      }

      // All 35 relay columns are created, but every column from usOffsetForShReleayPU onward is
      // hidden. Only the first usOffsetForShReleayPU columns stay visible.
      for (int i = State.usOffsetForShReleayPU; i < NUMBER_RELAY_PU; i++)
      {
        dataGridView5.Columns[i].Visible = false;
      }

      this.dataGridView5.Rows[0].HeaderCell.Value = "Функция реле:";
      this.dataGridView5.Rows[1].HeaderCell.Value = "         Не используется";
      this.dataGridView5.Rows[2].HeaderCell.Value = "         Внимание";
      this.dataGridView5.Rows[3].HeaderCell.Value = "         Пожар";
      this.dataGridView5.Rows[4].HeaderCell.Value = "         Старт";
      this.dataGridView5.Rows[5].HeaderCell.Value = "         Пуск";
      this.dataGridView5.Rows[6].HeaderCell.Value = "         Неисправность";
      this.dataGridView5.Rows[7].HeaderCell.Value = "Реакция на команды верхнего уровня";
      this.dataGridView5.Rows[8].HeaderCell.Value = "Задержка переключения реле ПЦН (0-250 сек)";
      this.dataGridView5.Rows[9].HeaderCell.Value = "Длительность состояния реле ПЦН (0-250 сек)";

      for (int i = 0; i < 8; i++)
      {
        this.dataGridView5.Rows[State.usOffsetForShReleayPU + i].HeaderCell.Value = "Зона " + System.Convert.ToString(i + 1);
      }

      // Row 0 is filled only after the SetTypeRelay calls above, so the short text shows the types
      // just assigned.
      for (int i = 0; i < NUMBER_RELAY_PU; i++)
      {
          this.dataGridView5.Rows[0].Cells[i].Value = Data.GetTypeRelayTextReduction(i);
      }

      ListDataGrid.Add(dataGridView5);

      // создаем столбцы
      DataGridViewTextBoxColumn[] col6 = new DataGridViewTextBoxColumn[NUMBER_KEY_PU];

      for (int i = 0; i < NUMBER_KEY_PU; i++)
      {
        col6[i] = new DataGridViewTextBoxColumn();
        col6[i].HeaderText = "Ключ К" + (i + 1).ToString();
        col6[i].Name = "Key" + i;
      }

      this.dataGridView6.Columns.AddRange(col6);

      // In the key grid, row 0 is read-only text and every other row, zone rows included, is a
      // check box. Row 1 ("Не используется") starts checked in all 36 columns. Rows 1-15 are key
      // types, row 16 is the upper-level command, and zones start at usOffsetForShKeyPU.
      for (int j = 0; j < (State.usOffsetForShKeyPU + 8); j++)
      {
        row = new DataGridViewRow();

        for (int k = 0; k < NUMBER_KEY_PU; k++)
        {
          if (j == 0)
          {
            DataGridViewTextBoxCell cell0 = new DataGridViewTextBoxCell();
            row.ReadOnly = true;
            row.Cells.Add(cell0);
          }
          else
          {
            DataGridViewCheckBoxCell cell0 = new DataGridViewCheckBoxCell();
            cell0.Value = false;
            row.Cells.Add(cell0);

            Data.SetTypeKey(k, TypeKeyDevice.Не_используется);

            if (j == 1)
            {
              cell0.Value = true;
            }
          }
        }
        this.dataGridView6.Rows.Add(row);
      }

      this.dataGridView6.Rows[0].HeaderCell.Value = "Тип ключа:";
      this.dataGridView6.Rows[1].HeaderCell.Value = "      Не используется";
      this.dataGridView6.Rows[2].HeaderCell.Value = "      Сирена (постоянно)";
      this.dataGridView6.Rows[3].HeaderCell.Value = "      Сирена (5 минут)";
      this.dataGridView6.Rows[4].HeaderCell.Value = "      Блок речевого оповещения";
      this.dataGridView6.Rows[5].HeaderCell.Value = "      Блок речевого оповещения (5 минут)";
      this.dataGridView6.Rows[6].HeaderCell.Value = "      Внимание";
      this.dataGridView6.Rows[7].HeaderCell.Value = "      Пожар";
      this.dataGridView6.Rows[8].HeaderCell.Value = "      Старт";
      this.dataGridView6.Rows[9].HeaderCell.Value = "      Пуск";
      this.dataGridView6.Rows[10].HeaderCell.Value = "     Автоматика отключена";
      this.dataGridView6.Rows[11].HeaderCell.Value = "     Уходи!";
      this.dataGridView6.Rows[12].HeaderCell.Value = "     Не входи!";
      this.dataGridView6.Rows[13].HeaderCell.Value = "     Выход (Вариант 1)";
      this.dataGridView6.Rows[14].HeaderCell.Value = "     Выход (Вариант 2)";
      this.dataGridView6.Rows[15].HeaderCell.Value = "     Неисправность";
      this.dataGridView6.Rows[16].HeaderCell.Value = "Реакция на команды верхнего уровня";

      for (int i = 0; i < 8; i++)
      {
        this.dataGridView6.Rows[State.usOffsetForShKeyPU + i].HeaderCell.Value = "Зона " + System.Convert.ToString(i + 1);
      }

      // Filled after SetTypeKey, so the text matches the type set for each column.
      for (int i = 0; i < NUMBER_KEY_PU; i++)
      {
        this.dataGridView6.Rows[0].Cells[i].Value = Data.GetTypeKeyTextReduction(i);
      }

      ListDataGrid.Add(dataGridView6);

      // dataGridView7 is added without any column or row setup here. It still takes index 6 so the
      // indexes of the grids after it stay the same.
      ListDataGrid.Add(dataGridView7);

      // создаем столбцы
      DataGridViewTelefonColumn[] col8 = new DataGridViewTelefonColumn[8];

      for (int i = 0; i < 8; i++)
      {
        col8[i] = new DataGridViewTelefonColumn();
        col8[i].HeaderText = "Телефон " + (i + 1).ToString();
        col8[i].Name = "Tel";
      }

      this.dataGridView8.Columns.AddRange(col8);

      // создаем строки
      int TelBook = 27;

      // One blank row is added first for the phone numbers. Then 27 more rows follow, for 28 rows
      // in total (0-27). Loop index i therefore maps to grid row i + 1.
      for (int i = 0; i < 1; i++)
      {
        dataGridView8.Rows.Add();
      }

      for (int i = 0; i < TelBook; i++)
      {
        row = new DataGridViewRow();

        for (int j = 0; j < 8; j++)
        {
          DataGridViewComboBoxCell ComboBoxCell = new DataGridViewComboBoxCell();

          // i 0-2 become rows 1-3, the channel combo boxes; each defaults to the last entry of
          // NameKanalDeviceAutamaticCall. Every other row (grid rows 4-27) is a check box starting
          // unchecked. The three check-box branches build identical cells and differ only in their
          // range.
          if (i >= 0 && i < 3)
          {
            for (int k = 0; k < DescriptionTypDevice.NameKanalDeviceAutamaticCall.Length; k++)
            {
              ComboBoxCell.Items.Add(DescriptionTypDevice.NameKanalDeviceAutamaticCall[k]);
            }

            ComboBoxCell.Value = DescriptionTypDevice.NameKanalDeviceAutamaticCall[DescriptionTypDevice.NameKanalDeviceAutamaticCall.Length - 1];
            row.Cells.Add(ComboBoxCell);
          }
          else if (i >= 3 && i < 12)
          {
            DataGridViewCheckBoxCell cell0 = new DataGridViewCheckBoxCell();
            cell0.Value = false;
            row.Cells.Add(cell0);
          }
          else if (i >= 12 && i < 18)
          {
            DataGridViewCheckBoxCell cell0 = new DataGridViewCheckBoxCell();
            cell0.Value = false;
            row.Cells.Add(cell0);
          }
          else if (i >= 18 && i < TelBook)
          {
            DataGridViewCheckBoxCell cell0 = new DataGridViewCheckBoxCell();
            cell0.Value = false;
            row.Cells.Add(cell0);
          }
        }
        dataGridView8.Rows.Add(row);
      }

      dataGridView8.Rows[0].HeaderCell.Value = "Номер телефона";
      dataGridView8.Rows[1].HeaderCell.Value = "Канал 1";
      dataGridView8.Rows[2].HeaderCell.Value = "Канал 2";
      dataGridView8.Rows[3].HeaderCell.Value = "Канал 3";
      // Grid row layout: 4 all zones, 5-12 zones 1-8, 13-18 flags 1-6, 19 control of all zones,
      // 20-27 control of zones 1-8.
      dataGridView8.Rows[4].HeaderCell.Value = "Оповещение по всем Зонам";
      for (int i = 0; i < 8; i++)
      {
        dataGridView8.Rows[5 + i].HeaderCell.Value = "   Оповещение по зоне " + (i + 1).ToString();
      }
      dataGridView8.Rows[13].HeaderCell.Value = "Признак 1 (Тревога по ШПС)";
      dataGridView8.Rows[14].HeaderCell.Value = "Признак 2 (Тревога по ШОС)";
      dataGridView8.Rows[15].HeaderCell.Value = "Признак 3 (Управление ШС)";
      dataGridView8.Rows[16].HeaderCell.Value = "Признак 4 (Предупреждения по ШПС)";
      dataGridView8.Rows[17].HeaderCell.Value = "Признак 5 (События обслуживания)";
      dataGridView8.Rows[18].HeaderCell.Value = "Признак 6 (События по питанию прибора)";
      dataGridView8.Rows[19].HeaderCell.Value = "Управление всеми Зонами";
      for (int i = 0; i < 8; i++)
      {
        dataGridView8.Rows[20 + i].HeaderCell.Value = "   Управление зоной " + (i + 1).ToString();
      }
      ListDataGrid.Add(dataGridView8);

      // создаем столбцы
      DataGridViewTextBoxColumn[] col9 = new DataGridViewTextBoxColumn[1];

      for (int i = 0; i < 1; i++)
      {
        col9[i] = new DataGridViewTextBoxColumn();
        col9[i].HeaderText = "";
        col9[i].Name = "ExtraParam";
      }

      this.dataGridView9.Columns.AddRange(col9);

      // GSM parameter rows: row 0 takes up to 2 characters, row 1 takes up to 4 (0-9999), and rows
      // 2-10 take up to 12 characters each. Rows 2-10 are the unit name and the eight zone names,
      // pre-filled from the stored GSM text for each row. The j > 1 test is always true inside
      // this branch.
      int Line = 11;

      for (int j = 0; j < Line; j++)
      {
        row = new DataGridViewRow();

        for (int k = 0; k < 1; k++)
        {
          if (j == 0)
          {
            DataGridViewTextBoxCell cell0 = new DataGridViewTextBoxCell();
            cell0.MaxInputLength = 2;
            row.Cells.Add(cell0);
          }
          else if (j == 1)
          {
            DataGridViewTextBoxCell cell0 = new DataGridViewTextBoxCell();
            cell0.MaxInputLength = 4;
            cell0.ToolTipText = "Минимальное значение 0.\r\n Максимальное значение 9999";
            row.Cells.Add(cell0);
          }
          else
          {
            DataGridViewTextBoxCell cell0 = new DataGridViewTextBoxCell();
            cell0.MaxInputLength = 12;

            if (j > 1)
            {
              cell0.Value = Data.GetExternTextPUForGSM(j); 
            }

            cell0.ToolTipText = "не более 12 символов с пробелом";
            row.Cells.Add(cell0);
          }
        }
        this.dataGridView9.Rows.Add(row);
      }

      dataGridView9.Rows[0].HeaderCell.Value = "Выход ГТС";
      dataGridView9.Rows[1].HeaderCell.Value = "Баланс лимит";

      dataGridView9.Rows[2].HeaderCell.Value = "Наименование прибора";

      for (int i = 0; i < 8; i++)
      {
        dataGridView9.Rows[3 + i].HeaderCell.Value = "Наименование зоны " + (i + 1).ToString();
      }

      this.ListDataGrid.Add(dataGridView9);

      this.dataGridView1.AllowUserToAddRows = false;
      this.dataGridView1.AllowUserToDeleteRows = false;

      this.dataGridView2.AllowUserToAddRows = false;
      this.dataGridView2.AllowUserToDeleteRows = false;

      this.dataGridView3.AllowUserToAddRows = false;
      this.dataGridView3.AllowUserToDeleteRows = false;

      this.dataGridView4.AllowUserToAddRows = false;
      this.dataGridView4.AllowUserToDeleteRows = false;

      this.dataGridView5.AllowUserToAddRows = false;
      this.dataGridView5.AllowUserToDeleteRows = false;

      this.dataGridView6.AllowUserToAddRows = false;
      this.dataGridView6.AllowUserToDeleteRows = false;

      this.dataGridView8.AllowUserToAddRows = false;
      this.dataGridView8.AllowUserToDeleteRows = false;

      this.dataGridView9.AllowUserToAddRows = false;
      this.dataGridView9.AllowUserToDeleteRows = false;

      this.dataGridView1.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
      this.dataGridView2.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
      this.dataGridView3.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
      this.dataGridView4.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
      this.dataGridView5.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
      this.dataGridView6.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
      this.dataGridView8.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
      this.dataGridView9.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;

      for (int i = 0; i < dataGridView7.ColumnCount; i++)
      {
        dataGridView7.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
      }

      for (int i = 0; i < this.dataGridView1.ColumnCount; i++)
      {
        this.dataGridView1.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
      }

      for (int i = 0; i < dataGridView2.ColumnCount; i++)
      {
        dataGridView2.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
      }

      for (int i = 0; i < dataGridView3.ColumnCount; i++)
      {
        dataGridView3.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
      }

      for (int i = 0; i < dataGridView4.ColumnCount; i++)
      {
        dataGridView4.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
      }

      for (int i = 0; i < dataGridView5.ColumnCount; i++)
      {
        dataGridView5.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
      }

      for (int i = 0; i < dataGridView6.ColumnCount; i++)
      {
        dataGridView6.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
      }

      for (int i = 0; i < dataGridView8.ColumnCount; i++)
      {
        dataGridView8.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
      }
      for (int i = 0; i < dataGridView9.ColumnCount; i++)
      {
        dataGridView9.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
      }

      // StrInfo starts null, and appending a string to null gives that string. It stays null only
      // when no port info exists, and the IsNullOrEmpty check below covers that case.
      string StrInfo = null;
      for (int i = 0; i < Port.CountPortInfo(); i++)
      {
        StrInfo += Port.GetSystemInfoPort(i);
      }

      // The "adapter not found" warning appears only when all three hold: the port list is
      // restricted, no port info was found, and the program type is not Standart.
      if (Base.CSettingProgramm.bShowAllPort == false && String.IsNullOrEmpty(StrInfo) && Base.CSettingProgramm.GetTypeProgram() != TypeProgramm.Standart)
      {
        StrInfo = "Адаптер ПК не найден";
        System.Windows.Forms.MessageBox.Show(StrInfo, "Адаптер ПК", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }

      this.m_strVersion = Base.CSettingProgramm.GetVersionProgramm();

      this.timer1.Enabled = true;

      if (CSettingProgramm.GetTypeProgram() != TypeProgramm.Log && File.Exists("UpdateForm.exe") == true)
      {
        Process myProcess = new Process();
        myProcess.StartInfo.FileName = Base.State.strPath_Direct + "UpdateForm.exe";
        myProcess.Start();
      }

      Hwnd.m_StatusStrip = this.statusStrip1;
      toolStripStatusLabel5.ForeColor = Color.FromArgb(255, 0, 0);

      // A background thread: it does not keep the process alive, and Transmission returns once
      // the form closes (m_bStop). The form itself is passed as the thread argument.
      ThDataTransmission = new Thread(new ParameterizedThreadStart(Transmission));
      ThDataTransmission.IsBackground = true;
      ThDataTransmission.Start(this);

      if (Base.CSettingProgramm.IsVisibleLogGMPU() == false)
      {
        // Setting Parent to null takes the first tab page out of the control, and the remaining
        // pages shift down by one. So index 1 now means the page that was third before the
        // removal.
        tabControl1.TabPages[0].Parent = null;
        tabControl1.SelectedIndex = 1;
        // The click handler is called directly with null sender and null event arguments, so it
        // must not use either of them.
        tabControl1_MouseClick(null, null);
      }

      // The row limit for saving or loading the configuration is set last, after every grid
      // exists.
      Base.State.m_nMaxRowsSaveOrLoadConfig = 225; // для всех

    }

    #endregion
  }
}
