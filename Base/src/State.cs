namespace Base
{
  /// <summary>
  /// Состояние программы: путь и признаки выполняемой операции обмена с прибором
  /// </summary>
  public static class State
  {
    public static string strPath_Direct = string.Empty;

    public static bool bLoadConfig;
    public static bool bSaveConfig;
    public static bool bLoadKeyTM;
    public static bool bSaveKeyTM;
    public static bool bGetKeyFromDevice;
    public static bool bDeleteKeyTM;
    public static bool bResstDevice;
    public static bool bDefaultConfig;
    public static bool bGetInfoSystem;
    public static bool bReadLog;
    public static bool bTransledLog;
    public static bool bMessageError;
    public static bool bSetTimeDevice;
    public static bool bCloseDlgTime;
    public static bool bOpenWindow;

    /// <summary>
    /// Текущий адрес настройки (или группа ключей ТМ)
    /// </summary>
    public static int nNumberSh;

    /// <summary>
    /// Текущая ячейка ключа ТМ в группе (1..8)
    /// </summary>
    public static int nNumberImemTM;

    public static int offsetForSaveKey;
    public static long lShowRecord;
    public static long lAdrressRecord;
    public static long lIndexSensor125;
    public static int nIndexDevice125 = -1;
    public static int nSaveOldStateIndexDevice125 = -1;
    public static int nSaveOldStateIndexSensor125 = -1;
    public static int m_nMaxRowsSaveOrLoadConfig = 225;

    /// <summary>
    /// Первая строка зон в таблице реле
    /// </summary>
    public static ushort usOffsetForShReleayPU = 10;

    /// <summary>
    /// Первая строка зон в таблице ключей
    /// </summary>
    public static ushort usOffsetForShKeyPU = 17;
  }
}
