/*
 * Builds a sale bill with two lines, saves it through ModelObjectDBBill and then soft-deletes it,
 * printing each result message. SaleBill and SaleBillLine map their ModelDB properties onto the
 * columns that Main creates first. BillNo is the key of both tables, and LineNo joins it in the
 * line key.
 */
using System;
using System.Collections.Generic;
using HcUtility.Comm;
using HcUtility.Core;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace BillExample
{
    public class SaleBill : ModelObjectBillHead
    {
        public SaleBill()
        {
            TableName = "SaleBill";
        }

        [ModelDB(MDBType = ModelDBOprationType.All, IsPrimary = true)]
        public string BillNo { get; set; }

        [ModelDB]
        public new string YwType { get { return base.YwType; } set { base.YwType = value; } }

        [ModelDB]
        public string Customer { get; set; }

        [ModelDB]
        public int TimeMark { get; set; }
    }

    public class SaleBillLine : ModelObjectBillBody
    {
        public SaleBillLine()
        {
            TableName = "SaleBillLine";
            // Every line starts marked for insert, so saving the bill always inserts its lines.
            DbOperationType = DbOperationType.DbotIns;
        }

        [ModelDB(MDBType = ModelDBOprationType.All, IsPrimary = true)]
        public string BillNo { get; set; }

        [ModelDB(MDBType = ModelDBOprationType.All, IsPrimary = true)]
        public int LineNo { get; set; }

        [ModelDB]
        public string Goods { get; set; }

        [ModelDB]
        public decimal Qty { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            Database db = DatabaseFactory.CreateDatabase();
            // ISDELETE, DELETETIME and DELETEUSER exist for the soft delete at the end of Main,
            // which sets them instead of removing the row.
            db.ExecuteNonQuery(db.GetSqlStringCommand(
                "create table if not exists SaleBill (BillNo varchar(20) primary key, YwType varchar(20), Customer varchar(50)," +
                " TimeMark int, ISDELETE int default 0, DELETETIME datetime, DELETEUSER varchar(50));" +
                " create table if not exists SaleBillLine (BillNo varchar(20), LineNo int, Goods varchar(50), Qty decimal(18, 2)," +
                " primary key (BillNo, LineNo))"));

            // BillNo "*" marks the bill as new. The bill tests expect the save to replace it with
            // a generated number.
            var bill = new SaleBill { BillNo = "*", YwType = "SO", Customer = "Acme", DbOperationType = DbOperationType.DbotIns };
            // The lines get no BillNo; the bill tests expect the save to pass the head's number to
            // every inserted line.
            bill.BodyList.Add(new List<ModelObjectBase>
            {
                new SaleBillLine { LineNo = 1, Goods = "bolt", Qty = 100 },
                new SaleBillLine { LineNo = 2, Goods = "nut", Qty = 250 }
            });
            var billDb = new ModelObjectDBBill();
            DBResult saved = billDb.Save(bill);
            Console.WriteLine("save: " + saved.Message);
            Console.WriteLine("bill number: " + bill.BillNo);

            // True asks for a soft delete, which records "admin" as DELETEUSER.
            DBResult deleted = billDb.Delete(bill, "admin", true);
            Console.WriteLine("soft delete: " + deleted.Message);
        }
    }
}
