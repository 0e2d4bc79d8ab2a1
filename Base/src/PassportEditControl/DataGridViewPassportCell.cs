/*
 * Grid cell whose value is a Passport object, while display and editing use the plain key number
 * text. PassportEditingControl is its editor.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PassportEditControl
{
  /// <summary>
  /// Ячейка ключа Touch Memory; значение - Passport
  /// </summary>
  public class DataGridViewPassportCell : BaseWinForm.EditingTextBoxCell
  {
    public override Type ValueType
    {
      get { return typeof(Passport); }
    }

    public override Type EditType
    {
      get { return typeof(PassportEditingControl); }
    }

    protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
    {
      Passport passport = value as Passport;
      // A null value shows as an empty string.
      return (passport == null) ? string.Empty : passport.Number;
    }

    public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
    {
      string text = Convert.ToString(formattedValue).Trim();
      // Input is trimmed and upper-cased, so " 0a1b " becomes the key number "0A1B". Blank text
      // stores null, so a cleared cell holds no key.
      return (text.Length == 0) ? null : new Passport { Number = text.ToUpperInvariant() };
    }
  }
}
