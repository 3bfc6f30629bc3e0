/*
 * A DataGridView subclass that adds no members or behaviour of its own.
 */
using System.Windows.Forms;

namespace BellaRia
{
    public class AmxDataGridView : DataGridView
    {
    }
}
