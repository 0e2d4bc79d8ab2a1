using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Base;

namespace BaseWinForm
{
  /// <summary>
  /// Действия с элементами окна; любой метод можно вызывать из потока обмена
  /// </summary>
  public class Interface
  {
    /// <summary>
    /// Размер кольца журнала событий прибора (число записей)
    /// </summary>
    public int MAX_SHOW_RECORD = 256;

    /// <summary>
    /// Узлы дерева, которые добавляются после чтения модуля автодозвона
    /// </summary>
    private static readonly string[] m_NameNodeAutoCall = { "Телефоны", "Параметры GSM" };

    /// <summary>
    /// Управление окном обмена: закрыть, завершить, выключить кнопку, спрятать полосу, сменить текст
    /// </summary>
    public void DialogForm(Form dlg, StatusDialog status, string text, Button button, ProgressBar bar, Label label)
    {
      System.Windows.Forms.Control owner = FirstAlive(dlg, button, bar, label);
      if (owner == null)
      {
        return;
      }

      RunOnUi(owner, delegate
      {
        switch (status)
        {
          case StatusDialog.NO:
            if (IsAlive(dlg))
            {
              dlg.Close();
            }
            break;

          case StatusDialog.IsOK:
            // обмен закончен: окно закрывает пользователь кнопкой OK
            if (IsAlive(bar))
            {
              bar.Value = bar.Maximum;
            }
            if (IsAlive(button))
            {
              button.Text = "OK";
              button.Enabled = true;
            }
            break;

          case StatusDialog.EnabledButton:
            if (IsAlive(button))
            {
              button.Enabled = false;
            }
            break;

          case StatusDialog.EnabledProgressBar:
            if (IsAlive(bar))
            {
              bar.Visible = false;
            }
            break;

          case StatusDialog.TextLabel:
            if (IsAlive(label))
            {
              label.Text = text ?? string.Empty;
            }
            break;
        }
      });
    }

    /// <summary>
    /// Подсветка списка портов: зеленый, если в списке есть адаптер ПК
    /// </summary>
    public void LightListComPort(Form form, ToolStripComboBox combo, LightComPort light)
    {
      if (combo == null || combo.IsDisposed)
      {
        return;
      }

      RunOnUi(FirstAlive(combo.ComboBox, combo.Owner, form), delegate
      {
        if (combo.IsDisposed)
        {
          return;
        }

        bool bLight = false;
        switch (light)
        {
          case LightComPort.Adapter:
            foreach (object item in combo.Items)
            {
              if (item != null && CConfigPort.IsAdapter(item.ToString()))
              {
                bLight = true;
                break;
              }
            }
            break;
        }

        combo.BackColor = bLight ? Color.LightGreen : SystemColors.Window;
      });
    }

    /// <summary>
    /// Список портов в подсказке к выбору порта
    /// </summary>
    public void ShowListComPort(Form form, ToolStripComboBox combo)
    {
      if (combo == null || combo.IsDisposed)
      {
        return;
      }

      RunOnUi(FirstAlive(combo.ComboBox, combo.Owner, form), delegate
      {
        if (combo.IsDisposed)
        {
          return;
        }

        List<string> list = new List<string>();
        foreach (object item in combo.Items)
        {
          if (item != null)
          {
            list.Add(item.ToString());
          }
        }

        combo.ToolTipText = "Порты: " + string.Join(", ", list);
      });
    }

    /// <summary>
    /// Добавляет узлы модуля автодозвона один раз: только когда в дереве ровно nIndex узлов
    /// </summary>
    public void AddItemsModulAutoCall(TreeView tree, int nIndex)
    {
      if (!IsAlive(tree))
      {
        return;
      }

      RunOnUi(tree, delegate
      {
        if (tree.Nodes.Count != nIndex)
        {
          return;
        }

        tree.BeginUpdate();
        try
        {
          foreach (string strName in m_NameNodeAutoCall)
          {
            tree.Nodes.Add(strName, strName);
          }
        }
        finally
        {
          tree.EndUpdate();
        }
      });
    }

    /// <summary>
    /// Включение/выключение кнопок окна на время обмена
    /// </summary>
    /// <param name="strip">панель кнопок; кнопки окна отмечены Tag = window</param>
    /// <param name="bBusy">TRUE - идет обмен, кнопки выключаются</param>
    public void SetActionControlButton(ToolStrip strip, TypWindows window, bool bBusy, ToolStripItem item, TypeActionForControl action, ToolStripItem item1, ToolStripItem item2, ToolStripItem item3)
    {
      ToolStripItem[] items = { item, item1, item2, item3 };

      System.Windows.Forms.Control owner = IsAlive(strip) ? strip : null;
      if (owner == null)
      {
        foreach (ToolStripItem one in items)
        {
          if (one != null && !one.IsDisposed && IsAlive(one.Owner))
          {
            owner = one.Owner;
            break;
          }
        }
      }

      Action act = delegate
      {
        switch (action)
        {
          case TypeActionForControl.Enable:
            if (IsAlive(strip))
            {
              foreach (ToolStripItem one in strip.Items)
              {
                if (IsTagOfWindow(one.Tag, window))
                {
                  one.Enabled = !bBusy;
                }
              }
            }

            foreach (ToolStripItem one in items)
            {
              if (one != null && !one.IsDisposed)
              {
                one.Enabled = !bBusy;
              }
            }
            break;
        }
      };

      if (owner == null)
      {
        // элементы еще не размещены ни на одной панели
        act();
        return;
      }

      RunOnUi(owner, act);
    }

    /// <summary>
    /// Кнопка относится к окну: Tag - это окно (или его имя)
    /// </summary>
    private static bool IsTagOfWindow(object tag, TypWindows window)
    {
      if (tag is TypWindows)
      {
        return (TypWindows)tag == window;
      }

      string str = tag as string;
      return str != null && str == window.ToString();
    }

    private static bool IsAlive(System.Windows.Forms.Control c)
    {
      return c != null && !c.IsDisposed && !c.Disposing;
    }

    private static System.Windows.Forms.Control FirstAlive(params System.Windows.Forms.Control[] list)
    {
      foreach (System.Windows.Forms.Control c in list)
      {
        if (IsAlive(c))
        {
          return c;
        }
      }
      return null;
    }

    /// <summary>
    /// Выполняет действие в потоке окна элемента c
    /// </summary>
    private static void RunOnUi(System.Windows.Forms.Control c, Action act)
    {
      if (!IsAlive(c))
      {
        return;
      }

      if (c.InvokeRequired)
      {
        try
        {
          c.Invoke(act);
        }
        catch (ObjectDisposedException)
        {
          // окно закрыли, пока поток ждал
        }
        catch (InvalidOperationException)
        {
          // у окна уже нет дескриптора
        }
        return;
      }

      act();
    }
  }
}
