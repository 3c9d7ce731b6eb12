-- Inventory database: each table and column that the program's SQL names.
-- Identity keys where the program reads an ID back; IDs are INT, all other values text, empty
-- when absent (as the program writes them: it stores no NULL).

CREATE TABLE [Metadata] (
    [DBVersion] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [Manufacturers] (
    [Manufacturers_ID] INT IDENTITY(1,1) PRIMARY KEY,
    [Manufacturer_Name] NVARCHAR(450) DEFAULT ''
)
GO
CREATE TABLE [Purchases] (
    [Purchases_ID] INT IDENTITY(1,1) PRIMARY KEY,
    [Date] NVARCHAR(MAX) DEFAULT '',
    [Purchaser] NVARCHAR(MAX) DEFAULT '',
    [Units] NVARCHAR(MAX) DEFAULT '',
    [CostTotal] NVARCHAR(MAX) DEFAULT '',
    [WarrantyMonths] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [OperatingSystems] (
    [OperatingSystems_ID] INT IDENTITY(1,1) PRIMARY KEY,
    [OSName] NVARCHAR(MAX) DEFAULT '',
    [ServicePack] NVARCHAR(MAX) DEFAULT '',
    [OSArchitecture] NVARCHAR(MAX) DEFAULT '',
    [OSVersion] NVARCHAR(MAX) DEFAULT '',
    [OSReleaseID] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [Systems] (
    [Systems_ID] INT IDENTITY(1,1) PRIMARY KEY,
    [Purchases_ID] INT,
    [SystemName] NVARCHAR(MAX) DEFAULT '',
    [ChassisType] NVARCHAR(MAX) DEFAULT '',
    [OS_Description] NVARCHAR(MAX) DEFAULT '',
    [AD_Description] NVARCHAR(MAX) DEFAULT '',
    [DomainRole] NVARCHAR(MAX) DEFAULT '',
    [Manufacturers_ID] INT,
    [OperatingSystems_ID] INT,
    [Serial] NVARCHAR(MAX) DEFAULT '',
    [ProductKey] NVARCHAR(MAX) DEFAULT '',
    [ProductKeyOEM] NVARCHAR(MAX) DEFAULT '',
    [Model] NVARCHAR(MAX) DEFAULT '',
    [IEVersion] NVARCHAR(MAX) DEFAULT '',
    [Version] NVARCHAR(MAX) DEFAULT '',
    [Memory] NVARCHAR(MAX) DEFAULT '',
    [MemoryMax] NVARCHAR(MAX) DEFAULT '',
    [MemoryBanks] NVARCHAR(MAX) DEFAULT '',
    [MemoryBanks_Used] NVARCHAR(MAX) DEFAULT '',
    [MemoryBanks_Free] NVARCHAR(MAX) DEFAULT '',
    [OperatingSystem] NVARCHAR(MAX) DEFAULT '',
    [OSArchitecture] NVARCHAR(MAX) DEFAULT '',
    [OSVersion] NVARCHAR(MAX) DEFAULT '',
    [OSReleaseID] NVARCHAR(MAX) DEFAULT '',
    [ServicePack] NVARCHAR(MAX) DEFAULT '',
    [First_ScanTime] NVARCHAR(MAX) DEFAULT '',
    [Last_ScanTime] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [Software] (
    [Software_ID] INT IDENTITY(1,1) PRIMARY KEY,
    [Manufacturers_ID] INT,
    [ProductCode] NVARCHAR(MAX) DEFAULT '',
    [DisplayName] NVARCHAR(MAX) DEFAULT '',
    [DisplayVersion] NVARCHAR(MAX) DEFAULT '',
    [UninstallString] NVARCHAR(MAX) DEFAULT '',
    [IsUpdate] NVARCHAR(MAX) DEFAULT '',
    [IsSystemComponent] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [Systems_Software] (
    [Systems_Software_ID] INT IDENTITY(1,1) PRIMARY KEY,
    [Systems_ID] INT,
    [Software_ID] INT,
    [First_ScanTime] NVARCHAR(MAX) DEFAULT '',
    [Last_ScanTime] NVARCHAR(MAX) DEFAULT '',
    [InstallDate] NVARCHAR(MAX) DEFAULT '',
    [InstallLocation] NVARCHAR(MAX) DEFAULT '',
    [InstallSource] NVARCHAR(MAX) DEFAULT '',
    [LocalInstallSource] NVARCHAR(MAX) DEFAULT '',
    [UninstallString] NVARCHAR(MAX) DEFAULT '',
    [Profile] NVARCHAR(MAX) DEFAULT '',
    [Active] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [Systems_Software_Updates] (
    [Systems_Software_Updates_ID] INT IDENTITY(1,1) PRIMARY KEY,
    [Systems_ID] INT,
    [Software_ID] INT,
    [ParentSoftware_ID] INT,
    [Systems_Software_ID] INT,
    [First_ScanTime] NVARCHAR(MAX) DEFAULT '',
    [Last_ScanTime] NVARCHAR(MAX) DEFAULT '',
    [InstallDate] NVARCHAR(MAX) DEFAULT '',
    [InstallLocation] NVARCHAR(MAX) DEFAULT '',
    [InstallSource] NVARCHAR(MAX) DEFAULT '',
    [LocalInstallSource] NVARCHAR(MAX) DEFAULT '',
    [UninstallString] NVARCHAR(MAX) DEFAULT '',
    [Profile] NVARCHAR(MAX) DEFAULT '',
    [Active] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [Features] (
    [Features_ID] INT IDENTITY(1,1) PRIMARY KEY,
    [FeatureName] NVARCHAR(MAX) DEFAULT '',
    [DisplayName] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [Systems_Features] (
    [Systems_ID] INT,
    [Features_ID] INT,
    [InstallState] NVARCHAR(MAX) DEFAULT '',
    [Status] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [Tasks] (
    [Tasks_ID] INT IDENTITY(1,1) PRIMARY KEY,
    [Name] NVARCHAR(MAX) DEFAULT '',
    [Description] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [Systems_TaskActions] (
    [Systems_ID] INT,
    [Tasks_ID] INT,
    [ItemName] NVARCHAR(MAX) DEFAULT '',
    [ItemDescription] NVARCHAR(MAX) DEFAULT '',
    [Action] NVARCHAR(MAX) DEFAULT '',
    [ExitCode] NVARCHAR(MAX) DEFAULT '',
    [ExitString] NVARCHAR(MAX) DEFAULT '',
    [StartTime] NVARCHAR(MAX) DEFAULT '',
    [EndTime] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [Users] (
    [Users_ID] INT IDENTITY(1,1) PRIMARY KEY,
    [UserName] NVARCHAR(MAX) DEFAULT '',
    [DomainName] NVARCHAR(MAX) DEFAULT '',
    [FirstName] NVARCHAR(MAX) DEFAULT '',
    [LastName] NVARCHAR(MAX) DEFAULT '',
    [DisplayName] NVARCHAR(MAX) DEFAULT '',
    [SID] NVARCHAR(MAX) DEFAULT '',
    [First_ScanTime] NVARCHAR(MAX) DEFAULT '',
    [Last_ScanTime] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [Systems_Users] (
    [Systems_ID] INT,
    [Users_ID] INT,
    [Affinity_Code] NVARCHAR(MAX) DEFAULT '',
    [Affinity_Time] NVARCHAR(MAX) DEFAULT '',
    [First_ScanTime] NVARCHAR(MAX) DEFAULT '',
    [Last_ScanTime] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [WU] (
    [WU_ID] INT IDENTITY(1,1) PRIMARY KEY,
    [Update_ID] NVARCHAR(MAX) DEFAULT '',
    [Revision] NVARCHAR(MAX) DEFAULT '',
    [Title] NVARCHAR(MAX) DEFAULT '',
    [Category] NVARCHAR(MAX) DEFAULT '',
    [LastDeploymentChangeTime] NVARCHAR(MAX) DEFAULT '',
    [Description] NVARCHAR(MAX) DEFAULT '',
    [KBArticles] NVARCHAR(MAX) DEFAULT '',
    [SupportUrl] NVARCHAR(MAX) DEFAULT '',
    [MoreInfoUrl] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [Systems_WU] (
    [Systems_ID] INT,
    [WU_ID] INT,
    [Deadline] NVARCHAR(MAX) DEFAULT '',
    [IsInstalled] NVARCHAR(MAX) DEFAULT '',
    [IsManagedServer] NVARCHAR(MAX) DEFAULT '',
    [IsWindowsUpdate] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [WU_History] (
    [Systems_ID] INT,
    [WU_ID] INT,
    [ActionTime] NVARCHAR(MAX) DEFAULT '',
    [Operation] NVARCHAR(MAX) DEFAULT '',
    [OperationText] NVARCHAR(MAX) DEFAULT '',
    [HResult] NVARCHAR(MAX) DEFAULT '',
    [SourceServerType] NVARCHAR(MAX) DEFAULT '',
    [ServerTypeText] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [LogicalDisks] (
    [Systems_ID] INT,
    [DeviceID] NVARCHAR(MAX) DEFAULT '',
    [IsSystemDrive] NVARCHAR(MAX) DEFAULT '',
    [FileSystem] NVARCHAR(MAX) DEFAULT '',
    [Size] NVARCHAR(MAX) DEFAULT '',
    [FreeSpace] NVARCHAR(MAX) DEFAULT '',
    [ScanDate] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [HW_PhysicalDisks] (
    [Systems_ID] INT,
    [Manufacturers_ID] INT,
    [Name] NVARCHAR(MAX) DEFAULT '',
    [Description] NVARCHAR(MAX) DEFAULT '',
    [Manufacturer] NVARCHAR(MAX) DEFAULT '',
    [Model] NVARCHAR(MAX) DEFAULT '',
    [SerialNumber] NVARCHAR(MAX) DEFAULT '',
    [FirmwareRevision] NVARCHAR(MAX) DEFAULT '',
    [DeviceID] NVARCHAR(MAX) DEFAULT '',
    [ConfigManagerErrorCode] NVARCHAR(MAX) DEFAULT '',
    [Index] NVARCHAR(MAX) DEFAULT '',
    [InterfaceType] NVARCHAR(MAX) DEFAULT '',
    [MediaType] NVARCHAR(MAX) DEFAULT '',
    [Partitions] NVARCHAR(MAX) DEFAULT '',
    [PNPDeviceID] NVARCHAR(MAX) DEFAULT '',
    [SCSIBus] NVARCHAR(MAX) DEFAULT '',
    [SCSILogicalUnit] NVARCHAR(MAX) DEFAULT '',
    [SCSIPort] NVARCHAR(MAX) DEFAULT '',
    [SCSITargetId] NVARCHAR(MAX) DEFAULT '',
    [Signature] NVARCHAR(MAX) DEFAULT '',
    [Size] NVARCHAR(MAX) DEFAULT '',
    [Status] NVARCHAR(MAX) DEFAULT '',
    [TotalCylinders] NVARCHAR(MAX) DEFAULT '',
    [TotalHeads] NVARCHAR(MAX) DEFAULT '',
    [TotalSectors] NVARCHAR(MAX) DEFAULT '',
    [TotalTracks] NVARCHAR(MAX) DEFAULT '',
    [TracksPerCylinder] NVARCHAR(MAX) DEFAULT '',
    [SectorsPerTrack] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [HW_MemDevices] (
    [Systems_ID] INT,
    [Manufacturers_ID] INT,
    [Description] NVARCHAR(MAX) DEFAULT '',
    [PartNumber] NVARCHAR(MAX) DEFAULT '',
    [BankLabel] NVARCHAR(MAX) DEFAULT '',
    [Size] NVARCHAR(MAX) DEFAULT '',
    [Speed] NVARCHAR(MAX) DEFAULT '',
    [FormFactor] NVARCHAR(MAX) DEFAULT '',
    [MemoryType] NVARCHAR(MAX) DEFAULT '',
    [DataWidth] NVARCHAR(MAX) DEFAULT '',
    [DeviceLocator] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [HW_Processors] (
    [Systems_ID] INT,
    [Manufacturers_ID] INT,
    [Name] NVARCHAR(MAX) DEFAULT '',
    [Description] NVARCHAR(MAX) DEFAULT '',
    [DeviceID] NVARCHAR(MAX) DEFAULT '',
    [ProcessorID] NVARCHAR(MAX) DEFAULT '',
    [Version] NVARCHAR(MAX) DEFAULT '',
    [Revision] NVARCHAR(MAX) DEFAULT '',
    [AddressWidth] NVARCHAR(MAX) DEFAULT '',
    [Architecture] NVARCHAR(MAX) DEFAULT '',
    [NumberOfCores] NVARCHAR(MAX) DEFAULT '',
    [NumberOfLogicalProcessors] NVARCHAR(MAX) DEFAULT '',
    [Availability] NVARCHAR(MAX) DEFAULT '',
    [ErrorCode] NVARCHAR(MAX) DEFAULT '',
    [Status] NVARCHAR(MAX) DEFAULT '',
    [CurrentClockSpeed] NVARCHAR(MAX) DEFAULT '',
    [MaximumClockSpeed] NVARCHAR(MAX) DEFAULT '',
    [ExternalClockSpeed] NVARCHAR(MAX) DEFAULT '',
    [DataWidth] NVARCHAR(MAX) DEFAULT '',
    [Family] NVARCHAR(MAX) DEFAULT '',
    [L2CacheSize] NVARCHAR(MAX) DEFAULT '',
    [L2CacheSpeed] NVARCHAR(MAX) DEFAULT '',
    [L3CacheSize] NVARCHAR(MAX) DEFAULT '',
    [L3CacheSpeed] NVARCHAR(MAX) DEFAULT '',
    [Level] NVARCHAR(MAX) DEFAULT '',
    [ProcessorType] NVARCHAR(MAX) DEFAULT '',
    [Role] NVARCHAR(MAX) DEFAULT '',
    [SocketDesignation] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [HW_Enclosures] (
    [Systems_ID] INT,
    [Manufacturers_ID] INT,
    [Description] NVARCHAR(MAX) DEFAULT '',
    [ChassisType] NVARCHAR(MAX) DEFAULT '',
    [LockPresent] NVARCHAR(MAX) DEFAULT '',
    [SerialNumber] NVARCHAR(MAX) DEFAULT '',
    [ServicePhilosophy] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [HW_Batteries] (
    [Systems_ID] INT,
    [Manufacturers_ID] INT,
    [Description] NVARCHAR(MAX) DEFAULT '',
    [DeviceID] NVARCHAR(MAX) DEFAULT '',
    [Chemistry] NVARCHAR(MAX) DEFAULT '',
    [Voltage] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [HW_BIOS] (
    [Systems_ID] INT,
    [Manufacturers_ID] INT,
    [Description] NVARCHAR(MAX) DEFAULT '',
    [Serial] NVARCHAR(MAX) DEFAULT '',
    [Version] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [HW_KeyBoards] (
    [Systems_ID] INT,
    [Manufacturers_ID] INT,
    [Description] NVARCHAR(MAX) DEFAULT '',
    [Layout] NVARCHAR(MAX) DEFAULT '',
    [NumberOfFunctionKeys] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [HW_NetworkAdapters] (
    [Systems_ID] INT,
    [Manufacturers_ID] INT,
    [Description] NVARCHAR(MAX) DEFAULT '',
    [IP_Enabled] NVARCHAR(MAX) DEFAULT '',
    [MAC] NVARCHAR(MAX) DEFAULT '',
    [IPv4_Address] NVARCHAR(MAX) DEFAULT '',
    [IPv6_Address] NVARCHAR(MAX) DEFAULT '',
    [IPv4_Subnet] NVARCHAR(MAX) DEFAULT '',
    [IPv6_Subnet] NVARCHAR(MAX) DEFAULT '',
    [IP_Default_Gateway] NVARCHAR(MAX) DEFAULT '',
    [IP_Gateway_Cost_Metric] NVARCHAR(MAX) DEFAULT '',
    [DHCP_Enabled] NVARCHAR(MAX) DEFAULT '',
    [DHCP_Server] NVARCHAR(MAX) DEFAULT '',
    [DHCP_LeaseObtained] NVARCHAR(MAX) DEFAULT '',
    [DHCP_LeaseExpired] NVARCHAR(MAX) DEFAULT '',
    [Netbios_Options] NVARCHAR(MAX) DEFAULT '',
    [DNS_Domain] NVARCHAR(MAX) DEFAULT '',
    [DNS_Hostname] NVARCHAR(MAX) DEFAULT '',
    [DNS_Primary] NVARCHAR(MAX) DEFAULT '',
    [DNS_Secondary] NVARCHAR(MAX) DEFAULT '',
    [DNS_Tertiary] NVARCHAR(MAX) DEFAULT '',
    [DNS_DomainSuffixSearchOrder] NVARCHAR(MAX) DEFAULT '',
    [DNS_Enabled_For_WINS] NVARCHAR(MAX) DEFAULT '',
    [DNS_Enabled_Domain_Registration] NVARCHAR(MAX) DEFAULT '',
    [DNS_Enabled_Full_Registration] NVARCHAR(MAX) DEFAULT '',
    [WINS_Enable_LMHosts] NVARCHAR(MAX) DEFAULT '',
    [WINS_Primary] NVARCHAR(MAX) DEFAULT '',
    [WINS_Secondary] NVARCHAR(MAX) DEFAULT '',
    [Database_Path] NVARCHAR(MAX) DEFAULT '',
    [IP_Filter_Security_Enabled] NVARCHAR(MAX) DEFAULT '',
    [Tcp_Window_Size] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE TABLE [HW_OnBoardDevices] (
    [Systems_ID] INT,
    [Manufacturers_ID] INT,
    [Description] NVARCHAR(MAX) DEFAULT '',
    [PartNumber] NVARCHAR(MAX) DEFAULT '',
    [DeviceType] NVARCHAR(MAX) DEFAULT '',
    [SKUNumber] NVARCHAR(MAX) DEFAULT ''
)
GO
CREATE UNIQUE INDEX [IX_Manufacturers_Name] ON [Manufacturers] ([Manufacturer_Name])
GO
INSERT INTO [Metadata] ([DBVersion]) VALUES ('8.2.5')
GO
