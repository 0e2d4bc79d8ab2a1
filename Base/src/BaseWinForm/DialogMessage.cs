using System;
using System.Drawing;
using System.Windows.Forms;

namespace BaseWinForm
{
  /// <summary>
  /// Окно хода обмена с прибором: текст, полоса и кнопка Отмена/OK
  /// </summary>
  public class DialogMessage : Form
  {
    /// <summary>
    /// Текст хода обмена
    /// </summary>
    public Label label1;

    /// <summary>
    /// Ход обмена, 0..100
    /// </summary>
    public ProgressBar progressBar1;

    /// <summary>
    /// "Отмена" во время обмена, "OK" после него
    /// </summary>
    public Button button1;

    /// <summary>
    /// Пользователь нажал Отмена: обмен видит признак и закрывает окно
    /// </summary>
    public bool m_bCansel;

    public DialogMessage()
    {
      this.label1 = new Label();
      this.progressBar1 = new ProgressBar();
      this.button1 = new Button();

      this.SuspendLayout();

      this.label1.AutoSize = false;
      this.label1.Location = new Point(12, 12);
      this.label1.Size = new Size(336, 34);
      this.label1.TextAlign = ContentAlignment.MiddleLeft;
      this.label1.Text = "Обмен данными с прибором...";

      this.progressBar1.Location = new Point(12, 50);
      this.progressBar1.Size = new Size(336, 20);
      this.progressBar1.Minimum = 0;
      this.progressBar1.Maximum = 100;
      this.progressBar1.Step = 1;

      this.button1.Location = new Point(142, 80);
      this.button1.Size = new Size(76, 25);
      this.button1.Text = "Отмена";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new EventHandler(this.button1_Click);

      this.ClientSize = new Size(360, 117);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.progressBar1);
      this.Controls.Add(this.button1);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "Обмен с прибором";

      this.ResumeLayout(false);
    }

    private void button1_Click(object sender, EventArgs e)
    {
      if (this.button1.Text == "OK")
      {
        this.Close();
        return;
      }

      this.m_bCansel = true;
    }
  }
}
