-- The Track database: a table for each entity under src/Entity (T-SQL for SQL Server; batches end at GO).
-- TRC_PrintCheck_Detail keeps its rows by ID: a check holds many codes, so CheckNo, its entity's key, is no unique column here.

CREATE TABLE [Trc_Agent] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AgnetNo] nvarchar(50) NOT NULL UNIQUE,
    [EntityNo] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [AgentType] nvarchar(max) NULL,
    [RegionNo] nvarchar(max) NULL,
    [Memo] nvarchar(max) NULL,
    [Contact] nvarchar(max) NULL,
    [Phone] nvarchar(max) NULL,
    [CellPhone] nvarchar(max) NULL,
    [Email] nvarchar(max) NULL,
    [PostAddress] nvarchar(max) NULL,
    [PostCode] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [DeletFlag] bit NULL,
    [Description] nvarchar(max) NULL,
    [DeleteOn] datetime NULL,
    [DeleteBy] nvarchar(max) NULL,
    [E5] nvarchar(max) NULL,
    [E4] nvarchar(max) NULL,
    [E3] nvarchar(max) NULL,
    [E2] nvarchar(max) NULL,
    [E1] nvarchar(max) NULL,
    [Remark] nvarchar(max) NULL,
    [Province] nvarchar(max) NULL,
    [City] nvarchar(max) NULL,
    [County] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_AgentSAP_Contact] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AgentID] int NULL,
    [ContactID] int NULL
)
GO

CREATE TABLE [TRC_AppendCode] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AppendCode] nvarchar(max) NULL,
    [Level] int NULL,
    [RID] int NULL,
    [RCode] nvarchar(max) NULL,
    [Status] int NULL,
    [Remark] nvarchar(max) NULL,
    [PrintBatchNo] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [E1] nvarchar(max) NULL,
    [E2] nvarchar(max) NULL,
    [E3] nvarchar(max) NULL,
    [E4] nvarchar(max) NULL,
    [E5] nvarchar(max) NULL
)
GO

CREATE TABLE [Trc_ApplySN] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ApplyNo] nvarchar(50) NOT NULL UNIQUE,
    [TypeNo] nvarchar(max) NULL,
    [RCode] nvarchar(max) NULL,
    [QCount] int NULL,
    [Status] int NULL,
    [ApplyOn] datetime NULL,
    [ApplyBy] nvarchar(max) NULL,
    [ApprovedBy] nvarchar(max) NULL,
    [ApprovedOn] datetime NULL,
    [RCount] int NULL,
    [ReturnOn] datetime NULL,
    [SN1] nvarchar(max) NULL,
    [SN2] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [ApplyToken] nvarchar(max) NULL
)
GO

CREATE TABLE [Trc_ApplySN_Log] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ApplyNo] nvarchar(max) NULL,
    [Action] nvarchar(max) NULL,
    [Status] int NULL,
    [Msg] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [OperateBy] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_ApplyTemplate] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Url] nvarchar(max) NULL,
    [UserID] nvarchar(max) NULL,
    [Password] nvarchar(max) NULL,
    [VendorId] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [Value] nvarchar(max) NULL,
    [Size] int NULL
)
GO

CREATE TABLE [Trc_Bom] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Bom_No] nvarchar(max) NULL,
    [Bom_Name] nvarchar(max) NULL,
    [Bom_Unit] nvarchar(max) NULL,
    [Bom_Parent] int NULL,
    [AddOn] datetime NULL,
    [AddBy] nvarchar(max) NULL
)
GO

CREATE TABLE [Trc_BrandOwner] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [BrandOwnerNo] nvarchar(50) NOT NULL UNIQUE,
    [AddOn] datetime NULL,
    [AddBy] nvarchar(max) NULL,
    [EidtOn] datetime NULL,
    [IsDeleted] bit NULL DEFAULT 0,
    [RunTimeInv] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_CheckOrder] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CheckNo] nvarchar(50) NOT NULL UNIQUE,
    [CheckBy] nvarchar(max) NULL,
    [TaskNo] nvarchar(max) NULL,
    [Status] int NULL,
    [CheckOn] datetime NULL,
    [ReturnOn] datetime NULL,
    [ReturnBy] nvarchar(max) NULL,
    [CheckCount] int NULL,
    [Remark] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [BaseCount] int NULL,
    [SourceNo] nvarchar(max) NULL,
    [CheckType] nvarchar(max) NULL,
    [CheckDetil] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_CheckOrder_Detail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CheckNo] nvarchar(max) NULL,
    [JCode] nvarchar(max) NULL,
    [JCode_New] nvarchar(max) NULL,
    [ParentJCode] nvarchar(max) NULL,
    [TaskNo] nvarchar(max) NULL,
    [Level] int NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [BaseCount] int NULL,
    [Status] int NULL,
    [NewJCode] nvarchar(max) NULL
)
GO

CREATE TABLE [Trc_Contact] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ContactNo] nvarchar(50) NOT NULL UNIQUE,
    [ContactName] nvarchar(max) NULL,
    [FullName] nvarchar(max) NULL,
    [Category] int NULL,
    [GLN] nvarchar(max) NULL,
    [Add_Country] nvarchar(max) NULL,
    [Add_State] nvarchar(max) NULL,
    [Add_City] nvarchar(max) NULL,
    [Add_Street] nvarchar(max) NULL,
    [Add_Street2] nvarchar(max) NULL,
    [Add_PostCode] nvarchar(max) NULL,
    [Con_Name] nvarchar(max) NULL,
    [Con_Phone] nvarchar(max) NULL,
    [Con_EMail] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [AddBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [DeleteOn] datetime NULL,
    [DeleteBy] nvarchar(max) NULL,
    [IsDeleted] bit NULL DEFAULT 0,
    [SGLN] nvarchar(max) NULL,
    [License] nvarchar(max) NULL,
    [LicenseExp] nvarchar(50) NULL
)
GO

CREATE TABLE [TRC_CustomReport] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(max) NULL,
    [Code] nvarchar(max) NULL,
    [Version] nvarchar(max) NULL,
    [Source] nvarchar(max) NULL,
    [SourceType] int NULL,
    [SourceWhere] nvarchar(max) NULL,
    [Addon] datetime NULL,
    [AddBy] nvarchar(max) NULL,
    [Remark] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_CustomReport_Detail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ReportID] int NULL,
    [ConType] int NULL,
    [Content] nvarchar(max) NULL,
    [ConStyle] nvarchar(max) NULL,
    [ColumnNum] int NULL,
    [Source] nvarchar(max) NULL,
    [SourceType] int NULL,
    [SourceWhere] nvarchar(max) NULL,
    [Sort] int NULL,
    [Addon] datetime NULL,
    [AddBy] nvarchar(max) NULL,
    [Remark] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_ExportTemplate] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SenderCompany] nvarchar(max) NULL,
    [SenderINV] nvarchar(max) NULL,
    [SenderPO] nvarchar(max) NULL,
    [SenderGLN] nvarchar(max) NULL,
    [SenderLicense] nvarchar(max) NULL,
    [ManufactureCompany] nvarchar(max) NULL,
    [ManufactureState] nvarchar(max) NULL,
    [ManufactureCity] nvarchar(max) NULL,
    [ManufactureGLN] nvarchar(max) NULL,
    [ManufactureCountry] nvarchar(max) NULL,
    [ManufacturePostalCode] nvarchar(max) NULL,
    [ManufactureStreet] nvarchar(max) NULL,
    [RecieverCompany] nvarchar(max) NULL,
    [RecieverGLN] nvarchar(max) NULL,
    [RecieverCity] nvarchar(max) NULL,
    [RecieverState] nvarchar(max) NULL,
    [RecieverPostalCode] nvarchar(max) NULL,
    [RecieverCountry] nvarchar(max) NULL,
    [RecieverStreet] nvarchar(max) NULL,
    [RecieverShippingDate] nvarchar(max) NULL,
    [Remark] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditOn] datetime NULL,
    [AddBy] nvarchar(max) NULL,
    [EditBy] nvarchar(max) NULL
)
GO

CREATE TABLE [Trc_ImportCode_Record] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CodeTransLogId] int NULL,
    [ImportBatchNo] nvarchar(max) NULL,
    [ImportTime] datetime NULL,
    [PrintBatchNo] nvarchar(max) NULL,
    [PrintTime] datetime NULL,
    [ActiveBatchNo] nvarchar(max) NULL,
    [ActiveTime] datetime NULL,
    [OrginFileName] nvarchar(max) NULL,
    [RealImportTempFile] nvarchar(max) NULL,
    [Status] int NULL,
    [E1] nvarchar(max) NULL,
    [E2] nvarchar(max) NULL,
    [E3] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_Line_Product] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LineNo] nvarchar(max) NULL,
    [ProductID] int NULL,
    [TypeNo] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [ProdSpeed] int NULL
)
GO

CREATE TABLE [TRC_MaterielProduct] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MaterielID] int NULL,
    [ProductID] int NULL
)
GO

CREATE TABLE [TRC_Materiel_SAP] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductNo] nvarchar(max) NULL,
    [ProductName] nvarchar(max) NULL,
    [ProdType] nvarchar(max) NULL,
    [Spec] nvarchar(max) NULL,
    [AuthorizedNo] nvarchar(max) NULL,
    [PackageSpec] nvarchar(max) NULL,
    [PackUnit] nvarchar(max) NULL,
    [Status] int NULL
)
GO

