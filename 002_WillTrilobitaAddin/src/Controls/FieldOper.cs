/*
 * Lists the operation states a field can carry: add, update, delete or none.
 */
using System.Windows.Forms;

namespace Will.Trilobita.Addin.Controls
{
	public enum FieldOper
	{
		AddNew,
		Update,
		Delete,
		None
	}
}
