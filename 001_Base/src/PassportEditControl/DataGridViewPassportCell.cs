using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PassportEditControl
{
  /// <summary>
  /// Ячейка номера ключа Touch Memory; значение - Passport
  /// </summary>
  public class DataGridViewPassportCell : DataGridViewTextBoxCell
  {
    /// <summary>
    /// Длина номера ключа
    /// </summary>
    private const int LENGTH_NUMBER = 12;

    /// <summary>
    /// В Mono DataGridViewTextBoxCell.InitializeEditingControl ставит вместо нашего элемента свой TextBox
    /// </summary>
    private static readonly bool m_bMono = Type.GetType("Mono.Runtime") != null;

    public DataGridViewPassportCell()
    {
      this.MaxInputLength = LENGTH_NUMBER;
    }

    public override Type ValueType
    {
      get
      {
        return typeof(Passport);
      }
    }

    public override Type EditType
    {
      get
      {
        return typeof(PassportEditingControl);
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
      Passport passport = value as Passport;
      if (passport != null)
      {
        return passport.Number ?? string.Empty;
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
      return new Passport { Number = text.Trim().ToUpperInvariant() };
    }

    public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
    {
      if (this.DataGridView == null || this.DataGridView.EditingControl == null)
      {
        throw new InvalidOperationException("Нет элемента редактирования");
      }

      PassportEditingControl control = this.DataGridView.EditingControl as PassportEditingControl;
      if (control == null)
      {
        base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
        return;
      }

      string text = initialFormattedValue as string;
      if (text == null)
      {
        Passport passport = GetValue(rowIndex) as Passport;
        text = passport == null ? string.Empty : passport.Number;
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
