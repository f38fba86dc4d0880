-- The Base database: the framework's own tables (T-SQL for SQL Server; batches end at GO).

CREATE TABLE [Base_User] (
    [UserId] nvarchar(50) NOT NULL PRIMARY KEY,
    [Account] nvarchar(50) NULL,
    [RealName] nvarchar(50) NULL
)
GO
