using System;
using System.Windows.Forms;

namespace PassportEditControl
{
  /// <summary>
  /// Ввод номера ключа Touch Memory: 12 шестнадцатеричных цифр
  /// </summary>
  public class PassportEditingControl : TextBox, IDataGridViewEditingControl
  {
    public PassportEditingControl()
    {
      MaxLength = 12;
      CharacterCasing = CharacterCasing.Upper;
    }

    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      e.Handled = !(char.IsControl(e.KeyChar) || Uri.IsHexDigit(e.KeyChar));
      base.OnKeyPress(e);
    }

    protected override void OnTextChanged(EventArgs e)
    {
      base.OnTextChanged(e);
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
      Font = dataGridViewCellStyle.Font;
    }

    public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
    {
      Keys key = keyData & Keys.KeyCode;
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
