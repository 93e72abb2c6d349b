-- 往来账户
CREATE TABLE Retype (
    id int IDENTITY(1,1) PRIMARY KEY,
    Retype int,
    Rename nvarchar(50)
)
GO
-- 日常账目
CREATE TABLE Dailyaccount (
    id int IDENTITY(1,1) PRIMARY KEY,
    Retype int,
    RetypeName nvarchar(50),
    Money decimal(18,2),
    TradingTime datetime,
    Accountname nvarchar(50),
    note nvarchar(500),
    note2 nvarchar(500),
    has_rz int DEFAULT 0,
    has_invoice int DEFAULT 0
)
GO
-- 分页: 第 @PageIndex 页 (从 1 开始), 每页 @PageSize 行; @TotalRecord 为符合条件的行数
CREATE PROCEDURE PUB_PAGECHANGE
    @TableName varchar(50),
    @ReFieldsStr varchar(5000),
    @OrderString varchar(200),
    @WhereString varchar(500),
    @PageSize int,
    @PageIndex int,
    @TotalRecord int OUTPUT
AS
BEGIN
    DECLARE @where nvarchar(600) = CASE WHEN ISNULL(@WhereString, '') = '' THEN '' ELSE ' WHERE ' + @WhereString END
    DECLARE @skip int = (@PageIndex - 1) * @PageSize
    DECLARE @sql nvarchar(max) = N'SELECT @TotalRecord = COUNT(*) FROM ' + @TableName + @where
    EXEC sp_executesql @sql, N'@TotalRecord int OUTPUT', @TotalRecord OUTPUT
    SET @sql = N'SELECT ' + @ReFieldsStr + N' FROM ' + @TableName + @where + N' ORDER BY ' + @OrderString
        + N' OFFSET @skip ROWS FETCH NEXT @PageSize ROWS ONLY'
    EXEC sp_executesql @sql, N'@skip int, @PageSize int', @skip, @PageSize
END
GO
