/*
 * Provides the data-contract model root that turns a model's ModelDBAttribute-decorated public
 * properties into SQL Server statement text. Each Gen*Sql method scans the TypeDescriptor
 * properties and keeps those whose attribute flags match the operation. Columns and @parameters
 * are named from the attribute overrides or from the property name. Values are never embedded; the
 * text carries only @parameter placeholders. Extended entries are ignored here, and
 * ModelObjectBase overrides all four methods to add them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HcUtility.Comm;
using System.Runtime.Serialization;

namespace HcUtility.Core
{
    /// <summary>
    /// IsReference = false serializes objects by value rather than with reference ids.
    /// </summary>
    [DataContract(IsReference = false)]
    public class ModelObjectBase_Base : IModelObject
    {
        /// <summary>
        /// Concatenated unquoted into every generated statement; a null value leaves the table name
        /// blank.
        /// </summary>
        public string TableName { get; set; }
        protected List<List<ModelObjectBase>> _bodyList = new List<List<ModelObjectBase>>();
        public List<List<ModelObjectBase>> BodyList
        {
            get { return _bodyList; }
            set { _bodyList = value; }
        }
        protected HcUtility.Comm.DbOperationType _dbOperationType;
        public HcUtility.Comm.DbOperationType DbOperationType
        {
            get { return _dbOperationType; }
            set { _dbOperationType = value; }
        }

        /// <summary>
        /// Returns an empty string unless a subclass overrides it.
        /// </summary>
        public virtual string getSQL() { return ""; }

        /// <summary>
        /// 生成该对象的Insert语句,不支持扩展属性
        /// </summary>
        /// <returns>Insert语句</returns>
        public virtual string GenInsertSql()
        {
            // SQLSERVER插入语句格式
            // INSERT INTO table_name (column1,column2,column3,...)  ----字段
            // VALUES (value1,value2,value3,...);-----------------值

            StringBuilder strFieldNameList = new StringBuilder();
            StringBuilder strValueList = new StringBuilder();
            StringBuilder strResult = new StringBuilder();
            string fieldName = string.Empty;
            string paramName = string.Empty;

            // Only properties carrying a ModelDBAttribute with the Insert bit contribute. With
            // none, the text is "Insert Into T ( )  Values ( ) ".
            foreach (System.ComponentModel.PropertyDescriptor p in System.ComponentModel.TypeDescriptor.GetProperties(this))
            {
                foreach (Attribute att in p.Attributes)
                {
                    if (att is HcUtility.Core.ModelDBAttribute)
                    {
                        ModelDBAttribute mda = (ModelDBAttribute)att;
                        if (mda.needInsert())
                        {
                            if (strFieldNameList.Length != 0)
                            {
                                strFieldNameList.Append(",");
                                strValueList.Append(",");
                            }
                            // Column and parameter names are overridden separately, so a property
                            // can map to column C_CODE while binding @pc.
                            fieldName = (mda.InsFieldName == string.Empty ? p.Name : mda.InsFieldName);
                            paramName = (mda.InsParamName == string.Empty ? p.Name : mda.InsParamName);
                            strFieldNameList.Append("[" + fieldName + "]");
                            strValueList.Append("@" + paramName);
                        }
                    }
                }

            }




            strResult.Append("Insert Into " + TableName);
            strResult.Append(" (");
            strResult.Append(strFieldNameList.ToString());
            strResult.Append(" ) ");
            strResult.Append(" Values");
            strResult.Append(" (");
            strResult.Append(strValueList.ToString());
            strResult.Append(" ) ");

            return strResult.ToString();
        }
        public virtual string GenUpdateSql()
        {

            StringBuilder strEditFieldName = new StringBuilder();
            StringBuilder strPrimaryName = new StringBuilder();
            StringBuilder strResult = new StringBuilder();
            string fieldName = string.Empty;
            string paramName = string.Empty;

            foreach (System.ComponentModel.PropertyDescriptor p in System.ComponentModel.TypeDescriptor.GetProperties(this))
            {
                foreach (Attribute att in p.Attributes)
                {
                    if (att is HcUtility.Core.ModelDBAttribute)
                    {
                        ModelDBAttribute mda = (ModelDBAttribute)att;
                        // Only Edit-flagged properties are read, so a key property must also carry
                        // Edit to reach the WHERE clause. For example, Id (IsPrimary, EditDelete)
                        // and Name (default InsertEdit) on table T give "update T set [Name]=@Name
                        // where [Id]=@Id".
                        if (mda.needEdit())
                        {
                            fieldName = (mda.UpdFieldName == string.Empty ? p.Name : mda.UpdFieldName);
                            paramName = (mda.UpdParamName == string.Empty ? p.Name : mda.UpdParamName);
                            if (!mda.IsPrimary)
                            {
                                if (strEditFieldName.Length != 0)
                                {
                                    strEditFieldName.Append(",");
                                }
                                strEditFieldName.Append("[" + fieldName + "]=@" + paramName);
                            }
                            if (mda.IsPrimary)
                            {

                                if (strPrimaryName.Length != 0)
                                {
                                    strPrimaryName.Append(" and ");
                                }
                                strPrimaryName.Append("[" + fieldName + "]=@" + paramName);
                            }
                        }
                    }
                }

            }




            // Neither list is checked for emptiness, so missing keys leave " where " with nothing
            // after it.
            strResult.Append("update " + TableName);
            strResult.Append(" set ");
            strResult.Append(strEditFieldName.ToString());
            strResult.Append(" where ");
            strResult.Append(strPrimaryName.ToString());
            return strResult.ToString();
        }
        public virtual string GenDeleteSql()
        {
            StringBuilder strWhere = new StringBuilder();
            StringBuilder strResult = new StringBuilder();



            string fieldName = string.Empty;
            string paramName = string.Empty;

            foreach (System.ComponentModel.PropertyDescriptor p in System.ComponentModel.TypeDescriptor.GetProperties(this))
            {
                foreach (Attribute att in p.Attributes)
                {
                    if (att is HcUtility.Core.ModelDBAttribute)
                    {
                        ModelDBAttribute mda = (ModelDBAttribute)att;
                        // Only Delete-flagged properties form the condition; they are joined by "
                        // and " and written without brackets.
                        if (mda.needDelete())
                        {
                            fieldName = (mda.DelFieldName == string.Empty ? p.Name : mda.DelFieldName);
                            paramName = (mda.DelParamName == string.Empty ? p.Name : mda.DelParamName);
                            if (strWhere.Length != 0)
                            {
                                strWhere.Append(" and ");
                            }
                            strWhere.Append(fieldName + "=@" + paramName);
                        }

                    }
                }

            }

            // An empty condition throws instead of returning an unconditional delete.
            if (strWhere.ToString() == string.Empty)
            {
                throw new NotSupportedException("请增加Model的属性已组成条件");
            }

            strResult.Append(" delete from " + TableName);
            strResult.Append(" where ");
            strResult.Append(strWhere.ToString());
            return strResult.ToString();


        }
        /// <summary>
        /// Soft-deletes by setting ISDELETE, DELETETIME and DELETEUSER on the rows GenDeleteSql()
        /// would remove.
        /// </summary>
        public virtual string GenDeleteSql(String USERID)
        {
            StringBuilder strResult = new StringBuilder();
            StringBuilder strWhere = new StringBuilder();
            string fieldName = string.Empty;
            string paramName = string.Empty;

            foreach (System.ComponentModel.PropertyDescriptor p in System.ComponentModel.TypeDescriptor.GetProperties(this))
            {
                foreach (Attribute att in p.Attributes)
                {
                    if (att is HcUtility.Core.ModelDBAttribute)
                    {
                        ModelDBAttribute mda = (ModelDBAttribute)att;
                        if (mda.needDelete())
                        {
                            fieldName = (mda.DelFieldName == string.Empty ? p.Name : mda.DelFieldName);
                            paramName = (mda.DelParamName == string.Empty ? p.Name : mda.DelParamName);
                            if (strWhere.Length != 0)
                            {
                                strWhere.Append(" and ");
                            }
                            strWhere.Append(fieldName + "=@" + paramName);
                        }
                    }
                }

            }

            if (strWhere.ToString() == string.Empty)
            {
                throw new NotSupportedException("请增加Model的属性已组成条件");
            }

            // USERID is written as a quoted literal with single quotes doubled; null is written as
            // ''.
            strResult.Append(" update " + TableName + " set ISDELETE=1,DELETETIME=getdate(),DELETEUSER='" + (USERID ?? string.Empty).Replace("'", "''") + "'");
            strResult.Append(" where ");
            strResult.Append(strWhere.ToString());
            return strResult.ToString();
        }
    }
}