CREATE TABLE [Trc_MidSkuData_FromRENRIZA] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Customer_Name] nvarchar(max) NULL,
    [Product_Number] nvarchar(max) NULL,
    [Custom_Product_Number] nvarchar(max) NULL,
    [Product_Name] nvarchar(max) NULL,
    [Product_EN_Name] nvarchar(max) NULL,
    [Specification] nvarchar(max) NULL,
    [Registration_Number] nvarchar(max) NULL,
    [Record_Certificate_No] nvarchar(max) NULL,
    [Registration_Validity] nvarchar(max) NULL,
    [Manufacturer_Name] nvarchar(max) NULL,
    [Manufacturer_Residence] nvarchar(max) NULL,
    [Origin_Country1] nvarchar(max) NULL,
    [Origin_Country2] nvarchar(max) NULL,
    [Origin_Country3] nvarchar(max) NULL,
    [Production_Address1] nvarchar(max) NULL,
    [Production_Address2] nvarchar(max) NULL,
    [Production_Address3] nvarchar(max) NULL,
    [Approval_Date] nvarchar(max) NULL,
    [Change_Approval_Date] nvarchar(max) NULL,
    [Unit] nvarchar(max) NULL,
    [Storage_Condition] nvarchar(max) NULL,
    [Manufacturer_Contact] nvarchar(max) NULL,
    [Classification] nvarchar(max) NULL,
    [Agent_Name] nvarchar(max) NULL,
    [Agent_Residence] nvarchar(max) NULL,
    [Agent_Telephone_Number] nvarchar(max) NULL,
    [Agent_Office_Address] nvarchar(max) NULL,
    [Sterilization_Way] nvarchar(max) NULL,
    [Attention] nvarchar(max) NULL,
    [Crystal_Type] nvarchar(max) NULL,
    [Main_Diameter] nvarchar(max) NULL,
    [Total_Diameter] nvarchar(max) NULL,
    [Focal_Power] nvarchar(max) NULL,
    [A_Constant] nvarchar(max) NULL,
    [Structure_Outline] nvarchar(max) NULL,
    [Label_Part_Number1] nvarchar(max) NULL,
    [Specification_Version1] nvarchar(max) NULL,
    [Specification_Version2] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [BU] nvarchar(max) NULL,
    [Status] int NULL,
    [Remark] nvarchar(max) NULL,
    [Label_Part_Number2] nvarchar(max) NULL,
    [Label_Part_Number3] nvarchar(max) NULL,
    [Specification_Version3] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_PackageVendor] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Code] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [Post] nvarchar(max) NULL,
    [Address] nvarchar(max) NULL,
    [Contact] nvarchar(max) NULL,
    [Tel1] nvarchar(max) NULL,
    [Tel2] nvarchar(max) NULL,
    [Tel3] nvarchar(max) NULL,
    [Mail1] nvarchar(max) NULL,
    [Mail2] nvarchar(max) NULL,
    [Mail3] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [DeleteBy] nvarchar(max) NULL,
    [DeleteOn] datetime NULL,
    [Flag_Delete] bit NULL
)
GO

CREATE TABLE [TRC_PackSpec] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PackSpecNo] nvarchar(50) NOT NULL UNIQUE,
    [LevelCount] int NULL,
    [PackSpecName] nvarchar(max) NULL,
    [Remark] nvarchar(max) NULL,
    [Status] int NULL,
    [PackageCascade] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [LastIsPallet] int NULL
)
GO

CREATE TABLE [TRC_PackSpec_Detail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PackSpecNo] nvarchar(max) NULL,
    [Level] int NULL,
    [Name] nvarchar(max) NULL,
    [Count] int NULL,
    [PrintCount] int NULL,
    [PrintSpec] float NULL,
    [Remark] nvarchar(max) NULL,
    [ReportID] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [IsPallet] bit NULL,
    [ReportID2] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_ParaSet] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ParaCode] nvarchar(max) NULL,
    [Category] nvarchar(max) NULL,
    [ParaName] nvarchar(max) NULL,
    [ParaValue] nvarchar(max) NULL,
    [ParaParentID] int NULL,
    [Remark] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_PrintCheck] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CheckNo] nvarchar(50) NOT NULL UNIQUE,
    [Status] int NULL,
    [Count] int NULL,
    [Remark] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] bit NULL
)
GO

CREATE TABLE [TRC_PrintCheck_Detail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CheckNo] nvarchar(max) NULL,
    [JCode] nvarchar(max) NULL,
    [CheckResult] int NULL,
    [Remark] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] bit NULL
)
GO

CREATE TABLE [TRC_Product] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TypeNo] nvarchar(max) NULL,
    [ProductNo] nvarchar(max) NULL,
    [ProdType] nvarchar(max) NULL,
    [Spec] nvarchar(max) NULL,
    [ProductName] nvarchar(max) NULL,
    [AuthorizedNo] nvarchar(max) NULL,
    [PackageSpec] nvarchar(max) NULL,
    [PackUnit] nvarchar(max) NULL,
    [Remark] nvarchar(max) NULL,
    [Status] int NULL,
    [CITICVersion] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [ComeFrom] int NULL,
    [PhysicDetailType] int NULL,
    [SourceCode] nvarchar(max) NULL,
    [ValidityTerm] int NULL,
    [WeighStart] float NULL,
    [WeighEnd] float NULL,
    [ImageUrl] nvarchar(max) NULL,
    [TotalContent] nvarchar(max) NULL,
    [ProductCategory] nvarchar(max) NULL,
    [StandardNo] nvarchar(max) NULL,
    [ValidUntil] nvarchar(max) NULL,
    [Toxicity] nvarchar(max) NULL,
    [PesticideProduceType] nvarchar(max) NULL,
    [ContactNo] nvarchar(max) NULL,
    [CountryDrugCode] nvarchar(max) NULL,
    [CountryDrugCodeType] nvarchar(max) NULL,
    [Print1] nvarchar(max) NULL,
    [Print2] nvarchar(max) NULL,
    [Print3] nvarchar(max) NULL,
    [Print4] nvarchar(max) NULL,
    [E2] nvarchar(max) NULL
)
GO

-- A product download is staged here by batch (TRC_ProductBll.BatchAddProductInfo), as EnsureProductDownLoadTable makes them.
CREATE TABLE [TRC_Product_DownLoadTemp] (
    OperationBatch       VARCHAR(100),
    TypeNo               VARCHAR (60),
    ProductNo            VARCHAR (60),
    ProdType             VARCHAR (60),
    Spec                 VARCHAR (512),
    ProductName          VARCHAR (256),
    AuthorizedNo         VARCHAR (60),
    PackageSpec          VARCHAR (60),
    PackUnit             VARCHAR (60),
    Remark               VARCHAR (60),
    Status               INT,
    CITICVersion         VARCHAR (20),
    AddBy                VARCHAR (50),
    AddOn                DATETIME,
    EditBy               VARCHAR (50),
    EditOn               DATETIME,
    FlagDelete           INT,
    ComeFrom             INT,
    PhysicDetailType     INT,
    SourceCode           VARCHAR (32),
    ValidityTerm         INT,
    WeighStart           FLOAT,
    WeighEnd             FLOAT,
    E1                   INT,
    ProductCategory      VARCHAR (50),
    TotalContent         VARCHAR (50),
    StandardNo           VARCHAR (50),
    ValidUntil           VARCHAR (20),
    Toxicity             VARCHAR (20),
    PesticideProduceType VARCHAR (50),
    ImageUrl             VARCHAR (200),
    ContactNo            VARCHAR (32),
    CountryDrugCode      VARCHAR (32),
    CountryDrugCodeType  VARCHAR (32),
    Print1               VARCHAR (50),
    Print2               VARCHAR (50),
    Print3               VARCHAR (50),
    Print4               VARCHAR (50)
)
GO

CREATE TABLE [TRC_Product_RCode_DownLoadTemp] (
    OperationBatch  VARCHAR(100),
    TypeNo          VARCHAR (50),
    ProductID       INT NOT NULL,
    RCode           VARCHAR (60),
    Version         VARCHAR (20),
    [Level]         INT,
    CITICVersion    VARCHAR (20),
    PackageSpec     VARCHAR (60),
    AddBy           VARCHAR (50),
    AddOn           DATETIME,
    EditBy          VARCHAR (50),
    EditOn          DATETIME,
    FlagDelete      INT,
    PkgRatio        VARCHAR (32),
    SeedTemplateNo  VARCHAR (32),
    SeedTemplateNo2 VARCHAR (32),
    IdentityType    INT DEFAULT ((0)),
    PackingType     VARCHAR (32),
    AI              VARCHAR (32),
    Filter          VARCHAR (32),
    SnSource        INT DEFAULT ((0)),
    GCP             VARCHAR (16),
    SubRCode        VARCHAR (50),
    SubRCodeCount   INT
)
GO

CREATE TABLE [Trc_ProductRCode_Log] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DataName] nvarchar(max) NULL,
    [ProAddNum] int NULL,
    [ProUpdateNum] int NULL,
    [RcodeAddNum] int NULL,
    [RcodeUpdateNum] int NULL,
    [AddOn] datetime NULL,
    [AddBy] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_Product_ExtendInfo] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductID] int NULL,
    [TypeNo] nvarchar(max) NULL,
    [PackageSpec] nvarchar(max) NULL,
    [ProductSpec] nvarchar(max) NULL,
    [MinTagUnit] nvarchar(max) NULL,
    [MinPackUnit] nvarchar(max) NULL,
    [TagPackRatio] nvarchar(max) NULL,
    [TagRatio] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL
)
GO

CREATE TABLE [Trc_Product_PackSet] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MainProductId] int NULL,
    [ProductId] int NULL,
    [ProductNo] nvarchar(max) NULL,
    [TypeNo] nvarchar(max) NULL,
    [ProductName] nvarchar(max) NULL,
    [Count] int NULL,
    [Level] int NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL
)
GO

CREATE TABLE [TRC_Product_PackSpec] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductID] int NULL,
    [PackRoleNo] nvarchar(max) NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [TypeNo] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL
)
GO

CREATE TABLE [TRC_Product_RCode] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TypeNo] nvarchar(max) NULL,
    [ProductID] int NULL,
    [RCode] nvarchar(max) NULL,
    [Version] nvarchar(max) NULL,
    [Level] int NULL,
    [CITICVersion] nvarchar(max) NULL,
    [PackageSpec] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [PkgRatio] nvarchar(max) NULL,
    [SubRCode] nvarchar(max) NULL,
    [SubRCodeCount] nvarchar(max) NULL,
    [SeedTemplateNo] nvarchar(max) NULL,
    [SeedTemplateNo2] nvarchar(max) NULL,
    [IdentityType] int NULL,
    [PackingType] nvarchar(max) NULL,
    [AI] nvarchar(max) NULL,
    [Filter] nvarchar(max) NULL,
    [SnSource] int NULL,
    [GCP] nvarchar(max) NULL
)
GO

