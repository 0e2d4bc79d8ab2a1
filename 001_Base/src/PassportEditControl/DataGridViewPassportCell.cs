using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PassportEditControl
{
  /// <summary>
  /// Ячейка ключа Touch Memory; значение - Passport
  /// </summary>
  public class DataGridViewPassportCell : DataGridViewTextBoxCell
  {
    public override Type ValueType
    {
      get { return typeof(Passport); }
    }

    public override Type EditType
    {
      get { return typeof(PassportEditingControl); }
    }

    public override object DefaultNewRowValue
    {
      get { return null; }
    }

    protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
    {
      Passport passport = value as Passport;
      return (passport == null) ? string.Empty : passport.Number;
    }

    public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
    {
      string text = Convert.ToString(formattedValue).Trim();
      return (text.Length == 0) ? null : new Passport { Number = text.ToUpperInvariant() };
    }

    public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
    {
      // Mono's DataGridViewTextBoxCell puts a text box of its own in place of the editing control.
      if (Type.GetType("Mono.Runtime") == null)
      {
        base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
      }

      DataGridView.EditingControl.Text = Convert.ToString(initialFormattedValue);
    }
  }
}
