using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Base;

namespace BaseWinForm
{
  /// <summary>
  /// Действия с элементами окна; методы можно вызывать из потока обмена
  /// </summary>
  public class Interface
  {
    /// <summary>
    /// Размер кольца журнала событий прибора (число записей)
    /// </summary>
    public int MAX_SHOW_RECORD = 256;

    /// <summary>
    /// Окно обмена: закрыть, завершить, выключить кнопку, спрятать полосу, сменить текст
    /// </summary>
    public void DialogForm(Form dlg, StatusDialog status, string text, Button button, ProgressBar bar, Label label)
    {
      ReadData.OnControl(dlg, delegate
      {
        switch (status)
        {
          case StatusDialog.NO:
            dlg.Close();
            break;
          case StatusDialog.IsOK:
            // обмен закончен: окно закрывает пользователь кнопкой OK
            button.Text = "OK";
            button.Enabled = true;
            break;
          case StatusDialog.EnabledButton:
            button.Enabled = false;
            break;
          case StatusDialog.EnabledProgressBar:
            bar.Visible = false;
            break;
          case StatusDialog.TextLabel:
            label.Text = text;
            break;
        }
      });
    }

    /// <summary>
    /// Подсветка списка портов: зеленый, если в списке есть адаптер ПК
    /// </summary>
    public void LightListComPort(Form form, ToolStripComboBox combo, LightComPort light)
    {
      bool bLight = combo.Items.Cast<object>().Any(item => CConfigPort.IsAdapter(item.ToString()));
      combo.BackColor = bLight ? Color.LightGreen : SystemColors.Window;
    }

    /// <summary>
    /// Список портов в подсказке к выбору порта
    /// </summary>
    public void ShowListComPort(Form form, ToolStripComboBox combo)
    {
      combo.ToolTipText = "Порты: " + string.Join(", ", combo.Items.Cast<object>());
    }

    /// <summary>
    /// Добавляет узлы модуля автодозвона один раз: только когда в дереве ровно nIndex узлов
    /// </summary>
    public void AddItemsModulAutoCall(TreeView tree, int nIndex)
    {
      ReadData.OnControl(tree, delegate
      {
        if (tree.Nodes.Count == nIndex)
        {
          tree.Nodes.Add("Телефоны");
          tree.Nodes.Add("Параметры GSM");
        }
      });
    }

    /// <summary>
    /// Кнопки окна (Tag = window) и кнопки item..item3 выключаются на время обмена (bBusy)
    /// </summary>
    public void SetActionControlButton(ToolStrip strip, TypWindows window, bool bBusy, ToolStripItem item, TypeActionForControl action, ToolStripItem item1, ToolStripItem item2, ToolStripItem item3)
    {
      ReadData.OnControl(strip, delegate
      {
        foreach (ToolStripItem one in strip.Items.Cast<ToolStripItem>().Where(i => window.Equals(i.Tag)).Concat(new[] { item, item1, item2, item3 }))
        {
          if (one != null && action == TypeActionForControl.Enable)
          {
            one.Enabled = !bBusy;
          }
        }
      });
    }
  }
}
