/*
 * Appends time-stamped lines to fixed text files under State.strPath_Direct, one file each for
 * errors, database errors, exchange protocols and received data. Every write goes through one
 * lock, and a write that fails with an I/O or access error is dropped.
 */
using System;
using System.Data.OleDb;
using System.IO;

namespace Base
{
  /// <summary>
  /// Запись ошибок и протоколов обмена в текстовые файлы рядом с программой
  /// </summary>
  public static class CError
  {
    /// <summary>
    /// One lock for all files, so lines written from several threads never interleave.
    /// </summary>
    private static readonly object m_Locker = new object();

    public static void WriteErrorFile(Exception exp, bool bAppend)
    {
      Write("Error.txt", exp.ToString(), bAppend);
    }

    public static void WriteErrorFileDb(OleDbException exp, bool bAppend)
    {
      Write("ErrorDb.txt", exp.ToString(), bAppend);
    }

    public static void WriteProtocolFile(string str)
    {
      Write("Protocol.txt", str, true);
    }

    public static void WriteDebugeProtocolFile(string str)
    {
      Write("DebugeProtocol.txt", str, true);
    }

    public static void WriteRecivelFile(string str)
    {
      Write("Recive.txt", str, true);
    }

    private static void Write(string strName, string str, bool bAppend)
    {
      try
      {
        lock (m_Locker)
        {
          // Each line starts with the local time as day.month.year
          // hours:minutes:seconds.milliseconds.
          string strLine = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff") + " " + str + Environment.NewLine;
          if (bAppend)
          {
            // The folder path is joined to the file name with no separator, so it must end with
            // one.
            File.AppendAllText(State.strPath_Direct + strName, strLine);
          }
          else
          {
            // With bAppend false, the file is replaced by this single line.
            File.WriteAllText(State.strPath_Direct + strName, strLine);
          }
        }
      }
      catch (IOException)
      {
        // a log that cannot be written is not an error of the exchange
      }
      catch (UnauthorizedAccessException)
      {
      }
    }
  }
}
