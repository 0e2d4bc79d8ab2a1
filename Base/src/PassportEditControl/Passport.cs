namespace PassportEditControl
{
  /// <summary>
  /// Номер ключа Touch Memory: 12 шестнадцатеричных цифр, заглавные буквы
  /// </summary>
  public class Passport
  {
    public string Number;

    public override string ToString()
    {
      return Number;
    }
  }
}
