/*
 * Checks the SQL text that models generate, without a database. NewItem gives Item extend fields
 * ID and GID, Note and Memo governed by SaveDic flags, and a show-only field. The expected strings
 * show insert and update writing GID plus extend fields flagged "1". Where clauses take the
 * primary key plus ID and GID. Copy and SetSaveDic move values and save flags from one model to
 * another.
 */
using System;
using System.Collections.Generic;
using HcUtility.Comm;
using HcUtility.Core;
using Xunit;

namespace HcUtility.Tests
{
    public class ModelSqlTests
    {
        public class Item : ModelObjectBase
        {
            [ModelDB(MDBType = ModelDBOprationType.All, IsPrimary = true)]
            public string Code { get; set; }

            /// <summary>
            /// Per-statement names: the column is always ItemName, while the parameter is pIns,
            /// pUpd or pDel depending on the statement.
            /// </summary>
            [ModelDB(MDBType = ModelDBOprationType.All, InsFieldName = "ItemName", InsParamName = "pIns",
                UpdFieldName = "ItemName", UpdParamName = "pUpd", DelFieldName = "ItemName", DelParamName = "pDel")]
            public string Name { get; set; }
        }

        public class ItemView : ModelObjectBase
        {
            /// <summary>
            /// Title names only an insert column. Copy matches it to Item's ItemName, and with no
            /// key ItemView cannot build a delete.
            /// </summary>
            [ModelDB(InsFieldName = "ItemName")]
            public string Title { get; set; }

            [ModelDB]
            public string Code { get; set; }
        }

        public class NoKey : ModelObjectBase_Base
        {
            [ModelDB]
            public string Val { get; set; }
        }

        private static Item NewItem()
        {
            var item = new Item { TableName = "TItem", Code = "C1", Name = "N1" };
            // "1" lets Note be saved; "0" leaves Memo out of insert and update.
            item.SaveDic = new Dictionary<string, string> { { "Note", "1" }, { "Memo", "0" } };
            item.AddExtendDate("ID", "1");
            item.AddExtendDate("GID", "g");
            item.AddExtendDate("Note", "n");
            item.AddExtendDate("Memo", "m");
            // A show-only extend field, absent from every generated statement.
            item.AddExtendDate_Show("Show", "s");
            return item;
        }

        [Fact]
        public void GeneratesInsertUpdateDeleteAndSoftDeleteText()
        {
            var item = NewItem();
            Assert.Equal("Insert Into TItem ([Code],[ItemName],[GID],[Note] )  Values (@Code,@pIns,@GID,@Note ) ", item.GenInsertSql());
            // Code is the key, so it appears only in the where clause, never among the set
            // columns.
            Assert.Equal("update TItem set [ItemName]=@pUpd,[GID]=@GID,[Note]=@Note where [Code]=@Code and [ID]=@ID and [GID]=@GID", item.GenUpdateSql());
            Assert.Equal(" delete from TItem where Code=@Code and ItemName=@pDel and ID=@ID and GID=@GID", item.GenDeleteSql());
            // The user name is quoted with its apostrophe doubled, giving O''Neil in the text.
            Assert.Equal(" update TItem set ISDELETE=1,DELETETIME=getdate(),DELETEUSER='O''Neil' where Code=@Code and ItemName=@pDel and ID=@ID and GID=@GID",
                item.GenDeleteSql("O'Neil"));
        }

        [Fact]
        public void PlainModelGeneratesInsertAndRefusesDeleteWithoutCondition()
        {
            var model = new NoKey { TableName = "T" };
            Assert.Equal("Insert Into T ([Val] )  Values (@Val ) ", model.GenInsertSql());
            // A model with no key field has no delete condition, so both delete forms throw.
            Assert.Throws<NotSupportedException>(() => model.GenDeleteSql());
            Assert.Throws<NotSupportedException>(() => model.GenDeleteSql("u"));
            var view = new ItemView { TableName = "T" };
            Assert.Throws<NotSupportedException>(() => view.GenDeleteSql());
            Assert.Throws<NotSupportedException>(() => view.GenDeleteSql("u"));
        }

        [Fact]
        public void SaveFlagsDecideWhichExtendFieldsAreWritten()
        {
            var item = new Item { TableName = "TItem" };
            item.SaveDic = new Dictionary<string, string> { { "Note", "1" }, { "Memo", "0" } };
            // NoSave turns Note off and LetSave turns Memo on. LetSave on a key missing from
            // SaveDic adds nothing.
            item.NoSave("Note");
            item.LetSave("Memo");
            item.LetSave("Other");
            item.AddExtendDate("Note", "n");
            item.AddExtendDate("Memo", "m");
            Assert.Equal("Insert Into TItem ([Code],[ItemName],[Memo] )  Values (@Code,@pIns,@Memo ) ", item.GenInsertSql());
            Assert.False(item.SaveDic.ContainsKey("Other"));
        }

        [Fact]
        public void CopyMatchesByInsertColumnAndCarriesExtendFields()
        {
            var item = NewItem();
            var view = new ItemView();
            // Name reaches Title through the shared insert column ItemName. Code matches by name,
            // and the extend values and save flags come along.
            item.Copy(view);
            Assert.Equal("N1", view.Title);
            Assert.Equal("C1", view.Code);
            Assert.Equal(item.ExtendDic, view.ExtendDic);
            Assert.Equal("1", view.SaveDic["Note"]);

            var flags = new ItemView();
            item.SetSaveDic(flags);
            Assert.Equal(item.SaveDic, flags.SaveDic);
        }
    }
}
