/*
 * A DbParameter subclass in which every abstract property is a plain auto-property with no
 * validation or conversion. It only stores the name, type, direction, size, nullability,
 * source-column mapping and value it is given.
 */
using System;

namespace HcUtility.Comm
{
    /// <summary>
    /// 自定义的DbParameter的实现类
    /// </summary>
    public class CustomDbParamter : System.Data.Common.DbParameter
    {
        public override System.Data.DbType DbType
        {
            get;
            set;
        }

        public override System.Data.ParameterDirection Direction
        {
            get;
            set;
        }

        public override bool IsNullable
        {
            get;
            set;
        }

        public override string ParameterName
        {
            get;
            set;
        }

        /// <summary>
        /// Does nothing, so DbType keeps whatever value was last assigned and is not reset from
        /// Value.
        /// </summary>
        public override void ResetDbType()
        {
        }

        public override int Size
        {
            get;
            set;
        }

        public override string SourceColumn
        {
            get;
            set;
        }

        public override bool SourceColumnNullMapping
        {
            get;
            set;
        }

        public override System.Data.DataRowVersion SourceVersion
        {
            get;
            set;
        }

        public override Object Value
        {
            get;
            set;
        }
    }

}
