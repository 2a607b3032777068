-- Database objects that the library calls by name, for MariaDB (stubs/sqlserver/start.sh loads them).

-- The last bill number handed out per bill type, counted by sSysGetBillNo.
CREATE TABLE SysBillNo (
    BillType VARCHAR(20) NOT NULL PRIMARY KEY,
    LastNo INT NOT NULL
);

DELIMITER //

-- A new bill number: the bill type, "-" and the type's next count.
CREATE PROCEDURE sSysGetBillNo(IN ps_BillType VARCHAR(20), OUT ps_BillNo VARCHAR(20))
BEGIN
    INSERT INTO SysBillNo (BillType, LastNo) VALUES (ps_BillType, 1)
        ON DUPLICATE KEY UPDATE LastNo = LastNo + 1;
    SELECT CONCAT(BillType, '-', LastNo) INTO ps_BillNo FROM SysBillNo WHERE BillType = ps_BillType;
END //

-- The hooks around saving and deleting a bill; pi_Result = 1 means success.
CREATE PROCEDURE sMsSysAfterSave(IN ps_BillNo VARCHAR(50), IN ps_YwType VARCHAR(50),
    IN ps_UserCode VARCHAR(50), IN ps_UserName VARCHAR(50), OUT pi_Result INT, OUT ps_Message VARCHAR(2000))
BEGIN
    SET pi_Result = 1, ps_Message = '';
END //

CREATE PROCEDURE sMsSysBeforeDelete(IN ps_BillNo VARCHAR(50), IN ps_YwType VARCHAR(50),
    IN ps_UserCode VARCHAR(50), IN ps_UserName VARCHAR(50), OUT pi_Result INT, OUT ps_Message VARCHAR(2000))
BEGIN
    SET pi_Result = 1, ps_Message = '';
END //

CREATE PROCEDURE sMsSysAfterDelete(IN ps_BillNo VARCHAR(50), IN ps_YwType VARCHAR(50),
    IN ps_UserCode VARCHAR(50), IN ps_UserName VARCHAR(50), OUT pi_Result INT, OUT ps_Message VARCHAR(2000))
BEGIN
    SET pi_Result = 1, ps_Message = '';
END //

DELIMITER ;
