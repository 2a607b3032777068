/*
 * Runs ModelObjectDB and ModelObjectDB_Base against live Rec tables. Covered are nested saves, a
 * named database, rollback when a later record fails, hard and soft deletes, null input, logging,
 * and how DBResult joins errors. Each record's DbOperationType decides what the save does with it,
 * and body lists nest records under their parent. Where both classes should behave alike, the
 * tests call both.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using HcUtility.Comm;
using HcUtility.Core;
using Xunit;

namespace HcUtility.Tests
{
    public class SaveDeleteTests
    {
        private const DbOperationType Ins = DbOperationType.DbotIns;
        private const DbOperationType Upd = DbOperationType.DbotUpd;
        private const DbOperationType Del = DbOperationType.DbotDel;

        [Fact]
        public void SavesHeadWithNestedDetailsThenUpdatesAndDeletesDetails()
        {
            Db.Table("s_head");
            Db.Table("s_line");
            Db.Table("s_sub");
            // Three levels: sub under line1, and line1 and line2 under head.
            var sub = new Rec("s_sub", "S1", "L1", "x", Ins);
            var line1 = new Rec("s_line", "L1", "H1", "a", Ins).With(sub);
            var line2 = new Rec("s_line", "L2", "H1", "b", Ins);
            var head = new Rec("s_head", "H1", null, "head", Ins).With(line1, line2);

            DBResult result = new ModelObjectDB().Save(head);
            Assert.True(result.Success, result.Message);
            Assert.Equal("head", Db.Scalar("select Val from s_head where Id='H1'"));
            Assert.Equal(2L, Db.Scalar("select count(*) from s_line where ParentId='H1'"));
            Assert.Equal("x", Db.Scalar("select Val from s_sub where ParentId='L1'"));

            // The second save updates head and line1 and deletes line2. line1's body is cleared,
            // because sub is still marked insert and would hit its existing key.
            head.DbOperationType = Upd;
            line1.DbOperationType = Upd;
            line1.Val = "changed";
            line1.BodyList.Clear();
            line2.DbOperationType = Del;
            result = new ModelObjectDB().Save(head);
            Assert.True(result.Success, result.Message);
            Assert.Equal("changed", Db.Scalar("select Val from s_line where Id='L1'"));
            // A null result means no row: line2 was deleted.
            Assert.Null(Db.Scalar("select Val from s_line where Id='L2'"));
        }

        [Fact]
        public void SavesToNamedDatabase()
        {
            Db.Table("n_rec", "named");
            // A detail with a null body list, saved into the same table as its head.
            var detail = new Rec("n_rec", "N2", null, "w", Ins) { BodyList = null };
            DBResult result = new ModelObjectDB_Base().Save(new Rec("n_rec", "N1", null, "v", Ins).With(detail), "named");
            Assert.True(result.Success, result.Message);
            // Scalar uses the default database, so the named one is reached through its
            // hcutility_named prefix.
            Assert.Equal("v", Db.Scalar("select Val from hcutility_named.n_rec where Id='N1'"));
            Assert.Equal("w", Db.Scalar("select Val from hcutility_named.n_rec where Id='N2'"));
        }

        [Fact]
        public void LaterFailureRollsBackEarlierRecords()
        {
            Db.Table("r_rec");
            // R2 already exists, so the second insert fails on the primary key.
            Db.Exec("insert into r_rec (Id, Val) values ('R2', 'old')");
            var list = new List<ModelObjectBase> { new Rec("r_rec", "R1", null, "new", Ins), new Rec("r_rec", "R2", null, "dup", Ins) };

            DBResult result = new ModelObjectDB().Save(list);
            Assert.False(result.Success);
            // The message starts with the save-error text and carries the database's own error.
            // R1's absence shows the first insert was rolled back.
            Assert.StartsWith("数据保存出现异常!", result.Message);
            Assert.Contains("Duplicate entry", result.Message);
            Assert.Null(Db.Scalar("select Val from r_rec where Id='R1'"));
        }

        [Fact]
        public void HardDeleteRunsExtraStatementsBeforeTheHead()
        {
            Db.Table("d_head");
            Db.Table("d_line");
            Db.Exec("insert into d_head (Id) values ('D1'), ('D2'); insert into d_line (Id, ParentId) values ('L1', 'D1'), ('L2', 'D2')");

            // Delete removes the head even though the record is marked Upd, and the extra
            // statement removes its line.
            Assert.True(new ModelObjectDB().Delete(new Rec("d_head", "D1", null, null, Upd), "delete from d_line where ParentId='D1'").Success);
            Assert.True(new ModelObjectDB_Base().Delete(new Rec("d_head", "D2", null, null, Upd), "delete from d_line where ParentId='D2'").Success);
            Assert.Equal(0L, Db.Scalar("select count(*) from d_head"));
            Assert.Equal(0L, Db.Scalar("select count(*) from d_line"));
        }

        [Fact]
        public void SoftDeleteMarksTheRowWithTheDeletingUser()
        {
            Db.Table("sd_head");
            Db.Exec("insert into sd_head (Id) values ('D1'), ('D2')");

            // The apostrophe in the user name must reach DELETEUSER intact.
            Assert.True(new ModelObjectDB().Delete(new Rec("sd_head", "D1", null, null, Upd), "O'Neil", true).Success);
            Assert.True(new ModelObjectDB_Base().Delete(new Rec("sd_head", "D2", null, null, Upd), "ann", true).Success);
            Assert.Equal(2L, Db.Scalar("select count(*) from sd_head where ISDELETE=1 and DELETETIME is not null"));
            Assert.Equal("O'Neil", Db.Scalar("select DELETEUSER from sd_head where Id='D1'"));
        }

        [Fact]
        public void SavingNullModelFailsThroughBothClasses()
        {
            // The cast selects the single-model Save overload for null.
            foreach (DBResult result in new[] { new ModelObjectDB().Save((ModelObjectBase)null), new ModelObjectDB_Base().Save((ModelObjectBase)null) })
            {
                Assert.False(result.Success);
                Assert.Equal("没有输入任何需要修改的数据", result.Message);
            }
        }

        [Fact]
        public void SuccessfulSaveIsLogged()
        {
            Db.Table("l_rec");
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            // Captures Trace output; the listener is removed in finally so later tests do not
            // write to it.
            Trace.Listeners.Add(listener);
            try
            {
                Assert.True(new ModelObjectDB_Base().Save(new Rec("l_rec", "1", null, null, Ins)).Success);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            // Flushes first, so everything written reaches the StringWriter before it is read.
            listener.Flush();
            // Trace.WriteLine prefixes the category: General, then severity Information, event
            // 100, priority 2 and the message.
            Assert.Contains("General: Information 100 priority 2: 数据保存成功", writer.ToString());
        }

        [Fact]
        public void SetErrorInfoJoinsDistinctTextsAndClearsOnStateChange()
        {
            var result = new DBResult();
            // The repeated "a" is dropped, so the texts join as "a,b".
            result.SetErrorInfo("a");
            result.SetErrorInfo("b");
            result.SetErrorInfo("a");
            Assert.Equal("a,b", result.Message);
            // Passing true marks success and replaces the joined message with "ok".
            result.SetErrorInfo("ok", true);
            Assert.True(result.Success);
            Assert.Equal("ok", result.Message);
        }
    }
}
