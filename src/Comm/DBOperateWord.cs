/*
 * Gives the update operation word the value of ModelDBOprationType.Edit.
 */
using HcUtility.Core;

namespace HcUtility.Comm
{
    /// <summary>
    /// 数据操作字，与ModelDBAttribute.MDBType按位比较
    /// </summary>
    public struct DBOperateWord
    {
        public const ModelDBOprationType DBOW_Update = ModelDBOprationType.Edit;
    }
}
