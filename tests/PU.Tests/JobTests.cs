using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Base;
using BaseWinForm;
using PassportEditControl;
using TelefonEditControl;
using Xunit;

namespace PU.Tests
{
  /// <summary>
  /// One test a job, through Form1 and the panel's stand-in
  /// </summary>
  public class JobTests
  {
    private const string Data =
      "info 0 8 2 5 1 3\nclock 2020-01-02 03:04:05\nconfig 127 05\nconfig 128 06 00 04 04 00 01 0B 00\n" +
      "config 42 07 00 00 20 05\nconfig 78 02 0A 14 20 05\nconfig 129 01 01\nconfig 130 FF\nconfig 131 02 02\n" +
      "config 137 03 04\nconfig 148 00\nconfig 200 38 39 31 36\nconfig 208 03 01 00 00 03\nconfig 217 D1 EA EB E0 E4\n" +
      "key 1 1 0000001A2B3C\nkey 1 2 00000055AA01\nlog 1 2026-12-13 08:00:00 1 1\nlog 2 2026-12-13 08:30:00 2 2\n" +
      "log 3 2026-12-13 09:00:00 3 3\nlognewest 3\n";

    private static bool Check(DataGridView grid, int row, int column)
    {
      // The cast throws if the cell holds null or anything but a bool.
      return (bool)grid.Rows[row].Cells[column].Value;
    }

