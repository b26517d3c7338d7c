-- The database of the stock adjustment page: the tables that its actions read and write,
-- and the rows that the program can't run without (document types and the formats of each language).
SET NAMES utf8mb4;

CREATE TABLE IF NOT EXISTS DocumentType (
	DocumentTypeID INT NOT NULL PRIMARY KEY,
	DocumentTypeName VARCHAR(100) NOT NULL,
	MovementInStock INT NOT NULL
) DEFAULT CHARSET=utf8mb4;

-- MovementInStock: 1 adds to the inventory's stock, -1 takes from it; 0 for the transfer
-- document, which only GetLastTransferDocument reads.
INSERT IGNORE INTO DocumentType (DocumentTypeID, DocumentTypeName, MovementInStock) VALUES
	(1, 'โอนย้ายสินค้า', 0),
	(2, 'ปรับเพิ่มสต๊อก', 1),
	(3, 'ปรับลดสต๊อก', -1);

CREATE TABLE IF NOT EXISTS document (
	DocumentID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	ShopID INT NOT NULL,
	DocumentTypeID INT NOT NULL,
	DocumentNumber INT NOT NULL,
	DocumentDate DATE NOT NULL,
	DocumentNote VARCHAR(500) NOT NULL DEFAULT '',
	DocumentStatus INT NOT NULL DEFAULT 1,
	InsertStaffID INT NOT NULL DEFAULT 0,
	UpdateStaffID INT NOT NULL DEFAULT 0,
	ApproveStaffID INT NOT NULL DEFAULT 0,
	ApproveDate DATE NULL,
	CancelStaffID INT NOT NULL DEFAULT 0,
	CancelDate DATETIME NULL,
	UNIQUE KEY (ShopID, DocumentNumber)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS docdetail (
	DocDetailID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	DocumentID INT NOT NULL,
	ShopID INT NOT NULL,
	MaterialID INT NOT NULL,
	Amount DECIMAL(18,4) NOT NULL,
	UnitID INT NOT NULL,
	ExtraText1 VARCHAR(50) NOT NULL DEFAULT '',
	KEY (DocumentID, ShopID)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS materials (
	MaterialID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	MaterialCode VARCHAR(50) NOT NULL UNIQUE,
	MaterialName VARCHAR(200) NOT NULL,
	MaterialGroupID INT NOT NULL DEFAULT 0,
	MaterialDeptID INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS unitlarge (
	UnitLargeID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	UnitLargeName VARCHAR(100) NOT NULL
) DEFAULT CHARSET=utf8mb4;

-- UnitLargeRatio of the unit UnitLargeID make UnitSmallRatio of the material's base unit (1:1).
CREATE TABLE IF NOT EXISTS tbbarcode (
	MaterialID INT NOT NULL,
	UnitLargeID INT NOT NULL,
	UnitLargeRatio DECIMAL(18,4) NOT NULL DEFAULT 1,
	UnitSmallRatio DECIMAL(18,4) NOT NULL DEFAULT 1,
	PRIMARY KEY (MaterialID, UnitLargeID)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS staffs (
	StaffID INT NOT NULL PRIMARY KEY,
	StaffFirstName VARCHAR(100) NOT NULL,
	StaffLastName VARCHAR(100) NOT NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS formatparam (
	LangID INT NOT NULL PRIMARY KEY,
	CultureString VARCHAR(20) NOT NULL,
	MaterialQtyFormat VARCHAR(50) NOT NULL,
	FullDateFormat VARCHAR(50) NOT NULL
) DEFAULT CHARSET=utf8mb4;

INSERT IGNORE INTO formatparam (LangID, CultureString, MaterialQtyFormat, FullDateFormat) VALUES
	(1, 'th-TH', '#,##0.00', 'dd/MM/yyyy'),
	(2, 'en-US', '#,##0.00', 'dd/MM/yyyy');
