-- RENLENIA: the tables and columns that velrilio names (SQL Server, T-SQL).
CREATE TABLE 楼 (
    楼ID INT PRIMARY KEY,
    楼名称 NVARCHAR(50)
)

CREATE TABLE 楼单元 (
    单元ID INT PRIMARY KEY,
    单元号 NVARCHAR(20),
    单元名称 NVARCHAR(50)
)

CREATE TABLE 设备 (
    设备ID INT PRIMARY KEY,
    设备描述 NVARCHAR(100),
    设备型号 NVARCHAR(50),
    IP地址 NVARCHAR(50),
    楼ID INT,
    单元ID INT
)

CREATE TABLE 单元门口机 (
    门口机ID INT PRIMARY KEY,
    门口号 NVARCHAR(20),
    单元ID INT
)

CREATE TABLE 房屋信息 (
    房屋ID INT PRIMARY KEY,
    物业房屋编码 NVARCHAR(50)
)

CREATE TABLE 业主 (
    业主ID INT IDENTITY(1,1) PRIMARY KEY,
    业主名 NVARCHAR(50),
    物业业主编码 NVARCHAR(50),
    业主信息描述 NVARCHAR(200),
    房屋ID INT,
    业主录入时间 DATETIME
)

CREATE TABLE 人员信息 (
    人员ID INT IDENTITY(1,1) PRIMARY KEY,
    姓名 NVARCHAR(50),
    性别 NVARCHAR(10),
    生日 DATETIME,
    是否为业主 INT,
    与业主关系 NVARCHAR(20),
    业主ID INT,
    人员录入时间 DATETIME
)

CREATE TABLE 卡 (
    卡ID INT PRIMARY KEY,
    CardID NVARCHAR(50),
    卡拥有人 NVARCHAR(50),
    卡记录时间 DATETIME,
    人员ID INT,
    房屋ID INT
)

CREATE TABLE 卡适用范围 (
    卡ID INT,
    门口机ID INT,
    状态 INT,
    PRIMARY KEY (卡ID, 门口机ID)
)

CREATE TABLE 报警日志 (
    报警ID INT PRIMARY KEY,
    报警时间 DATETIME,
    报警主题 NVARCHAR(200),
    楼 INT,
    单元 INT,
    房间 INT
)