CREATE TABLE [Trc_RawScan] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RawNo] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [AddBy] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_Seed] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CodeType] nvarchar(max) NULL,
    [BatchNo] nvarchar(max) NULL,
    [TypeNo] nvarchar(max) NULL,
    [LevelNo] int NULL,
    [Seed] nvarchar(max) NULL,
    [MaxSeed] nvarchar(max) NULL,
    [Leading] nvarchar(max) NULL,
    [Trailing] nvarchar(max) NULL,
    [Length] int NULL,
    [PlaceHolder] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditOn] datetime NULL,
    [Times] int NULL,
    [EncryLen] int NULL,
    [Remark] nvarchar(max) NULL,
    [SectionID] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_SeedSection] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SeedID] int NULL,
    [StrJCode] nvarchar(max) NULL,
    [EndJCode] nvarchar(max) NULL,
    [SeedPositionStr] bigint NULL,
    [SeedLength] int NULL,
    [MaxSeed] bigint NULL,
    [MinSeed] bigint NULL,
    [Leading] nvarchar(max) NULL,
    [Trailing] nvarchar(max) NULL,
    [OrderNum] int NULL,
    [IsValid] int NULL,
    [Enabled] int NULL,
    [AddOn] datetime NULL,
    [EditOn] datetime NULL,
    [AddBy] nvarchar(max) NULL,
    [EditBy] nvarchar(max) NULL
)
GO

CREATE TABLE [Trc_SeedTemplate] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TemplateNo] nvarchar(max) NULL,
    [Leading] nvarchar(max) NULL,
    [Trailing] nvarchar(max) NULL,
    [Length] int NULL,
    [CharSet] nvarchar(max) NULL,
    [PlaceHolder] nvarchar(max) NULL,
    [Encryption] nvarchar(max) NULL,
    [EncryptionCharset] nvarchar(max) NULL,
    [EncryLen] int NULL,
    [PreAppend] nvarchar(max) NULL,
    [PostAppend] nvarchar(max) NULL,
    [Remark] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditOn] datetime NULL
)
GO

CREATE TABLE [TRC_TaskOrder] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [OrderNo] nvarchar(max) NULL,
    [SKU] nvarchar(max) NULL,
    [PlanCount] int NULL,
    [OrderStrOn] datetime NULL,
    [OrderEndOn] datetime NULL,
    [CompanyCode] nvarchar(max) NULL,
    [BatchNo] nvarchar(max) NULL,
    [ProductOn] datetime NULL,
    [OverdueDate] datetime NULL,
    [Status] int NULL,
    [Note] nvarchar(max) NULL,
    [SKUNote] nvarchar(max) NULL,
    [LeastCount] int NULL
)
GO

CREATE TABLE [Trc_TDUpload] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [JobNo] nvarchar(50) NOT NULL UNIQUE,
    [InvNo] nvarchar(max) NULL,
    [ProductNo] nvarchar(max) NULL,
    [BatchNo] nvarchar(max) NULL,
    [DocType] nvarchar(max) NULL,
    [Status] int NULL,
    [ApplyOn] datetime NULL,
    [ApplyBy] nvarchar(max) NULL,
    [DocFile] nvarchar(max) NULL,
    [ApprovedBy] nvarchar(max) NULL,
    [ApprovedOn] datetime NULL,
    [ReturnID] int NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [UploadToken] nvarchar(max) NULL,
    [ExportCount] int NULL
)
GO

CREATE TABLE [Trc_TDUpload_Log] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [JobNo] nvarchar(max) NULL,
    [Action] nvarchar(max) NULL,
    [Status] int NULL,
    [Msg] nvarchar(max) NULL,
    [ReturnOn] datetime NULL,
    [ReturnMsg] nvarchar(max) NULL,
    [ReturnFile] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL
)
GO

CREATE TABLE [TRC_TrackCode] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [JCode] nvarchar(max) NULL,
    [Level] int NULL,
    [RCode] nvarchar(max) NULL,
    [RID] int NULL,
    [ParentJCode] nvarchar(max) NULL,
    [Status] int NULL,
    [PrintCount] int NULL,
    [Remark] nvarchar(max) NULL,
    [TaskNo1] nvarchar(max) NULL,
    [PackFlag] int NULL,
    [SourceFlag] int NULL,
    [EquipNo] nvarchar(max) NULL,
    [ScanNo] int NULL,
    [ScanNo2] int NULL,
    [BoxNo] nvarchar(max) NULL,
    [LineName] nvarchar(max) NULL,
    [TaskNo] nvarchar(max) NULL,
    [ActiveBatchNo] nvarchar(max) NULL,
    [ImportBatchNo] nvarchar(max) NULL,
    [PrintBatchNo] nvarchar(max) NULL,
    [PrintBoxNo] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] nvarchar(max) NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [AppendCode] nvarchar(max) NULL,
    [BatchNum1] int NULL,
    [BatchNum2] int NULL,
    [Fuzzy] int NULL,
    [SN] nvarchar(max) NULL,
    [EquipNo1] nvarchar(max) NULL,
    [EquipNo2] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_TrackCode_Actived] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [JCode] nvarchar(max) NULL,
    [Level] int NULL,
    [RCode] nvarchar(max) NULL,
    [RID] int NULL,
    [ParentJCode] nvarchar(max) NULL,
    [Status] int NULL,
    [PrintCount] int NULL,
    [Remark] nvarchar(max) NULL,
    [TaskNo1] nvarchar(max) NULL,
    [PackFlag] int NULL,
    [SourceFlag] int NULL,
    [EquipNo] nvarchar(max) NULL,
    [ScanNo] int NULL,
    [ScanNo2] int NULL,
    [BoxNo] nvarchar(max) NULL,
    [LineName] nvarchar(max) NULL,
    [TaskNo] nvarchar(max) NULL,
    [ActiveBatchNo] nvarchar(max) NULL,
    [ImportBatchNo] nvarchar(max) NULL,
    [PrintBatchNo] nvarchar(max) NULL,
    [PrintBoxNo] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] nvarchar(max) NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [AppendCode] nvarchar(max) NULL,
    [BatchNum1] int NULL,
    [BatchNum2] int NULL,
    [Fuzzy] int NULL,
    [SN] nvarchar(max) NULL,
    [EquipNo1] nvarchar(max) NULL,
    [EquipNo2] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_TrackCode_Export] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [JCode] nvarchar(50) NOT NULL UNIQUE,
    [Level] int NULL,
    [RID] int NULL,
    [RCode] nvarchar(max) NULL,
    [ParentJCode] nvarchar(max) NULL,
    [Status] int NULL,
    [PrintCount] int NULL,
    [Remark] nvarchar(max) NULL,
    [TaskNo1] nvarchar(max) NULL,
    [VerNo] nvarchar(max) NULL,
    [PackFlag] int NULL,
    [SourceFlag] nvarchar(max) NULL,
    [EquipNo] nvarchar(max) NULL,
    [ScanNo] int NULL,
    [ScanNo2] int NULL,
    [BoxNo] nvarchar(max) NULL,
    [LineName] nvarchar(max) NULL,
    [TaskNo] nvarchar(max) NULL,
    [ActiveBatchNo] nvarchar(max) NULL,
    [ImportBatchNo] nvarchar(max) NULL,
    [PrintBatchNo] nvarchar(max) NULL,
    [ExportBatchNo] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [AppendCode] nvarchar(max) NULL,
    [BatchNum1] int NULL,
    [BatchNum2] int NULL,
    [Fuzzy] int NULL,
    [SN] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_TrackCode_Import] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [JCode] nvarchar(max) NULL,
    [Level] int NULL,
    [RCode] nvarchar(max) NULL,
    [RID] int NULL,
    [Status] int NULL,
    [Remark] nvarchar(max) NULL,
    [PrintCount] nvarchar(max) NULL,
    [PrintBatchNo] nvarchar(max) NULL,
    [ImportBatchNo] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [AppendCode] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_TrackCode_Trans_Log] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Level] int NULL,
    [TransType] nvarchar(max) NULL,
    [BatchNo] nvarchar(max) NULL,
    [TypeNo] nvarchar(max) NULL,
    [StartNo] nvarchar(max) NULL,
    [EndNo] nvarchar(max) NULL,
    [Count] int NULL,
    [ActionCount] int NULL,
    [Version] nvarchar(max) NULL,
    [TemplateNo] nvarchar(max) NULL,
    [PrinterNo] nvarchar(max) NULL,
    [FileName] nvarchar(max) NULL,
    [Remark] nvarchar(max) NULL,
    [IsActived] bit NULL,
    [ActiveBy] nvarchar(max) NULL,
    [ActiveOn] datetime NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [CopyCount] int NULL,
    [CopyByCopy] int NULL,
    [SourceLevel] int NULL,
    [ShcemaID] bit NULL,
    [SchemaID] int NULL,
    [RCode] nvarchar(max) NULL,
    [SupplierCode] nvarchar(max) NULL,
    [RID] int NULL,
    [EventID] int NULL,
    [DownTimes] int NULL
)
GO

CREATE TABLE [TRC_TrackCode_Warning] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TypeNo] nvarchar(max) NULL,
    [RCode] nvarchar(max) NULL,
    [Status0] int NULL,
    [Status1] int NULL,
    [Status2] int NULL,
    [Status3] int NULL,
    [Status4] int NULL,
    [Status5] int NULL,
    [StatusOther1] int NULL,
    [StatusOther2] int NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL
)
GO

CREATE TABLE [Trc_UDIInteraction] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [JobNo] nvarchar(50) NOT NULL UNIQUE,
    [BatchNo] nvarchar(max) NULL,
    [DocType] nvarchar(max) NULL,
    [Status] int NULL,
    [ApplyOn] datetime NULL,
    [ApplyBy] nvarchar(max) NULL,
    [DocFile] nvarchar(max) NULL,
    [ApprovedBy] nvarchar(max) NULL,
    [ApprovedOn] datetime NULL,
    [ReturnID] int NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [InvNo] nvarchar(max) NULL,
    [ProductNo] nvarchar(max) NULL,
    [ExportCount] int NULL,
    [UploadToken] nvarchar(max) NULL
)
GO

