/*
 * Provides the base class for bills that reads and writes fields by name, checks for concurrent
 * edits and calls bill stored procedures. A field lives either in a declared property, found by
 * reflection, or in the extended name/value list. Reads try a non-empty declared property first
 * and then fall back to the extended list, while the SetValue and SetExtendValue overloads write
 * only to the extended list. Virtual methods supply the column names for bill number, state,
 * business type and time mark, and CheckTimeMark, GetNewBillNo and ProcedureHandlerComm read their
 * values through them. The check and handler methods run on the caller's connection and
 * transaction.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;
using HcUtility.Comm;
using Newtonsoft.Json;

namespace HcUtility.Core
{
    /// <summary>
    /// Subclasses supply TableName and the ModelDBAttribute markings; the Get...FieldName methods
    /// below return column names that the data methods look up by reflection or in the extended
    /// list.
    /// </summary>
    public abstract class ModelObjectBill : ModelObjectBase
    {
        #region 构造函数
        #endregion;
        #region 属性定义
        #endregion;
        /// <summary>
        /// 跟据 FromRow获取数据单号字段
        /// 重载此方法可自定义数据单号名称
        /// </summary>
        /// <returns></returns>
        public virtual string GetBillNoFieldName()
        {
            return "BillNo";
        }
        /// <summary>
        /// 跟据 FromRow获取状态字段
        /// 重载此方法可自定义状态字段名称
        /// </summary>
        /// <returns></returns>
        public virtual string GetStateFieldName()
        {
            return "STATE";
        }
        /// <summary>
        /// 获取组织代码字段
        /// 重载此方法可自定义组织代码字段名称
        /// </summary>
        /// <returns></returns>
        public virtual string GetOrgCode()
        {
            // Returns the name of the organization code field, not its value.
            return "OrgCode";
        }
        /// <summary>
        /// 跟据 FromRow获取业务类型字段
        /// 重载此方法可自定义业务类型字段名称
        /// </summary>
        /// <returns></returns>
        public virtual string GetYwTypeFieldName()
        {
            return "YwType";
        }

        /// <summary>
        /// 跟据 FromRow获取时间戳名称
        /// 重载此方法可自定义时间戳名称
        /// </summary>
        /// <returns></returns>
        public virtual string GetTimeMarkFieldName()
        {
            return "TimeMark";
        }

        /// <summary>
        /// 跟据 FromRow获取公司字段名称
        /// 重载此方法可自定义公司字段名称
        /// </summary>
        /// <returns></returns>
        public virtual string GetCompanyFieldName()
        {
            return "CORPID";
        }

        /// <summary>
        /// 跟据 FromRow获取制单部门字段名称
        /// 重载此方法可自定义制单部门字段名称
        /// </summary>
        /// <returns></returns>
        public virtual string GetDeptFieldName()
        {
            return "SALEDEPT";
        }


        /// <summary>
        /// 时间戳自增
        /// </summary>
        public virtual void TimeMarkNext()
        {
            // The time mark is stored as text. A missing or empty value counts as 0, so the
            // first increment writes "1". Non-numeric text makes Convert.ToInt32 throw.
            string l_TimeMarkFieldName = this.GetTimeMarkFieldName();
            if (!string.IsNullOrEmpty(l_TimeMarkFieldName))
            {
                object l_TimeMark = this.GetValue(l_TimeMarkFieldName);
                int l_i = string.IsNullOrEmpty(Convert.ToString(l_TimeMark)) ? 0 : Convert.ToInt32(l_TimeMark);
                l_i++;
                // The new count is written back as text through SetValue, which stores it in the
                // extended list.
                this.SetValue(l_TimeMarkFieldName, l_i.ToString());
            }
        }

        /// <summary>
        /// 获取单号值
        /// </summary>
        /// <returns></returns>
        public virtual object GetBillNoValue()
        {
            // Yields the declared property when it is non-empty, otherwise the extended value of
            // that name, otherwise an empty string.
            return this.GetPropertyValue(this.GetBillNoFieldName());
        }

        /// <summary>
        /// 获取状态值
        /// </summary>
        /// <returns></returns>
        public virtual object GetStateValue()
        {
            return this.GetPropertyValue(this.GetStateFieldName());
        }

        /// <summary>
        /// 扩展字段集合转字典集合
        /// </summary>
        /// <param name="ExtendObjectList"></param>
        /// <returns></returns>
        public static List<Dictionary<string, string>> getDicList(List<ModelObjectBase> ExtendObjectList)
        {
            // Collects each object's ExtendDic in list order; an empty input list gives an empty
            // result.
            List<Dictionary<string, string>> l_List = new List<Dictionary<string, string>>();
            if (ExtendObjectList.Count > 0)
            {
                foreach (ModelObjectBase l_FromRowBase in ExtendObjectList)
                {
                    l_List.Add(l_FromRowBase.ExtendDic);
                }
            }

            return l_List;
        }

        /// <summary>
        /// 获取新单据号
        /// </summary>
        /// <returns></returns>
        public virtual string GetNewBillNo(Database db)
        {
            string l_BillNo = string.Empty;
            // Database.ExecuteNonQuery is called without a DbTransaction, so the number is drawn
            // outside any transaction the caller holds; the procedure gets the business type value
            // and returns the number in an output string of up to 20 characters.
            using (DbCommand L_Command = db.GetStoredProcCommand("sSysGetBillNo"))
            {
                db.AddInParameter(L_Command, "ps_BillType", DbType.String, this.GetPropertyValue(this.GetYwTypeFieldName()).ToString());
                db.AddOutParameter(L_Command, "ps_BillNo", DbType.String, 20);
                db.ExecuteNonQuery(L_Command);
                l_BillNo = Convert.ToString(db.GetParameterValue(L_Command, "ps_BillNo"));
            }

            return l_BillNo;
        }

        /// <summary>
        /// 检查时间戳
        /// </summary>
        /// <param name="db"></param>
        /// <param name="idbConn">只保存明细时数据库连接</param>
        /// <param name="idbTran">只保存明细时事务</param>
        /// <param name="listCmd">需要执行的脚本集合</param>
        public virtual DBResult CheckTimeMark(Database db, IDbConnection idbConn, IDbTransaction idbTran, ref List<DbCommand> listCmd)
        {
            // Success stays true unless the stored time mark differs; an empty time mark name or
            // any operation other than update or delete returns this result untouched.
            DBResult l_Result = new DBResult();
            l_Result.Success = true;
            l_Result.Message = "";
            String l_TimeMarkFieldName = this.GetTimeMarkFieldName();
            //只有有时间戳字段，且为修改与删除的状态，才需要检查时间戳，其它情况不检查；
            if (!string.IsNullOrEmpty(l_TimeMarkFieldName) && ((this.DbOperationType == DbOperationType.DbotUpd) || this.DbOperationType == DbOperationType.DbotDel))
            {
                //需要检查时间戳
                //组织SQL脚本
                ModelDBAttribute l_mdbAtt;
                DbCommand l_cmd = null;
                String l_FieldName = string.Empty;
                String l_ParamName = string.Empty;
                StringBuilder l_SqlStr = new StringBuilder();
                StringBuilder l_SqlWhereStr = new StringBuilder();
                // Example: time mark TimeMark, table T and primary keys ID and LineNo give select
                // convert(bigint ,TimeMark) from T where ID=@ID and LineNo=@LineNo.
                l_SqlStr.Append("select  convert(bigint ," + l_TimeMarkFieldName + ") from " + TableName);
                l_SqlStr.Append(" where ");
                PropertyDescriptorCollection l_PropDesc = TypeDescriptor.GetProperties(this);
                // This first pass builds the WHERE clause from declared properties whose
                // ModelDBAttribute includes the update flag and marks a primary key; UpdFieldName
                // and UpdParamName replace the column and parameter names when they are not empty.
                foreach (PropertyDescriptor l_Prop in l_PropDesc)
                {
                    foreach (Attribute att in l_Prop.Attributes)
                    {
                        if (att is ModelDBAttribute)
                        {
                            l_mdbAtt = (ModelDBAttribute)att;
                            //需要更新的字段
                            if (Comm.DBOperateWord.DBOW_Update == (l_mdbAtt.MDBType & Comm.DBOperateWord.DBOW_Update))
                            {
                                l_FieldName = l_mdbAtt.UpdFieldName == string.Empty ? l_Prop.Name : l_mdbAtt.UpdFieldName;
                                l_ParamName = l_mdbAtt.UpdParamName == string.Empty ? l_Prop.Name : l_mdbAtt.UpdParamName;
                                if (l_mdbAtt.IsPrimary)
                                {
                                    if (l_SqlWhereStr.Length != 0)
                                    {
                                        l_SqlWhereStr.Append(" and ");
                                    }
                                    l_SqlWhereStr.Append(l_FieldName + "=@" + l_ParamName);
                                }
                            }
                        }
                    }
                }
                //扩展属性参数,扩展属性不支持时间戳
                if (Extended())
                {
                    // Extended primary keys are bracketed as column names and use their own name
                    // as the parameter name.
                    foreach (ExtendData l_Prop in this.ExtendDataList)
                    {
                        if (l_Prop.MDB.IsPrimary)
                        {
                            if (l_SqlWhereStr.Length != 0)
                            {
                                l_SqlWhereStr.Append(" and ");
                            }
                            l_SqlWhereStr.Append("[" + l_Prop.Name + "]=@" + l_Prop.Name);
                        }
                    }
                }
                l_SqlStr.Append(l_SqlWhereStr.ToString());
                l_cmd = db.GetSqlStringCommand(l_SqlStr.ToString());
                //将连接与事务赋值进去
                l_cmd.Connection = (DbConnection)idbConn;
                l_cmd.Transaction = (DbTransaction)idbTran;


                //根据描述类型及其属性的定义，来打造参数
                foreach (PropertyDescriptor l_Prop in l_PropDesc)
                {
                    foreach (Attribute att in l_Prop.Attributes)
                    {
                        if (att is ModelDBAttribute)
                        {
                            l_mdbAtt = (ModelDBAttribute)att;
                            //需要更新的字段
                            if (Comm.DBOperateWord.DBOW_Update == (l_mdbAtt.MDBType & Comm.DBOperateWord.DBOW_Update))
                            {
                                l_ParamName = l_mdbAtt.UpdParamName == string.Empty ? l_Prop.Name : l_mdbAtt.UpdParamName;
                                if (l_mdbAtt.IsPrimary)
                                {
                                    // The DbType comes from the property's CLR type through
                                    // TypeConvertUtil.
                                    DbType l_DbType = TypeConvertUtil.ConverTypeToDbType(l_Prop.PropertyType);
                                    db.AddInParameter(l_cmd, "@" + l_ParamName, l_DbType, l_Prop.GetValue(this));
                                }
                            }
                        }
                    }
                }

                //扩展属性参数,扩展属性不支持时间戳
                if (Extended())
                {
                    foreach (ExtendData l_Prop in this.ExtendDataList)
                    {
                        if (l_Prop.MDB.IsPrimary)
                        {
                            //添加与修改使用字符型
                            db.AddInParameter(l_cmd, "@" + l_Prop.Name, DbType.String, l_Prop.Value);
                        }
                    }
                }

                // When a list is given, the command is handed to the caller as well; it is still
                // executed here in either case.
                if (listCmd != null)
                {
                    listCmd.Add(l_cmd);
                }
                //这里就使用普通的方式，把数据读出来，然后取出时间戳来比较。

                object l_cv = l_cmd.ExecuteScalar();//如果无值将返回NULL

                //当前对象的时间戳
                object l_ts = this.GetPropertyValue(this.GetTimeMarkFieldName());
                // A missing row gives null, which converts to 0, and an empty local time mark
                // counts as 0. So a deleted row only matches when the local time mark is also
                // empty or 0. Both values are compared as decimal, so "5" and 5 are equal.
                if (Convert.ToDecimal(l_cv) != (string.IsNullOrEmpty(Convert.ToString(l_ts)) ? 0 : Convert.ToDecimal(l_ts)))
                {
                    // Example: the row holds 6 after another save and this object holds 5, so the
                    // check fails with this message.
                    l_Result.Success = false;
                    l_Result.Message = "数据已被其他人修改!请刷新后重试!";
                }
            }

            return l_Result;
        }

        /// <summary>
        /// 删除前处理
        /// </summary>
        /// <returns>处理结果</returns>
        public virtual DBResult BeforeDeleteHandler(Database db, IDbConnection idbConn, IDbTransaction idbTran)
        {
            // Runs sMsSysBeforeDelete through ProcedureHandlerComm inside the caller's
            // transaction.
            string l_PrcName = "sMsSysBeforeDelete";
            return this.ProcedureHandlerComm(db, idbConn, idbTran, l_PrcName);
        }

        /// <summary>
        /// 删除后处理
        /// </summary>
        /// <returns>处理结果</returns>
        public virtual DBResult AfterDeleteHandler(Database db, IDbConnection idbConn, IDbTransaction idbTran)
        {
            // Same call as the before-delete handler, only with sMsSysAfterDelete.
            string l_PrcName = "sMsSysAfterDelete";
            return this.ProcedureHandlerComm(db, idbConn, idbTran, l_PrcName);
        }

        /// <summary>
        /// 保存后处理
        /// </summary>
        /// <returns>处理结果</returns>
        public virtual DBResult AfterSaveHandler(Database db, IDbConnection idbConn, IDbTransaction idbTran, ref List<DbCommand> listCmd)
        {
            // Same call with sMsSysAfterSave.
            string l_PrcName = "sMsSysAfterSave";
            return this.ProcedureHandlerComm(db, idbConn, idbTran, l_PrcName);
        }

        /// <summary>
        /// 储存过程处理通用方式
        /// </summary>
        /// <param name="db"></param>
        /// <param name="prcName"></param>
        /// <returns></returns>
        private DBResult ProcedureHandlerComm(Database db, IDbConnection idbConn, IDbTransaction idbTran, string prcName)
        {
            // Errors from building or running the procedure come back in the result instead of
            // propagating; the command is disposed here, but the connection and transaction stay
            // with the caller.
            DBResult l_Result = new DBResult();
            l_Result.Success = true;
            String l_TypeFieldName = this.GetYwTypeFieldName();
            String l_TypeValue = Convert.ToString(this.GetPropertyValue(l_TypeFieldName));
            //当业务类型为空的时候，不处理。
            if (string.IsNullOrEmpty(l_TypeValue))
            {
                l_Result.Success = true;
                l_Result.Message = "不需要处理";
                return l_Result;
            }

            DbCommand L_Command = null;
            try
            {
                L_Command = db.GetStoredProcCommand(prcName);
                L_Command.Connection = (DbConnection)idbConn;
                L_Command.Transaction = (DbTransaction)idbTran;
                L_Command.Parameters.Clear();
                db.AddInParameter(L_Command, "ps_BillNo", DbType.String, this.GetPropertyValue(this.GetBillNoFieldName()).ToString());
                db.AddInParameter(L_Command, "ps_YwType", DbType.String, l_TypeValue);
                //用户信息
                string l_UserCode = string.Empty;
                string l_UserName = string.Empty;
                // Only a bill head carries login user data; any other object sends empty strings.
                if (this is ModelObjectBillHead)
                {
                    ModelObjectBillHead l_Head = (ModelObjectBillHead)this;
                    l_UserCode = l_Head.LoginUserCode;
                    l_UserName = l_Head.LoginUserName;
                }
                db.AddInParameter(L_Command, "ps_UserCode", DbType.String, l_UserCode);
                db.AddInParameter(L_Command, "ps_UserName", DbType.String, l_UserName);
                //返回参数
                db.AddOutParameter(L_Command, "pi_Result", DbType.Int32, 32);
                db.AddOutParameter(L_Command, "ps_Message", DbType.String, 2000);
                L_Command.ExecuteNonQuery();
                // The procedure reports success only with pi_Result equal to 1; any other value
                // counts as failure.
                l_Result.Success = Convert.ToInt32(db.GetParameterValue(L_Command, "pi_Result")) == 1;
                l_Result.Message = Convert.ToString(db.GetParameterValue(L_Command, "ps_Message"));
                if (!l_Result.Success)
                {
                    // Thrown so that the catch below marks failure while keeping the procedure's
                    // own message.
                    throw new ModelDbException(l_Result.Message);
                }
            }
            catch (Exception ex)
            {
                l_Result.Success = false;
                //如果是数据库导致出错
                if (!(ex is ModelDbException))
                {
                    // For any other exception, the full exception text replaces the message.
                    l_Result.Message = ex.ToString();
                }
            }
            finally
            {
                if (L_Command != null)
                    L_Command.Dispose();
            }

            return l_Result;
        }

        #region 公共方法
        /// <summary>
        /// 跟据属性名称返回属性的值
        /// </summary>
        /// <param name="propertyname">属性名称</param>
        /// <returns>返回属性的值</returns>
        public object GetPropertyValue(string propertyname)
        {
            // Any exception from the lookup or the getter, such as an ambiguous property name,
            // yields an empty string instead of being thrown.
            try
            {
                PropertyInfo L_oPi = this.GetType().GetProperty(propertyname);
                if (L_oPi != null)
                {
                    object L_o = L_oPi.GetValue(this, null);
                    // 如果值为null， 则试一下扩展属性中有没有！
                    if (L_o == null || String.IsNullOrEmpty(L_o.ToString()))
                    {
                        // Example: a declared string property holding "" falls through to an
                        // extended entry of the same name.
                        return GetExtendValue(propertyname);
                    }
                    else
                    {
                        return L_o;
                    }
                }
                else
                {
                    return GetExtendValue(propertyname);
                }
            }
            catch
            {
                return string.Empty;
            }

        }
        /// <summary>
        /// 跟据属性名称返回属性的值
        /// </summary>
        /// <param name="propertyname">属性名称</param>
        /// <returns>返回属性的值</returns>
        public string GetValue(string propertyname)
        {
            return GetPropertyValue(propertyname).ToString();
        }
        /// <summary>
        /// 判断当前对象是否为新建(*)的单据
        /// </summary>
        /// <returns></returns>
        public bool isnew()
        {
            bool l_Result = false;
            // A bill counts as new when its number is the placeholder "*" or blank, such as "" or
            // "  "; "*1" is not new.
            if ((this.GetValue(GetBillNoFieldName()) == "*")
                ||
                string.IsNullOrWhiteSpace(this.GetValue(GetBillNoFieldName())
                ))
            {
                l_Result = true;
            }
            return l_Result;
        }
        /// <summary>
        /// 跟据属性名称返回属性的值
        /// </summary>
        /// <param name="propertyname">属性名称</param>
        /// <returns>返回属性的值</returns>
        public int GetInt32(string propertyname)
        {
            // Any text Convert.ToInt32 rejects gives 0; for example "12" gives 12, while "12.5" or
            // "" gives 0.
            string l_Value = GetPropertyValue(propertyname).ToString();
            int l_result = 0;
            isNumberic(l_Value, out l_result);
            return l_result;
        }
        /// <summary>
        /// 跟据属性名称返回属性的值
        /// </summary>
        /// <param name="propertyname">属性名称</param>
        /// <returns>返回属性的值</returns>
        public Decimal GetDecimal(string propertyname)
        {
            // Text that does not convert gives 0; for example "" or "abc" gives 0.
            string l_Value = GetPropertyValue(propertyname).ToString();
            decimal l_result = 0;
            isDecimal(l_Value, out l_result);
            return l_result;
        }
        /// <summary>
        /// Returns false and leaves result at 0 when the conversion throws; GetInt32 and GetDecimal
        /// ignore the flag and use the result.
        /// </summary>
        protected bool isNumberic(string message, out int result)
        {
            result = 0;
            try
            {
                result = Convert.ToInt32(message);
                return true;
            }
            catch
            {
                return false;
            }
        }
        protected bool isDecimal(string message, out decimal result)
        {
            result = 0.0M;
            try
            {
                result = Convert.ToDecimal(message);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 跟据属性名称返回属性的值
        /// </summary>
        /// <param name="propertyname">属性名称</param>
        /// <returns>返回属性的值</returns>
        public Boolean GetBoolen(string propertyname)
        {
            string l_Value = GetPropertyValue(propertyname).ToString();
            // Only blank text, "false", "False" and "0" map to false; any other text, such as
            // "FALSE" or "no", maps to true.
            return (l_Value.Trim() == "" || (l_Value == "false") || l_Value == "False" || l_Value == "0") ?
                false : true;
        }
        /// <summary>
        /// 跟据属性名称返回属性的值
        /// </summary>
        /// <param name="propertyname">属性名称</param>
        /// <returns>返回属性的值</returns>
        public Decimal GetMoney(string propertyname)
        {
            try
            {
                // Unlike GetDecimal, a failed conversion returns -1, so a blank amount reads as -1
                // rather than 0.
                return Convert.ToDecimal(GetValue(propertyname));
            }
            catch
            {
                return -1;
            }
        }
        /// <summary>
        /// 为属性赋值
        /// </summary>
        /// <param name="propertyname">属性名称</param>
        /// <param name="value">值</param>
        /// <returns>boolean</returns>
        /// 
        public bool SetPropertyValue(string propertyname, object value)
        {
            Type l_type = null;
            try
            {
                // A declared property receives the value as is through reflection, so its type
                // must accept it; any other name stores value.ToString() as an extended value.
                l_type = this.GetType();
                System.Reflection.PropertyInfo L_Pi = l_type.GetProperty(propertyname);
                // 在ROW类型中找到了，就直接设置，否则，将新加入属性
                if (L_Pi != null)
                {
                    L_Pi.SetValue(this, value, null);
                    return true;
                }
                else
                {
                    return SetExtendValue(propertyname, value.ToString());
                }
            }
            catch (NullReferenceException ex)
            {
                // A null value for a name with no declared property reaches value.ToString(); that
                // NullReferenceException is rethrown as a plain Exception naming the type and
                // property.
                throw new Exception(l_type.ToString() + "中没有(" + propertyname + ")属性!" + "错误信息:" + ex.ToString());
            }
        }
        public bool SetPropertyValue(IDataReader reader)
        {
            // Copies every column of the reader's current row; DBNull becomes an empty string
            // through Convert.ToString, and a column matching a declared property is written there
            // as a string.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                String name = reader.GetName(i);
                String value = Convert.ToString(reader.GetValue(i));
                try
                {
                    this.SetPropertyValue(name, value);
                }
                catch (NullReferenceException ex)
                {
                    throw ex;
                }

            }
            return true;
        }
        /// <summary>
        /// 增加一个属性来组成参数
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        /// <returns></returns>
        public bool AddDBParam(String propertyName, Object propertyValue)
        {
            return false;
        }

        /// <summary>
        /// 返回扩展字段的值
        /// </summary>
        /// <param name="propertyname"></param>
        /// <returns></returns>
        public object GetExtendValue(string propertyname)
        {
            // Returns the value of the first extended entry whose name matches exactly, case
            // included, or an empty string when none matches.
            if (this.Extended())
            {
                foreach (ExtendData kv in this.ExtendDataList)
                {
                    if (kv.Name == propertyname)
                    {
                        return kv.Value;
                    }
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// 扩展字段赋值
        /// </summary>
        /// <param name="propertyname"></param>
        /// <returns></returns>
        public bool SetExtendValue(string propertyname, string value)
        {
            // Updates the first entry with this name, or adds one when Have does not find the name
            // or Extended() is false; false comes back only when Have reports the name but no
            // entry matches it exactly.
            if (this.Extended())
            {
                if (Have(propertyname))
                {
                    foreach (ExtendData kv in this.ExtendDataList)
                    {
                        if (kv.Name == propertyname)
                        {
                            kv.Value = value;
                            return true;
                        }
                    }
                }
                else
                {
                    this.AddExtendDate(propertyname, value);
                    return true;
                }
            }
            else
            {
                this.AddExtendDate(propertyname, value);
                return true;
            }

            return false;
        }
        /// <summary>
        /// 只有扩展属性的操作！
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public bool SetExtendValue(IDataReader reader, Boolean upper = false)
        {
            // Copies every column of the current row into extended values only, leaving declared
            // properties alone; with upper set, "abc" is stored as "ABC".
            for (int i = 0; i < reader.FieldCount; i++)
            {
                String name = reader.GetName(i);
                string value = Convert.ToString(reader.GetValue(i));
                if (upper)
                {
                    value = value.ToUpper();
                }
                try
                {
                    this.SetExtendValue(name, value);
                }
                catch (NullReferenceException ex)
                {
                    throw ex;
                }

            }
            return true;
        }
        public bool SetExtendValue(System.Data.DataTable table, System.Data.DataRow row)
        {
            // Column names and row values are paired by position, so row[0] goes to the first
            // column name; DBNull values become empty strings through ToString.
            string[] l_AryColumns = GetColumnsByDataTable(table);
            int l_i = 0;
            foreach (var l_ColumnName in l_AryColumns)
            {
                String l_Value = row[l_i].ToString();
                this.SetValue(l_ColumnName, l_Value);
                l_i++;
            }
            return true;
        }


        /// <summary>
        /// 取DataTable的列名
        /// </summary>
        /// <param name="dt">目标数据表</param>
        /// <returns></returns>
        public static string[] GetColumnsByDataTable(System.Data.DataTable dt)
        {
            // A table with no columns yields null rather than an empty array.
            String[] vAryColumns = null;

            if (dt.Columns.Count > 0)
            {
                vAryColumns = new string[dt.Columns.Count];
                for (int kx = 0; kx < dt.Columns.Count; kx++)
                {
                    vAryColumns[kx] = dt.Columns[kx].ColumnName;
                }
            }
            return vAryColumns;
        }
        /// <summary>
        /// 扩展属性赋值
        /// </summary>
        /// <param name="SaveDicList"></param>
        public void SetExtendValue_Save(Dictionary<string, string> SaveDicList)
        {
            foreach (KeyValuePair<string, string> kvp in SaveDicList)
            {
                try
                {
                    // A null dictionary value is stored as an empty string.
                    if (kvp.Value == null)
                    {
                        SetExtendValue(kvp.Key, "");
                    }
                    else
                    {
                        SetExtendValue(kvp.Key, kvp.Value.ToString());
                    }
                }
                catch (NullReferenceException ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 设置字典中所有键的对应值为""
        /// </summary>
        /// <param name="SaveDicList"></param>
        public void SetExtendValue_Null(Dictionary<string, string> SaveDicList)
        {
            // Keeps every key and blanks its extended value.
            foreach (KeyValuePair<string, string> kvp in SaveDicList)
            {
                try
                {
                    SetExtendValue(kvp.Key, "");
                }
                catch (NullReferenceException ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// 读取对应单据在数据库中存储的字段，可以保存其值
        /// </summary>
        /// <param name="db"></param>
        public void GetTableField(Database db)
        {
            // Rebuilds SaveDic from the SQL Server catalog with one entry per column of the user
            // table TableName: "0" for timestamp and image columns and "1" for the rest.
            this.SaveDic.Clear();
            //取数据;
            using (DbCommand l_cmd = db.GetSqlStringCommand(
                "select sc.name Name, " +
                "case when st.name='timestamp' then 0 when st.name='image' then 0 else 1 end CanSave from syscolumns sc,systypes st " +
                "where sc.xtype=st.xtype and sc.id in(select id from sysobjects where xtype='U' and name=@TableName)"))
            {
                db.AddInParameter(l_cmd, "@TableName", DbType.String, TableName);
                // Closing the reader also closes the connection it was read on.
                using (IDataReader l_dr = db.ExecuteReader(l_cmd))
                while (l_dr.Read())
                {
                    string keyname = Convert.ToString(l_dr["Name"]);
                    //如果存在不再使用
                    if (!this.SaveDic.ContainsKey(keyname))
                    {
                        SaveDic.Add(keyname, Convert.ToString(l_dr["CanSave"]));
                    }
                }
            }
        }
        public static T Deserialize<T>(String json)
        {
            T result = Activator.CreateInstance<T>();
            // A null string is passed as empty because Json.NET throws on null input; SetValue
            // handles a null result with ??.
            result = JsonConvert.DeserializeObject<T>(json==null?string.Empty:json);
            return result;
        }

        public void SetValue(Database db, String JsonStr)
        {
            // SaveDic is refreshed before the JSON keys are written as extended values.
            GetTableField(db);
            Dictionary<string, string> ProcDic = Deserialize<Dictionary<string, string>>(JsonStr);
            SetExtendValue_Save(ProcDic ?? new Dictionary<string, string>());
        }
        public void SetValue(Database db, Dictionary<string, string> Dic)
        {
            SetExtendValue_Save(Dic);
        }
        public void SetValue(Dictionary<string, string> Dic)
        {
            SetExtendValue_Save(Dic);
        }
        /*
        * 注意。本表头和表身对象，对应值都是扩展属性字典表SaveDictionary
        * KeyValue表示不在本字典的也要赋值到对象上，就要用这个方法
        * (扩展属性不包括在本储存的字典表种)
        * 
        * 重载所有。
        */
        public void SetValue(string Name, string Value)
        {
            // Writes only the extended value, even when a declared property has this name;
            // GetPropertyValue still prefers that property while it is non-empty.
            this.SetExtendValue(Name, Value);
        }

        /// <summary>
        /// Value是不是空
        /// </summary>
        /// <returns></returns>
        public bool isNull(string Name)
        {
            // Blank means null, empty or whitespace after GetValue; for example "  " counts as
            // null.
            if (string.IsNullOrWhiteSpace(this.GetValue(Name)))
            {
                return true;
            }
            return false;
        }

        public void setNoNullDef(String Name, String DefValue = "0")
        {
            // DefValue is written only when the field is blank; for example a blank quantity
            // becomes "0".
            if (this.isNull(Name))
            {
                this.SetValue(Name, DefValue);
            }
        }

        /// <summary>
        /// 如果为空就不设置(保证SET不会发生null异常)
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Value"></param>
        public void setValue_NoNull(String Name, String Value)
        {
            // Blank values are skipped, so the existing value stays in place.
            if (!string.IsNullOrWhiteSpace(Value))
            {
                this.SetValue(Name, Value);
            }
        }

        public void SetBoolToTinyint(String Name)
        {
            // Only the exact lowercase "true" in the extended value gives "1"; "True", "1" or a
            // missing entry give "0".
            if (this.GetExtendValue(Name).ToString() == "true")
            {
                this.SetExtendValue(Name, "1");
            }
            else
            {
                this.SetExtendValue(Name, "0");
            }
        }
        #endregion;
    }
}
