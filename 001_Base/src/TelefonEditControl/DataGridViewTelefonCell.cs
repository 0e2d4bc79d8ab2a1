using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TelefonEditControl
{
  /// <summary>
  /// Ячейка номера телефона; значение - Telefon
  /// </summary>
  public class DataGridViewTelefonCell : DataGridViewTextBoxCell
  {
    public override Type ValueType
    {
      get { return typeof(Telefon); }
    }

    public override Type EditType
    {
      get { return typeof(TelefontEdit); }
    }

    public override object DefaultNewRowValue
    {
      get { return null; }
    }

    protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
    {
      Telefon telefon = value as Telefon;
      return (telefon == null) ? string.Empty : telefon.Number;
    }

    public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
    {
      string text = Convert.ToString(formattedValue).Trim();
      return (text.Length == 0) ? null : new Telefon { Number = text };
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
