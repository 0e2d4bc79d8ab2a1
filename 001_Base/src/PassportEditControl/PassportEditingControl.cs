using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace PassportEditControl
{
  /// <summary>
  /// Ввод номера ключа Touch Memory: до 12 шестнадцатеричных цифр
  /// </summary>
  public class PassportEditingControl : TextBox, IDataGridViewEditingControl
  {
    private const int LENGTH_NUMBER = 12;

    private DataGridView m_DataGridView;
    private int m_nRowIndex;
    private bool m_bValueChanged;

    /// <summary>
    /// Текст загружается ячейкой: таблицу об изменении не извещаем
    /// </summary>
    internal bool m_bLoad;

    public PassportEditingControl()
    {
      this.MaxLength = LENGTH_NUMBER;
      this.CharacterCasing = CharacterCasing.Upper;
      this.BorderStyle = BorderStyle.None;
      this.Multiline = false;
    }

    #region IDataGridViewEditingControl

    public DataGridView EditingControlDataGridView
    {
      get
      {
        return m_DataGridView;
      }
      set
      {
        m_DataGridView = value;
      }
    }

    public object EditingControlFormattedValue
    {
      get
      {
        return this.Text;
      }
      set
      {
        this.Text = value == null ? string.Empty : value.ToString();
      }
    }

    public int EditingControlRowIndex
    {
      get
      {
        return m_nRowIndex;
      }
      set
      {
        m_nRowIndex = value;
      }
    }

    public bool EditingControlValueChanged
    {
      get
      {
        return m_bValueChanged;
      }
      set
      {
        m_bValueChanged = value;
      }
    }

    public Cursor EditingPanelCursor
    {
      get
      {
        return base.Cursor;
      }
    }

    public bool RepositionEditingControlOnValueChange
    {
      get
      {
        return false;
      }
    }

    public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
    {
      if (dataGridViewCellStyle == null)
      {
        return;
      }

      if (dataGridViewCellStyle.Font != null)
      {
        this.Font = dataGridViewCellStyle.Font;
      }

      Color back = dataGridViewCellStyle.BackColor;
      if (!back.IsEmpty)
      {
        // прозрачный фон у TextBox не поддерживается
        this.BackColor = back.A < 255 ? Color.FromArgb(255, back) : back;
      }

      if (!dataGridViewCellStyle.ForeColor.IsEmpty)
      {
        this.ForeColor = dataGridViewCellStyle.ForeColor;
      }

      this.TextAlign = TranslateAlignment(dataGridViewCellStyle.Alignment);
    }

    public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
    {
      switch (keyData & Keys.KeyCode)
      {
        case Keys.Left:
        case Keys.Home:
          // курсор не в начале: клавишу обрабатывает поле ввода
          return !(this.SelectionLength == 0 && this.SelectionStart == 0);

        case Keys.Right:
        case Keys.End:
          return !(this.SelectionLength == 0 && this.SelectionStart == this.Text.Length);

        case Keys.Delete:
          return this.SelectionLength > 0 || this.SelectionStart < this.Text.Length;

        case Keys.Back:
          return true;

        default:
          return !dataGridViewWantsInputKey;
      }
    }

    public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
    {
      return this.EditingControlFormattedValue;
    }

    public void PrepareEditingControlForEdit(bool selectAll)
    {
      if (selectAll)
      {
        this.SelectAll();
      }
      else
      {
        this.SelectionStart = this.Text.Length;
        this.SelectionLength = 0;
      }
    }

    #endregion

    /// <summary>
    /// Загрузка номера из ячейки
    /// </summary>
    internal void LoadNumber(string strNumber)
    {
      bool bLoad = m_bLoad;
      m_bLoad = true;
      try
      {
        this.MaxLength = LENGTH_NUMBER;
        this.Text = strNumber ?? string.Empty;
        m_bValueChanged = false;
      }
      finally
      {
        m_bLoad = bLoad;
      }
    }

    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      if (!char.IsControl(e.KeyChar) && !IsHexDigit(e.KeyChar))
      {
        e.Handled = true;
      }
      base.OnKeyPress(e);
    }

    protected override void OnTextChanged(EventArgs e)
    {
      // вставка из буфера обходит KeyPress: лишние символы убираем
      string strClean = CleanText(this.Text);
      if (strClean != this.Text)
      {
        int nCaret = Math.Min(this.SelectionStart, strClean.Length);
        this.Text = strClean;
        this.SelectionStart = nCaret;
        return;
      }

      base.OnTextChanged(e);

      if (!m_bLoad)
      {
        NotifyDataGridViewOfValueChange();
      }
    }

    private void NotifyDataGridViewOfValueChange()
    {
      m_bValueChanged = true;
      if (m_DataGridView != null && !m_DataGridView.IsDisposed)
      {
        m_DataGridView.NotifyCurrentCellDirty(true);
      }
    }

    private static bool IsHexDigit(char c)
    {
      return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');
    }

    private static string CleanText(string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        return string.Empty;
      }

      StringBuilder sb = new StringBuilder(text.Length);
      foreach (char c in text)
      {
        if (IsHexDigit(c))
        {
          sb.Append(char.ToUpperInvariant(c));
        }
      }

      if (sb.Length > LENGTH_NUMBER)
      {
        sb.Length = LENGTH_NUMBER;
      }
      return sb.ToString();
    }

    private static HorizontalAlignment TranslateAlignment(DataGridViewContentAlignment align)
    {
      switch (align)
      {
        case DataGridViewContentAlignment.TopCenter:
        case DataGridViewContentAlignment.MiddleCenter:
        case DataGridViewContentAlignment.BottomCenter:
          return HorizontalAlignment.Center;

        case DataGridViewContentAlignment.TopRight:
        case DataGridViewContentAlignment.MiddleRight:
        case DataGridViewContentAlignment.BottomRight:
          return HorizontalAlignment.Right;

        default:
          return HorizontalAlignment.Left;
      }
    }
  }
}
