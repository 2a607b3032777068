namespace HcUtility.Comm
{

    /// <summary>
    /// 数据操作类型
    /// </summary>
    public enum DbOperationType
    {
        /// <summary>
        /// Order gives DbotUpd the value 0, which is also the default of an unset field.
        /// </summary>
        DbotUpd, DbotIns, DbotDel
    }
}
