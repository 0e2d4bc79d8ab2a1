using System;
using System.Diagnostics;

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
      if (string.IsNullOrEmpty(strName) && string.IsNullOrEmpty(strText))
      {
        return false;
      }

      Process[] list;
      try
      {
        list = Process.GetProcesses();
      }
      catch (Exception)
      {
        return false;
      }

      bool bFound = false;
      foreach (Process process in list)
      {
        try
        {
          if (!bFound)
          {
            string strTitle = process.MainWindowTitle;
            if (!string.IsNullOrEmpty(strTitle) && (strTitle == strName || strTitle == strText))
            {
              bFound = true;
            }
          }
        }
        catch (Exception)
        {
          // процесс завершился или закрыт для чтения: пропускаем
        }
        finally
        {
          process.Dispose();
        }
      }
      return bFound;
    }
  }
}
