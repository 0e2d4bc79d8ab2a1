namespace Base
{
  /// <summary>
  /// Настройки программы, прочитанные из TypeProgramm.cn
  /// </summary>
  public static class CSettingProgramm
  {
    /// <summary>
    /// Показывать все порты, а не только адаптеры ПК
    /// </summary>
    public static bool bShowAllPort;

    internal static string m_strVersion = string.Empty;
    internal static TypeProgramm m_TypeProgramm = TypeProgramm.Standart;
    internal static bool m_bUpdateSoft;
    internal static bool m_bSaveKonfig;
    internal static bool m_bSaveRecive;

    public static void SetVersionProgramm(string strVersion)
    {
      m_strVersion = strVersion;
    }

    public static string GetVersionProgramm()
    {
      return m_strVersion;
    }

    /// <summary>
    /// Текст типа программы для заголовка; для Standart пусто
    /// </summary>
    public static string GetNameTypeText(bool bFull)
    {
      if (m_TypeProgramm == TypeProgramm.Standart)
      {
        return string.Empty;
      }

      return bFull ? "Тип программы: " + m_TypeProgramm.ToString() : m_TypeProgramm.ToString();
    }

    public static TypeProgramm GetTypeProgram()
    {
      return m_TypeProgramm;
    }

    public static bool GetUpdateSoft()
    {
      return m_bUpdateSoft;
    }

    public static bool IsSaveKonfigInFile()
    {
      return m_bSaveKonfig;
    }

    public static bool IsSaveReciveDataInFile()
    {
      return m_bSaveRecive;
    }

    /// <summary>
    /// Страница журнала видна в программах Log и Debug
    /// </summary>
    public static bool IsVisibleLogGMPU()
    {
      return m_TypeProgramm == TypeProgramm.Log || m_TypeProgramm == TypeProgramm.Debug;
    }
  }
}
