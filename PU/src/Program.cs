/*
 * Starts the Windows Forms program: styles and text rendering are set before any window exists,
 * then Form1 runs until closed.
 */
namespace PU
{
  using System;
  using System.Windows.Forms;

  /// <summary>
  /// Точка входа программы
  /// </summary>
  internal static class Program
  {
    [STAThread]
    private static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new Form1());
    }
  }
}
