/*
 * Declares the save contract for a list of model objects or a single one, with an optional
 * database name defaulting to empty.
 */
using System;
using System.Collections.Generic;
using HcUtility.Comm;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace HcUtility.Core {
    interface IModelObjectDB {
        DBResult Save( List<ModelObjectBase> dataList , String dbname = "" );
        DBResult Save( ModelObjectBase modData , String dbname = "" );
    }
}
