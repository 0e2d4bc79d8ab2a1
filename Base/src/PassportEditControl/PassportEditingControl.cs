/*
 * Editor for the key cell: it accepts at most 12 characters, only hexadecimal digits, and shows
 * them in upper case.
 */
using System;
using System.Windows.Forms;

namespace PassportEditControl
{
  /// <summary>
  /// Ввод номера ключа Touch Memory: 12 шестнадцатеричных цифр
  /// </summary>
  public class PassportEditingControl : BaseWinForm.EditingTextBox
  {
    public PassportEditingControl()
    {
      MaxLength = 12;
      CharacterCasing = CharacterCasing.Upper;
    }

    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      // Control characters such as Backspace pass through. Any other non-hex key is swallowed
      // before the base handler sees it.
      e.Handled = !(char.IsControl(e.KeyChar) || Uri.IsHexDigit(e.KeyChar));
      base.OnKeyPress(e);
    }
  }
}
