/*
 * Marks a bill body by returning empty business type and time mark field names, so TimeMarkNext
 * and CheckTimeMark do nothing for body rows.
 */
using HcUtility.Comm;

namespace HcUtility.Core
{
    /// <summary>
    /// 单据(身体)抽象类，身体不是单据(表头);所以一种类型的单据身体类，无表头参数
    /// </summary>
    public abstract class ModelObjectBillBody : ModelObjectBill
    {
        #region 构造函数
        #endregion;
        #region 属性定义
        #endregion;
        /// <summary>
        /// 跟据 FromRow获取业务类型字段
        /// 单据身体类不存储业务类型
        /// </summary>
        /// <returns></returns>
        public override string GetYwTypeFieldName()
        {
            return string.Empty;
        }

        /// <summary>
        /// 单据身体类不存储时间戳
        /// </summary>
        /// <returns></returns>
        public override string GetTimeMarkFieldName()
        {
            return string.Empty;
        }


    }
}
