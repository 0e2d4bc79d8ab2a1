/*
 * Text box that a DataGridView can host as a cell editor. It reports every text change to the grid
 * and keeps caret-movement keys for itself. Subclasses such as PassportEditingControl add input
 * limits on top of it.
 */
using System;
using System.Windows.Forms;

namespace BaseWinForm
{
  /// <summary>
  /// Поле ввода ячейки таблицы: общее у ввода ключа Touch Memory и номера телефона
  /// </summary>
  public class EditingTextBox : TextBox, IDataGridViewEditingControl
  {
    protected override void OnTextChanged(EventArgs e)
    {
      base.OnTextChanged(e);
      // Marking the cell dirty on each change tells the grid the cell has a new value. Without
      // this, the grid would not know the cell changed.
      EditingControlValueChanged = true;
      if (EditingControlDataGridView != null)
      {
        EditingControlDataGridView.NotifyCurrentCellDirty(true);
      }
    }

    #region IDataGridViewEditingControl

    public DataGridView EditingControlDataGridView { get; set; }

    public int EditingControlRowIndex { get; set; }

    public bool EditingControlValueChanged { get; set; }

    public object EditingControlFormattedValue
    {
      get { return Text; }
      set { Text = Convert.ToString(value); }
    }

    public Cursor EditingPanelCursor
    {
      get { return Cursor; }
    }

    public bool RepositionEditingControlOnValueChange
    {
      get { return false; }
    }

    public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
    {
      // Only the font is taken from the cell style; colours and alignment stay as they are.
      Font = dataGridViewCellStyle.Font;
    }

    public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
    {
      Keys key = keyData & Keys.KeyCode;
      // Left, Right, Home and End always stay in the text box to move the caret. Any other key
      // goes to the grid whenever the grid wants it.
      return key == Keys.Left || key == Keys.Right || key == Keys.Home || key == Keys.End || !dataGridViewWantsInputKey;
    }

    public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
    {
      return Text;
    }

    public void PrepareEditingControlForEdit(bool selectAll)
    {
      if (selectAll)
      {
        SelectAll();
      }
    }

    #endregion
  }
}
