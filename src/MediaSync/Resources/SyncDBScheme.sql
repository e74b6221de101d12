-- Schema of the sync database (MediaHub_Sync.1.db), version 1. Applied once to a new file by
-- SyncMediaLibrary.UpgradeDatabase; the tables are those of SyncMediaLibrary.ssdl.

CREATE TABLE "Left" (
    "PKSyncFile" INTEGER PRIMARY KEY AUTOINCREMENT,
    "FKSourceDrive" INTEGER NOT NULL,
    "FKTargetDrive" INTEGER NOT NULL,
    "FKFile" INTEGER NOT NULL,
    "FKSyncFrom" INTEGER NOT NULL,
    "FKList" INTEGER NOT NULL,
    "FileLocation" TEXT NOT NULL,
    "TargetFileLocation" TEXT NULL,
    "FileName" TEXT NOT NULL,
    "Extension" TEXT NOT NULL,
    "FileSize" INTEGER NOT NULL,
    "LastModify" DATETIME NOT NULL,
    "IsDeleted" BIT NULL,
    "MediaKindString" TEXT NOT NULL,
    "Type" INTEGER NOT NULL
);

CREATE TABLE "Right" (
    "PKSyncFile" INTEGER PRIMARY KEY AUTOINCREMENT,
    "FKSourceDrive" INTEGER NOT NULL,
    "FKTargetDrive" INTEGER NOT NULL,
    "FKFile" INTEGER NOT NULL,
    "FKSyncFrom" INTEGER NOT NULL,
    "FKList" INTEGER NOT NULL,
    "FileLocation" TEXT NOT NULL,
    "TargetFileLocation" TEXT NULL,
    "FileName" TEXT NOT NULL,
    "Extension" TEXT NOT NULL,
    "FileSize" INTEGER NOT NULL,
    "LastModify" DATETIME NOT NULL,
    "IsDeleted" BIT NULL,
    "MediaKindString" TEXT NOT NULL,
    "Type" INTEGER NOT NULL
);

CREATE TABLE "Playlist" (
    "PKPlaylist" INTEGER PRIMARY KEY AUTOINCREMENT,
    "FKSourceDrive" INTEGER NOT NULL,
    "FKTargetDrive" INTEGER NOT NULL,
    "FKPlaylist" INTEGER NOT NULL,
    "Name" TEXT NOT NULL,
    "Type" INTEGER NOT NULL,
    "TargetPlaylist" INTEGER NULL
);

CREATE TABLE "CheckItem" (
    "PKCheckItem" INTEGER PRIMARY KEY AUTOINCREMENT,
    "FKFile" INTEGER NOT NULL,
    "FKDrive" INTEGER NOT NULL,
    "Status" INTEGER NOT NULL
);

PRAGMA user_version = 1;
