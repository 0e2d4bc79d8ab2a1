using System.Diagnostics;
using System.Linq;

namespace BaseWinForm
{
  /// <summary>
  /// Поиск запущенной программы по заголовку ее главного окна
  /// </summary>
  public class CFindDescriptio
  {
    /// <summary>
    /// TRUE, если у запущенного процесса главное окно с заголовком strName или strText
    /// </summary>
    public bool FindDescription(string strName, string strText)
    {
      return Process.GetProcesses().Any(p => p.MainWindowTitle.Length > 0 && (p.MainWindowTitle == strName || p.MainWindowTitle == strText));
    }
  }
}
