/*
 * Grid column whose template cell is a DataGridViewTelefonCell, so its cells show and edit phone
 * numbers.
 */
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
  }
}
