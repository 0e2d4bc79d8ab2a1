namespace BaseWinForm
{
  /// <summary>
  /// Чем подсвечивается список портов
  /// </summary>
  public enum LightComPort
  {
    /// <summary>
    /// Подсветка, когда в списке есть адаптер ПК
    /// </summary>
    Adapter
  }
}
