-- The workflow engine's tables that the code reads (as UltimusDB.dbo.X) and writes back to.
-- ASSIGNEDTOUSER holds 'ULTIMUS/' + the login id; STATUS 1 = open task.
CREATE TABLE [dbo].[Tasks] (
    [TASKID] nvarchar(100) NOT NULL PRIMARY KEY,
    [PROCESSNAME] nvarchar(100) NULL,
    [PROCESSVERSION] int NULL,
    [INCIDENT] int NULL,
    [STEPLABEL] nvarchar(200) NULL,
    [STEPID] nvarchar(100) NULL,
    [ASSIGNEDTOUSER] nvarchar(200) NULL,
    [TASKUSER] nvarchar(200) NULL,
    [STATUS] int NULL,
    [STARTTIME] datetime NULL,
    [ENDTIME] datetime NULL,
    [SUMMARY] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[INITIATE] (
    [INITIATEID] nvarchar(100) NOT NULL PRIMARY KEY,
    [PROCESSNAME] nvarchar(100) NULL,
    [PROCESSVERSION] int NULL,
    [STEPLABEL] nvarchar(200) NULL
)
GO
