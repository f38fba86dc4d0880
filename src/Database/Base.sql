-- The Base database: the framework's own tables (T-SQL for SQL Server; batches end at GO).

CREATE TABLE [Base_User] (
    [UserId] nvarchar(50) NOT NULL PRIMARY KEY,
    [Account] nvarchar(50) NULL,
    [RealName] nvarchar(50) NULL
)
GO

CREATE TABLE [Base_Department] (
    [DepartmentId] nvarchar(50) NOT NULL PRIMARY KEY,
    [FullName] nvarchar(100) NULL,
    [Manager] nvarchar(50) NULL
)
GO

CREATE TABLE [Base_DataDictionary] (
    [DataDictionaryId] nvarchar(50) NOT NULL PRIMARY KEY,
    [Code] nvarchar(50) NULL
)
GO

CREATE TABLE [Base_SysLog] (
    [SysLogId] nvarchar(50) NOT NULL PRIMARY KEY,
    [ObjectId] nvarchar(100) NULL,
    [ObjectName] nvarchar(100) NULL,
    [OperationType] nvarchar(50) NULL,
    [Status] nvarchar(50) NULL,
    [Remark] nvarchar(max) NULL,
    [CreateDate] datetime NULL,
    [CreateUserId] nvarchar(50) NULL,
    [CreateUserName] nvarchar(50) NULL
)
GO

CREATE TABLE [Base_DataScopePermission] (
    [DataScopePermissionId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ObjectId] nvarchar(50) NULL,
    [ResourceId] nvarchar(50) NULL
)
GO

CREATE TABLE [Base_ExtJS] (
    [JSIndex] nvarchar(200) NOT NULL PRIMARY KEY,
    [JSPath] nvarchar(500) NULL
)
GO

-- The counter of each key of usp_CreateAutoNo, begun anew each day.
CREATE TABLE [Base_AutoNo] (
    [AutoKey] nvarchar(50) NOT NULL PRIMARY KEY,
    [AutoDay] nvarchar(8) NULL,
    [Seq] int NULL
)
GO

-- The next number of a key: the day (yyyymmdd) and its four-digit counter, e.g. 202612140001.
CREATE PROCEDURE usp_CreateAutoNo
    @key nvarchar(50),
    @out nvarchar(50) = '' OUTPUT
AS
BEGIN
    DECLARE @day nvarchar(8) = CONVERT(varchar(8), GETDATE(), 112);
    DECLARE @seq int;
    SELECT @seq = Seq FROM Base_AutoNo WHERE AutoKey = @key AND AutoDay = @day;
    IF @seq IS NULL
    BEGIN
        SET @seq = 1;
        DELETE FROM Base_AutoNo WHERE AutoKey = @key;
        INSERT INTO Base_AutoNo (AutoKey, AutoDay, Seq) VALUES (@key, @day, 1);
    END
    ELSE
    BEGIN
        SET @seq = @seq + 1;
        UPDATE Base_AutoNo SET Seq = @seq WHERE AutoKey = @key;
    END
    SET @out = CONCAT(@day, RIGHT(CONCAT('0000', @seq), 4));
    SELECT @out;
END
GO

CREATE TABLE [Base_Company] (
    [CompanyId] nvarchar(50) NOT NULL PRIMARY KEY,
    [Code] nvarchar(50) NULL,
    [FullName] nvarchar(200) NULL
)
GO

CREATE TABLE [Base_DataDictionaryDetail] (
    [DataDictionaryDetailId] nvarchar(50) NOT NULL PRIMARY KEY,
    [DataDictionaryId] nvarchar(50) NULL,
    [Code] nvarchar(50) NULL,
    [FullName] nvarchar(100) NULL
)
GO

CREATE TABLE [Base_ProvinceCity] (
    [Code] nvarchar(20) NOT NULL PRIMARY KEY,
    [FullName] nvarchar(100) NULL,
    [ParentCode] nvarchar(20) NULL
)
GO
