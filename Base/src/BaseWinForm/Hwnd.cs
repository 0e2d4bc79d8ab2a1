using System.Windows.Forms;

namespace BaseWinForm
{
  /// <summary>
  /// Общие окна программы, доступные из библиотеки
  /// </summary>
  public static class Hwnd
  {
    /// <summary>
    /// Строка состояния главного окна
    /// </summary>
    public static StatusStrip m_StatusStrip;
  }
}
