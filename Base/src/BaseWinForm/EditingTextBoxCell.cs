using System;
using System.Windows.Forms;

namespace BaseWinForm
{
  /// <summary>
  /// Ячейка таблицы с полем ввода EditingTextBox: общее у ячеек ключа Touch Memory и номера телефона
  /// </summary>
  public class EditingTextBoxCell : DataGridViewTextBoxCell
  {
    public override object DefaultNewRowValue
    {
      get { return null; }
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
