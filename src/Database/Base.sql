-- The Base database: the framework's own tables (T-SQL for SQL Server; batches end at GO).

CREATE TABLE [Base_User] (
    [UserId] nvarchar(50) NOT NULL PRIMARY KEY,
    [Account] nvarchar(50) NULL,
    [RealName] nvarchar(50) NULL
)
GO

CREATE TABLE [Base_Department] (
    [DepartmentId] nvarchar(50) NOT NULL PRIMARY KEY,
    [FullName] nvarchar(100) NULL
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