CREATE TABLE [Trc_UDIInteraction_Log] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [JobNo] nvarchar(max) NULL,
    [Action] nvarchar(max) NULL,
    [Status] int NULL,
    [Msg] nvarchar(max) NULL,
    [ReturnOn] datetime NULL,
    [ReturnMsg] nvarchar(max) NULL,
    [ReturnFile] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [ExeOn] datetime NULL,
    [StatusName] nvarchar(max) NULL,
    [BillType] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_UploadDrugTemplate] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [From] nvarchar(max) NULL,
    [To] nvarchar(max) NULL,
    [SenderCertificate] nvarchar(max) NULL,
    [RevieverCertificate] nvarchar(max) NULL,
    [UploadExportDrugUri] nvarchar(max) NULL,
    [CertificatePws] nvarchar(max) NULL,
    [Remark] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_UserCounting] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TaskNo] nvarchar(max) NULL,
    [UserCode] nvarchar(max) NULL,
    [AMount] int NULL,
    [AddOn] datetime NULL
)
GO

CREATE TABLE [TRC_Users] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserCode] nvarchar(max) NULL,
    [UserName] nvarchar(max) NULL,
    [Enabled] int NULL
)
GO

CREATE TABLE [Trc_WarnSet] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TypeNo] nvarchar(max) NULL,
    [RID] nvarchar(max) NULL,
    [RCode] nvarchar(max) NULL,
    [Status] int NULL,
    [WarnCount] int NULL,
    [ApplyQCount] int NULL,
    [Flag_Delete] bit NULL,
    [AddOn] datetime NULL,
    [AddBy] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_WorkLine] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LineNo] nvarchar(max) NULL,
    [LineName] nvarchar(max) NULL,
    [LineManager] nvarchar(max) NULL,
    [Remark] nvarchar(max) NULL,
    [ParentLineNo] nvarchar(max) NULL,
    [State] int NULL,
    [ProcessNo] nvarchar(max) NULL,
    [Level] int NULL,
    [OrgID] int NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [MTask] bit NULL,
    [CompanyId] nvarchar(max) NULL,
    [DepartmentId] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_WorkTask] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TaskNo] nvarchar(max) NULL,
    [OrderNo] nvarchar(max) NULL,
    [ProductId] nvarchar(max) NULL,
    [ProductOdd] nvarchar(max) NULL,
    [SAPProductCode] nvarchar(max) NULL,
    [TypeNo] nvarchar(max) NULL,
    [PackSpecNo] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [TaskCount] int NULL,
    [PlanCount] int NULL,
    [FinishCount] int NULL,
    [DiscartCount] int NULL,
    [BatchNo] nvarchar(max) NULL,
    [SubBatchNo] nvarchar(max) NULL,
    [ChargeBy] nvarchar(max) NULL,
    [WorkGroup] nvarchar(max) NULL,
    [Status] int NULL,
    [BeginOn] datetime NULL,
    [EndOn] datetime NULL,
    [ProductOn] datetime NULL,
    [OverdueDate] nvarchar(max) NULL,
    [Remark] nvarchar(max) NULL,
    [AuditBy] nvarchar(max) NULL,
    [AuditOn] datetime NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0,
    [ExportCount] int NULL,
    [PkgLayerAction] nvarchar(max) NULL,
    [CheckCount] int NULL,
    [SchemaID] int NULL,
    [TaskType] int NULL,
    [lb_Product] nvarchar(max) NULL,
    [lb_ProductOn] nvarchar(max) NULL,
    [Source] int NULL,
    [lb_Overdue] nvarchar(max) NULL,
    [E1] nvarchar(max) NULL,
    [E2] nvarchar(max) NULL,
    [E3] nvarchar(max) NULL,
    [E4] nvarchar(max) NULL,
    [E5] nvarchar(max) NULL,
    [test] int NULL,
    [Test2] nvarchar(max) NULL,
    [WorkLineNo] nvarchar(max) NULL
)
GO

CREATE TABLE [TRC_WorkTaskLog] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TaskNo] nvarchar(max) NULL,
    [ActionType] nvarchar(max) NULL,
    [ActionDescription] nvarchar(max) NULL,
    [AcrionCount] int NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [AddOnN] nvarchar(max) NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0
)
GO

CREATE TABLE [TRC_WorkTask_Line] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TaskNo] nvarchar(max) NULL,
    [LineNo] nvarchar(max) NULL,
    [FlagDelete] int NULL DEFAULT 0
)
GO

CREATE TABLE [Trc_WorkTask_PackSet] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TaskNo] nvarchar(max) NULL,
    [ProductId] int NULL,
    [ProductNo] nvarchar(max) NULL,
    [TypeNo] nvarchar(max) NULL,
    [ProductName] nvarchar(max) NULL,
    [Count] int NULL,
    [Level] int NULL,
    [BatchNo] nvarchar(max) NULL,
    [ProductOn] datetime NULL,
    [Overdudate] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL
)
GO

CREATE TABLE [WMS_ConvertLogs] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [BillType] nvarchar(max) NULL,
    [FileName] nvarchar(max) NULL,
    [Count] int NULL,
    [Source] nvarchar(max) NULL,
    [TaskTime] datetime NULL,
    [Message] nvarchar(max) NULL,
    [Status] int NULL,
    [ResultBillNo] nvarchar(max) NULL,
    [ExcelPath] nvarchar(max) NULL,
    [IsAgain] int NULL,
    [Company] nvarchar(max) NULL,
    [Remark] nvarchar(max) NULL,
    [AddBy] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [FlagDelete] int NULL DEFAULT 0
)
GO

CREATE TABLE [WMS_Inv] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [InvNo] nvarchar(50) NOT NULL UNIQUE,
    [PO] nvarchar(max) NULL,
    [InvType] int NULL,
    [SourceCode] nvarchar(max) NULL,
    [Manufacture] nvarchar(max) NULL,
    [Sender] nvarchar(max) NULL,
    [Reciever] nvarchar(max) NULL,
    [ShippingNo] nvarchar(max) NULL,
    [ShippingOn] datetime NULL,
    [ShippingType] nvarchar(max) NULL,
    [Desadv] nvarchar(max) NULL,
    [Status] int NULL,
    [DepartmentId] nvarchar(max) NULL,
    [CompanyId] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [AddBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [DeleteOn] datetime NULL,
    [DeleteBy] nvarchar(max) NULL,
    [IsDeleted] bit NULL DEFAULT 0,
    [Quantity] int NULL
)
GO

CREATE TABLE [WMS_InvDetail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [InvNo] nvarchar(max) NULL,
    [ProductNo] nvarchar(max) NULL,
    [BatchNo] nvarchar(max) NULL,
    [Count] int NULL,
    [PlanCount] int NULL,
    [BaseCount] int NULL,
    [NoScan] int NULL,
    [AddOn] datetime NULL,
    [PO] nvarchar(max) NULL,
    [PRCode] nvarchar(max) NULL,
    [Voucher] nvarchar(max) NULL
)
GO

CREATE TABLE [WMS_InvDetailObj] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [InvDetailID] int NULL,
    [InvNo] nvarchar(max) NULL,
    [JCode] nvarchar(max) NULL,
    [ParentJCode] nvarchar(max) NULL,
    [Level] int NULL,
    [AddOn] datetime NULL
)
GO

CREATE TABLE [WMS_Inv_ScanIn] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [InvDetailID] int NULL,
    [InvNo] nvarchar(max) NULL,
    [JCode] nvarchar(max) NULL,
    [ScanType] int NULL,
    [AddOn] datetime NULL,
    [Level] int NULL,
    [BaseCount] int NULL,
    [PackCount] int NULL
)
GO

CREATE TABLE [WMS_Rec] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RecNo] nvarchar(50) NOT NULL UNIQUE,
    [PO] nvarchar(max) NULL,
    [RecType] int NULL,
    [SourceCode] nvarchar(max) NULL,
    [Manufacture] nvarchar(max) NULL,
    [Sender] nvarchar(max) NULL,
    [Reciever] nvarchar(max) NULL,
    [ShippingNo] nvarchar(max) NULL,
    [ShippingOn] datetime NULL,
    [ShippingType] nvarchar(max) NULL,
    [Status] int NULL,
    [CompanyId] nvarchar(max) NULL,
    [DepartmentId] nvarchar(max) NULL,
    [AddOn] datetime NULL,
    [AddBy] nvarchar(max) NULL,
    [EditOn] datetime NULL,
    [EditBy] nvarchar(max) NULL,
    [DeleteOn] datetime NULL,
    [DeleteBy] nvarchar(max) NULL,
    [IsDeleted] bit NULL DEFAULT 0,
    [Quantity] int NULL
)
GO

CREATE TABLE [WMS_RecDetail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RecNo] nvarchar(max) NULL,
    [ProductNo] nvarchar(max) NULL,
    [BatchNo] nvarchar(max) NULL,
    [Count] int NULL,
    [PlanCount] int NULL,
    [BaseCount] int NULL,
    [AddOn] datetime NULL
)
GO

CREATE TABLE [WMS_RecDetailObj] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RecDetailID] int NULL,
    [RecNo] nvarchar(max) NULL,
    [JCode] nvarchar(max) NULL,
    [ParentJCode] nvarchar(max) NULL,
    [Level] int NULL,
    [AddOn] datetime NULL
)
GO

CREATE TABLE [WMS_Rec_ScanIn] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RecDetailID] int NULL,
    [RecNo] nvarchar(max) NULL,
    [JCode] nvarchar(max) NULL,
    [ScanType] int NULL,
    [AddOn] datetime NULL,
    [Level] int NULL,
    [BaseCount] int NULL,
    [PackCount] int NULL
)
GO


-- Tables that only the SQL names.
CREATE TABLE [TRC_WorkTask_Extend] (
    [TaskNo] nvarchar(50) NOT NULL,
    [ExtendName] nvarchar(100) NOT NULL,
    [ExtendValue] nvarchar(max) NULL,
    [IsDisplay] bit NULL,
    PRIMARY KEY ([TaskNo], [ExtendName])
)
GO

CREATE TABLE [TRC_TaskOrder_Extend] (
    [OrderNo] nvarchar(50) NOT NULL,
    [ExtendName] nvarchar(100) NOT NULL,
    [ExtendValue] nvarchar(max) NULL,
    [IsDisplay] bit NULL,
    PRIMARY KEY ([OrderNo], [ExtendName])
)
GO

