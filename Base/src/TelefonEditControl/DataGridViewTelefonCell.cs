/*
 * Lets a grid cell store a Telefon object while showing and editing it as text: the shown text is
 * its Number, edited text becomes a new Telefon, and editing uses the TelefontEdit control.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TelefonEditControl
{
  /// <summary>
  /// Ячейка номера телефона; значение - Telefon
  /// </summary>
  public class DataGridViewTelefonCell : BaseWinForm.EditingTextBoxCell
  {
    public override Type ValueType
    {
      get { return typeof(Telefon); }
    }

    public override Type EditType
    {
      get { return typeof(TelefontEdit); }
    }

    protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
    {
      Telefon telefon = value as Telefon;
      return (telefon == null) ? string.Empty : telefon.Number;
    }

    public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
    {
      string text = Convert.ToString(formattedValue).Trim();
      // Null or blank input gives null, which empties the cell; otherwise the trimmed text becomes
      // the number, so " +7-123 " gives "+7-123".
      return (text.Length == 0) ? null : new Telefon { Number = text };
    }
  }
}
