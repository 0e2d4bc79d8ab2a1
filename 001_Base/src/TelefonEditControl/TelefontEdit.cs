using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace TelefonEditControl
{
  /// <summary>
  /// Ввод номера телефона: цифры, '+' и '-', не больше 16 знаков без учета '-'
  /// </summary>
  public class TelefontEdit : TextBox, IDataGridViewEditingControl
  {
    /// <summary>
    /// Прибор принимает 16 знаков номера
    /// </summary>
    private const int MAX_DIGIT = 16;

    private DataGridView m_DataGridView;
    private int m_nRowIndex;
    private bool m_bValueChanged;

    /// <summary>
    /// Текст загружается ячейкой: таблицу об изменении не извещаем
    /// </summary>
    internal bool m_bLoad;

    public TelefontEdit()
    {
      this.BorderStyle = BorderStyle.None;
      this.Multiline = false;
    }

    /// <summary>
    /// Загружает номер в поле ввода
    /// </summary>
    public void SetupControls(Telefon tel)
    {
      string strNumber = (tel == null || tel.Number == null) ? string.Empty : tel.Number;
      this.Text = strNumber;
      this.SelectionStart = this.Text.Length;
      this.SelectionLength = 0;
    }

    /// <summary>
    /// Убирает '-' в начале и в конце и повторные '-' подряд; цифры и остальные '-' остаются
    /// </summary>
    public void ResetHyphen()
    {
      string text = this.Text ?? string.Empty;
      int nCaret = Math.Min(this.SelectionStart, text.Length);
      int nNewCaret = 0;

      StringBuilder sb = new StringBuilder(text.Length);
      for (int i = 0; i < text.Length; i++)
      {
        char c = text[i];
        bool bKeep = c != '-' || (sb.Length > 0 && sb[sb.Length - 1] != '-');
        if (bKeep)
        {
          sb.Append(c);
        }
        if (i < nCaret)
        {
          nNewCaret = sb.Length;
        }
      }

      while (sb.Length > 0 && sb[sb.Length - 1] == '-')
      {
        sb.Length--;
      }

      string strResult = sb.ToString();
      if (strResult != text)
      {
        this.Text = strResult;
        this.SelectionStart = Math.Min(nNewCaret, strResult.Length);
        this.SelectionLength = 0;
      }
    }

    /// <summary>
    /// Текст поля ввода
    /// </summary>
    public string GetUpdateText()
    {
      return this.Text;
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
        this.MaxLength = 32767;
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
      char c = e.KeyChar;
      if (char.IsControl(c) || c == '-')
      {
        // управляющие клавиши и разделитель принимаются всегда
      }
      else if ((c >= '0' && c <= '9') || c == '+')
      {
        string strSelected = this.SelectedText ?? string.Empty;
        if (CountDigit(this.Text) - CountDigit(strSelected) >= MAX_DIGIT)
        {
          e.Handled = true;
        }
      }
      else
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
        m_bValueChanged = true;
        if (m_DataGridView != null && !m_DataGridView.IsDisposed)
        {
          m_DataGridView.NotifyCurrentCellDirty(true);
        }
      }
    }

    /// <summary>
    /// Число знаков номера (все, кроме '-')
    /// </summary>
    private static int CountDigit(string text)
    {
      int n = 0;
      foreach (char c in text ?? string.Empty)
      {
        if (c != '-')
        {
          n++;
        }
      }
      return n;
    }

    /// <summary>
    /// Оставляет цифры, '+' и '-', не больше MAX_DIGIT знаков без учета '-'
    /// </summary>
    private static string CleanText(string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        return string.Empty;
      }

      StringBuilder sb = new StringBuilder(text.Length);
      int nDigit = 0;
      foreach (char c in text)
      {
        if (c == '-')
        {
          sb.Append(c);
        }
        else if (((c >= '0' && c <= '9') || c == '+') && nDigit < MAX_DIGIT)
        {
          sb.Append(c);
          nDigit++;
        }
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