-- Codes taken out of a task, with why.
CREATE TABLE [Trc_RemoveReport] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TaskNo] nvarchar(50) NULL,
    [JCode] nvarchar(100) NULL,
    [Reason] nvarchar(max) NULL,
    [AddBy] nvarchar(50) NULL,
    [AddOn] datetime NULL
)
GO

-- The stock of finished tasks waiting for the ERP to take it (Usp_SendInvInfoByTask).
CREATE TABLE [Trc_ERP_SendInvInfo] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TaskNo] nvarchar(50) NULL,
    [TypeNo] nvarchar(50) NULL,
    [BatchNo] nvarchar(50) NULL,
    [Quantity] int NULL,
    [SendOn] datetime NULL
)
GO

-- Views of the KPI and report grids.
CREATE VIEW [uv_Trc_WorkBox_KPI] AS
SELECT w.TaskNo AS 任务号, p.ProductName AS 产品名称, w.BatchNo AS 批次号, l.LineName AS 产线名称,
       w.ProductOn AS 生产日期, w.WorkGroup AS 班组,
       (SELECT COUNT(*) FROM TRC_TrackCode_Export e WHERE e.TaskNo = w.TaskNo AND e.ParentJCode IS NULL) AS 箱数,
       w.FinishCount AS 完成数
FROM TRC_WorkTask w
LEFT JOIN TRC_Product p ON p.ID = w.ProductId
LEFT JOIN TRC_WorkTask_Line tl ON tl.TaskNo = w.TaskNo
LEFT JOIN TRC_WorkLine l ON l.[LineNo] = tl.[LineNo]
WHERE w.FlagDelete = 0
GO

CREATE VIEW [uv_Trc_WorkBoxProSum_KPI] AS
SELECT w.TaskNo AS 任务号, w.SAPProductCode AS SAP产品编码, p.ProductName AS 产品名称, w.BatchNo AS 批次号,
       l.LineName AS 产线名称, w.ProductOn AS 生产日期,
       (SELECT COUNT(*) FROM TRC_TrackCode_Export e WHERE e.TaskNo = w.TaskNo AND e.[Level] = 1) AS 数量
FROM TRC_WorkTask w
LEFT JOIN TRC_Product p ON p.ID = w.ProductId
LEFT JOIN TRC_WorkTask_Line tl ON tl.TaskNo = w.TaskNo
LEFT JOIN TRC_WorkLine l ON l.[LineNo] = tl.[LineNo]
WHERE w.FlagDelete = 0
GO

CREATE VIEW [v_Trc_CheckRecord_Report] AS
SELECT w.TaskNo AS 任务号, p.ProductName AS 产品名称, w.BatchNo AS 批次号, l.LineName AS 产线名称,
       w.WorkGroup AS 班组, e.JCode AS 追溯码, e.[Level] AS 级别, e.EditOn AS 校验时间
FROM TRC_TrackCode_Export e
JOIN TRC_WorkTask w ON w.TaskNo = e.TaskNo
LEFT JOIN TRC_Product p ON p.ID = w.ProductId
LEFT JOIN TRC_WorkTask_Line tl ON tl.TaskNo = w.TaskNo
LEFT JOIN TRC_WorkLine l ON l.[LineNo] = tl.[LineNo]
GO

-- The line client's action on a task: its new status, who and when.
CREATE PROCEDURE usp_WorkTask_Action
    @TaskNo nvarchar(50),
    @status int,
    @user nvarchar(50)
AS
BEGIN
    UPDATE TRC_WorkTask SET Status = @status, EditBy = @user, EditOn = GETDATE() WHERE TaskNo = @TaskNo;
    IF @status = 4
        UPDATE TRC_WorkTask SET EndOn = GETDATE() WHERE TaskNo = @TaskNo;
END
GO

-- A task sent back for rework: returned (status 3) with nothing finished.
CREATE PROCEDURE usp_WorkTask_Reset
    @taskNo nvarchar(50),
    @user nvarchar(50),
    @AssociateType nvarchar(10) = '0'
AS
BEGIN
    UPDATE TRC_WorkTask SET Status = 3, FinishCount = 0, EditBy = @user, EditOn = GETDATE() WHERE TaskNo = @taskNo;
END
GO

-- Merges task @taskID2 into task @taskID1 (by Id): its codes move over and it is flagged deleted.
CREATE PROCEDURE usp_WorkTaskCombo
    @taskID1 int,
    @taskID2 int
AS
BEGIN
    DECLARE @taskNo1 nvarchar(50), @taskNo2 nvarchar(50);
    SELECT @taskNo1 = TaskNo FROM TRC_WorkTask WHERE ID = @taskID1;
    SELECT @taskNo2 = TaskNo FROM TRC_WorkTask WHERE ID = @taskID2;
    UPDATE TRC_TrackCode_Export SET TaskNo = @taskNo1 WHERE TaskNo = @taskNo2;
    UPDATE TRC_TrackCode SET TaskNo = @taskNo1 WHERE TaskNo = @taskNo2;
    UPDATE TRC_WorkTask SET FlagDelete = 1 WHERE ID = @taskID2;
END
GO

-- Replaces a packed code by a new one, keeping its place and its children; answers with a message.
CREATE PROCEDURE usp_DataFix_PackCodeReplace_1
    @Jcode1 nvarchar(100),
    @Jcode2 nvarchar(100),
    @TaskStatus int,
    @operator nvarchar(50)
AS
BEGIN
    IF NOT EXISTS (SELECT 1 FROM TRC_TrackCode_Export WHERE JCode = @Jcode1)
    BEGIN
        SELECT '原码不存在' AS Result;
        RETURN;
    END
    IF EXISTS (SELECT 1 FROM TRC_TrackCode_Export WHERE JCode = @Jcode2)
    BEGIN
        SELECT '新码已使用' AS Result;
        RETURN;
    END
    UPDATE TRC_TrackCode_Export SET JCode = @Jcode2, EditBy = @operator, EditOn = GETDATE() WHERE JCode = @Jcode1;
    UPDATE TRC_TrackCode_Export SET ParentJCode = @Jcode2 WHERE ParentJCode = @Jcode1;
    SELECT '替换成功' AS Result;
END
GO

-- Releases a code from its parent; scope 1 also releases the codes packed in it.
CREATE PROCEDURE usp_TrackCodeExport_Relive
    @scope nvarchar(10),
    @jcode nvarchar(100),
    @operator nvarchar(50)
AS
BEGIN
    UPDATE TRC_TrackCode_Export SET ParentJCode = NULL, EditBy = @operator, EditOn = GETDATE() WHERE JCode = @jcode AND ParentJCode IS NOT NULL;
    IF @scope = '1'
        UPDATE TRC_TrackCode_Export SET ParentJCode = NULL, EditBy = @operator, EditOn = GETDATE() WHERE ParentJCode = @jcode;
END
GO

-- Cancels loose packing (PackFlag 1): of the listed codes, or of every code of task @c when @i is 1.
CREATE PROCEDURE Usp_TrackCodeCB
    @i bit,
    @c nvarchar(max)
AS
BEGIN
    IF @i = 1
        UPDATE TRC_TrackCode SET PackFlag = 0 WHERE PackFlag = 1 AND TaskNo = @c;
    ELSE
        UPDATE TRC_TrackCode SET PackFlag = 0 WHERE PackFlag = 1 AND CHARINDEX(',' + JCode + ',', ',' + @c + ',') > 0;
END
GO

-- Puts a task's finished stock (its single codes) where the ERP takes it.
CREATE PROCEDURE Usp_SendInvInfoByTask
    @TaskNo nvarchar(50)
AS
BEGIN
    INSERT INTO Trc_ERP_SendInvInfo (TaskNo, TypeNo, BatchNo, Quantity, SendOn)
    SELECT w.TaskNo, w.TypeNo, w.BatchNo, (SELECT COUNT(*) FROM TRC_TrackCode_Export e WHERE e.TaskNo = w.TaskNo AND e.[Level] = 1), GETDATE()
    FROM TRC_WorkTask w WHERE w.TaskNo = @TaskNo;
END
GO

-- Export codes with the batch of their task.
CREATE VIEW [uv_ExportTrackCode] AS
SELECT e.JCode, e.[Level], e.ParentJCode, e.PackFlag, e.TaskNo, e.TaskNo1, w.BatchNo
FROM TRC_TrackCode_Export e
JOIN TRC_WorkTask w ON w.TaskNo = e.TaskNo
GO

-- The single codes a box holds, at any depth below it.
CREATE FUNCTION dbo.GetBoxRealSize (@JCode nvarchar(100))
RETURNS int
AS
BEGIN
    RETURN (SELECT COUNT(*) FROM TRC_TrackCode_Export c
            WHERE c.[Level] = 1 AND (c.ParentJCode = @JCode
               OR c.ParentJCode IN (SELECT b.JCode FROM TRC_TrackCode_Export b WHERE b.ParentJCode = @JCode)
               OR c.ParentJCode IN (SELECT b.JCode FROM TRC_TrackCode_Export b JOIN TRC_TrackCode_Export a ON b.ParentJCode = a.JCode WHERE a.ParentJCode = @JCode)));
END
GO

-- A pack spec's cascade as the count each level holds of the one below, e.g. 1:10:100 gives 1:10:10.
CREATE FUNCTION dbo.fn_TransCascadFromLanberaToJalberio (@PackSpecNo nvarchar(50))
RETURNS nvarchar(200)
AS
BEGIN
    DECLARE @cascade nvarchar(200) = '1', @level int = 1, @levels int, @count int;
    SELECT @levels = LevelCount FROM TRC_PackSpec WHERE PackSpecNo = @PackSpecNo;
    IF @levels IS NULL
        RETURN NULL;
    WHILE @level < @levels
    BEGIN
        SET @count = NULL;
        SELECT @count = [Count] FROM TRC_PackSpec_Detail WHERE PackSpecNo = @PackSpecNo AND [Level] = @level;
        SET @cascade = CONCAT(@cascade, ':', ISNULL(@count, 1));
        SET @level = @level + 1;
    END
    RETURN @cascade;
END
GO

-- A task's own codes (not those mixed in from other tasks), parents first; with @filterValue only the listed codes
-- and what is packed in them.
CREATE PROCEDURE usp_TrackCode_Export_CITIC
    @taskNo nvarchar(50),
    @user nvarchar(50),
    @filterValue nvarchar(max) = ''
