namespace TelefonEditControl
{
  /// <summary>
  /// Номер телефона: цифры, '+' и разделители '-'
  /// </summary>
  public class Telefon
  {
    public string Number { get; set; }

    public override string ToString()
    {
      return Number;
    }
  }
}
