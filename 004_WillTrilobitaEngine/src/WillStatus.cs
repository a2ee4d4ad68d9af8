/*
 * Row states; Selector marks freshly loaded rows None.
 */
namespace Will.Trilobita.Engine
{
	/// <summary>
	/// 数据行状态
	/// </summary>
	public enum WillStatus : int
	{
		New = 0,
		Update = 1,
		Delete = 2,
		Updated = 3,
		Deleted = 4,
		Newed = 5,
		None = 6
	}
}
