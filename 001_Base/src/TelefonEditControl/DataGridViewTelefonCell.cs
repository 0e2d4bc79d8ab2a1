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
    /// <summary>
    /// В Mono DataGridViewTextBoxCell.InitializeEditingControl ставит вместо нашего элемента свой TextBox
    /// </summary>
    private static readonly bool m_bMono = Type.GetType("Mono.Runtime") != null;

    public override Type ValueType
    {
      get
      {
        return typeof(Telefon);
      }
    }

    public override Type EditType
    {
      get
      {
        return typeof(TelefontEdit);
      }
    }

    public override object DefaultNewRowValue
    {
      get
      {
        return null;
      }
    }

    protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
    {
      Telefon telefon = value as Telefon;
      if (telefon != null)
      {
        return telefon.Number ?? string.Empty;
      }

      if (value == null || value == DBNull.Value)
      {
        return string.Empty;
      }
      return value.ToString();
    }

    public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
    {
      string text = formattedValue == null ? string.Empty : formattedValue.ToString();
      if (text.Trim().Length == 0)
      {
        return null;
      }
      return new Telefon { Number = text.Trim() };
    }

    public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
    {
      if (this.DataGridView == null || this.DataGridView.EditingControl == null)
      {
        throw new InvalidOperationException("Нет элемента редактирования");
      }

      TelefontEdit control = this.DataGridView.EditingControl as TelefontEdit;
      if (control == null)
      {
        base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
        return;
      }

      string text = initialFormattedValue as string;
      if (text == null)
      {
        Telefon telefon = GetValue(rowIndex) as Telefon;
        text = telefon == null ? string.Empty : telefon.Number;
      }

      control.m_bLoad = true;
      try
      {
        if (!m_bMono)
        {
          // .NET: размещает элемент редактирования в таблице
          base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
        }
        else
        {
          control.ApplyCellStyleToEditingControl(dataGridViewCellStyle);
        }
        control.LoadNumber(text);
      }
      finally
      {
        control.m_bLoad = false;
      }
    }
  }
}
