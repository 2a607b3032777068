/*
 * Marks model properties with the SQL operations they take part in and with the column and
 * parameter names to use for each. It also defines the exception type for model database errors.
 * MDBType is a bit set of ModelDBOprationType flags. needInsert, needEdit and needDelete each test
 * one flag through need, and the SQL builders in ModelObjectBase_Base and ModelObjectBase call
 * them for every decorated property. An empty name override makes those builders fall back to the
 * property name.
 */
using System;

namespace HcUtility.Core
{
    public class ModelDBAttribute : Attribute
    {
        /// <summary>
        /// 与MDBType按位比较的操作类型
        /// </summary>
        public struct ModelDBType
        {
            public const ModelDBOprationType CanInsert = ModelDBOprationType.Insert;
            public const ModelDBOprationType CanUpdata = ModelDBOprationType.Edit;
            public const ModelDBOprationType CanDelete = ModelDBOprationType.Delete;
        }
        /// <summary>
        /// Defaults to InsertEdit (3), so an attribute whose MDBType is never set takes part in
        /// insert and update but not in delete conditions.
        /// </summary>
        private ModelDBOprationType _mdbType = ModelDBOprationType.InsertEdit;
        /// <summary>
        /// DB操作类型，Insert = 1，Edit = 2，Delete = 4，All = 7，InsertEdit = 3，EditDelete = 6
        /// </summary>
        public ModelDBOprationType MDBType
        {
            get
            {
                return _mdbType;
            }
            set
            {
                _mdbType = value;
            }
        }
        /// <summary>
        /// Decides between the SET list and the WHERE clause in the update builders; insert and
        /// delete ignore it.
        /// </summary>
        private bool _isPrimary = false;

        /// <summary>
        /// 在重构对象的时候，是否为主属性
        /// </summary>
        public bool IsPrimary
        {
            get
            {
                return _isPrimary;
            }
            set
            {
                _isPrimary = value;
            }
        }
        /// <summary>
        /// UpdFieldName reads and writes _updFieldName, and UpdParamName reads and writes
        /// _updParamName, so the two fields are not paired by their declaration order.
        /// </summary>
        private string _updParamName = string.Empty;
        public string UpdFieldName
        {
            get
            {
                return _updFieldName;
            }
            set
            {
                _updFieldName = value;
            }
        }

        private string _updFieldName = string.Empty;

        public string UpdParamName
        {
            get
            {
                return _updParamName;
            }
            set
            {
                _updParamName = value;
            }
        }
        /// <summary>
        /// Empty by default, so the insert builders use the property name; Copy also matches
        /// properties on this column name.
        /// </summary>
        private string _insParamName = string.Empty;

        public string InsParamName
        {
            get
            {
                return _insParamName;
            }
            set
            {
                _insParamName = value;
            }
        }

        private string _insFieldName = string.Empty;

        public string InsFieldName
        {
            get
            {
                return _insFieldName;
            }
            set
            {
                _insFieldName = value;
            }
        }
        /// <summary>
        /// Delete names go unbracketed into the WHERE clause, while insert and update column names
        /// are wrapped in [ ].
        /// </summary>
        private string _delParamName = string.Empty;

        public string DelParamName
        {
            get
            {
                return _delParamName;
            }
            set
            {
                _delParamName = value;
            }
        }
        private string _delFieldName = string.Empty;

        public string DelFieldName
        {
            get
            {
                return _delFieldName;
            }
            set
            {
                _delFieldName = value;
            }
        }
        public bool needInsert() { return need(ModelDBOprationType.Insert); }
        public bool needEdit() { return need(ModelDBOprationType.Edit); }
        public bool needDelete() { return need(ModelDBOprationType.Delete); }
        /// <summary>
        /// True only when every bit of mot is also set in MDBType. With the default InsertEdit (3),
        /// Edit gives 2 &amp; 3 = 2, a match, while Delete gives 4 &amp; 3 = 0, no match.
        /// </summary>
        private bool need(ModelDBOprationType mot)
        {
            if (mot == (mot & MDBType))
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Wraps model database errors; the parameterless constructor supplies a fixed placeholder
    /// message.
    /// </summary>
    public class ModelDbException : Exception
    {
        public ModelDbException() : base("exception message")
        {
        }

        public ModelDbException(String message) : base(message)
        {
        }

        public ModelDbException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}