AS
BEGIN
    SELECT JCode, BoxNo, [Level], ParentJCode, AppendCode, PackFlag, BatchNum1, BatchNum2, SN
    FROM TRC_TrackCode_Export
    WHERE TaskNo = @taskNo AND (TaskNo1 IS NULL OR TaskNo1 = TaskNo)
      AND (ISNULL(@filterValue, '') = ''
           OR CHARINDEX(',' + JCode + ',', ',' + @filterValue + ',') > 0
           OR CHARINDEX(',' + ParentJCode + ',', ',' + @filterValue + ',') > 0
           OR ParentJCode IN (SELECT b.JCode FROM TRC_TrackCode_Export b WHERE b.TaskNo = @taskNo AND CHARINDEX(',' + b.ParentJCode + ',', ',' + @filterValue + ',') > 0))
    ORDER BY [Level] DESC, JCode;
END
GO

-- Codes packed in this task that were made by another task (TaskNo1).
CREATE PROCEDURE usp_TrackCode_Export_Mixed
    @taskNo nvarchar(50)
AS
BEGIN
    SELECT TaskNo1, JCode, [Level], ParentJCode, PackFlag, AppendCode, BatchNum1, BatchNum2
    FROM TRC_TrackCode_Export
    WHERE TaskNo = @taskNo AND TaskNo1 IS NOT NULL AND TaskNo1 <> TaskNo
    ORDER BY [Level] DESC, JCode;
END
GO

-- The codes of a task (or one code of it) with their state; type 1 cancels that state (Status 0).
CREATE PROCEDURE usp_TrackCode_CancleState
    @TaskNo nvarchar(50),
    @jCode nvarchar(100) = '',
    @BatchNo nvarchar(50) = '',
    @Type nvarchar(10) = '0'
AS
BEGIN
    SELECT JCode, [Level], ParentJCode, Status
    FROM TRC_TrackCode_Export
    WHERE TaskNo = @TaskNo AND (ISNULL(@jCode, '') = '' OR JCode = @jCode) AND Status <> 0;
    IF @Type = '1'
        UPDATE TRC_TrackCode_Export SET Status = 0, EditOn = GETDATE()
        WHERE TaskNo = @TaskNo AND (ISNULL(@jCode, '') = '' OR JCode = @jCode) AND Status <> 0;
END
GO

-- Code association; action 5 replaces a packed code by an unused one, which takes @Status.
CREATE PROCEDURE usp_TrackCodeAssociate
    @Action int,
    @Status int,
    @JCode nvarchar(100),
    @NewJCode nvarchar(100),
    @Remark nvarchar(200) = ''
AS
BEGIN
    IF @Action = 5
    BEGIN
        UPDATE TRC_TrackCode_Export SET JCode = @NewJCode, EditOn = GETDATE() WHERE JCode = @JCode;
        UPDATE TRC_TrackCode_Export SET ParentJCode = @NewJCode WHERE ParentJCode = @JCode;
        UPDATE TRC_TrackCode SET Status = @Status WHERE JCode = @NewJCode;
    END
END
GO

-- The code rows of a task's report.
CREATE PROCEDURE usp_TaskReportData
    @TaskNo nvarchar(50)
AS
BEGIN
    SELECT w.TaskNo, p.ProductName, e.RCode, p.Spec, p.SourceCode, w.BatchNo, w.ProductOdd, w.ProductOn, w.Remark, w.OverdueDate,
           e.JCode, e.ParentJCode, e.Status, e.AddOn, e.EditOn
    FROM TRC_TrackCode_Export e
    JOIN TRC_WorkTask w ON w.TaskNo = e.TaskNo
    LEFT JOIN TRC_Product p ON p.ID = w.ProductId
    WHERE e.TaskNo = @TaskNo
    ORDER BY e.[Level] DESC, e.JCode;
END
GO

-- The code rows of a task's report in the customer's columns.
CREATE PROCEDURE usp_TaskReportData_RENRIZA
    @TaskNo nvarchar(50)
AS
BEGIN
    SELECT p.ContactNo AS Customer_Code, '' AS Peer_Number, p.ProductNo AS Product_Number, p.TypeNo AS Custom_Product_Number,
           w.BatchNo AS Batch_Number, e.SN AS Serial_Number, p.Spec, w.ProductOn, w.OverdueDate, w.TaskCount AS Order_Number,
           p.AuthorizedNo AS Registration_Number, '' AS Arrival_Date, '' AS ysjl, '' AS Label_Part_Number, '' AS Specification_Version,
           w.OrderNo AS Order_No, '' AS Invoice_No, e.JCode, e.ParentJCode, e.[Level], e.Status
    FROM TRC_TrackCode_Export e
    JOIN TRC_WorkTask w ON w.TaskNo = e.TaskNo
    LEFT JOIN TRC_Product p ON p.ID = w.ProductId
    WHERE e.TaskNo = @TaskNo
    ORDER BY e.[Level] DESC, e.JCode;
END
GO

-- The tasks as the production-line client loads them (WorkTaskServiceInstance.LoadTaskes → E9_WorkTask).
CREATE VIEW [uv_worktask] AS
SELECT w.TaskNo, w.OrderNo, w.TypeNo, p.ProductName, w.BatchNo, w.PackSpecNo, s.PackageCascade, tl.[LineNo], l.LineName,
       w.Status, w.PlanCount, w.FinishCount, w.ProductOn, w.OverdueDate, w.AddOn
FROM TRC_WorkTask w
LEFT JOIN TRC_Product p ON p.ID = w.ProductId
LEFT JOIN TRC_PackSpec s ON s.PackSpecNo = w.PackSpecNo
LEFT JOIN TRC_WorkTask_Line tl ON tl.TaskNo = w.TaskNo
LEFT JOIN TRC_WorkLine l ON l.[LineNo] = tl.[LineNo]
WHERE w.FlagDelete = 0
GO

-- Extra values of a code (E1: its weight).
CREATE TABLE [Trc_TrackCode_Extend] (
    [JCode] nvarchar(100) NOT NULL PRIMARY KEY,
    [E1] nvarchar(max) NULL
)
GO

-- Codes received from the HUAXI UDI system (appSetting IsHUAXIUDIUpload): looked up by code, and counted as stock.
CREATE TABLE [Trc_TrackCode_FromHuaxi] (
    [Code] nvarchar(100) NULL,
    [Level] int NULL,
    [TaskNo] nvarchar(50) NULL
)
GO

CREATE TABLE [Trc_TrackCode_FromJalberio] (
    [Code] nvarchar(100) NULL,
    [Level] int NULL
)
GO

-- Codes per resource code (RID) and state: S0..S8 the codes of TRC_TrackCode by Status, S11 imported codes not yet
-- used, S12 codes packed into tasks (usp_FreshTrackCodeCounting).
CREATE TABLE [TRC_TrackCode_Counting] (
    [RID] int NOT NULL PRIMARY KEY,
    [S0] int NULL, [S1] int NULL, [S2] int NULL, [S3] int NULL, [S4] int NULL, [S5] int NULL, [S6] int NULL,
    [S7] int NULL, [S8] int NULL, [S11] int NULL, [S12] int NULL
)
GO

CREATE VIEW [uv_TrackCode_Counting] AS
SELECT c.ContactName AS 品牌商, c.ContactNo AS 品牌商编号, p.ProductName AS 产品名称, r.RCode AS 资源码, r.[Level] AS 包装级别,
       n.S1 + n.S11 AS 可用合计,
       n.S0 + n.S1 + n.S2 + n.S3 + n.S4 + n.S5 + n.S6 + n.S7 + n.S8 + n.S11 + n.S12 AS 总量
FROM TRC_TrackCode_Counting n
JOIN TRC_Product_RCode r ON r.ID = n.RID
LEFT JOIN TRC_Product p ON p.TypeNo = r.TypeNo
LEFT JOIN Trc_Contact c ON c.ContactNo = p.ContactNo
GO

CREATE PROCEDURE usp_FreshTrackCodeCounting
AS
BEGIN
    DELETE FROM TRC_TrackCode_Counting;
    INSERT INTO TRC_TrackCode_Counting (RID, S0, S1, S2, S3, S4, S5, S6, S7, S8, S11, S12)
    SELECT r.ID,
           (SELECT COUNT(*) FROM TRC_TrackCode t WHERE t.RID = r.ID AND t.Status = 0),
           (SELECT COUNT(*) FROM TRC_TrackCode t WHERE t.RID = r.ID AND t.Status = 1),
           (SELECT COUNT(*) FROM TRC_TrackCode t WHERE t.RID = r.ID AND t.Status = 2),
           (SELECT COUNT(*) FROM TRC_TrackCode t WHERE t.RID = r.ID AND t.Status = 3),
           (SELECT COUNT(*) FROM TRC_TrackCode t WHERE t.RID = r.ID AND t.Status = 4),
           (SELECT COUNT(*) FROM TRC_TrackCode t WHERE t.RID = r.ID AND t.Status = 5),
           (SELECT COUNT(*) FROM TRC_TrackCode t WHERE t.RID = r.ID AND t.Status = 6),
           (SELECT COUNT(*) FROM TRC_TrackCode t WHERE t.RID = r.ID AND t.Status = 7),
           (SELECT COUNT(*) FROM TRC_TrackCode t WHERE t.RID = r.ID AND t.Status = 8),
           (SELECT COUNT(*) FROM TRC_TrackCode_Import i WHERE i.RID = r.ID AND ISNULL(i.Status, 0) = 0),
           (SELECT COUNT(*) FROM TRC_TrackCode_Export e WHERE e.RID = r.ID)
    FROM TRC_Product_RCode r;
END
GO

-- The SN pool of each resource code: imported (Count), used, abandoned, sampled, and the size of the last import.
CREATE TABLE [Trc_Sta_JCode] (
    [RCode] nvarchar(100) NOT NULL PRIMARY KEY,
    [Count] int NULL,
    [Consume] int NULL,
    [Abandoned] int NULL,
    [Exampling] int NULL,
    [LastImportCount] int NULL
)
GO

-- The SNs of one uploaded file on their way into TRC_TrackCode_Import.
CREATE TABLE [TRC_Tmp] (
    [PackCode] nvarchar(200) NULL
)
GO

