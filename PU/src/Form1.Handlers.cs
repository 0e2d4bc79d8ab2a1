/*
 * Event handlers and grid refresh code of the GMPU form: they turn the per-line device types held
 * in Data into relay and key columns, keep the zone check boxes of the relay, key and phone grids
 * consistent, and start configuration, log and clock exchanges. A device picked in dataGridView2
 * goes into Data through dataGridView2_CellValueChanged, which recounts relays and keys, rebuilds
 * both grids with UpdateStatusRelay and UpdateStatusKey, and adds or removes the phone and GSM
 * tree pages. The toolbar handlers for reading, writing, log and time only open a DialogMessage
 * and raise flags in State; they do no port I/O themselves. Click handlers share m_RowIndex and
 * m_ColumnIndex as the current cell, and AccessCheckForRelay, AccessCheckForKey and
 * checkDataGried8 read them, so these must be set before those methods run.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using System.IO;
using System.Resources;
using BaseWinForm;
using Base;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using TelefonEditControl;
using PassportEditControl;

namespace PU
{
    /// <summary>
    /// Форма выбора вэлементов - для GMPU
    /// </summary>
    public partial class Form1 : Form
    {
        private void UpdateStatusKey()
        {
            int i,c,d,j,k,l,g1;
            CInfoAboutKey keys;
            ParameterKey parameter;
            TypeDeviceInputLineGMPU t;


            // Of the NUMBER_KEY_PU columns, only the first ListData[INDEX_FOR_AMOUNT_KEY_PU] stay
            // visible; with 12, columns 0-11 are shown and the rest hidden.
            for (i = 0; i < NUMBER_KEY_PU; i++)
            {
                if (i < ListData[INDEX_FOR_AMOUNT_KEY_PU])
                {
                    dataGridView6.Columns[i].Visible = true;
                }
                else
                {
                    dataGridView6.Columns[i].Visible = false;
                }
            }

            // Row usOffsetForShKeyPU + n belongs to input line n + 1, and it is hidden when that
            // line's device type is Null.
            for (i = State.usOffsetForShKeyPU; i < dataGridView6.RowCount; i++)
            {
                if (Data.GetTypeDeviceInputLinePU(i - State.usOffsetForShKeyPU + 1) == TypeDeviceInputLineGMPU.Null)
                {
                    dataGridView6.Rows[i].Visible = false;
                }
                else
                {
                    dataGridView6.Rows[i].Visible = true;
                }
            }
            c = 0;
            d = 0;
            for (j = 1; j < 20; j++)
            {
                t= Data.GetTypeDeviceInputLinePU(j);
                if (t== TypeDeviceInputLineGMPU.RIO||t == TypeDeviceInputLineGMPU.OS1 || t == TypeDeviceInputLineGMPU.OS2  || t == TypeDeviceInputLineGMPU.OS1mp  ||t == TypeDeviceInputLineGMPU.OS2mp )
                {
                    c += 4;

                }
                else if (t == TypeDeviceInputLineGMPU.DIO)
                {
                    c += 8;
                }
                for (g1 = d; g1 < c; g1++)
                {
                    if (g1 < NUMBER_KEY_PU)
                    {
                        dataGridView6.Columns[g1].HeaderCell.Value = "Блок " + j.ToString() + "\nКлюч " + (g1 + 1).ToString();
                    }

                }
                d = c;
            }
            c = 0;
            int dd = 0;

            for (j = 1; j < 20; j++)
            {
                keys = Data.GetTypeKeyForDevice(j);
                c += keys.Count();
                k = 0;
                for (l = dd; l < c; l++)
                {
                    parameter = keys.Get(k);

                    if (l < NUMBER_KEY_PU)
                    {
                        Data.SetTypeKey(l, parameter.Key);
                       
                        // The row above usOffsetForShKeyPU holds the level flag. The 8 rows from
                        // usOffsetForShKeyPU hold the zone links, and hidden rows are written as false.
                        dataGridView6.Rows[State.usOffsetForShKeyPU - 1].Cells[l].Value = parameter.bUpLevel;
                       
                        for (g1 = 0; g1 < 8; g1++)
                        {
                            if (dataGridView6.Rows[State.usOffsetForShKeyPU + g1].Cells[l].Visible)
                            {
                                dataGridView6.Rows[State.usOffsetForShKeyPU + g1].Cells[l].Value = Convert.ToBoolean(parameter.CheckZone[g1]);
                            }
                            else
                            {
                                dataGridView6.Rows[State.usOffsetForShKeyPU + g1].Cells[l].Value = false;
                            }
                        }

                    }
                    k++;
                }
                dd = c;
            }

            // Row 0 takes the short name of each column's key type, read after SetTypeKey above so
            // it shows the types just set; UpdateStateKey then works on the filled grid.
            for (j = 0; j < NUMBER_KEY_PU; j++)
            {
                dataGridView6.Rows[0].Cells[j].Value = Data.GetTypeKeyTextReduction(j);
            }
            Data.UpdateStateKey(dataGridView6,TypeDeviceGM.PU,TypeMAGLine.Serial, 0);
            
        }

        /// <summary>
        /// Relay counterpart of UpdateStatusKey for dataGridView5: the same column, row, header and
        /// cell passes, with relay counts per device type and three parameter rows (level, delay,
        /// value) in place of the single key level row.
        /// </summary>
        private void UpdateStatusRelay()
        {
            int i, c, d, j, k, l, g;
            Base.CInfoAboutRelay relays;
            Base.ParameterRelay parameter;
            TypeDeviceInputLineGMPU t;

            for (i = 0; i < NUMBER_RELAY_PU; i++)
            {
                if (i < ListData[INDEX_FOR_AMOUNT_RELAY_PU])
                {
                    dataGridView5.Columns[i].Visible = true;
                }
                else
                {
                    dataGridView5.Columns[i].Visible = false;
                }
            }
            // Zone rows start at usOffsetForShReleayPU and follow the same input-line numbering as
            // in the key grid.
            for (i = Base.State.usOffsetForShReleayPU; i < dataGridView5.RowCount; i++)
            {
                if (Data.GetTypeDeviceInputLinePU(i - State.usOffsetForShReleayPU + 1) == TypeDeviceInputLineGMPU.Null)
                {
                    dataGridView5.Rows[i].Visible = false;
                }
                else
                {
                    dataGridView5.Rows[i].Visible = true;
                }
            }
    
            c = 0;
            d = 0;
            for (j = 1; j < 20; j++)
            {
                t = Data.GetTypeDeviceInputLinePU(j);
                if (t == TypeDeviceInputLineGMPU.RIO) c++;
                else if (t == TypeDeviceInputLineGMPU.OS1) c += 3;
                else if (t == TypeDeviceInputLineGMPU.OS2) c += 7;
                else if (t == TypeDeviceInputLineGMPU.OS1mp) c += 11;
                else if (t == TypeDeviceInputLineGMPU.OS2mp) c += 19;
                else if (t == TypeDeviceInputLineGMPU.DIOR) c += 8;
               
                for (g = d; g < c; g++)
                {
                    if (g < NUMBER_RELAY_PU)
                    {

                        dataGridView5.Columns[g].HeaderCell.Value = "Блок " + j.ToString() + "\nРеле " + (g + 1).ToString();
                    }
                }
                d = c;
            }
            c = 0;
            int dd = 0;

            for (j = 1; j < 20; j++)
            {
                relays = Data.GetTypeRelayForDevice(j);
                c += relays.Count();
                k = 0;
                for (l = dd; l < c; l++)
                {
                    parameter = relays.Get(k);

                    if (l < NUMBER_RELAY_PU)
                    {
                        Data.SetTypeRelay(l, parameter.Relay);

                        // Fixed rows 7, 8 and 9 take the relay's level flag, delay and value; the
                        // zone rows below start at usOffsetForShReleayPU.
                        dataGridView5.Rows[7].Cells[l].Value = parameter.bUpLevel;

                        dataGridView5.Rows[8].Cells[l].Value = parameter.uDelay;
                        dataGridView5.Rows[9].Cells[l].Value = parameter.uValue;
                        for (g = 0; g < 8; g++)
                        {
                            if (dataGridView5.Rows[Base.State.usOffsetForShReleayPU + g].Cells[l].Visible)
                            {
                                dataGridView5.Rows[Base.State.usOffsetForShReleayPU + g].Cells[l].Value = Convert.ToBoolean(parameter.CheckZone[g]);
                            }
                            else
                            {
                                dataGridView5.Rows[Base.State.usOffsetForShReleayPU + g].Cells[l].Value = false;
                            }
                        }
                    }

                    k++;
                }
                dd = c;
            }
            // Unlike the key grid, UpdateStateRelay runs here before row 0 gets the short type
            // names.
            Data.UpdateStateRelay(dataGridView5,TypeDeviceGM.PU,TypeMAGLine.Serial, 0);
            for (j = 0; j < NUMBER_RELAY_PU; j++)
            {
                dataGridView5.Rows[0].Cells[j].Value = Data.GetTypeRelayTextReduction(j);
            }
        }
          /// <summary>
        /// Обработка проверки реле, если зоны относятся к друго прибору - то сбрасываются клавиши на форме
        /// </summary>
        /// <returns></returns>
        bool AccessCheckForRelay()
        {
            // Takes the block number from the current column header "Блок N\n...": the text
            // between index 4, after the four letters of "Блок", and the last line break. Example:
            // "Блок 3\nРеле 5" gives " 3", and Convert.ToInt32 accepts the leading space. A header
            // without a line break makes Substring throw, and the click handler logs the
            // exception.
            string text = this.dataGridView5.Columns[m_ColumnIndex].HeaderCell.Value.ToString();
              string block = text.Substring(4, text.LastIndexOf("\n") - 4);

            // The zone number is all text after the last "Зона" in the row header, so "Зона 12"
            // gives " 12".
            string zoneText = this.dataGridView5.Rows[m_RowIndex].HeaderCell.Value.ToString();
            int index = zoneText.LastIndexOf("Зона") + 4;
            string zone = zoneText.Substring(index, zoneText.Length - index);

            // False means the relay's own block and the zone are the same;
            // dataGridView5_CellMouseClick then clears the cell.
            if (Convert.ToInt32(block) == Convert.ToInt32(zone))
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Key version of AccessCheckForRelay on dataGridView6, with the same header parsing and
        /// m_ColumnIndex and m_RowIndex as the current cell. When block and zone match, the zone
        /// link is stored as set and false is returned, so the caller keeps the cell checked.
        /// Otherwise it may recheck every zone of the column, and it returns true.
        /// </summary>
        bool AccessCheckForKey()
        {
            string text = dataGridView6.Columns[m_ColumnIndex].HeaderCell.Value.ToString();
            string block = text.Substring(4, text.LastIndexOf("\n") - 4);

            string zoneText = dataGridView6.Rows[m_RowIndex].HeaderCell.Value.ToString();
            int index = zoneText.LastIndexOf("Зона") + 4;
            string zone = zoneText.Substring(index, zoneText.Length - index);

            if (Convert.ToInt32(block) == Convert.ToInt32(zone))
            {
                bool bVal = false;
                // bVal only fills the ref parameter; its value is not read afterwards.
                Data.UpdateSettingKey(dataGridView6.Columns[m_ColumnIndex].HeaderCell.Value.ToString(), true, m_RowIndex, 0, ref bVal);
                return false;
            }

            int nCount = 0;

            // Every cell from row usOffsetForShKeyPU down in this column must hold a bool, because a
            // null value makes the unboxing cast throw. When exactly 8 of those rows are unchecked,
            // all of them are checked again and stored through UpdateSettingKey.
            for (int i = State.usOffsetForShKeyPU; i < dataGridView6.RowCount; i++)
            {
                if (!(bool)dataGridView6.Rows[i].Cells[m_ColumnIndex].Value)
                {
                    nCount++;
                }
            }
            if (nCount == 8)
            {
                for (int i = State.usOffsetForShKeyPU; i < dataGridView6.RowCount; i++)
                {
                    bool bVal = false;
                   dataGridView6.Rows[i].Cells[m_ColumnIndex].Value = true;
                   Data.UpdateSettingKey(dataGridView6.Columns[m_ColumnIndex].HeaderCell.Value.ToString(), true, i, 0, ref bVal);
        
                }
            }
      
            return true;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="toolStrip"></param>
        /// <param name="moreText"></param>
        /// <param name="form"></param>
        /// <param name="nIndex"></param>
        private void AutoStartDialogOrUpdate(ToolStrip toolStrip, string moreText, Form1 form, int nIndex = 2)
        {
            // Callable from any thread: Invoke runs the same method with the same four arguments
            // on the thread that owns toolStrip and blocks the caller until it has finished there.
            if (toolStrip.InvokeRequired)
            {
                OnToolStrip autoUp = new OnToolStrip(AutoStartDialogOrUpdate);
                toolStrip.Invoke(autoUp, new object[] { toolStrip, moreText, form, nIndex });
            }
            else
            {
                try
                {
                    // Only index 2 starts anything, and only while bOpenWindow is false; setting
                    // it stops a second start until it is cleared again. Exceptions from the read
                    // handler are written to the error file and not rethrown.
                    if (nIndex == 2 && !State.bOpenWindow)
                    {
                        toolStripButton10_Click(null, null);
                        State.bOpenWindow = true;
                    }
                }
                catch (Exception ex)
                {
                    CError.WriteErrorFile(ex, true);
                }
            }
        }
     

        /// <summary>
        /// Starts reading the configuration from the panel: resets the form and Data to the default
        /// PU device, then opens the progress dialog and raises the State flags.
        /// </summary>
        private void toolStripButton10_Click(object sender, EventArgs e)
        {
            if (CSettingProgramm.IsSaveKonfigInFile())
            {
                // When the settings keep the configuration in a file, the old KonfigData.txt in
                // the working directory is removed first.
                if (File.Exists("KonfigData.txt")) File.Delete("KonfigData.txt");
            
            }
            // Open edits are committed before Data is reset, and the view returns to the first
            // grid and the top tree node.
            EndEditDataGride();
            dataGridView1.Visible = true;
            dataGridView2.Visible = false;
            dataGridView3.Visible = false;
            dataGridView4.Visible = false;
            dataGridView5.Visible = false;
            dataGridView6.Visible = false;

            treeView1.SelectedNode = treeView1.TopNode;
            treeView1.Select();

            Data.DefaultDevice(ref Data, ref ListDataGrid, ref ListData, TypeDeviceGM.PU);
            // true also shows ListDataGrid[0] and reselects the top node once the phone and GSM
            // pages are dropped.
            DeleteItemsModulAutoCall(true);
           
            

            // Same 225 rows and nNumberSh 40 as the write handler; bOpenWindow is set here as
            // well, so AutoStartDialogOrUpdate does not start another read while this one is open.
            State.m_nMaxRowsSaveOrLoadConfig = 225;
            ReadConfig = new DialogMessage();
            ReadConfig.progressBar1.Step = 1;
            ReadConfig.progressBar1.Maximum = 100;
            ReadConfig.TopMost = true;

            ReadConfig.Show();
            State.lShowRecord = 0;
            State.bLoadConfig = true;
            State.nNumberSh = 40;
            State.bOpenWindow = true;
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            EndEditDataGride();

            // Writing starts from the first address, like reading, but the grids keep what they hold.
            State.m_nMaxRowsSaveOrLoadConfig = 225;
            ReadConfig = new DialogMessage();
            ReadConfig.progressBar1.Step = 1;
            ReadConfig.progressBar1.Maximum = 100;
            ReadConfig.TopMost = true;

            ReadConfig.Show();
            State.lShowRecord = 0;
            // Unlike reading, nSaveOldStateIndexDevice125 is reset to -1, bSaveConfig is raised,
            // and Data is not reset to defaults.
            State.nSaveOldStateIndexDevice125 = -1;
            State.bSaveConfig = true;
            State.nNumberSh = 40;
            State.bOpenWindow = true;
        }

        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            // The log is read from the newest record's address, which the panel's status frames give.
            dataGridView7.Rows.Clear();
            // The progress bar range is MAX_SHOW_RECORD here, not the 100 used by the
            // configuration dialogs.
            LogDialog = new DialogMessage();
            LogDialog.Text = "Чтение журнала";
            LogDialog.progressBar1.Step = 1;
            LogDialog.progressBar1.Maximum = Control.MAX_SHOW_RECORD;
            LogDialog.TopMost = true;

            LogDialog.Show();
            Control.SetActionControlButton(toolStrip1, TypWindows.Log, true, null, TypeActionForControl.Enable, null, null, null);
            // Record counter, error flag and m_lCounter are cleared before bTransledLog and
            // bReadLog are raised.
            State.lShowRecord = 0;
            State.bMessageError = false;
            m_lCounter = 0;
            State.bTransledLog = true;
            State.bReadLog = true;
        }

        private void toolStripButton9_Click(object sender, EventArgs e)
        {

            // Clock sync: raises bSetTimeDevice and bCloseDlgTime, then shows a dialog whose
            // button, progress bar and label are set through Control.DialogForm; unlike the other
            // dialogs it is not TopMost and its bar range is left as created.
            State.bSetTimeDevice = true;
            State.bCloseDlgTime = true;
            ReadConfig = new DialogMessage();
            ReadConfig.Show();
            Control.DialogForm(ReadConfig, StatusDialog.EnabledButton, "", ReadConfig.button1, null, null);
            Control.DialogForm(ReadConfig, StatusDialog.EnabledProgressBar, "", null, ReadConfig.progressBar1, null);
            Control.DialogForm(ReadConfig, StatusDialog.TextLabel, "Синхронизация даты и времени", null, null, ReadConfig.label1);
        }
      
        private void Form1_ResizeBegin(object sender, EventArgs e)
        {
            // m_bResizeUser is true only between ResizeBegin and ResizeEnd, that is while the user
            // sizes or moves the window; splitContainer1_SplitterMoved reads it.
            m_bResizeUser = true;
        }

        private void Form1_ResizeEnd(object sender, EventArgs e)
        {
            m_bResizeUser = false;
        }
       
        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            SplitContainer split = (SplitContainer)sender;

            // Reads the non-public field resizeCalled of the framework's SplitContainer. When it
            // is false, or the framework has no such field (Mono), the splitter was dragged
            // directly, so the new position becomes the one to keep.
            FieldInfo isResizeCalled = split.GetType().GetField("resizeCalled", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
            if (isResizeCalled == null || (bool)isResizeCalled.GetValue(split) == false)
            {
                m_nSplitPixel = e.SplitX;
                return;
            }

            // A move that comes from layout outside a user resize, such as maximising the window,
            // is undone by restoring the saved position.
            if (m_bResizeUser == false)
            {
                split.SplitterDistance = m_nSplitPixel;
                return;
            }

            // During a user resize the new position is accepted and saved.
            m_nSplitPixel = e.SplitX;
        }
        private void удалитьКлючToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // An index of -1 comes from a click on a header, so there is no cell to clear.
            if (m_RowIndex == -1 || m_ColumnIndex == -1)
            {
                return;
            }
            // The cell of the grid at ThreeColumnDataGridView is set to null, and UpdateCellValue
            // repaints it.
            ListDataGrid[ThreeColumnDataGridView].Rows[m_RowIndex].Cells[m_ColumnIndex].Value = null;
            ListDataGrid[ThreeColumnDataGridView].UpdateCellValue(m_ColumnIndex, m_RowIndex);
        }

        /// <summary>
        /// The three dataGridView4 handlers keep m_RowIndex and m_ColumnIndex on the current cell;
        /// CellStateChanged also follows a selection moved by keyboard.
        /// </summary>
        private void dataGridView4_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            m_RowIndex = e.RowIndex;
            m_ColumnIndex = e.ColumnIndex;
        }

        private void dataGridView4_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            m_RowIndex = e.RowIndex;
            m_ColumnIndex = e.ColumnIndex;
        }

        private void dataGridView4_CellStateChanged(object sender, DataGridViewCellStateChangedEventArgs e)
        {
            m_ColumnIndex = e.Cell.ColumnIndex;
            m_RowIndex = e.Cell.RowIndex;
        }
        private void toolStripButton11_Click(object sender, EventArgs e)
        {
            // No viewer is started while Descrip.FindDescription reports "HH Parent".
            if (Descrip.FindDescription("HH Parent", null))
            {
                return;
            }

            // Both hh.exe and GMPUV2.chm must be in Help under State.strPath_Direct; the paths are
            // joined by plain concatenation, so strPath_Direct has to end with a separator.
            if (!File.Exists(State.strPath_Direct + @"Help\hh.exe")) return;
            if (!File.Exists(State.strPath_Direct + @"Help\GMPUV2.chm")) return;

            System.Diagnostics.Process p = new System.Diagnostics.Process();

            p.StartInfo.FileName = State.strPath_Direct + @"Help\hh.exe";

            p.StartInfo.Arguments = State.strPath_Direct + @"Help\GMPUV2.chm";
            p.Start();
            // Dispose frees only the Process object; the started viewer keeps running.
            p.Dispose();
        }

        private void помощьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The Help menu item does the same as the help button.
            toolStripButton11_Click(null, null);
        }
       
        /// <summary>
        /// Removes the phone and GSM pages: resets dataGridView8 and dataGridView9, hides them and
        /// drops the last two tree nodes. Fewer than 7 nodes means the pages are absent, and it
        /// returns at once. With bDefault it also shows the first grid and reselects the top node.
        /// </summary>
        private void DeleteItemsModulAutoCall(bool bDefault = false)
        {
            if (treeView1.Nodes.Count < 7) return;

            if (bDefault)
            {
                ListDataGrid[0].Visible = true;

            }

            dataGridView8.Visible = false;
            dataGridView9.Visible = false;
           
            // For columns 0-7 of each dataGridView8 row: row 0, the Telefon cell, becomes null,
            // rows 1-3 take the last name of NameKanalDeviceAutamaticCall, and every other row
            // becomes false. dataGridView9 may have fewer rows, so its first cell is cleared only
            // where the row exists.
            for (int i = 0; i < dataGridView8.RowCount; i++)
            {
                for (int k = 0; k < 8; k++)
                {
                    if (i == 0)
                    {
                        dataGridView8.Rows[i].Cells[k].Value = null;
                    }
                    else if ((i > 0 && i < 4))
                    {
                        dataGridView8.Rows[i].Cells[k].Value = DescriptionTypDevice.NameKanalDeviceAutamaticCall[DescriptionTypDevice.NameKanalDeviceAutamaticCall.Length - 1];
                    }
                    else
                    {
                        dataGridView8.Rows[i].Cells[k].Value = false;
                    }
                }
                if (dataGridView9.Rows.Count > i)
                {
                    dataGridView9.Rows[i].Cells[0].Value = String.Empty;
                }
            }
            treeView1.Nodes.RemoveAt(treeView1.Nodes.Count - 1);
            treeView1.Nodes.RemoveAt(treeView1.Nodes.Count - 1);
            if (bDefault)
            {
                treeView1.SelectedNode = treeView1.TopNode;
                treeView1.Select();
            }

        }
        /// <summary>
        /// A header click (-1) only records the indices; a cell click runs checkDataGried8 on the
        /// stored cell.
        /// </summary>
        private void dataGridView8_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            m_RowIndex = e.RowIndex;
            m_ColumnIndex = e.ColumnIndex;
            if (e.RowIndex == -1 || e.ColumnIndex == -1)
            {
                return;
            }
            checkDataGried8();
        }
        private void dataGridView8_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            m_RowIndex = e.RowIndex;
            m_ColumnIndex = e.ColumnIndex;
        }
        /// <summary>
        /// MouseDown and MouseUp store the cell too, so the indices follow the pointer even when no
        /// click results.
        /// </summary>
        private void dataGridView8_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            m_RowIndex = e.RowIndex;
            m_ColumnIndex = e.ColumnIndex;
        }
        /// <summary>
        /// Works on dataGridView8 at m_RowIndex and m_ColumnIndex. Row 0 reformats the phone number
        /// in the open TelefontEdit. Rows above 3 are check boxes toggled here: row 4 is the group
        /// row of rows 5-12 and row 19 that of rows 20-27; a group row sets or clears its 8 rows,
        /// and a row inside a group updates its group row. Rows 1-3 are left alone, and any
        /// exception is logged.
        /// </summary>
        private void checkDataGried8()
        {
            try
            {
                Telefon Tel = dataGridView8.Rows[0].Cells[m_ColumnIndex].Value as Telefon;
                // Row 0 acts only while the cell is being edited in a TelefontEdit and already
                // holds a Telefon; the edited text, with hyphens reset, becomes Tel.Number.
                if (m_RowIndex == 0)
                {
                    TelefontEdit Tedit = dataGridView8.EditingControl as TelefontEdit;
                    if (Tedit == null)
                    {
                        return;
                    }
                    if (Tel == null)
                    {
                        return;
                    }
                    Tedit.SetupControls(Tel);
                    Tedit.ResetHyphen();
                    Tel.Number = Tedit.GetUpdateText();
                }
                else if (m_RowIndex > 3)//галочки для разработчика
                {
                    // Open edits are committed first so the cells read below hold committed bool
                    // values.
                    EndEditDataGride();
                    // k is where the last loop starts: 0 for the group rows 4 and 19, so all 8
                    // rows under them are set, and 8 for any other row, so that loop does nothing.
                    int k = 8;
                    if(m_RowIndex==4|| m_RowIndex == 19)k = 0 ;
                    bool bOff= false;
                    int nCount = 0, nCountOn = 0;
                    bool bControlAllZones = (bool)dataGridView8.Rows[19].Cells[m_ColumnIndex].Value;
                    bool bAlertAllZones = (bool)dataGridView8.Rows[4].Cells[m_ColumnIndex].Value;
                    // Toggles the clicked cell. val holds the new value, while bControlAllZones and
                    // bAlertAllZones above still hold the group rows' values from before the click.
                    object val = dataGridView8.Rows[m_RowIndex].Cells[m_ColumnIndex].Value = !(bool)dataGridView8.Rows[m_RowIndex].Cells[m_ColumnIndex].Value;
                    int i;
                    // Scan of rows 5-12: bOff becomes true if any of the 8 is unchecked, nCount
                    // counts the visible rows and nCountOn the checked rows, whether visible or
                    // not.
                    if (m_RowIndex>4 && m_RowIndex < 13)
                    {
                        for (i = 0; i < 8; i++)//пробегаем строки, поднимаем влаги для строк 5-12
                        {
                            if(!bOff) if (!(bool)dataGridView8.Rows[4 + i + 1].Cells[m_ColumnIndex].Value) bOff = true;
                            if(dataGridView8.Rows[4+i+1].Cells[m_ColumnIndex].Visible)nCount++;
                            if ((bool)dataGridView8.Rows[4 + i + 1].Cells[m_ColumnIndex].Value) nCountOn++;
                        }
                    }
                    // Same scan over rows 20-27 when one of them is clicked.
                    if (m_RowIndex > 19)
                    {
                        for (i = 0; i < 8; i++)//пробегаем строки, поднимаем влаги для строк 20-27
                        {
                            if (!bOff) if (!(bool)dataGridView8.Rows[19 + i + 1].Cells[m_ColumnIndex].Value) bOff = true;
                            if (dataGridView8.Rows[19 + i + 1].Cells[m_ColumnIndex].Visible) nCount++;
                            if ((bool)dataGridView8.Rows[19 + i + 1].Cells[m_ColumnIndex].Value) nCountOn++;
                        }
                    }
                    // Any unchecked row clears a group row that was set. Example: rows 4-12 all
                    // set; clicking row 7 clears it, bOff turns true and row 4 is cleared.
                    if (bOff) { if (bControlAllZones && m_RowIndex > 18) dataGridView8.Rows[19].Cells[m_ColumnIndex].Value = false; }
                    if (bOff) { if (bAlertAllZones && m_RowIndex > 3 && m_RowIndex < 13) dataGridView8.Rows[4].Cells[m_ColumnIndex].Value = false; }
              
                    // When as many rows are checked as are visible, the group row is set. Example:
                    // 6 visible rows and 2 hidden false ones; checking the last visible row gives
                    // 6 == 6, so row 4 is set. A click on a group row scans nothing (0 == 0) and
                    // so keeps it set when it was just turned on.
                    if ((nCount == nCountOn) && !bControlAllZones && m_RowIndex > 18 ) dataGridView8.Rows[19].Cells[m_ColumnIndex].Value = true;
                    if ((nCount == nCountOn) && !bAlertAllZones && m_RowIndex > 3 && m_RowIndex < 13) dataGridView8.Rows[4].Cells[m_ColumnIndex].Value = true;//нужно ставить галочку, ели выбрали все галочки

                    // For a group row, its 8 rows follow its new value, but hidden rows are always
                    // cleared; clicking row 19 on sets the visible rows among 20-27.
                    for (i = k; i < 8; i++)//пробегаем строки, поднимаем влаги
                    {
                        if ((bool)val && dataGridView8.Rows[m_RowIndex + i + 1].Cells[m_ColumnIndex].Visible)
                            dataGridView8.Rows[m_RowIndex + i + 1].Cells[m_ColumnIndex].Value = true;
                        else
                            dataGridView8.Rows[m_RowIndex + i + 1].Cells[m_ColumnIndex].Value = false;
                    }
                    EndEditDataGride();
                }
            }
            catch (Exception ex)
            {
                CError.WriteErrorFile(ex, true);
            }
        }

        private void dataGridView8_KeyPress(object sender, KeyPressEventArgs e)
        {

            // Key presses on rows 0-2 are ignored, so the phone cell is handled only by clicks;
            // row 3 passes, but checkDataGried8 does nothing there. Any key on a check box row
            // toggles it.
            if (m_RowIndex == -1 || m_ColumnIndex == -1 || m_RowIndex < 3)
            {
                return;
            }
            checkDataGried8();
        }

        private void информацияОПрибореToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Device info is shown only while the port is open; the modal dialog is disposed once
            // closed.
            if (!serialPort1.IsOpen)
            {
                return;
            }
            DialogInfo Info=new DialogInfo();
            InfoDevice device = InfoAboutDevice.GetAllInfoAboutDevice();
        	Info.label7.Text=InfoAboutDevice.GetNameDeviceText();
            Info.label8.Text=device.nCounterSh.ToString();
            Info.label9.Text=device.nNumberRevisionProgramSoft.ToString();
            Info.label10.Text=device.nNumberProgramSoft.ToString();
            Info.label11.Text=device.nNumberRevisionDevice.ToString();
            Info.label12.Text=device.nNumberRevisionHardware.ToString();

            Info.ShowDialog();
            Info.Dispose();
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            try
            {
                // The button toggles: an open port is closed and the button shows image 0 and
                // "Подключить".
                if (serialPort1.IsOpen)
                {
                    serialPort1.Close();
                    toolStripButton1.Image = imageList1.Images[0];
                    toolStripButton1.Text = "Подключить";
                    return;
                }

                // Without a port chosen in the combo box nothing happens.
                if (toolStripComboBox1.SelectedItem == null)
                {
                    return;
                }

                // Frames that waited in the port before it was opened are stale, so they are dropped.
                serialPort1.PortName = toolStripComboBox1.SelectedItem.ToString();
                serialPort1.Open();
                serialPort1.DiscardInBuffer();
                ReadInfo.Clear();
                toolStripButton1.Image = imageList1.Images[1];
                toolStripButton1.Text = "Отключить";
            }
            catch (Exception ex)
            {
                CError.WriteErrorFile(ex, true);
                MessageBox.Show(ex.Message, "COM-порт", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Mono never raises SerialPort.DataReceived, so there the timer hands the received
            // bytes to its handler, one call at a time.
            if (m_bTimerRead || Type.GetType("Mono.Runtime") == null)
            {
                return;
            }

            // m_bTimerRead stops a nested run while the handler is busy, and the finally block
            // clears it even when the handler throws.
            m_bTimerRead = true;
            try
            {
                if (serialPort1.IsOpen && serialPort1.BytesToRead > 0)
                {
                    // The receive handler gets null event args from here, so it must not rely on
                    // them.
                    serialPort1_DataReceived(serialPort1, null);
                }
            }
            catch (Exception ex)
            {
                CError.WriteErrorFile(ex, true);
            }
            finally
            {
                m_bTimerRead = false;
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // m_bStop is set under lockerStop; the timer is then stopped before the port closes,
            // so no later tick calls the receive handler.
            lock (lockerStop)
            {
                m_bStop = true;
            }

            timer1.Enabled = false;
            if (serialPort1.IsOpen)
            {
                serialPort1.Close();
            }
        }

        private void tabControl1_MouseClick(object sender, MouseEventArgs e)
        {
            // The buttons of the selected page are enabled, those of the other page are not.
            bool bLog = tabControl1.SelectedIndex == tabControl1.TabPages.IndexOf(tabPage1);
            // With tabPage1 selected, the Log buttons are disabled and the Stuff_ReadData buttons
            // enabled; on any other page it is the reverse. Only a mouse click on the tab control
            // runs this.
            Control.SetActionControlButton(toolStrip1, TypWindows.Log, !bLog, null, TypeActionForControl.Enable, null, null, null);
            Control.SetActionControlButton(toolStrip1, TypWindows.Stuff_ReadData, bLog, null, TypeActionForControl.Enable, null, null, null);
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Nodes 0-5 show dataGridView1-6, the phone and GSM nodes (6, 7) dataGridView8 and 9.
            int nGrid = (e.Node.Index < 6) ? e.Node.Index : e.Node.Index + 1;
            // ListDataGrid index 6 is never changed here; every other grid is shown only when it
            // is the chosen one. Example: node 7 gives index 8, node 3 gives index 3.
            for (int i = 0; i < ListDataGrid.Count; i++)
            {
                if (i != 6)
                {
                    ListDataGrid[i].Visible = (i == nGrid);
                }
            }
        }

        private void EndEditDataGride()
        {
            // Commits any open cell editor in every grid, so the cell values hold what the user
            // typed before they are read or reset.
            foreach (DataGridView grid in ListDataGrid)
            {
                grid.EndEdit();
            }
        }

        private void dataGridView2_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // A line's device is taken as soon as it is picked in the list.
            if (dataGridView2.IsCurrentCellDirty)
            {
                // Committing while dirty raises CellValueChanged at once instead of when the cell
                // is left.
                dataGridView2.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void dataGridView2_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // The constructor fills the grids before ListDataGrid holds all nine.
            if (e.RowIndex < 0 || ListDataGrid == null || ListDataGrid.Count < 9)
            {
                return;
            }

            // The row index is the input line number, and the cell text is looked up in
            // NameTypeDevicePU; a name that is not in the list, or a value that is not a string,
            // gives -1 and nothing changes.
            int nSubType = Array.IndexOf(DescriptionTypDevice.NameTypeDevicePU, dataGridView2.Rows[e.RowIndex].Cells[0].Value as string);
            if (nSubType < 0)
            {
                return;
            }

            // A line read from the panel keeps its own type when its name is the one shown.
            if (Data.GetCodeSubTypeDeviceInputLinePU(e.RowIndex) != nSubType)
            {
                // Sub-types without a case map to ПУС. The line type, relay list and key list are
                // reset together, so the totals below already count the new lists.
                TypeDeviceInputLineGMPU type = TypeDeviceInputLineGMPU.ПУС;
                switch ((TypeSubTypeDevicePU)nSubType)
                {
                    case TypeSubTypeDevicePU.ПУ: type = TypeDeviceInputLineGMPU.ПУ; break;
                    case TypeSubTypeDevicePU.ПЦН: type = TypeDeviceInputLineGMPU.ПЦН; break;
                    case TypeSubTypeDevicePU.GSM: type = TypeDeviceInputLineGMPU.InAlpha; break;
                    case TypeSubTypeDevicePU.Сирена: type = TypeDeviceInputLineGMPU.RIO; break;
                    case TypeSubTypeDevicePU.БРО: type = TypeDeviceInputLineGMPU.OS1; break;
                    case TypeSubTypeDevicePU.Клавиатура: type = TypeDeviceInputLineGMPU.DIO; break;
                }

                Data.SetTypeDeviceInputLinePU(e.RowIndex, type);
                Data.InitTypeRelayForDevice(e.RowIndex, type);
                Data.InitTypeKeyForDevice(e.RowIndex, type);
            }

            int nRelay = 0, nKey = 0;
            for (int i = 1; i < 20; i++)
            {
                nRelay += Data.GetTypeRelayForDevice(i).Count();
                nKey += Data.GetTypeKeyForDevice(i).Count();
            }

            ListData[INDEX_FOR_AMOUNT_RELAY_PU] = Math.Min(nRelay, NUMBER_RELAY_PU);
            ListData[INDEX_FOR_AMOUNT_KEY_PU] = Math.Min(nKey, NUMBER_KEY_PU);
            // Both grids are rebuilt from the new totals; then the phone and GSM pages are added
            // while a GSM device is configured and removed otherwise.
            UpdateStatusRelay();
            UpdateStatusKey();

            if (Data.IsCheckGSMDevice(TypeDeviceGM.PU))
            {
                Control.AddItemsModulAutoCall(treeView1, 6);
            }
            else
            {
                DeleteItemsModulAutoCall();
            }
        }

        private void dataGridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // Check boxes of the relay, key and phone grids are toggled once, by their click and
            // key handlers, and not by the grid itself.
            DataGridView grid = (DataGridView)sender;
            // Covers each added row, from e.RowIndex to e.RowIndex + e.RowCount - 1.
            for (int i = e.RowIndex; i < e.RowIndex + e.RowCount; i++)
            {
                foreach (DataGridViewCell cell in grid.Rows[i].Cells)
                {
                    if (cell is DataGridViewCheckBoxCell)
                    {
                        cell.ReadOnly = true;
                    }
                }
            }
        }

        private void dataGridView5_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            m_RowIndex = e.RowIndex;
            m_ColumnIndex = e.ColumnIndex;
            // Row 0 holds the type text and header clicks give -1; both are ignored once the
            // indices are stored.
            if (e.RowIndex < 1 || e.ColumnIndex < 0)
            {
                return;
            }

            try
            {
                // Rows 1-6 choose the function: row r sets TypeRelayDevice value r - 1, so row 3
                // sets value 2; row 0 and the grid state are then refreshed.
                if (e.RowIndex < 7)
                {
                    // The function row clicked becomes the column's one function.
                    Data.SetTypeRelay(e.ColumnIndex, (TypeRelayDevice)(e.RowIndex - 1));
                    dataGridView5.Rows[0].Cells[e.ColumnIndex].Value = Data.GetTypeRelayTextReduction(e.ColumnIndex);
                    Data.UpdateStateRelay(dataGridView5, TypeDeviceGM.PU, TypeMAGLine.Serial, 0);
                }
                else if (e.RowIndex == 7 || e.RowIndex >= State.usOffsetForShReleayPU)
                {
                    DataGridViewCell cell = dataGridView5.Rows[e.RowIndex].Cells[e.ColumnIndex];
                    // Row 7 (level) and the zone rows toggle, a null cell counting as false and
                    // becoming true. The rows between 7 and the zone offset, delay and value among
                    // them, are not toggled here.
                    cell.Value = !(cell.Value is bool && (bool)cell.Value);
                    // A zone link to the relay's own block is refused and the cell cleared.
                    if (e.RowIndex >= State.usOffsetForShReleayPU && !AccessCheckForRelay())
                    {
                        cell.Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                CError.WriteErrorFile(ex, true);
            }
        }

        private void dataGridView6_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            m_RowIndex = e.RowIndex;
            m_ColumnIndex = e.ColumnIndex;
            if (e.RowIndex < 1 || e.ColumnIndex < 0)
            {
                return;
            }

            try
            {
                DataGridViewCell cell = dataGridView6.Rows[e.RowIndex].Cells[e.ColumnIndex];
                // Rows above the level row at usOffsetForShKeyPU - 1 choose the key type: row r
                // sets TypeKeyDevice value r - 1.
                if (e.RowIndex < State.usOffsetForShKeyPU - 1)
                {
                    // The type row clicked becomes the column's one type.
                    Data.SetTypeKey(e.ColumnIndex, (TypeKeyDevice)(e.RowIndex - 1));
                    dataGridView6.Rows[0].Cells[e.ColumnIndex].Value = Data.GetTypeKeyTextReduction(e.ColumnIndex);
                    Data.UpdateStateKey(dataGridView6, TypeDeviceGM.PU, TypeMAGLine.Serial, 0);
                }
                else
                {
                    // The level row and the zone rows toggle, a null cell becoming true.
                    cell.Value = !(cell.Value is bool && (bool)cell.Value);
                    if (e.RowIndex >= State.usOffsetForShKeyPU)
                    {
                        bool bOld = false;
                        // Zone rows store the new state through UpdateSettingKey before
                        // AccessCheckForKey runs, which may recheck the whole column when all 8
                        // zones end up unchecked.
                        Data.UpdateSettingKey(dataGridView6.Columns[e.ColumnIndex].HeaderCell.Value.ToString(), (bool)cell.Value, e.RowIndex, 0, ref bOld);
                        if (!AccessCheckForKey())
                        {
                            // AccessCheckForKey keeps the block's own zone checked.
                            cell.Value = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CError.WriteErrorFile(ex, true);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The component container is disposed only on an explicit Dispose (disposing true);
            // the base form is disposed in both cases.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
