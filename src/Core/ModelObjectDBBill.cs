/*
 * Bill-specific save hooks for ModelObjectDB, run around the main save with the same database,
 * connection, transaction and command list. Before saving, each header being inserted with an
 * empty or "*" bill number gets a new number from the bill object's GetNewBillNo. That number is
 * then pushed recursively into every inserted detail row found through BodyList, and headers being
 * updated have their time mark checked. After saving, each distinct bill number gets one call to
 * the bill's own AfterSaveHandler. Both hooks turn exceptions into a failed DBResult instead of
 * letting them escape.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace HcUtility.Core
{
    /// <summary>
    /// 单据数据库处理类
    /// </summary>
    public class ModelObjectDBBill : ModelObjectDB
    {
        /// <summary>
        /// Returns success unless a bill number cannot be obtained, a detail update fails or a
        /// time-mark check fails. The loop stops at the first failing time-mark check and returns
        /// that check's result as it is.
        /// </summary>
        protected override HcUtility.Comm.DBResult BeforeSaveHandler(List<ModelObjectBase> dataList, Database db, IDbConnection idbConn, IDbTransaction idbTran, ref List<DbCommand> listCmd)
        {
            HcUtility.Comm.DBResult dbRst = new HcUtility.Comm.DBResult();
            dbRst.Success = true;
            dbRst.Message = "";
            try
            {
                //先统一处理下这几个单据类型的情况
                //销售出库单，才有从其他单据生成的，也就是说可以自己写单据号的
                //用户也是自己可以自己填写的
                //参数判断简单的很
                //单据号如果是为空就重新生成一个，一定要注意如何使用序列时的判断哟
                //否则会死人的
                foreach (ModelObjectBase m in dataList)
                {
                    // A non-bill object makes this cast throw InvalidCastException, which the
                    // catch turns into a failure carrying the exception's full text.
                    ModelObjectBill mBill = (ModelObjectBill)m;
                    if (mBill.DbOperationType == HcUtility.Comm.DbOperationType.DbotIns)
                    {
                        //新增的做处理，修改的单据不存在编辑的单据号自己手动填写的情况
                        string _billVal = mBill.GetBillNoValue().ToString();
                        // "*" is handled the same as an empty value, since both mean a number has
                        // to be generated; any other value is kept.
                        if (_billVal == System.String.Empty || _billVal == "*")
                        {
                            _billVal = mBill.GetNewBillNo(db);
                            mBill.SetPropertyValue(mBill.GetBillNoFieldName(), _billVal);
                            // A generated value that is still empty or "*" means generation
                            // failed; the field already holds that value, but the exception stops
                            // the loop and the hook reports failure.
                            if (_billVal == "" || _billVal == "*")
                            {
                                // The catch below keeps dbRst.Message for a ModelDbException.
                                dbRst.Message = "取得单据号出现错误!";
                                throw new ModelDbException(dbRst.Message);
                            }
                        }
                    }
                    //处理子对象的单据号，不管怎么样，都更新明细的单据号，作为统一的处理
                    foreach (List<ModelObjectBase> lstBase in m.BodyList ?? new List<List<ModelObjectBase>>())
                    {
                        // Uses the header's current number, which for a new bill is the one just
                        // generated. Reassigning dbRst means the returned result reflects the
                        // latest step, not an earlier success.
                        dbRst = this.SaveBodyListBillNo(lstBase, mBill.GetBillNoValue().ToString());
                        if (!dbRst.Success)
                        {
                            throw new ModelDbException(dbRst.Message);
                        }
                    }
                    //验证该单子是否被其他人所修改
                    if (m.DbOperationType == Comm.DbOperationType.DbotUpd)
                    {
                        // The shared connection, transaction and command list are passed so the
                        // check belongs to the same save; listCmd is passed by ref, so the check
                        // can add to it or replace it.
                        dbRst = mBill.CheckTimeMark(db, idbConn, idbTran, ref listCmd);
                        if (!dbRst.Success)
                        {
                            //如果验证不通过，就打断
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                dbRst.Success = false;
                // A ModelDbException is thrown only after dbRst.Message holds the failure text, so
                // only other exceptions overwrite the message with their full text.
                if (!(ex is ModelDbException))
                {
                    dbRst.Message = ex.ToString();
                }
            }
            return dbRst;
        }

        /// <summary>
        /// 保存所有处理完毕之后的操作处理
        /// 主要是处理一些如果单据处理完毕就需要做的操作
        /// 按道理是不应该做什么的，只有操作相应的字段值而已的
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="db"></param>
        /// <param name="idbConn"></param>
        /// <param name="idbTran"></param>
        /// <returns></returns>
        protected override HcUtility.Comm.DBResult AfterSaveHandler(List<ModelObjectBase> dataList, Database db, IDbConnection idbConn, IDbTransaction idbTran, ref List<DbCommand> listCmd)
        {
            HcUtility.Comm.DBResult dbRst = new HcUtility.Comm.DBResult();
            dbRst.Success = true;
            // Remembers numbers already handled, so two entries sharing "B001" trigger the
            // post-save handler only once.
            List<String> lstBillNo = new List<string>();
            try
            {
                // The foreach cast makes any non-bill entry throw, and the catch reports that as a
                // failure.
                foreach (ModelObjectBill m in dataList)
                {
                    String _billNo = m.GetBillNoValue().ToString();
                    if (!lstBillNo.Contains(_billNo))
                    {
                        lstBillNo.Add(_billNo);
                        dbRst = m.AfterSaveHandler(db, idbConn, idbTran, ref listCmd);
                        if (!dbRst.Success)
                        {
                            // Stops at the first failing bill, so later bills are not processed.
                            throw new ModelDbException(dbRst.Message);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                dbRst.Success = false;
                if (!(ex is ModelDbException))
                {
                    dbRst.Message = ex.ToString();
                }
            }
            return dbRst;
        }

        /// <summary>
        /// 处理传来的所有明细对象的单据号的操作
        /// </summary>
        /// <param name="moblist"></param>
        /// <param name="billNo"></param>
        private HcUtility.Comm.DBResult SaveBodyListBillNo(List<ModelObjectBase> moblist, String billNo)
        {
            // Starts as success, so an empty list returns success; otherwise the result of the
            // last processed item is returned, stopping at the first failure.
            HcUtility.Comm.DBResult dbRst = new HcUtility.Comm.DBResult();
            dbRst.Success = true;
            foreach (ModelObjectBase m in moblist)
            {
                dbRst = this.SaveBodyBillNo(m, billNo);
                if (!dbRst.Success)
                {
                    break;
                }
            }
            return dbRst;
        }

        /// <summary>
        /// 更新单据明细对象的单据号
        /// </summary>
        /// <param name="modeldata"></param>
        /// <param name="billNo"></param>
        private HcUtility.Comm.DBResult SaveBodyBillNo(ModelObjectBase modeldata, String billNo)
        {
            HcUtility.Comm.DBResult dbRst = new HcUtility.Comm.DBResult();
            dbRst.Success = true;
            // Details must themselves be bill objects; a failed cast is not caught here and
            // reaches the catch in BeforeSaveHandler.
            ModelObjectBill _mBill = (ModelObjectBill)modeldata;
            // Only inserted rows receive the header's number; rows being updated keep their stored
            // number, but their own children are still visited below.
            if (modeldata.DbOperationType == HcUtility.Comm.DbOperationType.DbotIns)
            {
                //新增的才设置单据号，修改的时候不需要了
                _mBill.SetPropertyValue(_mBill.GetBillNoFieldName(), billNo);
            }
            //递归下去
            foreach (List<ModelObjectBase> lst in modeldata.BodyList ?? new List<List<ModelObjectBase>>())
            {
                // Recursion through SaveBodyListBillNo walks nested BodyList levels to any depth,
                // so header, detail and sub-detail all get the same number.
                dbRst = this.SaveBodyListBillNo(lst, billNo);
                if (!dbRst.Success)
                {
                    break;
                }
            }
            return dbRst;
        }

        /// <summary>
        /// 取得新的单据号，采用数据序列表的方式处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ywType"></param>
        /// <returns></returns>
        private string GetNewBillNo(Database db, string ywType)
        {
            // Calls the stored procedure sSysGetBillNo with the business type and reads the number
            // back from its output parameter; the using block disposes the command.
            string _newNo = string.Empty;
            using (DbCommand dbCmd = db.GetStoredProcCommand("sSysGetBillNo"))
            {
                db.AddInParameter(dbCmd, "ps_BillType", DbType.String, ywType);
                // Declares a string output of size 20 for the procedure to fill.
                db.AddOutParameter(dbCmd, "ps_BillNo", DbType.String, 20);
                db.ExecuteNonQuery(dbCmd);
                // Convert.ToString returns an empty string for both null and DBNull, so a missing
                // output comes back as "".
                _newNo = Convert.ToString(db.GetParameterValue(dbCmd, "ps_BillNo"));
            }
            return _newNo;
        }
    }
}
