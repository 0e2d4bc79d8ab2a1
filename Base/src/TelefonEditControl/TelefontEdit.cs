using System;
using System.Windows.Forms;

namespace TelefonEditControl
{
  /// <summary>
  /// Ввод номера телефона: цифры, '+' и '-', не больше 16 знаков без учета '-' (столько принимает прибор)
  /// </summary>
  public class TelefontEdit : BaseWinForm.EditingTextBox
  {
    private const int MAX_DIGIT = 16;

    /// <summary>
    /// Загружает номер в поле ввода
    /// </summary>
    public void SetupControls(Telefon tel)
    {
      Text = tel.Number;
    }

    /// <summary>
    /// Убирает '-' в начале и в конце и повторные '-' подряд; цифры и остальные '-' остаются
    /// </summary>
    public void ResetHyphen()
    {
      string text = Text;
      while (text.Contains("--"))
      {
        text = text.Replace("--", "-");
      }

      Text = text.Trim('-');
    }

    public string GetUpdateText()
    {
      return Text;
    }

    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      char c = e.KeyChar;
      int nDigit = Text.Replace("-", string.Empty).Length - SelectedText.Replace("-", string.Empty).Length;
      e.Handled = !(char.IsControl(c) || c == '-' || ((char.IsDigit(c) || c == '+') && nDigit < MAX_DIGIT));
      base.OnKeyPress(e);
    }
  }
}
