/*
 * Adds to bill heads the login user, a UI status limited to four codes and a declared business
 * type property. ProcedureHandlerComm reads LoginUserCode and LoginUserName only from heads.
 * YwType matches the default business type field name, so reflection finds it before any extended
 * value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HcUtility.Comm;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace HcUtility.Core
{
    /// <summary>
    /// 单据(表头)抽象类
    /// </summary>
    public abstract class ModelObjectBillHead:ModelObjectBill
    {
        /// <summary>
        /// 对应登录账户的id
        /// </summary>
        public decimal LoginUserID
        {
            set;
            get;
        }
        public string LoginUserCode
        {
            set;
            get;
        }

        public string LoginUserName
        {
            set;
            get;
        }
        #region 构造函数
        #endregion;
        #region 属性定义
        private string _modelUIStatus = "0";
        public string ModelUIStatus
        {
            set
            {
                // Any value other than "0", "I", "E" or "D", including null or lowercase "i",
                // throws and leaves the status unchanged.
                List<String> l_AllowedStatus = new List<String>() { "0", "I", "E","D" };
                int l_MatchCount = l_AllowedStatus.Where(s => s == value).Count();
                if (l_MatchCount == 0)
                {
                    throw new Exception("ModelUIStatus的值不合法!");

                }
                else
                {
                    this._modelUIStatus = value;
                }
            }
            get
            {
                return _modelUIStatus;
            }

        }

        /// <summary>
        /// Starts as "0", so GetPropertyValue on YwType returns "0" instead of falling back to an
        /// extended value.
        /// </summary>
        private string _ywType = "0";
        public string YwType
        {
            set
            {
                this._ywType = value;
            }
            get
            {
                return _ywType;
            }
        }
        #endregion;
    }
}
