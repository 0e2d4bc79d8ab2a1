namespace PU
{
  using System.Drawing;
  using System.Windows.Forms;
  using Base;

  public partial class Form1
  {
    /// <summary>
    /// Компоненты формы
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private MenuStrip menuStrip1;
    private ToolStripMenuItem справкаToolStripMenuItem;
    private ToolStripMenuItem помощьToolStripMenuItem;
    private ToolStripMenuItem информацияОПрибореToolStripMenuItem;
    private ToolStrip toolStrip1;
    private ToolStripComboBox toolStripComboBox1;
    private ToolStripButton toolStripButton1;
    private ToolStripButton toolStripButton10;
    private ToolStripButton toolStripButton2;
    private ToolStripButton toolStripButton9;
    private ToolStripButton toolStripButton3;
    private ToolStripButton toolStripButton11;
    private StatusStrip statusStrip1;
    private ToolStripStatusLabel toolStripStatusLabel1;
    private ToolStripStatusLabel toolStripStatusLabel5;
    private TabControl tabControl1;
    private TabPage tabPage1;
    private TabPage tabPage2;
    private SplitContainer splitContainer1;
    private TreeView treeView1;
    private DataGridView dataGridView1;
    private DataGridView dataGridView2;
    private DataGridView dataGridView3;
    private DataGridView dataGridView4;
    private DataGridView dataGridView5;
    private DataGridView dataGridView6;
    private DataGridView dataGridView7;
    private DataGridView dataGridView8;
    private DataGridView dataGridView9;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem удалитьКлючToolStripMenuItem;
    private ImageList imageList1;
    private Timer timer1;
    private System.IO.Ports.SerialPort serialPort1;

    /// <summary>
    /// Создание элементов формы
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.menuStrip1 = new MenuStrip();
      this.справкаToolStripMenuItem = new ToolStripMenuItem();
      this.помощьToolStripMenuItem = new ToolStripMenuItem();
      this.информацияОПрибореToolStripMenuItem = new ToolStripMenuItem();
      this.toolStrip1 = new ToolStrip();
      this.toolStripComboBox1 = new ToolStripComboBox();
      this.toolStripButton1 = new ToolStripButton();
      this.toolStripButton10 = new ToolStripButton();
      this.toolStripButton2 = new ToolStripButton();
      this.toolStripButton9 = new ToolStripButton();
      this.toolStripButton3 = new ToolStripButton();
      this.toolStripButton11 = new ToolStripButton();
      this.statusStrip1 = new StatusStrip();
      this.toolStripStatusLabel1 = new ToolStripStatusLabel();
      this.toolStripStatusLabel5 = new ToolStripStatusLabel();
      this.tabControl1 = new TabControl();
      this.tabPage1 = new TabPage();
      this.tabPage2 = new TabPage();
      this.splitContainer1 = new SplitContainer();
      this.treeView1 = new TreeView();
      this.dataGridView1 = new DataGridView();
      this.dataGridView2 = new DataGridView();
      this.dataGridView3 = new DataGridView();
      this.dataGridView4 = new DataGridView();
      this.dataGridView5 = new DataGridView();
      this.dataGridView6 = new DataGridView();
      this.dataGridView7 = new DataGridView();
      this.dataGridView8 = new DataGridView();
      this.dataGridView9 = new DataGridView();
      this.contextMenuStrip1 = new ContextMenuStrip(this.components);
      this.удалитьКлючToolStripMenuItem = new ToolStripMenuItem();
      this.imageList1 = new ImageList(this.components);
      this.timer1 = new Timer(this.components);
      this.serialPort1 = new System.IO.Ports.SerialPort(this.components);

      this.SuspendLayout();

      // меню
      this.справкаToolStripMenuItem.Text = "Справка";
      this.помощьToolStripMenuItem.Text = "Помощь";
      this.помощьToolStripMenuItem.Click += new System.EventHandler(this.помощьToolStripMenuItem_Click);
      this.информацияОПрибореToolStripMenuItem.Text = "Информация о приборе";
      this.информацияОПрибореToolStripMenuItem.Click += new System.EventHandler(this.информацияОПрибореToolStripMenuItem_Click);
      this.справкаToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.помощьToolStripMenuItem, this.информацияОПрибореToolStripMenuItem });
      this.menuStrip1.Items.Add(this.справкаToolStripMenuItem);

      // изображения кнопки связи: [0] порт закрыт, [1] порт открыт (пустые заготовки)
      this.imageList1.ImageSize = new Size(16, 16);
      this.imageList1.Images.Add(new Bitmap(16, 16));
      this.imageList1.Images.Add(new Bitmap(16, 16));

      // панель кнопок; Tag - окно, к которому относится кнопка
      this.toolStripComboBox1.ToolTipText = "COM-порт";
      this.toolStripButton1.Text = "Подключить";
      this.toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
      this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
      this.toolStripButton10.Text = "Прочитать";
      this.toolStripButton10.ToolTipText = "Прочитать настройки из прибора";
      this.toolStripButton10.Tag = TypWindows.Stuff_ReadData;
      this.toolStripButton10.Click += new System.EventHandler(this.toolStripButton10_Click);
      this.toolStripButton2.Text = "Записать";
      this.toolStripButton2.ToolTipText = "Записать настройки в прибор";
      this.toolStripButton2.Tag = TypWindows.Stuff_ReadData;
      this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
      this.toolStripButton9.Text = "Время";
      this.toolStripButton9.ToolTipText = "Установить дату и время прибора";
      this.toolStripButton9.Click += new System.EventHandler(this.toolStripButton9_Click);
      this.toolStripButton3.Text = "Журнал";
      this.toolStripButton3.ToolTipText = "Прочитать журнал событий";
      this.toolStripButton3.Tag = TypWindows.Log;
      this.toolStripButton3.Click += new System.EventHandler(this.toolStripButton3_Click);
      this.toolStripButton11.Text = "Помощь";
      this.toolStripButton11.Click += new System.EventHandler(this.toolStripButton11_Click);
      this.toolStrip1.Items.AddRange(new ToolStripItem[] {
        this.toolStripComboBox1, this.toolStripButton1, new ToolStripSeparator(), this.toolStripButton10, this.toolStripButton2,
        this.toolStripButton9, this.toolStripButton3, new ToolStripSeparator(), this.toolStripButton11 });

      // строка состояния: [0] время прибора, связь
      this.toolStripStatusLabel1.Text = "Время прибора: -";
      this.toolStripStatusLabel5.Text = "Нет связи";
      this.statusStrip1.Items.AddRange(new ToolStripItem[] { this.toolStripStatusLabel1, this.toolStripStatusLabel5 });

      // журнал
      this.dataGridView7.Dock = DockStyle.Fill;
      this.dataGridView7.AllowUserToAddRows = false;
      this.dataGridView7.AllowUserToDeleteRows = false;
      this.dataGridView7.ReadOnly = true;
      this.dataGridView7.Columns.Add("Number", "№");
      this.dataGridView7.Columns.Add("DateTime", "Дата и время");
      this.dataGridView7.Columns.Add("Event", "Событие");
      this.dataGridView7.Columns.Add("Zone", "Зона");
      this.dataGridView7.Columns[1].Width = 150;
      this.dataGridView7.Columns[2].Width = 200;
      this.tabPage1.Text = "Журнал";
      this.tabPage1.Controls.Add(this.dataGridView7);

      // настройки: дерево и таблицы
      this.treeView1.Dock = DockStyle.Fill;
      this.treeView1.HideSelection = false;
      this.treeView1.Nodes.Add("Адрес прибора");
      this.treeView1.Nodes.Add("Устройства");
      this.treeView1.Nodes.Add("Модули реле");
      this.treeView1.Nodes.Add("Ключи Touch Memory");
      this.treeView1.Nodes.Add("Реле");
      this.treeView1.Nodes.Add("Ключи");
      this.treeView1.AfterSelect += new TreeViewEventHandler(this.treeView1_AfterSelect);
      this.splitContainer1.Dock = DockStyle.Fill;
      this.splitContainer1.FixedPanel = FixedPanel.Panel1;
      this.splitContainer1.Size = new Size(900, 500);
      this.splitContainer1.SplitterDistance = 200;
      this.splitContainer1.Panel1.Controls.Add(this.treeView1);
      this.splitContainer1.SplitterMoved += new SplitterEventHandler(this.splitContainer1_SplitterMoved);
      DataGridView[] grids = { this.dataGridView1, this.dataGridView2, this.dataGridView3, this.dataGridView4, this.dataGridView5, this.dataGridView6, this.dataGridView8, this.dataGridView9 };
      foreach (DataGridView grid in grids)
      {
        grid.Dock = DockStyle.Fill;
        grid.Visible = (grid == this.dataGridView1);
        this.splitContainer1.Panel2.Controls.Add(grid);
      }

      this.dataGridView2.CellValueChanged += new DataGridViewCellEventHandler(this.dataGridView2_CellValueChanged);
      this.dataGridView2.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGridView2_CurrentCellDirtyStateChanged);
      this.dataGridView4.ContextMenuStrip = this.contextMenuStrip1;
      this.dataGridView4.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridView4_CellMouseClick);
      this.dataGridView4.CellMouseDown += new DataGridViewCellMouseEventHandler(this.dataGridView4_CellMouseDown);
      this.dataGridView4.CellStateChanged += new DataGridViewCellStateChangedEventHandler(this.dataGridView4_CellStateChanged);
      this.dataGridView5.RowsAdded += new DataGridViewRowsAddedEventHandler(this.dataGridView_RowsAdded);
      this.dataGridView6.RowsAdded += new DataGridViewRowsAddedEventHandler(this.dataGridView_RowsAdded);
      this.dataGridView8.RowsAdded += new DataGridViewRowsAddedEventHandler(this.dataGridView_RowsAdded);
      this.dataGridView5.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridView5_CellMouseClick);
      this.dataGridView6.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridView6_CellMouseClick);
      this.dataGridView8.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridView8_CellMouseClick);
      this.dataGridView8.CellMouseDown += new DataGridViewCellMouseEventHandler(this.dataGridView8_CellMouseDown);
      this.dataGridView8.CellMouseUp += new DataGridViewCellMouseEventHandler(this.dataGridView8_CellMouseUp);
      this.dataGridView8.KeyPress += new KeyPressEventHandler(this.dataGridView8_KeyPress);
      this.удалитьКлючToolStripMenuItem.Text = "Удалить ключ";
      this.удалитьКлючToolStripMenuItem.Click += new System.EventHandler(this.удалитьКлючToolStripMenuItem_Click);
      this.contextMenuStrip1.Items.Add(this.удалитьКлючToolStripMenuItem);
      this.tabPage2.Text = "Настройки";
      this.tabPage2.Controls.Add(this.splitContainer1);

      this.tabControl1.Dock = DockStyle.Fill;
      this.tabControl1.Size = new Size(900, 529);
      this.tabPage1.Size = new Size(892, 503);
      this.tabPage2.Size = new Size(892, 503);
      this.tabControl1.TabPages.Add(this.tabPage1);
      this.tabControl1.TabPages.Add(this.tabPage2);
      this.tabControl1.MouseClick += new MouseEventHandler(this.tabControl1_MouseClick);

      // обмен с прибором
      this.timer1.Interval = 20;
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
      this.serialPort1.BaudRate = 9600;
      this.serialPort1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.serialPort1_DataReceived);

      // форма
      this.ClientSize = new Size(900, 600);
      this.Controls.Add(this.tabControl1);
      this.Controls.Add(this.toolStrip1);
      this.Controls.Add(this.menuStrip1);
      this.Controls.Add(this.statusStrip1);
      this.MainMenuStrip = this.menuStrip1;
      this.StartPosition = FormStartPosition.CenterScreen;
      this.ResizeBegin += new System.EventHandler(this.Form1_ResizeBegin);
      this.ResizeEnd += new System.EventHandler(this.Form1_ResizeEnd);
      this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
