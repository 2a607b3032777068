using System;
using System.Data;

namespace HcUtility.Core
{
    /// <summary>
    /// 类型之间的互相转换的工具类
    /// </summary>
    public class TypeConvertUtil
    {
        /// <summary>
        /// 将C#的类型转换为Dbtype的类型
        /// 有的时候使用这个，因为如果对象是可空类型,是得不到结果和使用pi.PropertyType.FullName的方式得到
        /// 的可空类型的名字是有问题的,所以转过来还不想改动现在的代码
        /// 还是先转换成C#的类型，然后再将C#的类型换成DbType吧
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DbType ConverTypeToDbType(System.Type type)
        {
            // Types that are not listed, including the other numeric types, fall back to
            // String. DateTime and DateTime? both map to DateTime, decimal and decimal? to
            // Decimal.
            if (type == typeof(string))
            {
                return DbType.String;
            }
            else if (type == typeof(DateTime))
            {
                return DbType.DateTime;
            }
            else if (type == typeof(DateTime?))
            {
                return DbType.DateTime;
            }
            else if (type == typeof(decimal) || type == typeof(decimal?))
            {
                return DbType.Decimal;
            }
            else
            {
                return DbType.String;
            }
        }

    }
}
