-- TestTri's sample database, as it runs on SQL Server (sqlcmd -d SampleDb -i SampleDb.sql).
CREATE TABLE [Teacher] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Name] varchar(50) NOT NULL,
    CONSTRAINT [PK_Teacher] PRIMARY KEY ([ID])
)
GO
CREATE TABLE [Student] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Name] varchar(50) NULL,
    [Detail] image NULL,
    [TeacherID] int NULL,
    CONSTRAINT [PK_Student] PRIMARY KEY ([ID]),
    CONSTRAINT [FK_Student_Teacher] FOREIGN KEY ([TeacherID]) REFERENCES [Teacher] ([ID])
)
GO
