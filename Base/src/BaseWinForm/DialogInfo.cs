/*
 * Builds a fixed-size modal info window in code: six caption labels and six bold value labels laid
 * out as rows, with one OK button below. Callers fill the public labels label7..label12, each of
 * which shows "-" until it is set.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BaseWinForm
{
  /// <summary>
  /// Информация о приборе: подписи label1..label6 и значения label7..label12
  /// </summary>
  public class DialogInfo : Form
  {
    private Label label1;
    private Label label2;
    private Label label3;
    private Label label4;
    private Label label5;
    private Label label6;

    /// <summary>
    /// Прибор
    /// </summary>
    public Label label7;

    /// <summary>
    /// Количество ШС
    /// </summary>
    public Label label8;

    /// <summary>
    /// Ревизия программы
    /// </summary>
    public Label label9;

    /// <summary>
    /// Номер программы
    /// </summary>
    public Label label10;

    /// <summary>
    /// Ревизия прибора
    /// </summary>
    public Label label11;

    /// <summary>
    /// Ревизия платы
    /// </summary>
    public Label label12;

    private Button buttonOk;

    public DialogInfo()
    {
      this.label1 = new Label();
      this.label2 = new Label();
      this.label3 = new Label();
      this.label4 = new Label();
      this.label5 = new Label();
      this.label6 = new Label();
      this.label7 = new Label();
      this.label8 = new Label();
      this.label9 = new Label();
      this.label10 = new Label();
      this.label11 = new Label();
      this.label12 = new Label();
      this.buttonOk = new Button();

      this.SuspendLayout();

      // The three arrays are parallel: index i pairs a caption, its value label and its caption
      // text, so adding a row needs an entry in all three.
      Label[] captions = { this.label1, this.label2, this.label3, this.label4, this.label5, this.label6 };
      Label[] values = { this.label7, this.label8, this.label9, this.label10, this.label11, this.label12 };
      string[] texts = { "Прибор:", "Количество ШС:", "Ревизия программы:", "Номер программы:", "Ревизия прибора:", "Ревизия платы:" };

      for (int i = 0; i < captions.Length; i++)
      {
        // Rows are 26 px apart starting at y = 14, so the sixth row (i = 5) sits at y = 144.
        int y = 14 + i * 26;

        captions[i].AutoSize = false;
        captions[i].Location = new Point(12, y);
        captions[i].Size = new Size(150, 20);
        captions[i].TextAlign = ContentAlignment.MiddleLeft;
        captions[i].Text = texts[i];

        values[i].AutoSize = false;
        values[i].Location = new Point(168, y);
        values[i].Size = new Size(180, 20);
        values[i].TextAlign = ContentAlignment.MiddleLeft;
        // Each value label gets its own bold copy of the form font.
        values[i].Font = new Font(this.Font, FontStyle.Bold);
        values[i].Text = "-";

        this.Controls.Add(captions[i]);
        this.Controls.Add(values[i]);
      }

      // 14 + 6 * 26 + 6 = 176: the button starts 6 px below where a seventh row would begin.
      this.buttonOk.Location = new Point(272, 14 + 6 * 26 + 6);
      this.buttonOk.Size = new Size(76, 25);
      this.buttonOk.Text = "OK";
      // With DialogResult set, ShowDialog returns OK when this button closes the window.
      this.buttonOk.DialogResult = DialogResult.OK;
      this.buttonOk.UseVisualStyleBackColor = true;
      this.buttonOk.Click += delegate { this.Close(); };
      this.Controls.Add(this.buttonOk);

      // The height follows the button: 176 + 25 + 12 gives 213 px of client area.
      this.ClientSize = new Size(360, this.buttonOk.Bottom + 12);
      this.AcceptButton = this.buttonOk;
      // Enter and Esc both press the OK button, so either key closes the window with result OK.
      this.CancelButton = this.buttonOk;
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "Информация о приборе";

      this.ResumeLayout(false);
    }
  }
}
