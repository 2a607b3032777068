/*
 * Tests saving bills through ModelObjectDBBill against live tables. A new bill must be numbered
 * and must pass the number to its lines. A refusing after-save procedure or an empty number must
 * fail the save and leave no rows. A stale time mark must block an update. Other facts cover
 * extend values read from JSON, dictionaries and readers, the delete hooks, the typed value
 * helpers and the UI status check. Tests that replace procedures run in the "named" database, so
 * the default one keeps its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using HcUtility.Comm;
using HcUtility.Core;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace HcUtility.Tests
{
    public class BillTests
    {
        /// <summary>
        /// TimeMark carries no ModelDB attribute, yet the stale-mark test expects the save to
        /// compare it with the stored row.
        /// </summary>
        public class Head : ModelObjectBillHead
        {
            [ModelDB(MDBType = ModelDBOprationType.All, IsPrimary = true)]
            public string BillNo { get; set; }

            [ModelDB]
            public string Name { get; set; }

            public int TimeMark { get; set; }

            public Head(string table, string billNo, DbOperationType op)
            {
                TableName = table;
                BillNo = billNo;
                Name = "head";
                DbOperationType = op;
            }
        }

        /// <summary>
        /// BillNo and LineNo together form the key. BillNo is left unset here because the save is
        /// expected to copy it from the head.
        /// </summary>
        public class Line : ModelObjectBillBody
        {
            [ModelDB(MDBType = ModelDBOprationType.All, IsPrimary = true)]
            public string BillNo { get; set; }

            [ModelDB(MDBType = ModelDBOprationType.All, IsPrimary = true)]
            public string LineNo { get; set; }

            public Line(string table, string lineNo)
            {
                TableName = table;
                LineNo = lineNo;
                DbOperationType = DbOperationType.DbotIns;
            }
        }

        /// <summary>
        /// A bill whose values all live in extend fields.
        /// </summary>
        public class Dynamic : ModelObjectBillHead
        {
        }

        /// <summary>
        /// Drops and recreates the three tables, so each run starts empty. The _sub table holds
        /// rows nested one level below a line.
        /// </summary>
        private static void Tables(string prefix, string name = "hcutility")
        {
            Db.Exec("drop table if exists " + prefix + "_head, " + prefix + "_line, " + prefix + "_sub;" +
                " create table " + prefix + "_head (BillNo varchar(20) primary key, Name varchar(50), TimeMark int);" +
                " create table " + prefix + "_line (BillNo varchar(20), LineNo varchar(10), primary key (BillNo, LineNo));" +
                " create table " + prefix + "_sub (BillNo varchar(20), LineNo varchar(10), primary key (BillNo, LineNo))", name);
        }

        /// <summary>
        /// Three levels: a head numbered "*", so it counts as new; line "1" with sub-line "1.1";
        /// and line "2". A Line's BodyList is reached without first assigning it, so it exists from
        /// construction.
        /// </summary>
        private static Head NewBill(string prefix)
        {
            var head = new Head(prefix + "_head", "*", DbOperationType.DbotIns);
            var line = new Line(prefix + "_line", "1");
            line.BodyList.Add(new List<ModelObjectBase> { new Line(prefix + "_sub", "1.1") });
            head.BodyList.Add(new List<ModelObjectBase> { line, new Line(prefix + "_line", "2") });
            return head;
        }

        /// <summary>
        /// Replaces a procedure in the named database, where the bill tests that need other answers run.
        /// </summary>
        private static void Procedure(string name, string parameters, string body)
        {
            // Procedures are replaced only in the "named" database, so tests on the default
            // database keep the procedures found there.
            Db.Exec("drop procedure if exists " + name + "; create procedure " + name + "(" + parameters + ") begin " + body + " end", "named");
        }

        /// <summary>
        /// The after-save hook's parameters. A procedure refuses the save by setting pi_Result to 0
        /// and giving its reason in ps_Message.
        /// </summary>
        private const string HookParameters = "in ps_BillNo varchar(50), in ps_YwType varchar(50), in ps_UserCode varchar(50)," +
            " in ps_UserName varchar(50), out pi_Result int, out ps_Message varchar(2000)";

        [Fact]
        public void NewBillGetsNumberPassedToEveryInsertedLine()
        {
            Tables("bn");
            Head bill = NewBill("bn");
            // Line "2" gets a null body list, so the save must cope with null as well as empty
            // bodies.
            bill.BodyList[0][1].BodyList = null;
            DBResult result = new ModelObjectDBBill().Save(bill);
            Assert.True(result.Success, result.Message);
            Assert.NotEqual("*", bill.BillNo);
            Assert.Equal(bill.BillNo, Db.Scalar("select BillNo from bn_head"));
            // Both first-level lines carry the generated number.
            Assert.Equal(2L, Db.Scalar("select count(*) from bn_line where BillNo='" + bill.BillNo + "'"));
            // The sub-line two levels down carries it too.
            Assert.Equal(bill.BillNo, Db.Scalar("select BillNo from bn_sub where LineNo='1.1'"));

            Head second = NewBill("bn");
            // A second bill with no bodies must still be numbered, with a number different from
            // the first.
            second.BodyList = null;
            Assert.True(new ModelObjectDBBill().Save(second).Success);
            Assert.NotEqual(bill.BillNo, second.BillNo);
        }

        [Fact]
        public void AfterSaveFailureRollsBackTheBill()
        {
            Tables("af", "named");
            Procedure("sSysGetBillNo", "in ps_BillType varchar(20), out ps_BillNo varchar(20)", "set ps_BillNo = 'AF1';");
            // The hook refuses after the rows have been written, so the result must carry its
            // message.
            Procedure("sMsSysAfterSave", HookParameters, "set pi_Result = 0, ps_Message = 'after save refused';");

            DBResult result = new ModelObjectDBBill().Save(NewBill("af"), "named");
            Assert.False(result.Success);
            Assert.Equal("after save refused", result.Message);
            // Db.Scalar reads the default database, hence the hcutility_named prefix. A total of 0
            // shows the head and line inserts were rolled back.
            Assert.Equal(0L, Db.Scalar("select (select count(*) from hcutility_named.af_head) + (select count(*) from hcutility_named.af_line)"));
        }

        [Fact]
        public void EmptyNumberFromProcedureFailsTheSave()
        {
            Tables("en", "named");
            // An empty number from the procedure must stop the save before anything is written.
            Procedure("sSysGetBillNo", "in ps_BillType varchar(20), out ps_BillNo varchar(20)", "set ps_BillNo = '';");

            DBResult result = new ModelObjectDBBill().Save(NewBill("en"), "named");
            Assert.False(result.Success);
            Assert.Equal("取得单据号出现错误!", result.Message);
        }

        [Fact]
        public void UpdateIsRefusedWhenTheTimeMarkIsStale()
        {
            Tables("tm");
            Db.Exec("insert into tm_head (BillNo, Name, TimeMark) values ('T1', 'a', 3)");
            // The stored mark is 3 and the bill's mark is 3, so this update matches and succeeds.
            var bill = new Head("tm_head", "T1", DbOperationType.DbotUpd) { Name = "b", TimeMark = 3 };
            DBResult result = new ModelObjectDBBill().Save(bill);
            Assert.True(result.Success, result.Message);

            bill.Name = "c";
            // A mark of 2 no longer matches the stored row, so the update is refused and Name
            // stays "b".
            bill.TimeMark = 2;
            result = new ModelObjectDBBill().Save(bill);
            Assert.False(result.Success);
            Assert.Equal("数据已被其他人修改!请刷新后重试!", result.Message);
            Assert.Equal("b", Db.Scalar("select Name from tm_head"));

            // A bill with no time mark of its own matches a row whose mark is still 0.
            Db.Exec("drop table if exists te_head; create table te_head (ID varchar(20) primary key, Name varchar(50), TimeMark int default 0); insert into te_head (ID) values ('E1')");
            var unmarked = new Dynamic { TableName = "te_head", DbOperationType = DbOperationType.DbotUpd };
            // The extend field ID acts as the row condition, as ID does in the update text that
            // ModelSqlTests checks.
            unmarked.SetValue(DatabaseFactory.CreateDatabase(), "{\"ID\":\"E1\",\"Name\":\"e\",\"TimeMark\":\"\"}");
            result = new ModelObjectDBBill().Save(unmarked);
            Assert.True(result.Success, result.Message);
            Assert.Equal("e", Db.Scalar("select Name from te_head"));
        }

        [Fact]
        public void JsonValuesSaveOnlySavableColumns()
        {
            // TimeMark is a timestamp column here, filled by the database rather than from JSON.
            Db.Exec("drop table if exists js_head; create table js_head (BillNo varchar(20) primary key, Name varchar(50), TimeMark timestamp)");
            var bill = new Dynamic { TableName = "js_head", DbOperationType = DbOperationType.DbotIns };
            // The "single" database has one pooled connection, so reading the columns twice
            // needs the first read to give it back.
            Database single = DatabaseFactory.CreateDatabase("single");
            bill.GetTableField(single);
            bill.SetValue(single, "{\"BillNo\":\"J1\",\"Name\":\"n\",\"TimeMark\":\"5\"}");

            // The JSON carries TimeMark, but the insert lists only BillNo and Name, leaving out
            // the timestamp column.
            Assert.Equal("Insert Into js_head ([BillNo],[Name] )  Values (@BillNo,@Name ) ", bill.GenInsertSql());
            DBResult result = new ModelObjectDBBill().Save(bill);
            Assert.True(result.Success, result.Message);
            Assert.Equal("n", Db.Scalar("select Name from js_head where BillNo='J1'"));
        }

        [Fact]
        public void DeleteHandlersReturnTheProcedureAnswerOrSkipWithoutType()
        {
            Database db = DatabaseFactory.CreateDatabase();
            // With YwType at its default, both handlers return the procedure's answer: success
            // with an empty message.
            var bill = new Head("x", "B1", DbOperationType.DbotDel);
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                // The transaction is never committed; it only gives the handlers a connection and
                // transaction to run on.
                DbTransaction tran = conn.BeginTransaction();
                DBResult before = bill.BeforeDeleteHandler(db, conn, tran);
                DBResult after = bill.AfterDeleteHandler(db, conn, tran);
                Assert.True(before.Success && after.Success);
                Assert.Equal("", before.Message + after.Message);

                // Once YwType is empty, both handlers skip their work and return "不需要处理".
                bill.YwType = "";
                Assert.Equal("不需要处理", bill.BeforeDeleteHandler(db, conn, tran).Message);
                Assert.Equal("不需要处理", bill.AfterDeleteHandler(db, conn, tran).Message);
            }
        }

        [Fact]
        public void ValueHelpersFollowTheirRules()
        {
            var bill = new Dynamic();
            // A dictionary loads straight into extend fields, which the typed getters then read.
            bill.SetValue(new Dictionary<string, string> { { "Empty", "" }, { "Text", "abc" }, { "Num", "12.5" }, { "No", "no" } });
            // GetInt32 gives 0 for empty or non-numeric text. GetDecimal gives 0 for non-numeric
            // text, while GetMoney gives -1 for both cases.
            Assert.Equal(0, bill.GetInt32("Empty"));
            Assert.Equal(0, bill.GetInt32("Text"));
            Assert.Equal(0m, bill.GetDecimal("Text"));
            Assert.Equal(12.5m, bill.GetDecimal("Num"));
            Assert.Equal(-1m, bill.GetMoney("Empty"));
            Assert.Equal(-1m, bill.GetMoney("Text"));
            // GetBoolen is false for "", " ", "false", "False" and "0". Any other text, such as
            // "no", counts as true.
            foreach (string value in new[] { "", " ", "false", "False", "0" })
            {
                bill.SetValue("Flag", value);
                Assert.False(bill.GetBoolen("Flag"));
            }
            Assert.True(bill.GetBoolen("No"));

            // isnew holds while BillNo is absent or "*", and stops once a real number such as "B1"
            // is set.
            Assert.True(bill.isnew());
            bill.SetValue("BillNo", "*");
            Assert.True(bill.isnew());
            bill.SetValue("BillNo", "B1");
            Assert.False(bill.isnew());

            // With no TimeMark yet, TimeMarkNext yields "1", and then "2" on the next call.
            bill.TimeMarkNext();
            Assert.Equal("1", bill.GetValue("TimeMark"));
            bill.TimeMarkNext();
            Assert.Equal("2", bill.GetValue("TimeMark"));
            bill.SetValue("Bool", "true");
            // "true" becomes "1"; non-boolean text such as "abc" becomes "0".
            bill.SetBoolToTinyint("Bool");
            bill.SetBoolToTinyint("Text");
            Assert.Equal("1|0", bill.GetValue("Bool") + "|" + bill.GetValue("Text"));
            // setNoNullDef turns "" into "0". setValue_NoNull ignores the blank " ", so "12.5"
            // stays.
            bill.setNoNullDef("Empty");
            bill.setValue_NoNull("Num", " ");
            Assert.Equal("0|12.5", bill.GetValue("Empty") + "|" + bill.GetValue("Num"));
        }

        [Fact]
        public void PropertyValuesGoToTypedPropertiesElseExtendFields()
        {
            var bill = new Head("x", null, DbOperationType.DbotIns);
            // Both calls report true. Name goes to the typed property, Unknown to an extend field,
            // and Have("Name") shows the typed value is not also copied into extend fields.
            Assert.True(bill.SetPropertyValue("Name", "typed"));
            Assert.True(bill.SetPropertyValue("Unknown", "extend"));
            Assert.Equal("typed", bill.Name);
            Assert.Equal("extend", bill.GetPropertyValue("Unknown"));
            Assert.False(bill.Have("Name"));

            var table = new DataTable();
            table.Columns.Add("BillNo");
            table.Columns.Add("Extra");
            table.Rows.Add("R1", "e1");
            DataTableReader reader = table.CreateDataReader();
            reader.Read();
            // From a reader, BillNo fills the typed property and Extra, which has no property,
            // becomes an extend field.
            bill.SetPropertyValue(reader);
            Assert.Equal("R1|e1", bill.BillNo + "|" + bill.GetValue("Extra"));

            var fromReader = new Dynamic();
            // With true, the reader overload stores "e1" upper-cased as "E1"; the DataRow overload
            // keeps "e1".
            fromReader.SetExtendValue(reader, true);
            var fromRow = new Dynamic();
            fromRow.SetExtendValue(table, table.Rows[0]);
            Assert.Equal("E1|e1", fromReader.GetValue("Extra") + "|" + fromRow.GetValue("Extra"));
        }

        [Fact]
        public void ModelUIStatusRefusesUnknownOrEmptyCode()
        {
            var bill = new Dynamic();
            bill.ModelUIStatus = "E";
            foreach (string code in new[] { "X", "" })
            {
                // Both "X" and "" throw with the same message, and the earlier value "E" is kept.
                Exception e = Assert.Throws<Exception>(() => bill.ModelUIStatus = code);
                Assert.Equal("ModelUIStatus的值不合法!", e.Message);
            }
            Assert.Equal("E", bill.ModelUIStatus);
        }
    }
}
