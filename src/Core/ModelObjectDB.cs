/*
 * Writes model objects to a database through the Enterprise Library Data block, each public call
 * in its own transaction. Save wraps a batch in that transaction: first a before-save hook, then
 * each record's head row and its nested body lists, then an after-save hook. It commits only when
 * every step reports success, and any failure is turned into a ModelDbException that rolls back
 * the whole batch. Every command built on the way is collected in one shared list and disposed in
 * the finally block. Delete runs caller-supplied SQL and then the record's generated delete.
 * SetDbParam fills every command from attribute-marked properties and extension data, chosen by
 * the record's DbOperationType.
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
    /// Save and Delete are redeclared with new, so these bodies run only when the call goes through
    /// a ModelObjectDB-typed reference. The hooks and SetDbParam are declared virtual again rather
    /// than overridden, so the base class's own Save and Delete keep calling the base versions,
    /// while subclasses of this class can override the ones here.
    /// </summary>
    public class ModelObjectDB : ModelObjectDB_Base
    {
        #region 保存数据

        /// <summary>
        /// Wraps one record in a one-element list so it takes the same transactional path as a
        /// batch. A null record returns a failed result with a "no data to modify" message before
        /// any connection is opened.
        /// </summary>
        public new DBResult Save(ModelObjectBase modData, string dbname = "")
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

        /// <summary>
        /// Same transactional flow as the base Save: the before-save hook, each record, then the
        /// after-save hook, all before the commit.
        /// </summary>
        public new DBResult Save(List<ModelObjectBase> dataList, string dbname = "")
        {
            // Starts as a failure with a generic message, so an early exit still reports failure.
            // The hooks and each per-record call replace this object as they run.
            var result = new DBResult();
            result.Success = false;
            result.Message = "保存数据出错";
            // Collects every command created during the save, including any the hooks add through
            // the ref parameter, so that all of them are disposed together after commit or
            // rollback.
            List<DbCommand> cmdList = new List<DbCommand>();

            // A null, empty or whitespace-only name selects the default configured database. Any
            // other value is looked up as a named database.
            Database db = String.IsNullOrWhiteSpace(dbname) ? DatabaseFactory.CreateDatabase() : DatabaseFactory.CreateDatabase(dbname);

            using (DbConnection idbConn = db.CreateConnection())
            {
                idbConn.Open();
                // One transaction spans both hooks and every record, so the batch is written
                // entirely or not at all.
                DbTransaction idbTran = idbConn.BeginTransaction();
                try
                {
                    // The hooks get the same connection and transaction, so any work they execute
                    // commits or rolls back together with the records.
                    result = BeforeSaveHandler(dataList, db, idbConn, idbTran, ref cmdList);
                    if (!result.Success)
                    {
                        // Throwing moves control to the catch block, which rolls back and keeps
                        // this step's own message as the result.
                        throw new ModelDbException(result.Message);
                    }

                    //开始保存
                    foreach (ModelObjectBase data in dataList)
                    {
                        // Records are saved in list order. The first failing record stops the
                        // loop, and later records are never sent.
                        result = SaveHeadAndBodyList(cmdList, db, idbConn, idbTran, data);
                        if (!result.Success)
                        {
                            throw new ModelDbException(result.Message);
                        }
                    }

                    // The after-save hook still runs inside the open transaction, so it can veto
                    // the whole batch by returning Success = false.
                    result = AfterSaveHandler(dataList, db, idbConn, idbTran, ref cmdList);
                    if (!result.Success)
                    {
                        throw new ModelDbException(result.Message);
                    }

                    // Commit is reached only when the before hook, every record and the after hook
                    // all succeeded.
                    idbTran.Commit();

                    result.Success = true;
                    result.Message = "数据保存成功";
                    // A success entry is logged only for the default database. Failures are logged
                    // in the catch block whichever database is used.
                    if (String.IsNullOrWhiteSpace(dbname))
                    {
                        Logging.LoggingUtil.Write(result.Message);
                    }

                }
                catch (Exception e)
                {
                    // Undoes everything done on this transaction, including any work the hooks
                    // did.
                    idbTran.Rollback();
                    result.Success = false;
                    // A ModelDbException means result already holds the failing step's readable
                    // message, so only other exceptions overwrite it with the full exception text.
                    if (!(e is ModelDbException))
                        result.Message = e.ToString();
                    Logging.LoggingUtil.Write(e.ToString(), Logging.LoggingCategory.General, Logging.LoggingPriority.Normal);
                }
                finally
                {
                    // Runs after commit or rollback alike, so commands are released even when
                    // execution threw part-way through. Null entries are skipped.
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
                // Saves the record's own row first, then each of its body lists in order. A
                // failure in either is rethrown and caught below, so the rest of this record is
                // skipped.
                result = SaveHead(cmdList, db, idbConn, idbTran, modeldata);
                if (!result.Success)
                {
                    throw new ModelDbException(result.Message);
                }
                // A null BodyList means the record has no children. An empty one also saves only
                // the head row.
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
                // Catches its own ModelDbException and returns the message, so Save sees a failed
                // result rather than an exception.
                result.Message = e.Message;
                result.Success = false;
            }
            return result;
        }

        /// <summary>
        /// Builds and runs one command for a single head record. Insert and update choose their
        /// generated SQL, and any other DbOperationType falls through to the delete SQL. Errors are
        /// returned as a failed result, never thrown.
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

                // The command is registered before it executes, so Save's finally block disposes
                // it even when ExecuteNonQuery throws.
                cmdList.Add(cmd);
                // Binding the command to the caller's connection and transaction makes it part of
                // the batch rollback.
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
                // ORA-00001 is Oracle's unique-constraint violation. It becomes a short "data
                // already exists, refresh and retry" message, while every other error keeps the
                // full exception text.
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
        /// Saves a list of child records. After each child's row, it recurses into that child's own
        /// BodyList, so a tree is written depth-first with each parent before its children.
        /// </summary>
        private DBResult SaveBodyList(List<DbCommand> cmdList, Database db, IDbConnection idbConn, IDbTransaction idbTran, List<ModelObjectBase> moblist)
        {

            DBResult result = new DBResult();
            result.Success = false;
            try
            {
                // At most one command per operation type is built for each call. Its SQL comes
                // from the first record of that type, and later records of the same type reuse it
                // with new parameter values. For example, three inserted children produce one
                // insert command executed three times.
                DbCommand update_cmd = null;
                DbCommand add_cmd = null;
                DbCommand del_cmd = null;
                foreach (ModelObjectBase mob in moblist)
                {
                    // A DbOperationType other than insert, update or delete matches no case. That
                    // record's own row is skipped, but its BodyList is still walked below.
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
                            // SetDbParam clears the previous record's parameters before adding
                            // this one's, so the reused command never carries stale values.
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
                    // A null BodyList is replaced by an empty list, so the loop does nothing. Each
                    // recursive call starts with its own fresh insert, update and delete commands.
                    foreach (List<ModelObjectBase> ll in mob.BodyList ?? new List<List<ModelObjectBase>>())
                    {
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
                // Prefixes the message with "save error" and keeps only the inner Message, so
                // nested failures add one prefix per level of recursion.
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
            // Default before-save hook that accepts every save. A subclass can return Success =
            // false to roll back before any record is written, or add its own commands to listCmd
            // so they are disposed.
            return new DBResult() { Success = true, Message = String.Empty };
        }
        /// <summary>
        /// 在保存后的处理
        /// </summary>
        protected virtual DBResult AfterSaveHandler(List<ModelObjectBase> dataList, Database db, IDbConnection idbConn, IDbTransaction idbTran, ref List<DbCommand> listCmd)
        {
            // Default after-save hook that accepts every save. It runs after all records are
            // written but before the commit, so a failed result here still rolls back the batch.
            return new DBResult() { Success = true, Message = String.Empty };
        }
        #region 删除数据
        /// <summary>
        /// 删除系统数据
        /// </summary>
        public new DBResult Delete(ModelObjectBase modeldata, params string[] sqllist)
        {
            // A null record returns a failed result at once, before any database is created.
            DBResult result = new DBResult();
            if (modeldata == null)
            {
                result.Success = false;
                result.Message = "没有输入任何需要修改的数据";
                return result;
            }
            // Forces delete mode so SetDbParam picks the CanDelete parameters. The caller's object
            // keeps this mode after the call.
            modeldata.DbOperationType = DbOperationType.DbotDel;
            // Delete always uses the default database, with no way to choose a named one.
            Database db = DatabaseFactory.CreateDatabase();
            using (DbConnection idbConn = db.CreateConnection())
            {
                idbConn.Open();
                DbTransaction idbTran = idbConn.BeginTransaction();
                try
                {
                    // Extra SQL strings run in the given order, without parameters, and before the
                    // record's own delete. An empty array runs only the record's delete.
                    foreach (string sql in sqllist)
                    {
                        // The Database overload that takes the transaction runs each command
                        // inside it. Each command is disposed by its using block, so none go
                        // through a shared list.
                        using (DbCommand cmd = db.GetSqlStringCommand(sql))
                            db.ExecuteNonQuery(cmd, idbTran);
                    }

                    using (DbCommand commandhead = db.GetSqlStringCommand(modeldata.GenDeleteSql()))
                    {
                        // Fills the parameters named by the record's CanDelete properties and
                        // extension data.
                        SetDbParam(modeldata, db, commandhead);
                        db.ExecuteNonQuery(commandhead, idbTran);
                    }
                    // The extra statements and the record delete commit together, or the catch
                    // rolls all of them back.
                    idbTran.Commit();

                    result.Success = true;
                    result.Message = "删除数据成功";
                    Logging.LoggingUtil.Write(result.Message);
                }
                catch (Exception e)
                {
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
        public new DBResult Delete(ModelObjectBase modeldata, string USERID, bool updelete, params string[] sqllist)
        {
            // Same flow as the other Delete, except the statement comes from GenDeleteSql(USERID),
            // which receives the deleting user's id.
            DBResult result = new DBResult();
            if (modeldata == null)
            {
                result.Success = false;
                result.Message = "没有输入任何需要修改的数据";
                return result;
            }
            // The record is switched to delete mode before its SQL is generated, so SetDbParam
            // adds only the CanDelete parameters.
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

                    // Generates the delete SQL with the user id passed in, then binds the record's
                    // delete parameters to it.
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
                    // Any failure, including one in the caller's extra SQL, rolls back the whole
                    // delete. The full exception text goes to both the result and the log.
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
        /// Rebuilds a command's parameters from one record. Each property with a ModelDBAttribute
        /// whose flags include the current operation's flag becomes an input parameter, typed by
        /// TypeConvertUtil from the property's CLR type.
        /// </summary>
        protected virtual void SetDbParam(ModelObjectBase data, Database db, DbCommand cmd)
        {
            string pName = string.Empty;
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(data);
            // Clearing first is what lets SaveBodyList reuse one command for many records.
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
                            // A flag test on the attribute. With MDBType = CanInsert | CanUpdata,
                            // the insert and update branches both add this property, while the
                            // delete branch skips it.
                            if ((ModelDBAttribute.ModelDBType.CanInsert & mdba.MDBType) == ModelDBAttribute.ModelDBType.CanInsert)
                            {
                                // An empty operation-specific parameter name falls back to the
                                // property name. A property Code with InsParamName "P_CODE" is
                                // sent as P_CODE on insert, but as Code on delete when
                                // DelParamName is empty.
                                pName = mdba.InsParamName == string.Empty ? pd.Name : mdba.InsParamName;
                                dbtype = TypeConvertUtil.ConverTypeToDbType(pd.PropertyType);
                                db.AddInParameter(cmd, pName, dbtype, pd.GetValue(data));
                            }
                        }
                        else if (data.DbOperationType == DbOperationType.DbotUpd)
                        {
                            if ((ModelDBAttribute.ModelDBType.CanUpdata & mdba.MDBType) == ModelDBAttribute.ModelDBType.CanUpdata)
                            {
                                pName = mdba.UpdParamName == string.Empty ? pd.Name : mdba.UpdParamName;
                                dbtype = TypeConvertUtil.ConverTypeToDbType(pd.PropertyType);
                                db.AddInParameter(cmd, pName, dbtype, pd.GetValue(data));
                            }
                        }
                        else
                        {
                            // Any DbOperationType other than insert or update is treated as delete
                            // here, matching SaveHead's fallback.
                            if ((ModelDBAttribute.ModelDBType.CanDelete & mdba.MDBType) == ModelDBAttribute.ModelDBType.CanDelete)
                            {
                                pName = mdba.DelParamName == string.Empty ? pd.Name : mdba.DelParamName;
                                dbtype = TypeConvertUtil.ConverTypeToDbType(pd.PropertyType);
                                db.AddInParameter(cmd, pName, dbtype, pd.GetValue(data));
                            }
                        }
                    }
                }
            }

            // When Extended() is true, extension values are added after the attribute parameters.
            // They are always sent as strings, filtered for the same operation by needInsert,
            // needEdit or needDelete.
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
