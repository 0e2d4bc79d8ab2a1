using System.Windows.Forms;

namespace PassportEditControl
{
  /// <summary>
  /// Столбец ключей Touch Memory
  /// </summary>
  public class DataGridViewPassportColumn : DataGridViewColumn
  {
    public DataGridViewPassportColumn()
      : base(new DataGridViewPassportCell())
    {
    }
  }
}