CREATE PROCEDURE usp_TrackCode_BeforeImport
AS
BEGIN
    DELETE FROM TRC_Tmp;
END
GO

-- The staged SNs become imported codes of the resource code, skipping any already there.
CREATE PROCEDURE USP_TrackCode_Import
    @ProductID nvarchar(20),
    @RCode nvarchar(100),
    @Level nvarchar(10),
    @BatchNo nvarchar(50),
    @SNLength nvarchar(10),
    @UserName nvarchar(50)
AS
BEGIN
    INSERT INTO TRC_TrackCode_Import (JCode, [Level], RCode, RID, Status, ImportBatchNo, AddBy, AddOn, FlagDelete)
    SELECT t.PackCode, CAST(@Level AS int), @RCode, (SELECT TOP 1 r.ID FROM TRC_Product_RCode r WHERE r.RCode = @RCode), 0, @BatchNo, @UserName, GETDATE(), 0
    FROM TRC_Tmp t
    WHERE LEN(t.PackCode) = CAST(@SNLength AS int)
      AND NOT EXISTS (SELECT 1 FROM TRC_TrackCode_Import i WHERE i.JCode = t.PackCode AND i.RCode = @RCode);
    DELETE FROM TRC_Tmp;
END
GO

CREATE PROCEDURE usp_TrackCode_Import_Sta
    @rcode nvarchar(100),
    @count int
AS
BEGIN
    IF EXISTS (SELECT 1 FROM Trc_Sta_JCode WHERE RCode = @rcode)
        UPDATE Trc_Sta_JCode SET [Count] = ISNULL([Count], 0) + @count, LastImportCount = @count WHERE RCode = @rcode;
    ELSE
        INSERT INTO Trc_Sta_JCode (RCode, [Count], Consume, Abandoned, Exampling, LastImportCount) VALUES (@rcode, @count, 0, 0, 0, @count);
END
GO

-- Clears the unused imported SNs of a brand owner's products; gives the rows removed.
CREATE PROCEDURE usp_ClearSNByBrand
    @ContactNo nvarchar(50)
AS
BEGIN
    DELETE FROM TRC_TrackCode_Import
    WHERE ISNULL(Status, 0) = 0
      AND RCode IN (SELECT r.RCode FROM TRC_Product_RCode r JOIN TRC_Product p ON p.ID = r.ProductID WHERE p.ContactNo = @ContactNo);
END
GO

-- Display values of codes' states and flags.
CREATE TABLE [APP_Lookup] (
    [LookupID] nvarchar(50) NOT NULL,
    [Code] nvarchar(50) NOT NULL,
    [Value] nvarchar(100) NULL,
    PRIMARY KEY ([LookupID], [Code])
)
GO

-- The states of a checked code and the codes around it, before (IsBeforeCheck 1) and after a check.
CREATE TABLE [Trc_TrackCode_ForCheckState] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CheckOrderNo] nvarchar(50) NULL,
    [CheckJCode] nvarchar(100) NULL,
    [JCode] nvarchar(100) NULL,
    [Level] int NULL,
    [ParentJCode] nvarchar(100) NULL,
    [Status] int NULL,
    [PackFlag] int NULL,
    [IsBeforeCheck] bit NULL,
    [AddOn] datetime NULL
)
GO

CREATE INDEX [index_Trc_TrackCode_ForCheckState_CheckJCode] ON [Trc_TrackCode_ForCheckState] ([CheckJCode])
GO

-- Keeps the state of a checked code, its parent and its children (from the packed codes, else the printed ones).
CREATE PROCEDURE Usp_SaveCheckCodeState
    @JCode nvarchar(100),
    @IsBeforeCheck bit,
    @CheckOrderNo nvarchar(50)
AS
BEGIN
    IF EXISTS (SELECT 1 FROM TRC_TrackCode_Export WHERE JCode = @JCode)
        INSERT INTO Trc_TrackCode_ForCheckState (CheckOrderNo, CheckJCode, JCode, [Level], ParentJCode, Status, PackFlag, IsBeforeCheck, AddOn)
        SELECT @CheckOrderNo, @JCode, e.JCode, e.[Level], e.ParentJCode, e.Status, e.PackFlag, @IsBeforeCheck, GETDATE()
        FROM TRC_TrackCode_Export e
        WHERE e.JCode = @JCode OR e.ParentJCode = @JCode OR e.JCode IN (SELECT p.ParentJCode FROM TRC_TrackCode_Export p WHERE p.JCode = @JCode);
    ELSE
        INSERT INTO Trc_TrackCode_ForCheckState (CheckOrderNo, CheckJCode, JCode, [Level], ParentJCode, Status, PackFlag, IsBeforeCheck, AddOn)
        SELECT @CheckOrderNo, @JCode, t.JCode, t.[Level], t.ParentJCode, t.Status, t.PackFlag, @IsBeforeCheck, GETDATE()
        FROM TRC_TrackCode t
        WHERE t.JCode = @JCode OR t.ParentJCode = @JCode OR t.JCode IN (SELECT p.ParentJCode FROM TRC_TrackCode p WHERE p.JCode = @JCode);
END
GO

-- A packed code replaced by a printed one: the new code takes the old one's place and children; the old one is
-- taken out (Status 3).
CREATE PROCEDURE usp_DataFix_PackCodeReplace
    @Jcode1 nvarchar(100),
    @Jcode2 nvarchar(100)
AS
BEGIN
    UPDATE TRC_TrackCode SET Status = 2, ParentJCode = (SELECT o.ParentJCode FROM TRC_TrackCode_Export o WHERE o.JCode = @Jcode1),
           TaskNo = (SELECT o.TaskNo FROM TRC_TrackCode_Export o WHERE o.JCode = @Jcode1), EditOn = GETDATE()
    WHERE JCode = @Jcode2;
    UPDATE TRC_TrackCode SET Status = 3, EditOn = GETDATE() WHERE JCode = @Jcode1;
    UPDATE TRC_TrackCode_Export SET JCode = @Jcode2, EditOn = GETDATE() WHERE JCode = @Jcode1;
    UPDATE TRC_TrackCode_Export SET ParentJCode = @Jcode2 WHERE ParentJCode = @Jcode1;
END
GO

-- A check order audited: its codes are recorded as taken out of their tasks.
CREATE PROCEDURE usp_TrackCode_CheckOrder
    @CheckNo nvarchar(50)
AS
BEGIN
    INSERT INTO Trc_RemoveReport (TaskNo, JCode, Reason, AddBy, AddOn)
    SELECT d.TaskNo, d.JCode, CONCAT('取检', d.CheckNo), o.CheckBy, GETDATE()
    FROM TRC_CheckOrder_Detail d
    JOIN TRC_CheckOrder o ON o.CheckNo = d.CheckNo
    WHERE d.CheckNo = @CheckNo;
END
GO

-- Runs a query text and gives back its rows.
CREATE PROCEDURE usp_sql2table
    @strSql nvarchar(max)
AS
BEGIN
    EXEC (@strSql);
END
GO

-- The codes of an outbound order (or a receipt) with their product and batch.
CREATE PROCEDURE usp_wms_Inv_Export
    @invNo nvarchar(50)
AS
BEGIN
    SELECT d.InvNo, d.ProductNo, d.BatchNo, o.JCode, o.ParentJCode, o.[Level], o.AddOn
    FROM WMS_InvDetail d JOIN WMS_InvDetailObj o ON o.InvDetailID = d.ID
    WHERE d.InvNo = @invNo
    ORDER BY o.[Level] DESC, o.JCode;
END
GO

CREATE PROCEDURE usp_wms_Rec_Export
    @RecNo nvarchar(50)
AS
BEGIN
    SELECT d.RecNo, d.ProductNo, d.BatchNo, o.JCode, o.ParentJCode, o.[Level], o.AddOn
    FROM WMS_RecDetail d JOIN WMS_RecDetailObj o ON o.RecDetailID = d.ID
    WHERE d.RecNo = @RecNo
    ORDER BY o.[Level] DESC, o.JCode;
END
GO

-- One scan against an order line: scan type 2 takes the code and what it holds off the line, any other puts them on;
-- answers with the single codes now on the line.
CREATE PROCEDURE usp_wms_InvScanObj
    @InvNo nvarchar(50),
    @InvDetailID int,
    @ScanType int,
    @JCode nvarchar(100)
AS
BEGIN
    IF @ScanType = 2
        DELETE FROM WMS_InvDetailObj WHERE InvDetailID = @InvDetailID
            AND (JCode = @JCode OR ParentJCode = @JCode OR ParentJCode IN (SELECT e.JCode FROM TRC_TrackCode_Export e WHERE e.ParentJCode = @JCode));
    ELSE
        INSERT INTO WMS_InvDetailObj (InvDetailID, InvNo, JCode, ParentJCode, [Level], AddOn)
        SELECT @InvDetailID, @InvNo, e.JCode, e.ParentJCode, e.[Level], GETDATE()
        FROM TRC_TrackCode_Export e
        WHERE (e.JCode = @JCode OR e.ParentJCode = @JCode OR e.ParentJCode IN (SELECT c.JCode FROM TRC_TrackCode_Export c WHERE c.ParentJCode = @JCode))
          AND NOT EXISTS (SELECT 1 FROM WMS_InvDetailObj o WHERE o.InvDetailID = @InvDetailID AND o.JCode = e.JCode);
    SELECT COUNT(*) AS [count] FROM WMS_InvDetailObj WHERE InvDetailID = @InvDetailID AND [Level] = 1;
END
GO

CREATE PROCEDURE usp_wms_RecScanObj
    @RecNo nvarchar(50),
    @RecDetailID int,
    @ScanType int,
    @JCode nvarchar(100)
AS
BEGIN
    IF @ScanType = 2
        DELETE FROM WMS_RecDetailObj WHERE RecDetailID = @RecDetailID
            AND (JCode = @JCode OR ParentJCode = @JCode OR ParentJCode IN (SELECT e.JCode FROM TRC_TrackCode_Export e WHERE e.ParentJCode = @JCode));
    ELSE
        INSERT INTO WMS_RecDetailObj (RecDetailID, RecNo, JCode, ParentJCode, [Level], AddOn)
        SELECT @RecDetailID, @RecNo, e.JCode, e.ParentJCode, e.[Level], GETDATE()
        FROM TRC_TrackCode_Export e
        WHERE (e.JCode = @JCode OR e.ParentJCode = @JCode OR e.ParentJCode IN (SELECT c.JCode FROM TRC_TrackCode_Export c WHERE c.ParentJCode = @JCode))
          AND NOT EXISTS (SELECT 1 FROM WMS_RecDetailObj o WHERE o.RecDetailID = @RecDetailID AND o.JCode = e.JCode);
    SELECT COUNT(*) AS [count] FROM WMS_RecDetailObj WHERE RecDetailID = @RecDetailID AND [Level] = 1;