    [Fact]
    public void StartBuildsTheGridsAndTypeProgramm()
    {
      using (Bench bench = new Bench(Data))
      {
        // This test never connects: all of it checks what Form1 builds from the program type
        // alone.
        Assert.StartsWith("ГМПУv2-Конфигуратор " + CSettingProgramm.GetVersionProgramm(), bench.Form.Text);
        DataGridView lines = bench.Grid(2), relays = bench.Grid(5), keys = bench.Grid(6);
        Assert.Equal(new object[] { 20, "ПУ", "ПЦН", "ПК" }, new object[] { lines.RowCount, lines.Rows[0].Cells[0].Value, lines.Rows[1].Cells[0].Value, lines.Rows[2].Cells[0].Value });
        // Grid shapes at start: relays 18 rows × 35 columns, keys 25 × 36, grid 8 28 × 8, grid 9
        // 11 rows.
        Assert.Equal(new[] { 18, 35, 25, 36, 28, 8, 11 }, new[] { relays.RowCount, relays.ColumnCount, keys.RowCount, keys.ColumnCount, bench.Grid(8).RowCount, bench.Grid(8).ColumnCount, bench.Grid(9).RowCount });
        Assert.Equal(new object[] { "Вним.", "Сирена", "Пожар" }, Enumerable.Range(0, 3).Select(i => relays.Rows[0].Cells[i].Value).ToArray());
        Assert.True(Check(relays, 3, 0) && Check(relays, 5, 1) && Check(relays, 6, 2) && !Check(relays, 1, 0));
        Assert.True(relays.Columns[9].Visible && !relays.Columns[10].Visible);
        // The port is listed because Bench created the pty link before constructing Form1.
        Assert.Contains(Bench.PortName, bench.Get<ToolStripComboBox>("toolStripComboBox1").Items.Cast<string>());
        // Form1 rewrites TypeProgramm.cn at start; next to the type that Bench wrote, it now holds
        // version, program name, device type and a product name taken from the running
        // executable's file name.
        string ini = File.ReadAllText(Path.Combine(Application.StartupPath, "TypeProgramm.cn"));
        Assert.Contains("Version=" + CSettingProgramm.GetVersionProgramm(), ini);
        Assert.Contains("NameProgramm=GМPU-Config", ini);
        Assert.Contains("TypeDevice=ПУ", ini);
        Assert.Contains("ProductName=" + Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]), ini);
      }
    }

    [Fact]
    public void LinkAcknowledgesFramesShowsClockAndInformation()
    {
      using (Bench bench = new Bench(Data))
      {
        bench.Connect();
        Assert.True(bench.WaitFor(() => bench.Get<ToolStripStatusLabel>("toolStripStatusLabel1").Text.StartsWith("Время прибора: 02.01.2020 03:0")));
        Assert.True(bench.WaitFor(() => bench.Panel.Received.Any(f => f[5] == 0x80 && f[1] == 0x02), 5000));

        // A frame with a wrong check byte gets no answer.
        byte sequence = (byte)(bench.Panel.LastSequence + 128);
        // Layout as in ReadDataTests.Frame: start byte 170, byte 3 the sequence, byte 4 the
        // payload length 1, one payload byte, then the check byte; adding 128 (wrapping modulo
        // 256) keeps the sequence away from the one in use, so an answer carrying sequence + 1 in
        // byte 3 could only belong to this frame.
        byte[] frame = { 170, 0x01, 0, sequence, 1, 0x01, 0 };
        // GetCrc is computed while frame[6] is still 0, then all its bits are flipped, so the
        // check byte can never match.
        frame[6] = (byte)(new ReadData(TypeDeviceGM.PU).GetCrc(frame) ^ 0xFF);
        bench.Panel.SendRaw(frame);
        // Gives the configurator 1.5 s to answer before checking that it did not.
        bench.Pump(1500);
        Assert.DoesNotContain(bench.Panel.Received, f => f[3] == (byte)(sequence + 1));

        string[] info = null;
        // The test reads info right after Call returns, so the dialog has to close first; this
        // timer keeps ticking while the dialog runs, copies its six labels and closes it.
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += delegate
        {
          DialogInfo dialog = Application.OpenForms.OfType<DialogInfo>().FirstOrDefault();
          if (dialog != null)
          {
            timer.Stop();
            info = new[] { dialog.label7.Text, dialog.label8.Text, dialog.label9.Text, dialog.label10.Text, dialog.label11.Text, dialog.label12.Text };
            dialog.Close();
          }
        };
        timer.Start();
        bench.Call("информацияОПрибореToolStripMenuItem_Click", null, EventArgs.Empty);
        // The five numbers after the first field of the info line in Data (8 2 5 1 3) come back in
        // the dialog after the device-type text.
        Assert.Equal(new[] { "ПУ", "8", "2", "5", "1", "3" }, info);

        // A second press of the connect button closes the port.
        bench.Call("toolStripButton1_Click", null, EventArgs.Empty);
        Assert.True(bench.WaitFor(() => bench.Link == "Порт закрыт", 3000));
      }
    }

    [Fact]
    public void ReadFillsTheGridsAndLinesRebuildRelaysAndKeys()
    {
      using (Bench bench = new Bench(Data))
      {
        bench.Connect();
        bench.Read();
        Assert.Equal("Настройки прочитаны", bench.Get<DialogMessage>("ReadConfig").label1.Text);
        // Config 127 holds the single byte 05, shown in grid 1 as "5".
        Assert.Equal("5", bench.Grid(1).Rows[0].Cells[0].Value);
        Assert.Equal(new object[] { "ПЦН", "ПК", "GSM", "Сирена" }, new[] { 2, 3, 4, 9 }.Select(i => bench.Grid(2).Rows[i].Cells[0].Value).ToArray());
        DataGridView relays = bench.Grid(5), keys = bench.Grid(6);
        // After the read, block 9 owns relay column 0, the only visible relay column.
        Assert.Equal("Блок 9\nРеле 1", relays.Columns[0].HeaderCell.Value);
        Assert.True(relays.Columns[0].Visible && !relays.Columns[1].Visible);
        // Rows 8 and 9 take bytes 1 and 2 of config 78: 0x0A = 10 and 0x14 = 20.
        Assert.Equal(new object[] { "Пожар", 10, 20, true, true, false, true }, new[] { 0, 8, 9, 7, 10, 11, 12 }.Select(r => relays.Rows[r].Cells[0].Value).ToArray());
        Assert.True(keys.Columns[3].Visible && !keys.Columns[4].Visible);
        Assert.Equal(new object[] { "Старт", true, true, false, true }, new[] { 0, 8, 16, 18, 19 }.Select(r => keys.Rows[r].Cells[0].Value).ToArray());
        // Grid 4 rows 0 and 1 hold the two key records of Data; row 2 has no key and stays null.
        Assert.Equal(new[] { "0000001A2B3C", "00000055AA01", null }, Enumerable.Range(0, 3).Select(r => (bench.Grid(4).Rows[r].Cells[0].Value as Passport)?.Number).ToArray());
        // The four bytes of config 200 are read as the phone number "8916".
        Assert.Equal("8916", ((Telefon)bench.Grid(8).Rows[0].Cells[0].Value).Number);
        Assert.Equal(new object[] { "SMS", "Нет", true, true, false, true }, new[] { 1, 2, 5, 6, 7, 13 }.Select(r => bench.Grid(8).Rows[r].Cells[0].Value).ToArray());
        Assert.Equal("Склад", bench.Grid(9).Rows[2].Cells[0].Value);
        // The tree has eight nodes after the read; later, changing line row 4 leaves six.
        Assert.Equal(8, bench.Get<TreeView>("treeView1").Nodes.Count);

        // A line changed by the user to a relay block gives its relay and key columns.
        bench.Grid(2).Rows[10].Cells[0].Value = "БРО";
        // Row 10 of the line grid becomes block 10. It adds relay columns 1–3 (relays 2–4) after
        // block 9's single relay column. It also adds key columns 4–7 after block 9's key columns
        // 0–3.
        Assert.Equal(new object[] { "Блок 9\nРеле 1", "Блок 10\nРеле 2", "Блок 10\nРеле 4" }, new[] { 0, 1, 3 }.Select(c => relays.Columns[c].HeaderCell.Value).ToArray());
        Assert.True(relays.Columns[3].Visible && !relays.Columns[4].Visible && keys.Columns[7].Visible && !keys.Columns[8].Visible);
        Assert.Equal("Блок 10\nКлюч 5", keys.Columns[4].HeaderCell.Value);
        bench.Grid(2).Rows[4].Cells[0].Value = "ПК";
        Assert.Equal(6, bench.Get<TreeView>("treeView1").Nodes.Count);
      }
    }

    [Fact]
    public void WriteSendsTheEditedGridsAndReadBackShowsThem()
    {
      using (Bench bench = new Bench(Data))
      {
        bench.Connect();
        bench.Read();
        // Row 8 of relay column 0 maps to byte 1 of config 78 (read as 10), which now gets 33.
        bench.Grid(5).Rows[8].Cells[0].Value = 33;
        // Checks row 11, which the read left unchecked.
        bench.Click(bench.Grid(5), "dataGridView5_CellMouseClick", 11, 0);
        bench.Grid(8).Rows[0].Cells[1].Value = new Telefon { Number = "8-800-555-35" };
        bench.Grid(9).Rows[3].Cells[0].Value = "Офис";
        DataGridView tm = bench.Grid(4);
        // Grid row r is panel key slot r + 1. Row 2 gets a new key, row 3 repeats row 0's key, row
        // 4 is not 12 hex digits, row 7 gets a new key, and row 1 is then deleted.
        tm.Rows[2].Cells[0].Value = new Passport { Number = "0000000000AB" };
        tm.Rows[3].Cells[0].Value = new Passport { Number = "0000001A2B3C" };
        tm.Rows[4].Cells[0].Value = new Passport { Number = "XYZ" };
        tm.Rows[7].Cells[0].Value = new Passport { Number = "0000000000CD" };
        bench.Click(tm, "dataGridView4_CellMouseDown", 1, 0);
        bench.Call("удалитьКлючToolStripMenuItem_Click", null, EventArgs.Empty);

        // The write has ended only when the save, key-save, key-fetch and reset flags are all
        // cleared.
        bench.Run("toolStripButton2_Click", () => !State.bSaveConfig && !State.bSaveKeyTM && !State.bGetKeyFromDevice && !State.bResstDevice);
        Assert.StartsWith("Настройки сохранены", bench.Get<DialogMessage>("ReadConfig").label1.Text);
        // Byte 1 is the 33 from row 8. Rows 10–12 were read from byte 4 as checked, unchecked,
        // checked (0x05). Checking row 11 turns byte 4 into 0x07.
        Assert.Equal(new byte[] { 33, 0x20, 0x07 }, new[] { 1, 3, 4 }.Select(i => bench.Panel.GetConfig(78)[i]).ToArray());
        // The dashes are dropped from the 16-byte config 201; any zero bytes after the digits are
        // turned into '0' for the comparison.
        Assert.Equal("8800555350000000", Encoding.ASCII.GetString(bench.Panel.GetConfig(201)).Replace('\0', '0'));
        Assert.Equal("8-800-555-35", ((Telefon)bench.Grid(8).Rows[0].Cells[1].Value).Number);
        // Config 218 holds the name in code page 1251, with zero bytes after it.
        Assert.Equal("Офис", Encoding.GetEncoding(1251).GetString(bench.Panel.GetConfig(218)).TrimEnd('\0'));
        // Slot 1 keeps row 0's key and slot 2 is empty after the delete. Slots 4 and 5 stay empty,
        // since row 3 was a duplicate and row 4 not valid. Slots 3 and 8 take the new keys.
        Assert.Equal(new[] { "0000001A2B3C", null, "0000000000AB", null, null, null, null, "0000000000CD" }, Enumerable.Range(1, 8).Select(s => bench.Panel.GetKey(1, s)).ToArray());
        // The duplicate is also cleared from the grid after the write.
        Assert.Null(tm.Rows[3].Cells[0].Value);
        // the reset frame gets no answer: wait until the panel has taken it
        Assert.True(bench.WaitFor(() => bench.Panel.ResetCount == 1, 5000));

        bench.Grid(5).Rows[8].Cells[0].Value = 0;
        bench.Read();
        Assert.Equal(new object[] { 33, true }, new[] { 8, 11 }.Select(r => bench.Grid(5).Rows[r].Cells[0].Value).ToArray());
        // Read back, the phone number comes without its dashes.
        Assert.Equal("880055535", ((Telefon)bench.Grid(8).Rows[0].Cells[1].Value).Number);
        Assert.Equal("0000000000AB", ((Passport)tm.Rows[2].Cells[0].Value).Number);
      }
    }

    [Fact]
    public void TimeButtonSetsThePanelsClock()
    {
      using (Bench bench = new Bench(Data))
      {
        bench.Connect();
        // The time job has ended once both the set-time flag and the close-dialog flag are
        // cleared.
        bench.Run("toolStripButton9_Click", () => !State.bSetTimeDevice && !State.bCloseDlgTime);
        Assert.True(bench.WaitFor(() => Math.Abs((bench.Panel.Clock - DateTime.Now).TotalSeconds) < 5, 5000));
        Assert.True(bench.Get<DialogMessage>("ReadConfig").IsDisposed);
      }
    }

    [Fact]
    public void LogIsReadNewestFirstAndCancelStopsIt()
    {
      // Log reading needs the "Log" program type in TypeProgramm.cn.
      using (Bench bench = new Bench(Data, "Log"))
      {
        bench.Connect();
        ToolStripButton button = bench.Get<ToolStripButton>("toolStripButton3");
        bench.Run("toolStripButton3_Click", () => !State.bTransledLog);
        DataGridView log = bench.Grid(7);
        // Records come newest first, starting from the record that lognewest 3 names.
        Assert.Equal(new object[] { "3", "2", "1" }, log.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value).ToArray());
        // Row 1 holds record 2: its time shown day first, its event text and its last field.
        Assert.Equal(new object[] { "13.12.2026 08:30:00", "Внимание", "2" }, new[] { 1, 2, 3 }.Select(c => log.Rows[1].Cells[c].Value).ToArray());
        Assert.True(button.Enabled);

        bench.Call("toolStripButton3_Click", null, EventArgs.Empty);
        // While a log transfer runs, the log button is disabled; pressing button1 of the log
        // dialog cancels the transfer.
        Assert.False(button.Enabled);
        bench.Get<DialogMessage>("LogDialog").button1.PerformClick();
        Assert.True(bench.WaitFor(() => !State.bTransledLog, 5000));
        // The cancelled transfer must stop after no more than 20 shown records.
        Assert.InRange(State.lShowRecord, 0, 20);
        Assert.True(button.Enabled);
      }
    }

    [Fact]
    public void FunctionRowBecomesTheTypeAndAKeyKeepsAZone()
    {
      using (Bench bench = new Bench(Data))
      {
        // No connection is needed: row 10 becomes a relay block, which opens relay column 1.
        bench.Grid(2).Rows[10].Cells[0].Value = "БРО";
        DataGridView relays = bench.Grid(5), keys = bench.Grid(6);
        // Rows 1–6 of a relay column exclude each other. Clicking row 4 checks only that row, sets
        // row 0's text and stores code 3 for relay 1 in ReadData.
        bench.Click(relays, "dataGridView5_CellMouseClick", 4, 1);
        Assert.Equal("Старт", relays.Rows[0].Cells[1].Value);
        Assert.Equal(new[] { false, false, false, true, false, false }, Enumerable.Range(1, 6).Select(r => Check(relays, r, 1)).ToArray());
        Assert.Equal(3, bench.Get<ReadData>("Data").GetCodeTypeRelay(1));

        // A first click on row 17 checks it alone. A second click on the same row checks all eight
        // rows 17–24. The last of these is stored as CheckZone[7] = 1 in the key data that
        // GetTypeKeyForDevice(10).Get(2) returns.
        bench.Click(keys, "dataGridView6_CellMouseClick", 17, 2);
        Assert.Equal(new[] { true, false }, new[] { 17, 18 }.Select(r => Check(keys, r, 2)).ToArray());
        bench.Click(keys, "dataGridView6_CellMouseClick", 17, 2);
        Assert.All(Enumerable.Range(17, 8), r => Assert.True(Check(keys, r, 2)));
        Assert.Equal(1, bench.Get<ReadData>("Data").GetTypeKeyForDevice(10).Get(2).CheckZone[7]);
      }
    }

    [Fact]
    public void KeyTypedAndDeleted()
    {
      using (Bench bench = new Bench(Data))
      {
        DataGridView tm = bench.Grid(4);
        // Selects tree node 3 before the key grid is edited.
        bench.Call("treeView1_AfterSelect", null, new TreeViewEventArgs(bench.Get<TreeView>("treeView1").Nodes[3]));
        tm.CurrentCell = tm.Rows[5].Cells[0];
        tm.BeginEdit(true);
        // Lower-case hex typed into the key cell is stored upper-case.
        tm.EditingControl.Text = "1a2b3c4d5e6f";
        tm.EndEdit();
        Assert.Equal("1A2B3C4D5E6F", ((Passport)tm.Rows[5].Cells[0].Value).Number);
        // The mouse-down selects row 5 for the delete menu item that follows.
        bench.Click(tm, "dataGridView4_CellMouseDown", 5, 0);
        bench.Call("удалитьКлючToolStripMenuItem_Click", null, EventArgs.Empty);
        Assert.Null(tm.Rows[5].Cells[0].Value);
      }
    }

    [Fact]
    public void PhoneGroupRowChecksItsZonesAndPhoneIsEdited()
    {
      using (Bench bench = new Bench(Data))
      {
        DataGridView phones = bench.Grid(8);
        // Row 4 works as a group: clicking it checks rows 5–12, and unchecking row 7 also clears
        // row 4.
        bench.Click(phones, "dataGridView8_CellMouseClick", 4, 0);
        Assert.All(Enumerable.Range(5, 8), r => Assert.True(Check(phones, r, 0)));
        bench.Click(phones, "dataGridView8_CellMouseClick", 7, 0);
        Assert.False(Check(phones, 4, 0) || Check(phones, 7, 0));
        // dataGridView8_KeyPress reads the current cell from these two fields, so they are set
        // before a space key toggles cell (20, 1).
        bench.Set("m_RowIndex", 20);
        bench.Set("m_ColumnIndex", 1);
        bench.Call("dataGridView8_KeyPress", phones, new KeyPressEventArgs(' '));
        Assert.True(Check(phones, 20, 1));

        // After editing and a click on the cell, the stored number loses its leading and trailing
        // dashes and the double dash becomes one.
        phones.Rows[0].Cells[2].Value = new Telefon { Number = "-8--916-" };
        phones.CurrentCell = phones.Rows[0].Cells[2];
        phones.BeginEdit(true);
        bench.Click(phones, "dataGridView8_CellMouseClick", 0, 2);
        phones.EndEdit();
        Assert.Equal("8-916", ((Telefon)phones.Rows[0].Cells[2].Value).Number);
      }
    }

    [Fact]
    public void HelpNeedsItsFilesAndWindowLayoutComesFromConfigIni()
    {
      using (Bench bench = new Bench(Data, configIni: "[Form]\nWidth=700\nHeight=520\nSpliter=350\n"))
      {
        // Width, Height and Spliter from Config.ini set the form size and the splitter distance at
        // start.
        Assert.Equal(new System.Drawing.Size(700, 520), bench.Form.Size);
        SplitContainer split = bench.Get<SplitContainer>("splitContainer1");
        Assert.Equal(350, split.SplitterDistance);
        // Moving the splitter records the new distance in m_nSplitPixel.
        bench.Call("splitContainer1_SplitterMoved", split, new SplitterEventArgs(0, 0, 180, 0));
        Assert.Equal(180, bench.Get<int>("m_nSplitPixel"));

        string help = Path.Combine(Application.StartupPath, "Help");
        Directory.CreateDirectory(help);
        string marker = Path.Combine(help, "started");
        File.WriteAllText(Path.Combine(help, "hh.exe"), "#!/bin/sh\ntouch " + marker + "\n");
        System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(help, "hh.exe")).WaitForExit();
        // Without GMPUV2.chm the help button starts nothing, so the marker is still missing after
        // 500 ms.
        bench.Call("toolStripButton11_Click", null, EventArgs.Empty);
        bench.Pump(500);
        Assert.False(File.Exists(marker));
        // With an empty GMPUV2.chm in place, the help menu item runs hh.exe.
        File.WriteAllText(Path.Combine(help, "GMPUV2.chm"), string.Empty);
        bench.Call("помощьToolStripMenuItem_Click", null, EventArgs.Empty);
        Assert.True(bench.WaitFor(() => File.Exists(marker), 5000));
        // Removes the help folder so that no later test finds the script or the chm.
        Directory.Delete(help, true);
      }
    }
  }
}
