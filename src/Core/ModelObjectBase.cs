/*
 * Extends the reflected SQL builders with a per-instance list of name/value entries that become
 * extra columns, update assignments and key conditions. AddExtendDate classifies each entry when
 * it is added. Names returned by GetPKey become primary entries carrying that key's flags; other
 * names get InsertEdit only when SaveDic marks them "1". SaveDic must therefore be filled before
 * entries are added. The overridden Gen*Sql methods first walk the decorated properties as the
 * base does, then append the entries, using each name as both column and parameter. Copy and
 * SetSaveDic move values, entries and save flags onto another instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HcUtility.Comm;
using System.ComponentModel;

namespace HcUtility.Core
{
    /// <summary>
    /// One dynamic column: its name serves as both column and parameter name in generated SQL, and
    /// MDB decides which statements include it.
    /// </summary>
    public class ExtendData
    {
        public String Name { get; set; }
        public String Value { get; set; }
        public ModelDBAttribute MDB { get; set; }
        public ExtendData(String Name, String Value,
            ModelDBAttribute ma)
        {
            this.Name = Name;
            this.Value = Value;
            this.MDB = ma;
        }
    }
    public class ModelObjectBase : ModelObjectBase_Base
    {
        protected List<ExtendData> _ExtendList = new List<ExtendData>();
        /// <summary>
        /// Copy appends these same ExtendData objects to a target's list, so the objects end up
        /// shared between instances.
        /// </summary>
        public List<ExtendData> ExtendDataList { get { return _ExtendList; } set { _ExtendList = value; } }
        public bool Extended()
        {
            if (_ExtendList.Count > 0)
            {
                return true;
            }
            return false;
        }

        
        /// <summary>
        /// Maps an extended name to "1" (save) or anything else (don't save). It is read only while
        /// AddExtendDate runs, so later changes leave the flags of existing entries as they were.
        /// </summary>
        protected Dictionary<String, String> _SaveDic = new Dictionary<string, string>();
        public Dictionary<String, String> SaveDic
        {
            get
            {
                return _SaveDic;
            }
            set
            {
                _SaveDic = value;
            }
        }
        /// <summary>
        /// A name missing from SaveDic counts as not savable.
        /// </summary>
        public bool CanSave(string Name)
        {
            if (SaveDic.ContainsKey(Name) &&
                SaveDic[Name] == "1")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// NoSave and LetSave only toggle names already in SaveDic; an unknown name is ignored, not
        /// added.
        /// </summary>
        public void NoSave(string Name)
        {
            if (SaveDic.ContainsKey(Name))
            {
                SaveDic[Name] = "0";
            }
        }
        public void LetSave(string Name)
        {
            if (SaveDic.ContainsKey(Name))
            {
                SaveDic[Name] = "1";
            }
        }
        public void TimeNext()
        {
        }


        /// <summary>
        /// Builds a fresh name-to-value dictionary on every read, so edits to it never reach
        /// ExtendDataList. Two entries with the same name make Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public Dictionary<String, string> ExtendDic
        {
            get
            {
                Dictionary<String, string> R = new Dictionary<string, string>();

                if (Extended())
                {
                    foreach (ExtendData ed in ExtendDataList)
                    {
                        R.Add(ed.Name, ed.Value);
                    }
                }
                return R;
            }
        }
        /// <summary>
        /// Compares names with case-sensitive ordinal equality and stops at the first matching
        /// entry.
        /// </summary>
        public bool Have(String name)
        {
            if (ExtendDataList.Find(x => x.Name == name) == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Default keys: ID with EditDelete (6) joins update and delete conditions, and GID with
        /// All (7) also lands in the insert column list. An override changes which names
        /// AddExtendDate treats as keys.
        /// </summary>
        public virtual Dictionary<String, ModelDBOprationType> GetPKey()
        {
            Dictionary<string, ModelDBOprationType> d = new Dictionary<string, ModelDBOprationType>();
            d.Add("ID", ModelDBOprationType.EditDelete);
            d.Add("GID", ModelDBOprationType.All);
            return d;
        }

        /// <summary>
        /// Appends an entry with the caller's attribute as given, with no key or SaveDic lookup.
        /// </summary>
        private void AddExtendDate(String Name, String Value,
            ModelDBAttribute ma)
        {
            ExtendData ed = new ExtendData(Name, Value, ma);
            this.ExtendDataList.Add(ed);
        }
        /// <summary>
        /// 增加动态的扩展属性，写进动态属性集中.
        /// 同时该方法中设置了主键列，可以判断用户的操作类型，是插入，编辑，删除
        /// </summary>
        /// <param name="Name">属性名</param>
        /// <param name="Value">属性值</param>
        public void AddExtendDate(String Name, String Value)
        {
            ModelDBAttribute ma = new ModelDBAttribute();
            ma.IsPrimary = false;
            Dictionary<String, ModelDBOprationType> PKeys = GetPKey();
            // Keys are checked before SaveDic, so a key name becomes a primary entry even when
            // SaveDic says not to save it.
            if (PKeys.ContainsKey(Name))
            {
                // A key mapped to flags with no bit of All (7) set is dropped, and nothing is
                // added.
                if ((PKeys[Name] & (ModelDBOprationType.All)) > 0)
                {
                    AddExtendDate(Name, Value, true, PKeys[Name]);
                }
            }
            else {
                // Example: with SaveDic {"NAME":"1"}, adding NAME gives InsertEdit (3), so it
                // appears in INSERT and in UPDATE's SET list. A name absent from SaveDic gets None
                // instead.
                if (CanSave(Name))
                {
                    ma.MDBType = ModelDBOprationType.InsertEdit;
                }
                else
                {
                    ma.MDBType = ModelDBOprationType.None;
                }
                ExtendData ed = new ExtendData(Name, Value, ma);
                this.ExtendDataList.Add(ed);
            }
        }
        /// <summary>
        /// Adds a non-primary None entry without consulting GetPKey or SaveDic, even for a key name
        /// such as ID.
        /// </summary>
        public void AddExtendDate_Show(String Name, String Value)
        {
            ModelDBAttribute ma = new ModelDBAttribute();
            ma.IsPrimary = false;

            ma.MDBType = ModelDBOprationType.None;
            ExtendData ed = new ExtendData(Name, Value, ma);
            this.ExtendDataList.Add(ed);
        }
        /// <summary>
        /// Builds key entries: IsPrimary puts the entry in UPDATE's WHERE clause, and mot decides
        /// insert, SET and delete participation.
        /// </summary>
        private void AddExtendDate(String Name, String Value,
            bool IsPrimary, ModelDBOprationType mot)
        {
            ModelDBAttribute ma = new ModelDBAttribute();
            ma.IsPrimary = IsPrimary;
            ma.MDBType = mot;
            ExtendData ed = new ExtendData(Name, Value, ma);
            this.ExtendDataList.Add(ed);
        }

        public override string GenInsertSql()
        {
            // SQLSERVER插入语句格式
            // INSERT INTO table_name (column1,column2,column3,...)  ----字段
            // VALUES (value1,value2,value3,...);-----------------值

            StringBuilder strFieldNameList = new StringBuilder();
            StringBuilder strValueList = new StringBuilder();
            StringBuilder strResult = new StringBuilder();
            string fieldName = string.Empty;
            string paramName = string.Empty;

            // TypeDescriptor sees the runtime type's public properties, so decorated subclass
            // properties are included, in that collection's order.
            foreach (System.ComponentModel.PropertyDescriptor p in System.ComponentModel.TypeDescriptor.GetProperties(this))
            {
                foreach (Attribute att in p.Attributes)
                {
                    if (att is HcUtility.Core.ModelDBAttribute)
                    {
                        ModelDBAttribute mda = (ModelDBAttribute)att;
                        if (mda.needInsert())
                        {
                            // The separator is decided from the field list alone; both lists grow
                            // together, so columns and parameters stay aligned by position.
                            if (strFieldNameList.Length != 0)
                            {
                                strFieldNameList.Append(",");
                                strValueList.Append(",");
                            }
                            fieldName = (mda.InsFieldName == string.Empty ? p.Name : mda.InsFieldName);
                            paramName = (mda.InsParamName == string.Empty ? p.Name : mda.InsParamName);
                            strFieldNameList.Append("[" + fieldName + "]");
                            strValueList.Append("@" + paramName);
                        }
                    }
                }

            }

            // Example with TableName T, one decorated property Code with default flags, and
            // entries GID (All) and NAME (InsertEdit): the result is "Insert Into T
            // ([Code],[GID],[NAME] )  Values (@Code,@GID,@NAME ) ". An ID entry (EditDelete) is
            // left out because it has no Insert bit.
            if (Extended())
            {
                foreach (ExtendData ed in this.ExtendDataList)
                {
                    if (ed.MDB.needInsert())
                    {
                        if (strFieldNameList.Length != 0)
                        {
                            strFieldNameList.Append(",");
                            strValueList.Append(",");
                        }
                        strFieldNameList.Append("[" + ed.Name + "]");
                        strValueList.Append("@" + ed.Name);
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
        public override string GenUpdateSql()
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
                        // A decorated property needs the Edit bit to appear at all; IsPrimary then
                        // sends it to the WHERE clause instead of the SET list.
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
            if (Extended())
            {
                foreach (ExtendData ed in this.ExtendDataList)
                {
                    // For extended entries, the SET list takes those with the Insert bit, and the
                    // WHERE clause takes every IsPrimary entry whatever its flags. Entries added
                    // in the order ID, GID, NAME with no decorated properties give "update T set
                    // [GID]=@GID,[NAME]=@NAME where [ID]=@ID and [GID]=@GID".
                    if (ed.MDB.needInsert())
                    {
                        if (strEditFieldName.Length != 0)
                        {
                            strEditFieldName.Append(",");
                        }
                        strEditFieldName.Append("[" + ed.Name + "]=@" + ed.Name);
                    }
                    if (ed.MDB.IsPrimary)
                    {
                        if (strPrimaryName.Length != 0)
                        {
                            strPrimaryName.Append(" and ");
                        }
                        strPrimaryName.Append("[" + ed.Name + "]=@" + ed.Name);
                    }
                }
            }




            // Neither list is checked for emptiness; with no primary entry or property the text
            // ends in " where ".
            strResult.Append("update " + TableName);
            strResult.Append(" set ");
            strResult.Append(strEditFieldName.ToString());
            strResult.Append(" where ");
            strResult.Append(strPrimaryName.ToString());
            return strResult.ToString();
        }
        public override string GenDeleteSql()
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
                        // A property needs the Delete bit to join the condition, and the default
                        // InsertEdit lacks it.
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
            // With the default keys only ID and GID entries carry the Delete bit, so entries added
            // in that order give " delete from T where ID=@ID and GID=@GID".
            if (Extended())
            {
                foreach (ExtendData ed in ExtendDataList)
                {
                    if (ed.MDB.needDelete())
                    {
                        if (strWhere.Length != 0)
                        {
                            strWhere.Append(" and ");
                        }
                        strWhere.Append(ed.Name + "=@" + ed.Name);
                    }
                }
            }
            // Throws when neither properties nor entries supply a condition, so a DELETE without a
            // WHERE clause is never returned.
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
        /// Builds the same condition as GenDeleteSql(), but returns an UPDATE that sets ISDELETE,
        /// stamps DELETETIME with SQL Server's getdate() and records the user in DELETEUSER.
        /// </summary>
        public override string GenDeleteSql(String USERID)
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
            if (Extended())
            {
                foreach (ExtendData ed in ExtendDataList)
                {
                    if (ed.MDB.needDelete())
                    {
                        if (strWhere.Length != 0)
                        {
                            strWhere.Append(" and ");
                        }
                        strWhere.Append(ed.Name + "=@" + ed.Name);
                    }
                }
            }
            if (strWhere.ToString() == string.Empty)
            {
                throw new NotSupportedException("请增加Model的属性已组成条件");
            }

            // USERID goes in as a quoted literal: null becomes an empty string and each single
            // quote is doubled, so a'b is written as 'a''b'.
            strResult.Append(" update " + TableName + " set ISDELETE=1,DELETETIME=getdate(),DELETEUSER='" + (USERID ?? string.Empty).Replace("'", "''") + "'");
            strResult.Append(" where ");
            strResult.Append(strWhere.ToString());
            return strResult.ToString();
        }



        /// <summary>
        /// Pairs every decorated property of this object with every decorated property of tar, and
        /// copies the value wherever their insert column names match (InsFieldName, or else the
        /// property name). The two types need not be the same.
        /// </summary>
        public void Copy(ModelObjectBase tar)
        {
            PropertyDescriptorCollection properties1 = TypeDescriptor.GetProperties(this);
            PropertyDescriptorCollection properties2 = TypeDescriptor.GetProperties(tar);
            string fieldName1 = string.Empty;
            string fieldName2 = string.Empty;
            foreach (System.ComponentModel.PropertyDescriptor p1 in properties1)
            {
                foreach (System.ComponentModel.PropertyDescriptor p2 in properties2)
                {
                    foreach (Attribute att in p1.Attributes)
                    {
                        if (att is HcUtility.Core.ModelDBAttribute)
                        {


                            foreach (Attribute att2 in p2.Attributes)
                            {
                                if (att2 is HcUtility.Core.ModelDBAttribute)
                                {
                                    ModelDBAttribute mda1 = (ModelDBAttribute)att;
                                    ModelDBAttribute mda2 = (ModelDBAttribute)att2;
                                    fieldName1 = (mda1.InsFieldName == string.Empty ? p1.Name : mda1.InsFieldName);
                                    fieldName2 = (mda2.InsFieldName == string.Empty ? p2.Name : mda2.InsFieldName);
                                    if (fieldName1 == fieldName2)
                                    {
                                        p2.SetValue(tar, p1.GetValue(this));
                                    }
                                }
                            }

                        }
                    }
                }
            }
            // The same ExtendData objects are appended, not cloned, so later changes to an entry's
            // Value or MDB show in both instances. Entries already in tar are kept.
            if (Extended())
            {
                foreach (ExtendData ed in this.ExtendDataList)
                {
                    tar.ExtendDataList.Add(ed);
                }

            }
            // Dictionary.Add throws ArgumentException if tar already holds any of these names.
            if (SaveDic.Count > 0)
            {
                foreach (KeyValuePair<string, string> p in SaveDic)
                {
                    tar.SaveDic.Add(p.Key, p.Value);
                }
            }

        }

        /// <summary>
        /// Because AddExtendDate reads SaveDic, these flags affect only entries that tar adds
        /// afterwards. A name tar already holds throws, as in Copy.
        /// </summary>
        public void SetSaveDic(ModelObjectBase tar)
        {
            if (SaveDic.Count > 0)
            {
                foreach (KeyValuePair<string, string> p in SaveDic)
                {
                    tar.SaveDic.Add(p.Key, p.Value);
                }
            }
        }
    }
}
