/*
 * Base persistence class for model objects over the Enterprise Library Data block. Save opens one
 * connection and one transaction for a whole batch. It calls the before-save hook, writes each
 * record's head row and then its body lists depth-first, calls the after-save hook, and commits
 * only if all of these succeed. Failures inside the steps come back as failed DBResult values and
 * are rethrown as ModelDbException, which rolls everything back. Delete runs optional raw SQL and
 * then the record's delete in one transaction. SetDbParam maps attribute-marked properties and
 * extension data to command parameters according to each record's DbOperationType.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using HcUtility.Comm;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace HcUtility.Core
{
    /// <summary>
    /// Implements IModelObjectDB. Its Save and Delete call the virtual hooks and SetDbParam, so a
    /// subclass that overrides those changes how every batch is checked and how parameters are
    /// bound.
    /// </summary>
    public class ModelObjectDB_Base : IModelObjectDB
    {
        #region 保存数据

        /// <summary>
        /// Turns a single record into a one-item list for the batch Save. A null record fails
        /// immediately with a "no data to modify" message and opens no connection.
        /// </summary>
        public DBResult Save(ModelObjectBase modData, string dbname = "")
        {
            DBResult result = new DBResult();
            if (modData == null)
            {
                result.Success = false;
                result.Message = "没有输入任何需要修改的数据";
                return result;
            }
            List<ModelObjectBase> li = new List<ModelObjectBase>();
            li.Add(modData);
            return Save(li, dbname);
        }

        public DBResult Save(List<ModelObjectBase> dataList, string dbname = "")
        {
            // The result starts as a failure with a generic "save error" message, so any path that
            // never reaches the commit still reports failure.
            var result = new DBResult();
            result.Success = false;
            result.Message = "保存数据出错";
            // Shared by the hooks (through ref) and every save helper, so the finally block can
            // dispose every command the batch created.
            List<DbCommand> cmdList = new List<DbCommand>();

            // The default database is created first. A name that is not exactly the empty string
            // replaces it, so a whitespace-only name is looked up as a named database.
            Database db = DatabaseFactory.CreateDatabase();
            if (dbname != "")
                db = DatabaseFactory.CreateDatabase(dbname);

            using (DbConnection idbConn = db.CreateConnection())
            {
                idbConn.Open();
                // Everything below runs on this single transaction. Nothing is visible to other
                // sessions until the commit.
                DbTransaction idbTran = idbConn.BeginTransaction();
                try
                {
                    // The before-save hook runs before any record is written. Returning a failure
                    // here aborts the batch with its message.
                    result = BeforeSaveHandler(dataList, db, idbConn, idbTran, ref cmdList);
                    if (!result.Success)
                    {
                        throw new ModelDbException(result.Message);
                    }

                    //开始保存
                    foreach (ModelObjectBase data in dataList)
                    {
                        // Each record is saved with its body lists in list order. The loop stops
                        // at the first failure.
                        result = SaveHeadAndBodyList(cmdList, db, idbConn, idbTran, data);
                        if (!result.Success)
                        {
                            throw new ModelDbException(result.Message);
                        }
                    }

                    // The after-save hook sees every record already written but not yet committed,
                    // so it can still cause a full rollback.
                    result = AfterSaveHandler(dataList, db, idbConn, idbTran, ref cmdList);
                    if (!result.Success)
                    {
                        throw new ModelDbException(result.Message);
                    }

                    // Commit happens only after all steps succeed. The success message then
                    // replaces whatever message the last step returned.
                    idbTran.Commit();

                    result.Success = true;
                    result.Message = "数据保存成功";
                    // A success entry is logged for every committed save, whichever database was
                    // used.
                    Logging.LoggingUtil.Write(result.Message);
                }
                catch (Exception e)
                {
                    // Rolls back the hook work and every record written so far.
                    idbTran.Rollback();
                    result.Success = false;
                    // A ModelDbException already left the failing step's readable message in
                    // result. Any other exception replaces it with the full exception text.
                    if (!(e is ModelDbException))
                        result.Message = e.ToString();
                    // Failures are written to the "General" category at Normal priority, while
                    // successes use the default Write overload.
                    Logging.LoggingUtil.Write(e.ToString(), Logging.LoggingCategory.General, Logging.LoggingPriority.Normal);
                }
                finally
                {
                    // Disposal runs whether the batch committed or rolled back, including commands
                    // whose execution threw.
                    foreach (DbCommand dbcommand in cmdList)
                    {
                        if (dbcommand != null)
                            dbcommand.Dispose();
                    }
                    idbConn.Close();
                }
            }
            return result;
        }

        /// <summary>  
        /// 保存表头以及List集合  
        /// </summary>  
        /// <param name="idbConn">Connection</param>  
        /// <param name="idbTran">Transaction</param>  
        /// <param name="cmdList">存储所有执行过的Command用于后期回收</param>  
        /// <param name="modeldata">要保存的数据</param>  
        private DBResult SaveHeadAndBodyList(List<DbCommand> cmdList, Database db, IDbConnection idbConn, IDbTransaction idbTran, ModelObjectBase modeldata)
        {
            DBResult result = new DBResult();
            result.Success = false;
            try
            {
                // The head row must succeed before any body list is attempted, so children are
                // never written without their parent row in the batch.
                result = SaveHead(cmdList, db, idbConn, idbTran, modeldata);
                if (!result.Success)
                {
                    throw new ModelDbException(result.Message);
                }
                // A record with a null or empty BodyList is complete after its head row.
                if (modeldata.BodyList != null)
                {
                    foreach (List<ModelObjectBase> moblist in modeldata.BodyList)
                    {
                        result = SaveBodyList(cmdList, db, idbConn, idbTran, moblist);
                        if (!result.Success)
                        {
                            throw new ModelDbException(result.Message);
                        }
                    }
                }
                result.Success = true;
                result.Message = "保存成功";
            }
            catch (Exception e)
            {
                // Only the exception's Message is kept here. Inner steps already put their own
                // prefix and detail into that text.
                result.Message = e.Message;
                result.Success = false;
            }
            return result;
        }

        /// <summary>
        /// Creates a command from the SQL the record generates for its DbOperationType. Insert and
        /// update are matched explicitly, and every other value uses the delete SQL. The command
        /// runs once, and the outcome is returned as a DBResult.
        /// </summary>
        private DBResult SaveHead(List<DbCommand> cmdList, Database db, IDbConnection idbConn, IDbTransaction idbTran, ModelObjectBase modeldata)
        {
            DBResult result = new DBResult();
            result.Success = false;
            try
            {
                DbCommand cmd = null;
                if (modeldata.DbOperationType == DbOperationType.DbotIns)
                {
                    cmd = db.GetSqlStringCommand(modeldata.GenInsertSql());
                }
                else if (modeldata.DbOperationType == DbOperationType.DbotUpd)
                {
                    cmd = db.GetSqlStringCommand(modeldata.GenUpdateSql());
                }
                else
                {
                    cmd = db.GetSqlStringCommand(modeldata.GenDeleteSql());
                }

                // Registered in cmdList before anything can throw, so Save's finally block still
                // disposes it.
                cmdList.Add(cmd);
                // Binding to the caller's connection and transaction keeps this row inside the
                // batch's atomic commit or rollback.
                cmd.Connection = (DbConnection)idbConn;
                cmd.Transaction = (DbTransaction)idbTran;
                SetDbParam(modeldata, db, cmd);
                cmd.ExecuteNonQuery();

                result.Success = true;
                result.Message = "保存成功";
            }
            catch (Exception e)
            {
                result.Success = false;
                // The check needs both an OracleException and the ORA-00001 code, Oracle's
                // unique-key violation. It is reported as "data already exists, please refresh and
                // retry". All other errors carry the full exception text.
                if (e is OracleException && e.Message.Contains("ORA-00001"))
                {
                    result.Message = "数据保存出现异常：数据已经存在,请刷新后再试";
                }
                else
                {
                    result.Message = "数据保存出现异常!" + e.ToString();
                }

            }
            return result;
        }

        /// <summary>
        /// Writes one list of child records, each followed at once by its own nested lists through
        /// recursion. For example, a child with two grandchild lists writes its row, then the first
        /// list, then the second, before the next child.
        /// </summary>
        private DBResult SaveBodyList(List<DbCommand> cmdList, Database db, IDbConnection idbConn, IDbTransaction idbTran, List<ModelObjectBase> moblist)
        {

            DBResult result = new DBResult();
            result.Success = false;
            try
            {
                // One lazily built command per operation type for this list. The SQL is taken from
                // the first record of each type, and later records of that type only supply new
                // parameter values.
                DbCommand update_cmd = null;
                DbCommand add_cmd = null;
                DbCommand del_cmd = null;
                foreach (ModelObjectBase mob in moblist)
                {
                    // No default case: a record whose DbOperationType is not insert, update or
                    // delete writes no row, but its children are still processed.
                    switch (mob.DbOperationType)
                    {
                        case DbOperationType.DbotIns:
                                if (add_cmd == null)
                                {
                                    add_cmd = db.GetSqlStringCommand(mob.GenInsertSql());
                                    add_cmd.Connection = (DbConnection)idbConn;
                                    add_cmd.Transaction = (DbTransaction)idbTran;
                                    cmdList.Add(add_cmd);
                                }
                                // Rebinding parameters on the shared command relies on SetDbParam
                                // clearing the old ones first.
                                SetDbParam(mob, db, add_cmd);
                                add_cmd.ExecuteNonQuery();
                            
                            break;
                        case DbOperationType.DbotUpd:
                                if (update_cmd == null)
                                {
                                    update_cmd = db.GetSqlStringCommand(mob.GenUpdateSql());
                                    update_cmd.Connection = (DbConnection)idbConn;
                                    update_cmd.Transaction = (DbTransaction)idbTran;
                                    cmdList.Add(update_cmd);
                                }
                                SetDbParam(mob, db, update_cmd);
                                update_cmd.ExecuteNonQuery();

                            break;
                        case DbOperationType.DbotDel:
                                if (del_cmd == null)
                                {
                                    del_cmd = db.GetSqlStringCommand(mob.GenDeleteSql());
                                    del_cmd.Connection = (DbConnection)idbConn;
                                    del_cmd.Transaction = (DbTransaction)idbTran;
                                    cmdList.Add(del_cmd);
                                }
                                SetDbParam(mob, db, del_cmd);
                                del_cmd.ExecuteNonQuery();

                            break;
                    }
                    // Substitutes an empty list for a null BodyList so no separate null check is
                    // needed.
                    foreach (List<ModelObjectBase> ll in mob.BodyList ?? new List<List<ModelObjectBase>>())
                    {
                        // The recursive call builds its own commands, so SQL generated for one
                        // nesting level is never reused at another.
                        result = SaveBodyList(cmdList, db, idbConn, idbTran, ll);
                        if (!result.Success)
                        {
                            throw new ModelDbException(result.Message);
                        }
                    }
                }
                result.Success = true;
                result.Message = "保存成功";
            }
            catch (Exception e)
            {
                result.Success = false;
                // Failures are reported with a "save error" prefix. Nested failures stack one
                // prefix per recursion level on top of the inner message.
                result.Message = "保存出现异常!" + e.Message;
            }
            return result;
        }
        #endregion
        /// <summary>
        /// 在保存前的处理
        /// </summary>
        protected virtual DBResult BeforeSaveHandler(List<ModelObjectBase> dataList, Database db, IDbConnection idbConn, IDbTransaction idbTran, ref List<DbCommand> listCmd)
        {
            // Default hook: always succeeds and adds no commands. Override it to validate or
            // prepare data inside the save transaction.
            return new DBResult() { Success = true, Message = String.Empty };
        }
        /// <summary>
        /// 在保存后的处理
        /// </summary>
        protected virtual DBResult AfterSaveHandler(List<ModelObjectBase> dataList, Database db, IDbConnection idbConn, IDbTransaction idbTran, ref List<DbCommand> listCmd)
        {
            // Default hook: always succeeds. An override runs after all rows are written and
            // before the commit, so returning a failure still rolls everything back.
            return new DBResult() { Success = true, Message = String.Empty };
        }
        #region 删除数据
        /// <summary>
        /// 删除系统数据
        /// </summary>
        public DBResult Delete(ModelObjectBase modeldata, params string[] sqllist)
        {
            // A null record returns a failed result without touching the database.
            DBResult result = new DBResult();
            if (modeldata == null)
            {
                result.Success = false;
                result.Message = "没有输入任何需要修改的数据";
                return result;
            }
            // Sets delete mode on the caller's object so SetDbParam binds the CanDelete
            // parameters. The change stays on the object afterwards.
            modeldata.DbOperationType = DbOperationType.DbotDel;
            Database db = DatabaseFactory.CreateDatabase();
            using (DbConnection idbConn = db.CreateConnection())
            {
                idbConn.Open();
                DbTransaction idbTran = idbConn.BeginTransaction();
                try
                {
                    // Caller SQL strings run first, in order and without parameters, inside the
                    // same transaction as the record delete.
                    foreach (string sql in sqllist)
                    {
                        // Each command is disposed by its using block right after it runs, instead
                        // of being collected as Save does.
                        using (DbCommand cmd = db.GetSqlStringCommand(sql))
                            db.ExecuteNonQuery(cmd, idbTran);
                    }

                    // Generates the record's delete SQL, binds its parameters, and runs it on the
                    // transaction.
                    using (DbCommand commandhead = db.GetSqlStringCommand(modeldata.GenDeleteSql()))
                    {
                        SetDbParam(modeldata, db, commandhead);
                        db.ExecuteNonQuery(commandhead, idbTran);
                    }
                    // The commit covers the caller's statements and the record delete together.
                    idbTran.Commit();

                    result.Success = true;
                    result.Message = "删除数据成功";
                    Logging.LoggingUtil.Write(result.Message);
                }
                catch (Exception e)
                {
                    // Any failure undoes the caller's statements as well as the record delete. The
                    // full exception text is logged.
                    idbTran.Rollback();
                    result.Success = false;
                    if (!(e is ModelDbException))
                        result.Message = e.ToString();
                    Logging.LoggingUtil.Write(e.ToString(), Logging.LoggingCategory.General, Logging.LoggingPriority.Normal);
                }
                finally
                {
                    idbConn.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// 优先用这个，带了删除人
        /// </summary>
        public DBResult Delete(ModelObjectBase modeldata, string USERID, bool updelete, params string[] sqllist)
        {
            // Same as the other Delete except for the user-aware delete SQL. A null record fails
            // immediately.
            DBResult result = new DBResult();
            if (modeldata == null)
            {
                result.Success = false;
                result.Message = "没有输入任何需要修改的数据";
                return result;
            }
            // Delete mode must be set before the SQL is generated and before SetDbParam chooses
            // parameters.
            modeldata.DbOperationType = DbOperationType.DbotDel;
            Database db = DatabaseFactory.CreateDatabase();
            using (DbConnection idbConn = db.CreateConnection())
            {
                idbConn.Open();
                DbTransaction idbTran = idbConn.BeginTransaction();
                try
                {
                    foreach (string sql in sqllist)
                    {
                        using (DbCommand cmd = db.GetSqlStringCommand(sql))
                            db.ExecuteNonQuery(cmd, idbTran);
                    }

                    // GenDeleteSql(USERID) receives the deleting user's id when it builds the
                    // statement.
                    using (DbCommand commandhead = db.GetSqlStringCommand(modeldata.GenDeleteSql(USERID)))
                    {
                        SetDbParam(modeldata, db, commandhead);
                        db.ExecuteNonQuery(commandhead, idbTran);
                    }
                    idbTran.Commit();

                    result.Success = true;
                    result.Message = "删除数据成功";
                    Logging.LoggingUtil.Write(result.Message);
                }
                catch (Exception e)
                {
                    // Rolls back every statement run so far in this call, then reports and logs
                    // the full exception text.
                    idbTran.Rollback();
                    result.Success = false;
                    if (!(e is ModelDbException))
                        result.Message = e.ToString();
                    Logging.LoggingUtil.Write(e.ToString(), Logging.LoggingCategory.General, Logging.LoggingPriority.Normal);
                }
                finally
                {
                    idbConn.Close();
                }
            }
            return result;
        }
        #endregion
        #region 保存特性参数
        /// <summary>
        /// Maps one record to a command's input parameters. It walks every property's attributes,
        /// and for each ModelDBAttribute whose flags contain the current operation's flag, adds a
        /// parameter named by the operation-specific name or the property name, typed from the
        /// property's CLR type.
        /// </summary>
        protected virtual void SetDbParam(ModelObjectBase data, Database db, DbCommand cmd)
        {
            string pName = string.Empty;
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(data);
            // Clearing first allows one command to be reused for many records in SaveBodyList.
            cmd.Parameters.Clear();
            DbType dbtype;
            foreach (PropertyDescriptor pd in pdc)
            {
                foreach (Attribute att in pd.Attributes)
                {
                    if (att is ModelDBAttribute)
                    {
                        ModelDBAttribute mdba = (ModelDBAttribute)att;
                        if (data.DbOperationType == DbOperationType.DbotIns)
                        {
                            if ((ModelDBAttribute.ModelDBType.CanInsert & mdba.MDBType) == ModelDBAttribute.ModelDBType.CanInsert)
                            {
                                pName = mdba.InsParamName == string.Empty ? pd.Name : mdba.InsParamName;
                                dbtype = TypeConvertUtil.ConverTypeToDbType(pd.PropertyType);
                                db.AddInParameter(cmd, pName, dbtype, pd.GetValue(data));
                            }
                        }
                        else if (data.DbOperationType == DbOperationType.DbotUpd)
                        {
                            // Update uses the CanUpdata flag. A property marked only CanInsert
                            // adds nothing here, so it never appears in an update statement's
                            // parameters.
                            if ((ModelDBAttribute.ModelDBType.CanUpdata & mdba.MDBType) == ModelDBAttribute.ModelDBType.CanUpdata)
                            {
                                pName = mdba.UpdParamName == string.Empty ? pd.Name : mdba.UpdParamName;
                                dbtype = TypeConvertUtil.ConverTypeToDbType(pd.PropertyType);
                                db.AddInParameter(cmd, pName, dbtype, pd.GetValue(data));
                            }
                        }
                        else
                        {
                            if ((ModelDBAttribute.ModelDBType.CanDelete & mdba.MDBType) == ModelDBAttribute.ModelDBType.CanDelete)
                            {
                                // An empty DelParamName falls back to the property name, so a
                                // property Id with no delete name is bound as Id.
                                pName = mdba.DelParamName == string.Empty ? pd.Name : mdba.DelParamName;
                                dbtype = TypeConvertUtil.ConverTypeToDbType(pd.PropertyType);
                                db.AddInParameter(cmd, pName, dbtype, pd.GetValue(data));
                            }
                        }
                    }
                }
            }

            // When Extended() is true, extension entries add string-typed parameters named by
            // extendData.Name. Each is filtered by needInsert, needEdit or needDelete to match the
            // record's operation.
            if (data.Extended())
            {
                foreach (ExtendData extendData in data.ExtendDataList)
                {
                    if (data.DbOperationType == DbOperationType.DbotIns)
                    {
                        if (extendData.MDB.needInsert())
                        {
                            db.AddInParameter(cmd, extendData.Name, DbType.String, extendData.Value);
                        }
                    }
                    else if (data.DbOperationType == DbOperationType.DbotUpd)
                    {
                        if (extendData.MDB.needEdit())
                        {
                            db.AddInParameter(cmd, extendData.Name, DbType.String, extendData.Value);
                        }
                    }
                    else
                    {
                        if (extendData.MDB.needDelete())
                        {
                            db.AddInParameter(cmd, extendData.Name, DbType.String, extendData.Value);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
