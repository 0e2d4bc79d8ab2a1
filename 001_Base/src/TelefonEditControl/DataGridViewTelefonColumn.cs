using System;
using System.Windows.Forms;

namespace TelefonEditControl
{
  /// <summary>
  /// Столбец номеров телефонов
  /// </summary>
  public class DataGridViewTelefonColumn : DataGridViewColumn
  {
    public DataGridViewTelefonColumn()
      : base(new DataGridViewTelefonCell())
    {
    }

    public override DataGridViewCell CellTemplate
    {
      get
      {
        return base.CellTemplate;
      }
      set
      {
        if (value != null && !(value is DataGridViewTelefonCell))
        {
          throw new InvalidCastException("Шаблон ячейки должен быть DataGridViewTelefonCell");
        }
        base.CellTemplate = value;
      }
    }
  }
}
