/*
 * Shared fixtures: Rec maps Id, ParentId and Val onto plain tables, and Db runs raw SQL through
 * the same DatabaseFactory as the library. Parallel tests are turned off for the assembly because
 * tests drop and recreate tables by name in shared databases.
 */
using System.Collections.Generic;
using System.Data;
using HcUtility.Comm;
using HcUtility.Core;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HcUtility.Tests
{
    /// <summary>
    /// A row of a test table: Id is the key of every statement, ParentId and Val are saved.
    /// </summary>
    public class Rec : ModelObjectBase
    {
        [ModelDB(MDBType = ModelDBOprationType.All, IsPrimary = true)]
        public string Id { get; set; }

        [ModelDB]
        public string ParentId { get; set; }

        [ModelDB]
        public string Val { get; set; }

        public Rec(string table, string id, string parentId, string val, DbOperationType op)
        {
            TableName = table;
            Id = id;
            ParentId = parentId;
            Val = val;
            DbOperationType = op;
        }

        /// <summary>
        /// Adds all given records as one body list and returns this, so bodies can be chained
        /// inline.
        /// </summary>
        public Rec With(params Rec[] body)
        {
            BodyList.Add(new List<ModelObjectBase>(body));
            return this;
        }
    }

    /// <summary>
    /// Plain statements against the database that stubs/sqlserver/start.sh prepared.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// Creates hcutility_named before the first Db call, so tests using "named" find the
        /// database.
        /// </summary>
        static Db()
        {
            Exec("create database if not exists hcutility_named");
        }

        public static void Exec(string sql, string name = "hcutility")
        {
            Database db = DatabaseFactory.CreateDatabase(name);
            db.ExecuteNonQuery(db.GetSqlStringCommand(sql));
        }

        /// <summary>
        /// Reads only the default database. It returns the first column of the first row, or null
        /// when no row matches.
        /// </summary>
        public static object Scalar(string sql)
        {
            Database db = DatabaseFactory.CreateDatabase();
            using (IDataReader reader = db.ExecuteReader(db.GetSqlStringCommand(sql)))
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        /// <summary>
        /// A fresh table of Rec rows, with the soft-delete columns.
        /// </summary>
        public static void Table(string table, string name = "hcutility")
        {
            Exec("drop table if exists " + table + "; create table " + table +
                " (Id varchar(20) primary key, ParentId varchar(20), Val varchar(50)," +
                " ISDELETE int default 0, DELETETIME datetime, DELETEUSER varchar(50))", name);
        }
    }
}