END
GO

-- Packs the listed codes (comma list) into a parent; answers with the codes the parent now holds.
CREATE PROCEDURE usp_wms_PackageGroup
    @ParentJCode nvarchar(100),
    @JCode nvarchar(max)
AS
BEGIN
    UPDATE TRC_TrackCode_Export SET ParentJCode = @ParentJCode, EditOn = GETDATE()
    WHERE CHARINDEX(',' + JCode + ',', ',' + @JCode + ',') > 0;
    SELECT COUNT(*) AS [count] FROM TRC_TrackCode_Export WHERE ParentJCode = @ParentJCode;
END
GO

-- A new code takes a packed code's place; answers with the codes moved (itself and what it holds).
CREATE PROCEDURE usp_wms_PackageReplace
    @JCode nvarchar(100),
    @NewJCode nvarchar(100)
AS
BEGIN
    UPDATE TRC_TrackCode_Export SET JCode = @NewJCode, EditOn = GETDATE() WHERE JCode = @JCode;
    UPDATE TRC_TrackCode_Export SET ParentJCode = @NewJCode WHERE ParentJCode = @JCode;
    SELECT COUNT(*) AS [count] FROM TRC_TrackCode_Export WHERE JCode = @NewJCode OR ParentJCode = @NewJCode;
END
GO

-- Unpacks a code; answers with the codes released.
CREATE PROCEDURE usp_wms_PackageCancel
    @JCode nvarchar(100)
AS
BEGIN
    DECLARE @count int;
    SELECT @count = COUNT(*) FROM TRC_TrackCode_Export WHERE ParentJCode = @JCode;
    UPDATE TRC_TrackCode_Export SET ParentJCode = NULL, EditOn = GETDATE() WHERE ParentJCode = @JCode;
    SELECT @count AS [count];
END
GO

-- The lines of an outbound order with their product and the single codes scanned on them.
CREATE VIEW [uv_InvDetail] AS
SELECT d.ID, d.InvNo, d.ProductNo, p.ProductName, d.BatchNo, d.PlanCount,
       (SELECT COUNT(*) FROM WMS_InvDetailObj o WHERE o.InvDetailID = d.ID AND o.[Level] = 1) AS ScanCount
FROM WMS_InvDetail d
LEFT JOIN TRC_Product p ON p.TypeNo = d.ProductNo
GO

-- The products of each line.
CREATE VIEW [uv_Trc_LineProduct] AS
SELECT l.[LineNo] AS 生产线编号, w.LineName AS 生产线名称, l.TypeNo AS 子类编码, p.ProductName AS 产品名称, p.SourceCode AS ERP产品编码, l.ProdSpeed AS 速度
FROM TRC_Line_Product l
LEFT JOIN TRC_WorkLine w ON w.[LineNo] = l.[LineNo]
LEFT JOIN TRC_Product p ON p.ID = l.ProductID
GO

-- The single codes already exported for a TD/UDI upload: of the task (by number or batch) or of the outbound order.
CREATE FUNCTION dbo.fn_GetSNExportCount (@DocType nvarchar(50), @BatchNo nvarchar(50), @ProductNo nvarchar(50), @InvNo nvarchar(50))
RETURNS int
AS
BEGIN
    IF ISNULL(@InvNo, '') <> ''
        RETURN (SELECT COUNT(*) FROM WMS_InvDetailObj o WHERE o.InvNo = @InvNo AND o.[Level] = 1);
    RETURN (SELECT COUNT(*) FROM TRC_TrackCode_Export e JOIN TRC_WorkTask w ON w.TaskNo = e.TaskNo
            WHERE (w.TaskNo = @BatchNo OR w.BatchNo = @BatchNo) AND e.[Level] = 1);
END
GO

-- Moves one batch of a product download (TRC_ProductBll.BatchAddProductInfo) from the temp tables into the real tables:
-- products known by their type number and codes known by their resource code are updated, the others added (a new code
-- belongs to the product of its type number); then the batch's staged rows are deleted.
CREATE PROCEDURE Usp_TransTempDownloadProductInfo
    @OperationBatch varchar(100)
AS
BEGIN
    UPDATE p SET
        ProductNo = t.ProductNo, ProdType = t.ProdType, Spec = t.Spec, ProductName = t.ProductName,
        AuthorizedNo = t.AuthorizedNo, PackageSpec = t.PackageSpec, PackUnit = t.PackUnit, Remark = t.Remark,
        Status = t.Status, CITICVersion = t.CITICVersion, EditBy = t.EditBy, EditOn = t.EditOn,
        FlagDelete = t.FlagDelete, ComeFrom = t.ComeFrom, PhysicDetailType = t.PhysicDetailType,
        SourceCode = t.SourceCode, ValidityTerm = t.ValidityTerm, WeighStart = t.WeighStart,
        WeighEnd = t.WeighEnd, ProductCategory = t.ProductCategory, TotalContent = t.TotalContent,
        StandardNo = t.StandardNo, ValidUntil = t.ValidUntil, Toxicity = t.Toxicity,
        PesticideProduceType = t.PesticideProduceType, ImageUrl = t.ImageUrl, ContactNo = t.ContactNo,
        CountryDrugCode = t.CountryDrugCode, CountryDrugCodeType = t.CountryDrugCodeType, Print1 = t.Print1,
        Print2 = t.Print2, Print3 = t.Print3, Print4 = t.Print4
    FROM TRC_Product p
    INNER JOIN TRC_Product_DownLoadTemp t ON t.TypeNo = p.TypeNo AND t.OperationBatch = @OperationBatch
    WHERE p.TypeNo IN (SELECT TypeNo FROM TRC_Product_DownLoadTemp WHERE OperationBatch = @OperationBatch);
    INSERT INTO TRC_Product (
        TypeNo, ProductNo, ProdType, Spec, ProductName, AuthorizedNo, PackageSpec, PackUnit, Remark, Status,
        CITICVersion, AddBy, AddOn, EditBy, EditOn, FlagDelete, ComeFrom, PhysicDetailType, SourceCode,
        ValidityTerm, WeighStart, WeighEnd, ProductCategory, TotalContent, StandardNo, ValidUntil, Toxicity,
        PesticideProduceType, ImageUrl, ContactNo, CountryDrugCode, CountryDrugCodeType, Print1, Print2,
        Print3, Print4)
    SELECT
        t.TypeNo, t.ProductNo, t.ProdType, t.Spec, t.ProductName, t.AuthorizedNo, t.PackageSpec, t.PackUnit,
        t.Remark, t.Status, t.CITICVersion, t.AddBy, t.AddOn, t.EditBy, t.EditOn, t.FlagDelete, t.ComeFrom,
        t.PhysicDetailType, t.SourceCode, t.ValidityTerm, t.WeighStart, t.WeighEnd, t.ProductCategory,
        t.TotalContent, t.StandardNo, t.ValidUntil, t.Toxicity, t.PesticideProduceType, t.ImageUrl,
        t.ContactNo, t.CountryDrugCode, t.CountryDrugCodeType, t.Print1, t.Print2, t.Print3, t.Print4
    FROM TRC_Product_DownLoadTemp t
    WHERE t.OperationBatch = @OperationBatch AND NOT EXISTS (SELECT 1 FROM TRC_Product p WHERE p.TypeNo = t.TypeNo);

    UPDATE r SET
        TypeNo = t.TypeNo, Version = t.Version, [Level] = t.[Level], CITICVersion = t.CITICVersion,
        PackageSpec = t.PackageSpec, EditBy = t.EditBy, EditOn = t.EditOn, FlagDelete = t.FlagDelete,
        PkgRatio = t.PkgRatio, SeedTemplateNo = t.SeedTemplateNo, SeedTemplateNo2 = t.SeedTemplateNo2,
        IdentityType = t.IdentityType, PackingType = t.PackingType, AI = t.AI, Filter = t.Filter,
        SnSource = t.SnSource, GCP = t.GCP, SubRCode = t.SubRCode, SubRCodeCount = t.SubRCodeCount
    FROM TRC_Product_RCode r
    INNER JOIN TRC_Product_RCode_DownLoadTemp t ON t.RCode = r.RCode AND t.OperationBatch = @OperationBatch
    WHERE r.RCode IN (SELECT RCode FROM TRC_Product_RCode_DownLoadTemp WHERE OperationBatch = @OperationBatch);
    INSERT INTO TRC_Product_RCode (
        ProductID, TypeNo, RCode, Version, [Level], CITICVersion, PackageSpec, AddBy, AddOn, EditBy, EditOn,
        FlagDelete, PkgRatio, SeedTemplateNo, SeedTemplateNo2, IdentityType, PackingType, AI, Filter,
        SnSource, GCP, SubRCode, SubRCodeCount)
    SELECT
        (SELECT TOP 1 p.ID FROM TRC_Product p WHERE p.TypeNo = t.TypeNo), t.TypeNo, t.RCode, t.Version,
        t.[Level], t.CITICVersion, t.PackageSpec, t.AddBy, t.AddOn, t.EditBy, t.EditOn, t.FlagDelete,
        t.PkgRatio, t.SeedTemplateNo, t.SeedTemplateNo2, t.IdentityType, t.PackingType, t.AI, t.Filter,
        t.SnSource, t.GCP, t.SubRCode, t.SubRCodeCount
    FROM TRC_Product_RCode_DownLoadTemp t
    WHERE t.OperationBatch = @OperationBatch
      AND NOT EXISTS (SELECT 1 FROM TRC_Product_RCode r WHERE r.RCode = t.RCode);

    DELETE FROM TRC_Product_DownLoadTemp WHERE OperationBatch = @OperationBatch;
    DELETE FROM TRC_Product_RCode_DownLoadTemp WHERE OperationBatch = @OperationBatch;
END
GO
