using System;
using System.Windows.Forms;

namespace TelefonEditControl
{
  /// <summary>
  /// Ввод номера телефона: цифры, '+' и '-', не больше 16 знаков без учета '-' (столько принимает прибор)
  /// </summary>
  public class TelefontEdit : TextBox, IDataGridViewEditingControl
  {
    private const int MAX_DIGIT = 16;

    /// <summary>
    /// Загружает номер в поле ввода
    /// </summary>
    public void SetupControls(Telefon tel)
    {
      Text = tel.Number;
    }

    /// <summary>
    /// Убирает '-' в начале и в конце и повторные '-' подряд; цифры и остальные '-' остаются
    /// </summary>
    public void ResetHyphen()
    {
      string text = Text;
      while (text.Contains("--"))
      {
        text = text.Replace("--", "-");
      }

      Text = text.Trim('-');
    }

    public string GetUpdateText()
    {
      return Text;
    }

    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      char c = e.KeyChar;
      int nDigit = Text.Replace("-", string.Empty).Length - SelectedText.Replace("-", string.Empty).Length;
      e.Handled = !(char.IsControl(c) || c == '-' || ((char.IsDigit(c) || c == '+') && nDigit < MAX_DIGIT));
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
