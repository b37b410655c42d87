-- PostgreSQL schema of WelveNixDB: one table per entity, quoted names as Entity Framework uses them.

CREATE TABLE "EmployeeAddress" (
    "RelId" bigserial PRIMARY KEY,
    "EmployeeInfoId" bigint,
    "UserName" text,
    "UserMobile" text,
    "UserAddress" text,
    "IsDefault" boolean,
    "DeleteTime" timestamp
);

CREATE TABLE "EmployeeInfo" (
    "EmployeeInfoId" bigserial PRIMARY KEY,
    "ParentId" bigint,
    "OrganizeId" bigint,
    "EmployeeRoleId" bigint,
    "ConsumerRoleId" bigint,
    "EmployeeStateId" bigint,
    "SexId" bigint,
    "SubAccountTypeId" bigint,
    "ST" text,
    "Mobile" text,
    "RealName" text,
    "LoginName" text,
    "LoginPassword" text,
    "PYName" text,
    "AddTime" timestamp,
    "UpdateTime" timestamp,
    "DeleteTime" timestamp
);

CREATE TABLE "EmployeeRole" (
    "EmployeeRoleId" bigserial PRIMARY KEY,
    "RoleName" text
);

CREATE TABLE "SubAccountType" (
    "SubAccountTypeId" bigserial PRIMARY KEY
);

CREATE TABLE "OAuthUser" (
    "OAuthUserId" bigserial PRIMARY KEY,
    "EmployeeInfoId" bigint,
    "OAuthTypeId" integer,
    "Openid" text,
    "Access_Token" text,
    "Expires_In" timestamp,
    "AddTime" timestamp,
    "UpdateTime" timestamp,
    "DeleteTime" timestamp
);

CREATE TABLE "InspectionInfo" (
    "InspectionInfoId" bigserial PRIMARY KEY,
    "EmployeeInfoId" bigint,
    "InspectionIntervalId" bigint,
    "BeginDate" timestamp,
    "EndDate" timestamp,
    "QRVersion" bigint
);

CREATE TABLE "InspectionLog" (
    "InspectionLogId" bigserial PRIMARY KEY,
    "InspectionInfoId" bigint,
    "EmployeeInfoId" bigint,
    "QRVersion" bigint,
    "IsSuccess" boolean,
    "IP" text,
    "AddTime" timestamp
);

CREATE TABLE "InspectionType" (
    "InspectionTypeId" bigserial PRIMARY KEY
);

CREATE TABLE "InspectionInterval" (
    "InspectionIntervalId" bigserial PRIMARY KEY
);

CREATE TABLE "EmailLog" (
    "EmailLogId" bigserial PRIMARY KEY
);

CREATE TABLE "SMSLog" (
    "SMSLogId" bigserial PRIMARY KEY,
    "Mobile" text,
    "Code" text,
    "Content" text,
    "SMSTypeId" bigint,
    "IsSuccess" boolean,
    "AddTime" timestamp
);

CREATE TABLE "MsgInfo" (
    "MsgInfoId" bigserial PRIMARY KEY,
    "ToId" bigint,
    "MsgTypeId" bigint,
    "MsgContent" text,
    "MsgLink" text,
    "IsRead" boolean,
    "AddTime" timestamp,
    "DeleteTime" timestamp
);

CREATE TABLE "OrganizeInfo" (
    "OrganizeId" bigserial PRIMARY KEY,
    "ParentId" bigint,
    "NavLevel" integer,
    "OrganizeTypeId" bigint,
    "OrganizeName" text,
    "AutoRecharge" boolean,
    "ExchangeRate" numeric(18,2),
    "DeleteTime" timestamp
);

CREATE TABLE "CostRecord" (
    "RelId" bigserial PRIMARY KEY,
    "EmployeeInfoId" bigint,
    "SubAccountId" bigint,
    "OrganizeId" bigint,
    "PosId" bigint,
    "CostTypeId" bigint,
    "Amount" numeric(18,2),
    "Point" numeric(18,2),
    "PointBalance" numeric(18,2),
    "ExtraPoint" numeric(18,2),
    "SignTime" bigint,
    "AddTime" timestamp
);

