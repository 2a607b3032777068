-- Stand-in for SQL Server: what the library's T-SQL needs from MariaDB in MSSQL mode.
-- getdate() of the soft delete, and the catalogue views that ModelObjectBill.GetTableField reads.
CREATE FUNCTION getdate() RETURNS DATETIME NOT DETERMINISTIC RETURN NOW();

CREATE VIEW sysobjects AS
    SELECT TABLE_NAME AS id, TABLE_NAME AS name,
        CASE WHEN TABLE_TYPE = 'BASE TABLE' THEN 'U' ELSE 'V' END AS xtype
    FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE();

CREATE VIEW syscolumns AS
    SELECT TABLE_NAME AS id, COLUMN_NAME AS name, DATA_TYPE AS xtype
    FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE();

CREATE VIEW systypes AS
    SELECT DISTINCT DATA_TYPE AS name, DATA_TYPE AS xtype
    FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE();
