using System;
using System.Windows.Forms;

namespace PassportEditControl
{
  /// <summary>
  /// Столбец номеров ключей Touch Memory
  /// </summary>
  public class DataGridViewPassportColumn : DataGridViewColumn
  {
    public DataGridViewPassportColumn()
      : base(new DataGridViewPassportCell())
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
        if (value != null && !(value is DataGridViewPassportCell))
        {
          throw new InvalidCastException("Шаблон ячейки должен быть DataGridViewPassportCell");
        }
        base.CellTemplate = value;
      }
    }
  }
}