CREATE TABLE "EmployeeBalance" (
    "RelId" bigserial PRIMARY KEY,
    "EmployeeInfoId" bigint,
    "Point" numeric(18,2),
    "TempBeginTime" timestamp,
    "TempEndTime" timestamp,
    "TempPerson" integer,
    "OrganizeId" bigint,
    "UpdateTime" timestamp
);

CREATE TABLE "RechargeApply" (
    "RelId" bigserial PRIMARY KEY,
    "ApplyId" bigint,
    "Amount" numeric(18,2),
    "AuditorId" bigint,
    "AuditStateId" bigint,
    "AddTime" timestamp,
    "AuditTime" timestamp
);

CREATE TABLE "RechargeRecord" (
    "RelId" bigserial PRIMARY KEY,
    "EmployeeInfoId" bigint,
    "Point" numeric(18,2),
    "PointBalance" numeric(18,2),
    "AddTime" timestamp
);

CREATE TABLE "Rel_Org_Point" (
    "RelId" bigserial PRIMARY KEY,
    "OrganizeId" bigint,
    "zaoTime" text,
    "wuTIme" text,
    "wanTime" text,
    "zaoPoint" numeric(18,2),
    "wuPoint" numeric(18,2),
    "wanPoint" numeric(18,2)
);

CREATE TABLE "TempApply" (
    "TempApplyId" bigserial PRIMARY KEY,
    "ApplyId" bigint,
    "ApplyReason" text,
    "ApplyPerson" integer,
    "ApplyBeginTime" timestamp,
    "ApplyEndTime" timestamp,
    "OrganizeId" bigint,
    "AuditStateId" bigint,
    "AuditorId" bigint
);

CREATE TABLE "BlackList" (
    "BlackListId" bigserial PRIMARY KEY,
    "EmployeeInfoId" bigint
);

CREATE TABLE "CityInfo" (
    "CityId" bigserial PRIMARY KEY,
    "CityName" text,
    "DeleteTime" timestamp
);

CREATE TABLE "RepairInfo" (
    "RepairInfoId" bigserial PRIMARY KEY,
    "EmployeeInfoId" bigint,
    "RepairTypeId" bigint,
    "RepairerId" bigint,
    "RepairStateId" bigint,
    "CityId" bigint,
    "RepairTitle" text,
    "DefectPosition" text,
    "RepairDetail" text,
    "SubmitPosition" text,
    "RepairReport" text,
    "RepairCost" numeric(18,2),
    "RepairTime" timestamp,
    "AddTime" timestamp
);

CREATE TABLE "RepairLog" (
    "RepairLogId" bigserial PRIMARY KEY,
    "RepairInfoId" bigint,
    "RepairTypeId" bigint,
    "RepairTitle" text,
    "RepairDetail" text,
    "SubmitPosition" text,
    "AddTime" timestamp
);

CREATE TABLE "RepairLogPic" (
    "RepairLogPicId" bigserial PRIMARY KEY,
    "RepairLogId" bigint,
    "ImgUrl" text,
    "AddTime" timestamp
);

CREATE TABLE "RepairPic" (
    "RepairPicId" bigserial PRIMARY KEY,
    "RepairInfoId" bigint,
    "ImgUrl" text,
    "AddTime" timestamp
);

CREATE TABLE "RepairReportPic" (
    "RepairReportPicId" bigserial PRIMARY KEY,
    "RepairInfoId" bigint,
    "ImgUrl" text,
    "AddTime" timestamp
);

CREATE TABLE "RepairState" (
    "RepairStateId" bigserial PRIMARY KEY
);

CREATE TABLE "RepairType" (
    "RepairTypeId" bigserial PRIMARY KEY
);

CREATE TABLE "DeviceInfo" (
    "DeviceInfoId" bigserial PRIMARY KEY,
    "OrganizeId" bigint,
    "DevinceUNID" text
);

CREATE TABLE "CommonSettings" (
    "CommonSettingsId" bigserial PRIMARY KEY,
    "CommonSettingsTypeId" bigint,
    "CommonKey" text,
    "CommonValue" text
);

CREATE TABLE "UploadLog" (
    "UploadLogId" bigserial PRIMARY KEY,
    "FilePath" text,
    "FileUrl" text,
    "FileType" text,
    "PageName" text,
    "RelCount" integer,
    "FileSize" numeric(18,2),
    "EmployeeInfoId" bigint
);
