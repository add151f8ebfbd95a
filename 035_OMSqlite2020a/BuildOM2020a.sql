-- Schema of OM2020a.db (the OM2020a model in OM2020a.ssdl), run as one command by BuildOm2020a.
-- Guids are stored as text (BinaryGUID=False). Deleting an output removes its settings rows through
-- ON DELETE CASCADE; a deleted logo or attached output leaves IndexPrints.LogoId and
-- Wallets.AttachedMinilabId null. Minilabs.Backprint_id has no foreign key: backprints are replaced
-- before the outputs that name them.

CREATE TABLE [Agfas] (
	[MinilabId] uniqueidentifier NOT NULL,
	[Dtfs] bit,
	[Dealer_name] nvarchar,
	[Folder_setup] bit,
	[Border] tinyint,
	[Machine_number] int,
	[Repro_mode] bit,
	[Port] nvarchar,
	[Model] tinyint,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [AgfaSurfaces] (
	[Id] uniqueidentifier NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[Surface] int NOT NULL,
	[Surfacename] nvarchar,
	PRIMARY KEY ([Id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Agfas] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [AgfaWidths] (
	[Id] uniqueidentifier NOT NULL,
	[Width] int NOT NULL,
	[Surface_id] uniqueidentifier NOT NULL,
	PRIMARY KEY ([Id]),
	FOREIGN KEY ([Surface_id]) REFERENCES [AgfaSurfaces] ([Id]) ON DELETE CASCADE
);
CREATE TABLE [Backprints] (
	[Id] uniqueidentifier NOT NULL,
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
	PRIMARY KEY ([Id])
);
CREATE TABLE [BusinessNames] (
	[Id] uniqueidentifier NOT NULL,
	[Code] nvarchar,
	[Shortname] nvarchar,
	[Fullname] nvarchar,
	[Enabled] bit NOT NULL,
	PRIMARY KEY ([Id])
);
CREATE TABLE [Categories] (
	[Id] uniqueidentifier NOT NULL,
	[Category] nvarchar,
	[Group_Text] nvarchar,
	PRIMARY KEY ([Id])
);
CREATE TABLE [Channels] (
	[Id] uniqueidentifier NOT NULL,
	[Channel] nvarchar,
	[Description] nvarchar,
	[Sequence] int NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[Options] tinyint,
	[Width] float,
	[Height] float,
	PRIMARY KEY ([Id]),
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
	[Extended_order] bit,
	[Order_number] int,
	[Cd] bit,
	[Customerinfo] bit,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [Formats] (
	[Id] uniqueidentifier NOT NULL,
	[MlChannelId] uniqueidentifier NOT NULL,
	[Spec] nvarchar,
	[Value] nvarchar,
	[Source] nvarchar,
	PRIMARY KEY ([Id]),
	FOREIGN KEY ([MlChannelId]) REFERENCES [MinilabChannels] ([Id]) ON DELETE CASCADE
);
CREATE TABLE [Frontlines] (
	[MinilabId] uniqueidentifier NOT NULL,
	[Remove_order] bit,
	[Mode] tinyint,
	[Device] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [FujiC8] (
	[MinilabId] uniqueidentifier NOT NULL,
	[Device] nvarchar,
	[Devicefileloc] nvarchar,
	[Backprint] tinyint,
	[Fitfill] tinyint,
	[Dsc_chk] bit,
	[Devicelist] nvarchar,
	[Server] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [FujiFcims] (
	[MinilabId] uniqueidentifier NOT NULL,
	[ImageFolder] nvarchar,
	[Surface] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [FujiJobs] (
	[MinilabId] uniqueidentifier NOT NULL,
	[Surface] nvarchar,
	[Printer] nvarchar,
	[Cd] bit,
	[AutoCorrect] bit,
	[FormatLocation] nvarchar,
	[CDStagingFolder] nvarchar,
	[ImageFolder] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [FujiJobSurfaces] (
	[Id] uniqueidentifier NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[Printorderoptid] uniqueidentifier NOT NULL,
	[Surface] nvarchar,
	PRIMARY KEY ([Id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [FujiJobs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([Printorderoptid]) REFERENCES [PrintingOrderOptions] ([PrintOrdOptID]) ON DELETE CASCADE
);
CREATE TABLE [FujiPics] (
	[MinilabId] uniqueidentifier NOT NULL,
	[Imagefolder] nvarchar,
	[Formatlocation] nvarchar,
	[Sparseoutput] bit,
	[Version] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [FujiPicProes] (
	[MinilabId] uniqueidentifier NOT NULL,
	[Imagefolder] nvarchar,
	[Mergefolder] nvarchar,
	[Formatlocation] nvarchar,
	[Orderfolder] nvarchar,
	[Version] nvarchar,
	[TempFolder] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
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
CREATE TABLE [IndexPrints] (
	[Id] uniqueidentifier NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[Channel] nvarchar,
	[Name] nvarchar,
	[Width] float NOT NULL,
	[Height] float NOT NULL,
	[IsMetric] bit,
	[LogoId] uniqueidentifier,
	PRIMARY KEY ([Id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([LogoId]) REFERENCES [Logos] ([Id]) ON DELETE SET NULL
);
CREATE TABLE [MinilabChannels] (
	[Id] uniqueidentifier NOT NULL,
	[Channel] nvarchar,
	[MinilabId] uniqueidentifier NOT NULL,
	[Options] tinyint,
	[Width] float,
	[Height] float,
	[IndexPrintId] uniqueidentifier,
	PRIMARY KEY ([Id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [Minilabs] (
	[MinilabId] uniqueidentifier NOT NULL,
	[OutputFolder] nvarchar,
	[Name] nvarchar,
	[MinilabType] nvarchar,
	[IccProfile] nvarchar,
	[UseIccProfile] tinyint NOT NULL,
	[AddProfile] bit,
	[IpAddress] nvarchar,
	[MaxFileSize] float,
	[IndexEnum] int,
	[Options] int,
	[ClearOutput] bit,
	[PrintDpi] int,
	[CorrIncrement] tinyint,
	[QuickServer] tinyint,
	[Backprint_id] uniqueidentifier,
	PRIMARY KEY ([MinilabId])
);
CREATE TABLE [NoritsuHFs] (
	[MinilabId] uniqueidentifier NOT NULL,
	[DeleteImage] bit,
	[CmsFlag] bit,
	[Fitting] tinyint,
	[Surface] tinyint,
	[Border] float,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [NoritsuHFSurfaces] (
	[Id] uniqueidentifier NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[Surface] tinyint NOT NULL,
	PRIMARY KEY ([Id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [NoritsuHFs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [NoritsuHFWidths] (
	[Id] uniqueidentifier NOT NULL,
	[Width] int NOT NULL,
	[Surface_id] uniqueidentifier NOT NULL,
	PRIMARY KEY ([Id]),
	FOREIGN KEY ([Surface_id]) REFERENCES [NoritsuHFSurfaces] ([Id]) ON DELETE CASCADE
);
CREATE TABLE [NoritsuNets] (
	[MinilabId] uniqueidentifier NOT NULL,
	[Extended_order] bit,
	[Order_number] int,
	[Cd] bit,
	[Customerinfo] bit,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [Pdfs] (
	[UseFolders] bit,
	[UsePages] bit,
	[MinilabId] uniqueidentifier NOT NULL,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [PdfPageLookups] (
	[Id] uniqueidentifier NOT NULL,
	[Page_id] uniqueidentifier NOT NULL,
	[Pdf_minilabId] uniqueidentifier NOT NULL,
	PRIMARY KEY ([Id]),
	FOREIGN KEY ([Pdf_minilabId]) REFERENCES [Pdfs] ([MinilabId]) ON DELETE CASCADE,
	FOREIGN KEY ([Page_id]) REFERENCES [PdfPages] ([Id]) ON DELETE CASCADE
);
CREATE TABLE [PdfPages] (
	[Id] uniqueidentifier NOT NULL,
	[Channel] nvarchar,
	[Width] float,
	[Height] float,
	[Units] nvarchar,
	[MarginTop] float,
	[Defined] nvarchar,
	[MarginBottom] float,
	[MarginLeft] float,
	[MarginRight] float,
	PRIMARY KEY ([Id])
);
CREATE TABLE [PdfPresses] (
	[MinilabId] uniqueidentifier NOT NULL,
	[Bleed] float,
	[SlugT] float,
	[SlugR] float,
	[SlugB] float,
	[SlugL] float,
	[Unit] nvarchar,
	[AddBleed] bit,
	[CropMarks] bit,
	[CropBox] bit,
	[Folders] bit,
	[SecurityUser] nvarchar,
	[SecurityOwner] nvarchar,
	[HotFolderName] nvarchar,
	[Font] nvarchar,
	[HotFolderMinilabId] uniqueidentifier,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [PrintingOrderOptions] (
	[Businessname] nvarchar,
	[Group_id] nvarchar,
	[Group_text] nvarchar,
	[Id] nvarchar,
	[Text] nvarchar,
	[PrintOrdOptID] uniqueidentifier NOT NULL,
	PRIMARY KEY ([PrintOrdOptID])
);
CREATE TABLE [RoesOrbs] (
	[MinilabId] uniqueidentifier NOT NULL,
	[IsTest] bit,
	[ServerUrl] nvarchar,
	[ImageUrlLocal] nvarchar,
	[ImageUrl] nvarchar,
	[ImageUrlUser] nvarchar,
	[ImageUrlPassword] nvarchar,
	[ServerId] nvarchar,
	[ServerPassword] nvarchar,
	[IsRalrenoImage] bit,
	[LabId] nvarchar,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [Settings] (
	[Id] uniqueidentifier NOT NULL,
	[SettingName] nvarchar,
	[SettingValue] nvarchar,
	PRIMARY KEY ([Id])
);
CREATE TABLE [SldMedias] (
	[Id] uniqueidentifier NOT NULL,
	[Code] nvarchar,
	[Name] nvarchar,
	PRIMARY KEY ([Id])
);
CREATE TABLE [Triggers] (
	[Id] uniqueidentifier NOT NULL,
	[Setting] nvarchar,
	[Text] nvarchar,
	PRIMARY KEY ([Id])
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
	[ProdHeight] float,
	[ProdWidth] float,
	[Rows] int NOT NULL,
	[Columns] int NOT NULL,
	[GapX] float,
	[GapY] float,
	[OffsetX] float,
	[OffsetY] float,
	[Margin] float,
	[IsPortrait] bit,
	PRIMARY KEY ([Id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Wallets] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [WinPrinters] (
	[Printmode] int,
	[Printer_name] nvarchar,
	[MinilabId] uniqueidentifier NOT NULL,
	PRIMARY KEY ([MinilabId]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [WinPrinterPages] (
	[Id] uniqueidentifier NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[SchemaNumber] int NOT NULL,
	[Name] nvarchar,
	[Devmode] blob,
	[Printer_name] nvarchar,
	[Page_mode] int,
	PRIMARY KEY ([Id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [WinPrinters] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [Workstreams] (
	[Id] uniqueidentifier NOT NULL,
	[MinilabId] uniqueidentifier NOT NULL,
	[Path] nvarchar,
	[ShortName] nvarchar,
	PRIMARY KEY ([Id]),
	FOREIGN KEY ([MinilabId]) REFERENCES [Minilabs] ([MinilabId]) ON DELETE CASCADE
);
CREATE TABLE [Logos] (
	[Id] uniqueidentifier NOT NULL,
	[Image] blob,
	[Name] nvarchar,
	[FileName] nvarchar,
	PRIMARY KEY ([Id])
);
CREATE INDEX [IX_Channels_MinilabId] ON [Channels] ([MinilabId]);
CREATE INDEX [IX_MinilabChannels_MinilabId] ON [MinilabChannels] ([MinilabId]);
CREATE INDEX [IX_IndexPrints_MinilabId] ON [IndexPrints] ([MinilabId]);
CREATE INDEX [IX_Workstreams_MinilabId] ON [Workstreams] ([MinilabId]);
CREATE INDEX [IX_AgfaSurfaces_MinilabId] ON [AgfaSurfaces] ([MinilabId]);
CREATE INDEX [IX_AgfaWidths_Surface_id] ON [AgfaWidths] ([Surface_id]);
CREATE INDEX [IX_NoritsuHFSurfaces_MinilabId] ON [NoritsuHFSurfaces] ([MinilabId]);
CREATE INDEX [IX_NoritsuHFWidths_Surface_id] ON [NoritsuHFWidths] ([Surface_id]);
CREATE INDEX [IX_FujiJobSurfaces_MinilabId] ON [FujiJobSurfaces] ([MinilabId]);
CREATE INDEX [IX_FujiJobSurfaces_Printorderoptid] ON [FujiJobSurfaces] ([Printorderoptid]);
CREATE INDEX [IX_Formats_MlChannelId] ON [Formats] ([MlChannelId]);
CREATE INDEX [IX_PdfPageLookups_Pdf_minilabId] ON [PdfPageLookups] ([Pdf_minilabId]);
CREATE INDEX [IX_PdfPageLookups_Page_id] ON [PdfPageLookups] ([Page_id]);
CREATE INDEX [IX_WalletPages_MinilabId] ON [WalletPages] ([MinilabId]);
CREATE INDEX [IX_WinPrinterPages_MinilabId] ON [WinPrinterPages] ([MinilabId]);
CREATE INDEX [IX_Wallets_AttachedMinilabId] ON [Wallets] ([AttachedMinilabId]);
CREATE INDEX [IX_IndexPrints_LogoId] ON [IndexPrints] ([LogoId]);
INSERT INTO [dbVersion] ([id], [version], [description]) VALUES (1, '2020a', 'OM2020a');
