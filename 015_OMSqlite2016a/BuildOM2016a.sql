-- Schema of OM2016a.db (the OM2016a model in OM2016a.ssdl), run as one command by BuildOm2016a.
-- Guids are stored as text (BinaryGUID=False).

CREATE TABLE [Agfas] (
	[MinilabId] uniqueidentifier NOT NULL,
	[backprint_id] uniqueidentifier,
	[dtfs] bit,
	[dealer_name] nvarchar,
	[folder_setup] bit,
	[border] tinyint,
	[machine_number] int,
	[repro_mode] bit,
	[port] nvarchar,
	[model] tinyint,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([backprint_id]) REFERENCES [Backprints] ([id]) ON DELETE SET NULL
);
CREATE TABLE [AgfaSurfaces] (
	[id] uniqueidentifier NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[surface] int NOT NULL,
	[surfacename] nvarchar,
	PRIMARY KEY ([id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Agfas] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [AgfaWidths] (
	[id] uniqueidentifier NOT NULL,
	[width] int NOT NULL,
	[surface_id] uniqueidentifier NOT NULL,
	PRIMARY KEY ([id]),
	FOREIGN KEY ([surface_id]) REFERENCES [AgfaSurfaces] ([id]) ON DELETE CASCADE
);
CREATE TABLE [Backprints] (
	[id] uniqueidentifier NOT NULL,
	[Name] nvarchar,
	[Type] tinyint,
	[BPLine1Value] tinyint NOT NULL,
	[BPLine2Value] tinyint NOT NULL,
	[BPLine1aText] nvarchar,
	[BPLine1bText] nvarchar,
	[BPLine2aText] nvarchar,
	[BPLine2bText] nvarchar,
	[BPDateFormat] nvarchar,
	[CustomText] nvarchar,
	PRIMARY KEY ([id])
);
CREATE TABLE [BusinessNames] (
	[id] uniqueidentifier NOT NULL,
	[code] nvarchar,
	[shortname] nvarchar,
	[fullname] nvarchar,
	[enabled] bit NOT NULL,
	PRIMARY KEY ([id])
);
CREATE TABLE [Categories] (
	[id] uniqueidentifier NOT NULL,
	[Category] nvarchar,
	[Group_Text] nvarchar,
	PRIMARY KEY ([id])
);
CREATE TABLE [Channels] (
	[id] uniqueidentifier NOT NULL,
	[channel] nvarchar,
	[description] nvarchar,
	[sequence] int NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[options] tinyint,
	PRIMARY KEY ([id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [dbVersion] (
	[version] nvarchar,
	[description] nvarchar,
	[id] int NOT NULL,
	PRIMARY KEY ([id])
);
CREATE TABLE [DP2] (
	[MinilabId] uniqueidentifier NOT NULL,
	[ImageFolder] nvarchar,
	[Autoprint] tinyint,
	[Autobalance] tinyint,
	[SendProfile] tinyint,
	[CropSettings] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [EpsonDpofs] (
	[MinilabId] uniqueidentifier NOT NULL,
	[backprint_id] uniqueidentifier,
	[extended_order] bit,
	[order_number] int,
	[cd] bit,
	[customerinfo] bit,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([backprint_id]) REFERENCES [Backprints] ([id]) ON DELETE SET NULL
);
CREATE TABLE [Formats] (
	[id] uniqueidentifier NOT NULL,
	[MlChannelId] uniqueidentifier NOT NULL,
	[Spec] nvarchar,
	[Value] nvarchar,
	[Source] nvarchar,
	PRIMARY KEY ([id]),
	FOREIGN KEY ([MlChannelId]) REFERENCES [MinilabChannels] ([id]) ON DELETE CASCADE
);
CREATE TABLE [Frontlines] (
	[MinilabId] uniqueidentifier NOT NULL,
	[remove_order] bit,
	[backprint_id] uniqueidentifier,
	[mode] tinyint,
	[device] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([backprint_id]) REFERENCES [Backprints] ([id]) ON DELETE SET NULL
);
CREATE TABLE [FujiC8] (
	[MinilabId] uniqueidentifier NOT NULL,
	[device] nvarchar,
	[devicefileloc] nvarchar,
	[backprint] tinyint,
	[fitfill] tinyint,
	[dsc_chk] bit,
	[backprint_id] uniqueidentifier,
	[devicelist] nvarchar,
	[server] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([backprint_id]) REFERENCES [Backprints] ([id]) ON DELETE SET NULL
);
CREATE TABLE [FujiFcims] (
	[MinilabId] uniqueidentifier NOT NULL,
	[BackprintId] uniqueidentifier,
	[ImageFolder] nvarchar,
	[Surface] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [FujiJobs] (
	[Surface] nvarchar,
	[Printer] nvarchar,
	[Cd] bit,
	[AutoCorrect] bit,
	[FormatLocation] nvarchar,
	[CDStagingFolder] nvarchar,
	[Backprint_id] uniqueidentifier,
	[MinilabId] uniqueidentifier NOT NULL,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([Backprint_id]) REFERENCES [Backprints] ([id]) ON DELETE SET NULL
);
CREATE TABLE [FujiJobSurfaces] (
	[id] uniqueidentifier NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[printorderoptid] uniqueidentifier NOT NULL,
	[surface] nvarchar,
	PRIMARY KEY ([id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [FujiJobs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([printorderoptid]) REFERENCES [PrintingOrderOptions] ([PrintOrdOptID]) ON DELETE CASCADE
);
CREATE TABLE [FujiPics] (
	[MinilabId] uniqueidentifier NOT NULL,
	[imagefolder] nvarchar,
	[formatlocation] nvarchar,
	[sparseoutput] bit,
	[version] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [FujiPicProes] (
	[MinilabId] uniqueidentifier NOT NULL,
	[backprint_id] uniqueidentifier,
	[imagefolder] nvarchar,
	[mergefolder] nvarchar,
	[formatlocation] nvarchar,
	[orderfolder] nvarchar,
	[version] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([backprint_id]) REFERENCES [Backprints] ([id]) ON DELETE SET NULL
);
CREATE TABLE [HotFolders] (
	[MinilabId] uniqueidentifier NOT NULL,
	[AlphaNumeric] bit,
	[MultiImages] bit,
	[OrderNumber] tinyint,
	[Product] tinyint,
	[Quantity] tinyint,
	[Customer] tinyint,
	[OrderOptions] tinyint,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [Minilabs] (
	[OutputFolder] nvarchar,
	[Name] nvarchar,
	[MinilabType] nvarchar,
	[IccProfile] nvarchar,
	[UseIccProfile] tinyint NOT NULL,
	[AddProfile] bit,
	[IpAddress] nvarchar,
	[MaxFileSize] decimal,
	[PrintBatch] int,
	[Options] tinyint,
	[ClearOutput] bit,
	[MinilabId] uniqueidentifier NOT NULL,
	PRIMARY KEY ([MinilabId])
);
CREATE TABLE [MinilabChannels] (
	[id] uniqueidentifier NOT NULL,
	[Channel] nvarchar,
	[MinilabId] uniqueidentifier NOT NULL,
	[Options] tinyint,
	[Width] decimal,
	[Height] decimal,
	PRIMARY KEY ([id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [NoritsuHFs] (
	[DeleteImage] bit,
	[CmsFlag] bit,
	[Fitting] tinyint,
	[Backprint_id] uniqueidentifier,
	[Surface] tinyint,
	[Border] decimal,
	[MinilabId] uniqueidentifier NOT NULL,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([Backprint_id]) REFERENCES [Backprints] ([id]) ON DELETE SET NULL
);
CREATE TABLE [NoritsuHFSurfaces] (
	[id] uniqueidentifier NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[surface] tinyint NOT NULL,
	PRIMARY KEY ([id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [NoritsuHFs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [NoritsuHFWidths] (
	[id] uniqueidentifier NOT NULL,
	[width] int NOT NULL,
	[surface_id] uniqueidentifier NOT NULL,
	PRIMARY KEY ([id]),
	FOREIGN KEY ([surface_id]) REFERENCES [NoritsuHFSurfaces] ([id]) ON DELETE CASCADE
);
CREATE TABLE [NoritsuNets] (
	[MinilabId] uniqueidentifier NOT NULL,
	[backprint_id] uniqueidentifier,
	[extended_order] bit,
	[order_number] int,
	[cd] bit,
	[customerinfo] bit,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([backprint_id]) REFERENCES [Backprints] ([id]) ON DELETE SET NULL
);
CREATE TABLE [Pdfs] (
	[UseFolders] bit,
	[UsePages] bit,
	[MinilabId] uniqueidentifier NOT NULL,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [PdfPages] (
	[id] uniqueidentifier NOT NULL,
	[channel] nvarchar,
	[width] decimal,
	[height] decimal,
	[units] nvarchar,
	[margin] decimal,
	[defined] nvarchar,
	PRIMARY KEY ([id])
);
CREATE TABLE [PdfPageLookups] (
	[id] uniqueidentifier NOT NULL,
	[Page_id] uniqueidentifier NOT NULL,
	[Pdf_minilabId] uniqueidentifier NOT NULL,
	PRIMARY KEY ([id]),
	FOREIGN KEY ([Pdf_minilabId]) REFERENCES [Pdfs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([Page_id]) REFERENCES [PdfPages] ([id]) ON DELETE CASCADE
);
CREATE TABLE [PdfPresses] (
	[MinilabId] uniqueidentifier NOT NULL,
	[Bleed] decimal,
	[SlugT] decimal,
	[SlugR] decimal,
	[SlugB] decimal,
	[SlugL] decimal,
	[Unit] nvarchar,
	[AddBleed] bit,
	[CropMarks] bit,
	[CropBox] bit,
	[Folders] bit,
	[SecurityUser] nvarchar,
	[SecurityOwner] nvarchar,
	[HotFolderName] nvarchar,
	[BackPrintId] uniqueidentifier,
	[Font] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([BackPrintId]) REFERENCES [Backprints] ([id]) ON DELETE SET NULL
);
CREATE TABLE [PoolOutputs] (
	[PoolId] uniqueidentifier NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[PoolMinilabId] uniqueidentifier,
	[IsEnabled] bit,
	[PrintCount] int,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([PoolMinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE SET NULL
);
CREATE TABLE [PrintingOrderOptions] (
	[businessname] nvarchar,
	[group_id] nvarchar,
	[group_text] nvarchar,
	[id] nvarchar,
	[text] nvarchar,
	[PrintOrdOptID] uniqueidentifier NOT NULL,
	PRIMARY KEY ([PrintOrdOptID])
);
CREATE TABLE [RoesOrbs] (
	[MinilabId] uniqueidentifier NOT NULL,
	[BackprintId] uniqueidentifier,
	[IsTest] bit,
	[ServerUrl] nvarchar,
	[ImageUrl] nvarchar,
	[ServerId] nvarchar,
	[ServerPassword] nvarchar,
	[IsRalrenoImage] bit,
	[LabId] nvarchar,
	[ImageUrlUser] nvarchar,
	[ImageUrlPassword] nvarchar,
	[ImageUrlLocal] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([BackprintId]) REFERENCES [Backprints] ([id]) ON DELETE SET NULL
);
CREATE TABLE [Settings] (
	[id] uniqueidentifier NOT NULL,
	[SettingName] nvarchar,
	[SettingValue] nvarchar,
	PRIMARY KEY ([id])
);
CREATE TABLE [Triggers] (
	[id] uniqueidentifier NOT NULL,
	[Setting] nvarchar,
	[Text] nvarchar,
	PRIMARY KEY ([id])
);
CREATE TABLE [Wallets] (
	[AttachedMinilabId] uniqueidentifier,
	[MinilabId] uniqueidentifier NOT NULL,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([AttachedMinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE SET NULL
);
CREATE TABLE [WalletPages] (
	[Id] uniqueidentifier NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[Name] nvarchar,
	[Channel] nvarchar,
	[ProdHeight] decimal,
	[ProdWidth] decimal,
	[Rows] int NOT NULL,
	[Columns] int NOT NULL,
	[GapX] decimal,
	[GapY] decimal,
	[OffsetX] decimal,
	[OffsetY] decimal,
	[Margin] decimal,
	[IsPortrait] bit,
	PRIMARY KEY ([Id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Wallets] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [WinPrinters] (
	[printmode] int,
	[printer_name] nvarchar,
	[MinilabId] uniqueidentifier NOT NULL,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [WinPrinterPages] (
	[id] uniqueidentifier NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[schemaNumber] int NOT NULL,
	[name] nvarchar,
	[devmode] blob,
	[printer_name] nvarchar,
	[page_mode] tinyint,
	PRIMARY KEY ([id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [WinPrinters] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [Workstreams] (
	[id] uniqueidentifier NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[Path] nvarchar,
	[ShortName] nvarchar,
	PRIMARY KEY ([id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [ZBEs] (
	[MinilabId] uniqueidentifier NOT NULL,
	[SubmitOnHold] bit,
	[PrintJobs] bit,
	[ShowOrderCustIDs] bit,
	[Units] tinyint,
	[DeleteAfterPrinting] bit,
	[Profiling] int,
	[Notes] bit,
	[Material] nvarchar,
	[Manufacturer] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
INSERT INTO [dbVersion] ([id], [version], [description]) VALUES (1, '2016a', 'OM2016a database');
