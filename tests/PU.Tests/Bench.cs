using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Panel = PanelStandIn.Panel;

namespace PU.Tests
{
  /// <summary>
  /// The configurator as a user starts it (Form1, shown), joined over a socat pty pair to the
  /// panel's stand-in, which runs in this process on the state that the test writes.
  /// </summary>
  public sealed class Bench : IDisposable
  {
    /// <summary>
    /// Link that socat creates for the configurator's end; Connect selects exactly this string in
    /// the port combo box.
    /// </summary>
    public const string PortName = "/dev/ttyUSB_TEST";
    private const string PanelSide = "/tmp/pu_test_panel";

    /// <summary>
    /// Killed in Dispose, which ends both links.
    /// </summary>
    private readonly Process m_Socat;
    public readonly Panel Panel;
    public readonly Form1 Form;
    public readonly string SaveFile = Path.GetTempFileName();

    public Bench(string panelData, string typeProgramm = "Standart", string configIni = null)
    {
      // Base.State fields are static, so they outlive an earlier Bench in the same test process;
      // every public static bool goes back to false before the form starts.
      foreach (FieldInfo field in typeof(Base.State).GetFields(BindingFlags.Public | BindingFlags.Static))
      {
        if (field.FieldType == typeof(bool))
        {
          field.SetValue(null, false);
        }
      }

      // Written before Form1 is created so that the form starts in the given program type; the log
      // test passes "Log" instead of the default "Standart".
      File.WriteAllText(Path.Combine(Application.StartupPath, "TypeProgramm.cn"), "[Programm]\nTypeProgramm=" + typeProgramm + "\n");
      string config = Path.Combine(Application.StartupPath, "Config.ini");
      // Deleted first so that no layout from an earlier test is read; with configIni null the form
      // starts without a Config.ini.
      File.Delete(config);
      if (configIni != null)
      {
        File.WriteAllText(config, configIni);
      }

      string dataFile = Path.GetTempFileName();
      File.WriteAllText(dataFile, panelData);
      // Old links are removed, or the wait below would see them and go on before socat has made
      // the new pair.
      File.Delete(PortName);
      File.Delete(PanelSide);
      m_Socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + PortName + " pty,raw,echo=0,link=" + PanelSide) { UseShellExecute = false });
      // Waits at most 100 × 50 ms = 5 s for both links to appear and goes on even if they are
      // still missing.
      for (int i = 0; i < 100 && !(File.Exists(PortName) && File.Exists(PanelSide)); i++)
      {
        Thread.Sleep(50);
      }

      Panel = new Panel(dataFile, SaveFile);
      Panel.Start(PanelSide);
      Form = new Form1();
      Form.Show();
      Pump(200);
    }

    /// <summary>
    /// GetField returns null for a wrong name, so a misspelt field ends in a NullReferenceException
    /// on GetValue.
    /// </summary>
    public T Get<T>(string name)
    {
      return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
    }

    public void Set(string name, object value)
    {
      typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, value);
    }

    public DataGridView Grid(int number)
    {
      // Form1's grids are fields named by number, so Grid(5) is dataGridView5.
      return Get<DataGridView>("dataGridView" + number);
    }

    /// <summary>
    /// Calls a handler of Form1 as its control would
    /// </summary>
    public void Call(string method, params object[] args)
    {
      // Invoke runs the handler at once on this thread; an exception thrown inside it arrives
      // wrapped in a TargetInvocationException.
      typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);
    }

    public void Click(DataGridView grid, string handler, int row, int column)
    {
      // A left single click at pixel (5, 5) of the cell; DataGridViewCellMouseEventArgs takes the
      // column before the row, while this method takes the row first.
      Call(handler, grid, new DataGridViewCellMouseEventArgs(column, row, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
    }

    public void Pump(int ms)
    {
      // A condition that never holds turns WaitFor into a plain message pump of ms milliseconds.
      WaitFor(() => false, ms);
    }

    public bool WaitFor(Func<bool> done, int ms = 30000)
    {
      // Each round runs pending Windows messages (timers, port events, handlers the form queued)
      // before testing done, then sleeps 5 ms; true comes back as soon as done holds, false once
      // ms have passed.
      Stopwatch watch = Stopwatch.StartNew();
      while (watch.ElapsedMilliseconds < ms)
      {
        Application.DoEvents();
        if (done())
        {
          return true;
        }

        Thread.Sleep(5);
      }

      return false;
    }

    public string Link
    {
      // Status label showing the link state; Connect and the tests compare its text.
      get { return Get<ToolStripStatusLabel>("toolStripStatusLabel5").Text; }
    }

    /// <summary>
    /// Picks the stand-in's port and presses the connect button
    /// </summary>
    public void Connect()
    {
      Get<ToolStripComboBox>("toolStripComboBox1").SelectedItem = PortName;
      // The same handler also closes an open link, which JobTests uses to close the port.
      Call("toolStripButton1_Click", null, EventArgs.Empty);
      if (!WaitFor(() => Link == "Связь с прибором есть", 10000))
      {
        throw new TimeoutException("no link to the panel's stand-in: " + Link);
      }
    }

    /// <summary>
    /// Presses a toolbar button that runs an exchange and waits until the exchange has ended
    /// </summary>
    public void Run(string handler, Func<bool> done)
    {
      Call(handler, null, EventArgs.Empty);
      if (!WaitFor(done, 60000))
      {
        // State.nNumberSh in the message shows the address the exchange had reached when it
        // stopped.
        throw new TimeoutException(handler + " did not end: address " + Base.State.nNumberSh);
      }
    }

    public void Read()
    {
      // A read has ended once both the config-load flag and the key-load flag are cleared.
      Run("toolStripButton10_Click", () => !Base.State.bLoadConfig && !Base.State.bLoadKeyTM);
    }

    public void Dispose()
    {
      Form.Close();
      Form.Dispose();
      Panel.Dispose();
      m_Socat.Kill();
      m_Socat.WaitForExit();
      File.Delete(PortName);
      File.Delete(PanelSide);
      Pump(100);
    }
  }
}
