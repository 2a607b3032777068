using System;

namespace HcUtility.Core
{
	/// <summary>
	/// 向Windows.Form.DataGridView类表一样每行带有4中状态，
    //当前行中显示的是新行，事务状态为 IsNewRow; 
    //当前行包含未提交的更改，事务状态为 Edit; 
    //当前行包含的数据有错误 事务状态为 IsInEdit; 
    //当前行正在被删除，事务状态为 Delete。 
	/// </summary>
	[Flags]
	public enum ModelDBOprationType
	{
		None=0x00,
		/// <summary>
		/// Single bits 1, 2 and 4 can be combined. The named pairs and All are just their sums, so
		/// All is 7.
		/// </summary>
		Insert=0x01,
		Edit=0x01<<1,
		Delete=0x01<<2,
		InsertEdit=0x01+(0x01<<1),
		InsertDelete=0x01+(0x01<<2),
		EditDelete=(0x01<<1)+(0x01<<2),
		All=0x01+(0x01<<1)+(0x01<<2),
	}
}
