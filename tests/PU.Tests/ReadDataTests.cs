/*
 * Tests ReadData directly, without a port or a form. Each test builds frames with Frame and sets
 * the static State flags that tell ReadData which exchange is running. It passes the frame to
 * GetData with plain grids, then checks the grids, State and ReadData's own key store. State is
 * shared by every test in the process, so most tests begin with ResetState.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Base;
using Xunit;

namespace PU.Tests
{
  public class ReadDataTests
  {
    /// <summary>
    /// Bytes: 170, 0x01, 0, sequence 7, payload length, the payload, then the check byte, which
    /// GetCrc computes while the last byte is still 0; Frame(COMMAND_TIME, 1, 2, 3) has 4 + 6 = 10
    /// bytes.
    /// </summary>
    private static byte[] Frame(params byte[] payload)
    {
      byte[] f = new byte[payload.Length + 6];
      f[0] = 170; f[1] = 0x01; f[3] = 7; f[4] = (byte)payload.Length;
      payload.CopyTo(f, 5);
      f[f.Length - 1] = new ReadData(TypeDeviceGM.PU).GetCrc(f);
      return f;
    }

    private static void ResetState()
    {
      // Clears the flags and counters these tests set, so no exchange is left marked as running.
      State.bLoadConfig = State.bSaveConfig = State.bLoadKeyTM = State.bGetKeyFromDevice = false;
      State.bTransledLog = State.bMessageError = false;
      State.nNumberSh = 0; State.nNumberImemTM = 0; State.lShowRecord = 0; State.lAdrressRecord = 0;
    }

    private static DataGridView Grid(int rows, int cols)
    {
      // AllowUserToAddRows false keeps the new-row placeholder out of Rows, so rows gives the
      // exact row count.
      DataGridView g = new DataGridView { AllowUserToAddRows = false };
      for (int i = 0; i < cols; i++) g.Columns.Add(new DataGridViewCheckBoxColumn());
      if (rows > 0) g.Rows.Add(rows);
      return g;
    }

    private static List<DataGridView> Grids(DataGridView g0, DataGridView g3)
    {
      var list = new List<DataGridView>();
      // GetData gets nine grids; only index 0 (config text) and index 3 (keys) are real grids, the
      // rest are empty.
      for (int i = 0; i < 9; i++) list.Add(i == 0 ? g0 : i == 3 ? g3 : new DataGridView());
      return list;
    }

    private static List<int> Ints() { return new List<int> { 0, 0, 0, 0, 0, 0, 0 }; }

    /// <summary>
    /// One text column and one row, enough for GetData to write a config value into cell (0, 0).
    /// </summary>
    private static DataGridView TextGrid()
    {
      DataGridView g = new DataGridView { AllowUserToAddRows = false };
      g.Columns.Add("c", "c");
      g.Rows.Add(1);
      return g;
    }

    [Fact]
    public void GetData_AcceptsOnlyFramesWithRightCheckByteAndLength()
    {
      ResetState();
      var rd = new ReadData(TypeDeviceGM.PU);
      byte[] f = Frame(ReadData.COMMAND_TIME, 1, 2, 3);
      Assert.True(rd.GetData(f, TypeDeviceGM.PU, null, null));
      // A check byte changed by 0x55 no longer matches, and GetData returns false.
      f[f.Length - 1] ^= 0x55;
      Assert.False(rd.GetData(f, TypeDeviceGM.PU, null, null));
      byte[] g = Frame(ReadData.COMMAND_TIME, 1, 2, 3);
      // Length byte 5 with a 4-byte payload is refused even after the check byte is recomputed.
      g[4] = 5;
      g[g.Length - 1] = rd.GetCrc(g);
      Assert.False(rd.GetData(g, TypeDeviceGM.PU, null, null));
    }

    [Fact]
    public void GetConfig_ForCurrentAddressStoresDataAndMovesOn_OtherAddressIgnored()
    {
      ResetState();
      // A config answer is taken only if its address byte p[1] equals State.nNumberSh. Here p[2] =
      // 5 lands in g0 as "5", nNumberSh moves 127 → 128 and lShowRecord 3 → 4.
      State.bLoadConfig = true; State.nNumberSh = 127; State.lShowRecord = 3;
      var rd = new ReadData(TypeDeviceGM.PU);
      DataGridView g0 = TextGrid();
      var grids = Grids(g0, new DataGridView());
      byte[] p = new byte[18];
      p[0] = ReadData.COMMAND_GET_CONFIG; p[1] = 127; p[2] = 5;
      Assert.True(rd.GetData(Frame(p), TypeDeviceGM.PU, grids, Ints()));
      Assert.Equal("5", g0.Rows[0].Cells[0].Value);
      Assert.Equal(128, State.nNumberSh);
      Assert.Equal(4, State.lShowRecord);

      g0.Rows[0].Cells[0].Value = null;
      // The frame still carries address 127, so with nNumberSh at 126 nothing is stored or
      // advanced.
      State.nNumberSh = 126;
      rd.GetData(Frame(p), TypeDeviceGM.PU, grids, Ints());
      Assert.Null(g0.Rows[0].Cells[0].Value);
      Assert.Equal(126, State.nNumberSh);
      Assert.Equal(4, State.lShowRecord);
    }

    [Fact]
    public void TouchMemoryAnswer_StoresKeyInReadDataAndGrid_ZeroKeyIsNull()
    {
      ResetState();
      State.bLoadKeyTM = true; State.nNumberSh = 1; State.nNumberImemTM = 1;
      var rd = new ReadData(TypeDeviceGM.PU);
      DataGridView g3 = Grid(8, 1);
      var grids = Grids(TextGrid(), g3);
      // The six key bytes 3C 2B 1A 00 00 00 come lowest first and are stored as the text
      // 0000001A2B3C. It appears both in ReadData (0-based index 0, 0) and as a Passport in grid
      // row 0. nNumberImemTM moves on to 2.
      rd.GetData(Frame(0x83, 1, 1, 1, 0x3C, 0x2B, 0x1A, 0, 0, 0), TypeDeviceGM.PU, grids, Ints());
      Assert.Equal("0000001A2B3C", rd.GetKeyTM(0, 0));
      var pass = Assert.IsType<PassportEditControl.Passport>(g3.Rows[0].Cells[0].Value);
      Assert.Equal("0000001A2B3C", pass.Number);
      Assert.Equal(2, State.nNumberImemTM);

      // A key of six zero bytes is stored as null, and the key counter still advances.
      rd.GetData(Frame(0x83, 1, 2, 1, 0, 0, 0, 0, 0, 0), TypeDeviceGM.PU, grids, Ints());
      Assert.Null(rd.GetKeyTM(1, 0));
      Assert.Equal(3, State.nNumberImemTM);
    }

    [Fact]
    public void FindKeyTM_FlagsOnlyDuplicatesInOtherCells_KeyToIntParsesHex()
    {
      var rd = new ReadData(TypeDeviceGM.PU);
      // The same key in another cell (1, 0) is a duplicate, matched without regard to case; the
      // cell that already holds it is not. Empty text never counts, and ClearFindKeyTm forgets the
      // keys seen so far.
      Assert.False(rd.FindKeyTM("0000001A2B3C", 0, 0));
      Assert.True(rd.FindKeyTM("0000001a2b3c", 1, 0));
      Assert.False(rd.FindKeyTM("0000001A2B3C", 0, 0));
      Assert.False(rd.FindKeyTM("", 2, 0));
      rd.ClearFindKeyTm();
      Assert.False(rd.FindKeyTM("0000001A2B3C", 1, 0));

      byte[] hex = new byte[6];
      // Needs exactly 12 hex digits and fills the six bytes highest first; 11 or 13 digits, or a
      // non-hex digit, give false.
      Assert.True(rd.KeyToInt("0011223344AA", ref hex));
      Assert.Equal(new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0xAA }, hex);
      Assert.False(rd.KeyToInt("0011223344A", ref hex));
      Assert.False(rd.KeyToInt("0011223344AAB", ref hex));
      Assert.False(rd.KeyToInt("0011223344AG", ref hex));
    }

    [Fact]
    public void GroupBitsChannelsSmsFlagsAndLimit()
    {
      ResetState();
      var rd = new ReadData(TypeDeviceGM.PU);
      DataGridView g = Grid(10, 2);
      for (int r = 0; r < 10; r++) { g.Rows[r].Cells[0].Value = true; g.Rows[r].Cells[1].Value = false; }
      g.Rows[2].Cells[1].Value = true; g.Rows[4].Cells[1].Value = true; g.Rows[9].Cells[1].Value = true;
      State.nNumberSh = 41;
      int n = -1;
      // Column 0 is checked in every row and column 1 only in rows 2, 4 and 9. With nNumberSh = 41
      // this gives the bit string 10000101 and sets n from -1 to 3.
      Assert.Equal("10000101", rd.CheckGroup(g, 0x01, ref n, 40, 2, 0));
      Assert.Equal(3, n);

      string[] k = DescriptionTypDevice.NameKanalDeviceAutamaticCall;
      DataGridView t = Grid(7, 1);
      // Rows 1–3 hold the first, last and third channel names; rows 4–6 stay empty.
      t.Rows[1].Cells[0].Value = k[0]; t.Rows[2].Cells[0].Value = k[k.Length - 1]; t.Rows[3].Cells[0].Value = k[2];
      Assert.Equal("110001", rd.GetKanal(TypeDeviceGM.PU, t, 1, 0));
      bool[] f = { true, true, false, false, false, true };
      for (int i = 0; i < 6; i++) t.Rows[1 + i].Cells[0].Value = f[i];
      // Flags true, true, false, false, false, true in rows 1–6 come back in reverse order as
      // 100011.
      Assert.Equal("100011", rd.GetSettngSMS(TypeDeviceGM.PU, t, 1, 0));

      // 1000 = 0x03E8, so the low byte is 0xE8 and the high byte 0x03. Text that is not a number
      // gives 0. 12345 is held at 9999.
      ItemsLog l = rd.ConvertLimitTextToByte("1000");
      Assert.Equal(0xE8, l.low); Assert.Equal(0x03, l.higt);
      l = rd.ConvertLimitTextToByte("abc");
      Assert.Equal(0, l.low); Assert.Equal(0, l.higt);
      l = rd.ConvertLimitTextToByte("12345");
      Assert.Equal(9999, l.low | l.higt << 8);
    }

    [Fact]
    public void StatusFrame_FillsDeviceInfo_SetsLogAddressOnlyWhenNotTransferringLog()
    {
      ResetState();
      var rd = new ReadData(TypeDeviceGM.PU);
      var grids = Grids(TextGrid(), new DataGridView());
      // Status frame: six info numbers, then the log address low byte first, 0x34 0x12 → 0x1234.
      rd.GetData(Frame(0x01, 9, 2, 3, 4, 5, 6, 0x34, 0x12), TypeDeviceGM.PU, grids, Ints());
      InfoDevice i = InfoAboutDevice.GetAllInfoAboutDevice();
      Assert.Equal(new[] { 9, 2, 3, 4, 5, 6 }, new[] { i.nTypeDevice, i.nCounterSh, i.nNumberRevisionProgramSoft,
        i.nNumberProgramSoft, i.nNumberRevisionDevice, i.nNumberRevisionHardware });
      Assert.Equal(0x1234, State.lAdrressRecord);

      // While a log transfer runs, the info still updates but the address stays at 77.
      State.bTransledLog = true; State.lAdrressRecord = 77;
      rd.GetData(Frame(0x01, 8, 2, 3, 4, 5, 6, 0x35, 0x12), TypeDeviceGM.PU, grids, Ints());
      Assert.Equal(8, InfoAboutDevice.GetAllInfoAboutDevice().nTypeDevice);
      Assert.Equal(77, State.lAdrressRecord);
      // Clears bTransledLog again so that later tests do not start in a log transfer.
      ResetState();
    }
  }
}
