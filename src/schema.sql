-- MariaDB schema of the server console's database: every table, view and column that the
-- code's SQL names, in the plainest types, with the one settings row that the start reads.
-- Needs lower_case_table_names=1 (the code spells some tables in lower case).
DROP DATABASE IF EXISTS serverconsole;
CREATE DATABASE serverconsole;
USE serverconsole;

CREATE FUNCTION CHARINDEX(sFind TEXT, sText TEXT) RETURNS INT DETERMINISTIC RETURN LOCATE(sFind, sText);

-- settings
CREATE TABLE tblOptions (strLogFilePath VARCHAR(255));
CREATE TABLE tblPreferencesPaging (SMTPHost VARCHAR(255), SMTPPort INT, SMTPTimeout INT, SMTPAuthenticate BOOLEAN,
  SMTPSenderAddress VARCHAR(255), SMTPSenderName VARCHAR(255), SMTPUserName VARCHAR(255), SMTPPassword VARCHAR(255), ysnSSL BOOLEAN);
CREATE TABLE tblPreferencesEmail (lngEmailApp INT, intRefreshInterval INT);
CREATE TABLE tblMillennium (lngIdentifier INT);
CREATE TABLE tblCpConfiguration (CpConfigurationId INT PRIMARY KEY, Value TEXT);

-- events
CREATE TABLE tblEventDefinitions (lngEventID INT AUTO_INCREMENT PRIMARY KEY, lngEventTypeID INT, lngActionID INT,
  sEmailSubject TEXT, sEmailBody TEXT, sEmailRecipient TEXT, ysnHTML BOOLEAN, intAttachmentLevel INT,
  intNumberField INT, intNumberField2 INT, ysnApplyAll BOOLEAN, ysnActive BOOLEAN);
CREATE TABLE tblEventDetail (lngEventID INT, lngLinkID INT);
CREATE TABLE tblEventNotifications (lngID INT AUTO_INCREMENT PRIMARY KEY, lngActionID INT, lngEventID INT,
  dtmDateTimeAdded DATETIME, sAddedByUser VARCHAR(255), sTransactionID VARCHAR(255), intAreaID INT,
  sText TEXT, sText1 TEXT, sText2 TEXT, sText3 TEXT);
CREATE TABLE tblLogEmailActivity (AreaId INT, LinkId VARCHAR(255), intEmailStatus INT, dtmEmailStatus DATETIME,
  intSource INT, sUser VARCHAR(255), sTo VARCHAR(255), sSubject VARCHAR(255));
CREATE TABLE tblDocuments (sPath TEXT, iAreaID INT, sTransactionID VARCHAR(255), intPrivacyLevel INT);

-- customers and people
CREATE TABLE tblCustomers (CustomerID VARCHAR(50) PRIMARY KEY, lngCustomerID INT, CompanyName VARCHAR(255),
  Address1 VARCHAR(255), Address2 VARCHAR(255), City VARCHAR(100), State VARCHAR(50), ZipCode VARCHAR(20),
  Country VARCHAR(100), strSalesperson VARCHAR(100), EMail VARCHAR(255), Fax VARCHAR(50), strAttention VARCHAR(255));
CREATE VIEW vuWebCustomers AS SELECT CustomerID AS CustomerId, Address1 AS CustomerAddress1, Address2 AS CustomerAddress2,
  CONCAT_WS(' ', City, State, ZipCode) AS CustomerCityStateZip, Country AS CustomerCountry FROM tblCustomers;
CREATE TABLE tblBillTo (CustomerID VARCHAR(50), BillToID VARCHAR(50));
CREATE TABLE tblCustomerNote (NoteID INT AUTO_INCREMENT PRIMARY KEY, CustomerID VARCHAR(50), sUserName VARCHAR(255),
  sSubject VARCHAR(255), dtmCreated DATETIME, dtmLastModified DATETIME, memNote TEXT, intSystemAreaID INT, sRecordLinkID VARCHAR(255));
CREATE TABLE tblRequester (RequesterID INT AUTO_INCREMENT PRIMARY KEY, CustomerID VARCHAR(50), FirstName VARCHAR(100),
  LastName VARCHAR(100), Phone VARCHAR(50), strPhoneNumber VARCHAR(50), strRequesterEmail VARCHAR(255), ysnMainContact BOOLEAN);
CREATE TABLE tblProviders (ProviderID VARCHAR(50) PRIMARY KEY, ProviderName VARCHAR(255), strEmail VARCHAR(255),
  ProviderPhone VARCHAR(50), SMSStatus INT);
CREATE TABLE tblSecurityUserSettings (sUserName VARCHAR(255), sUserEmail VARCHAR(255));
CREATE TABLE Salesman (Salesman VARCHAR(100), strEmail VARCHAR(255));

-- equipment and contracts
CREATE TABLE tblMCMN (lngMCMNID INT AUTO_INCREMENT PRIMARY KEY, strSalesman VARCHAR(100), strModelClass VARCHAR(100),
  strModelNumber VARCHAR(100), strManufacturer VARCHAR(100));
CREATE TABLE tblServiceEquipment (lngSEID INT AUTO_INCREMENT PRIMARY KEY, strSerialNumber VARCHAR(100), strUnitID VARCHAR(100),
  strDescription VARCHAR(255), strLocation VARCHAR(255), strIPAddress VARCHAR(50), lngMCMNID INT, strCustomerID VARCHAR(50),
  dtmInstallDate DATETIME, intPMFrequencyFlag INT, lngPMDays INT, dtmPMLastDate DATETIME, strPMPeriod VARCHAR(50),
  strSEEmail VARCHAR(255), ysnActive BOOLEAN);
CREATE TABLE tblServiceEquipmentMeter (lngSEMID INT AUTO_INCREMENT PRIMARY KEY, lngSEID INT, strMeterName VARCHAR(100));
CREATE TABLE tblServiceEquipmentMeterReading (lngSEMID INT, lngMeterReading INT, dtmReadingDate DATETIME, intSource INT);
CREATE TABLE tblServiceEquipmentContract (lngSECID INT AUTO_INCREMENT PRIMARY KEY, lngSEID INT, strCustomerID VARCHAR(50),
  dtmEndDate DATETIME, dblTotalContractValue DOUBLE, ysnActive BOOLEAN, ysnCancelled BOOLEAN,
  sEmailStatusUser VARCHAR(255), intEmailStatus INT, dtmEmailStatus DATETIME);
CREATE TABLE tblServiceEquipmentContractExpiring (lngSECID INT);
CREATE TABLE tblServiceEquipmentContractAccessory (lngSECID INT, lngSEID INT);
CREATE TABLE tblServiceEquipmentContractPM (lngSECID INT, lngSEID INT);
CREATE TABLE tblServiceEquipmentContractMeter (lngSECID INT, intNumDaysCallBuffer INT);
CREATE TABLE tblServiceEquipmentContractMeterBilling (lngSECID INT, dtmBillDate DATETIME, dtmDateofBill DATETIME);

-- service requests and tasks
CREATE TABLE tblServiceRequestType (lngServiceRequestTypeID INT PRIMARY KEY, strServiceCode VARCHAR(50), strDescription VARCHAR(255));
CREATE TABLE tblServiceTaskType (lngServiceTaskTypeID INT PRIMARY KEY, strServiceCode VARCHAR(50), strDescription VARCHAR(255));
CREATE TABLE tblPriorityCodes (PriorityID INT PRIMARY KEY, PriorityDescription VARCHAR(255), StdCompletion DOUBLE);
CREATE TABLE tblServiceStatus (lngID INT PRIMARY KEY, sStatusName VARCHAR(100));
CREATE TABLE tblServiceRequest (lngServiceRequestID INT AUTO_INCREMENT PRIMARY KEY, strServiceRequestID VARCHAR(50),
  lngRequesterID INT, strShipTo VARCHAR(50), lngServiceRequestTypeID INT);
CREATE TABLE tblServiceTask (lngServiceTaskID INT AUTO_INCREMENT PRIMARY KEY, strServiceTaskNumber VARCHAR(50),
  lngServiceRequestID INT, memDescription TEXT, dtmServiceTaskCreatedDate DATETIME, dblServiceTaskCreatedTime DOUBLE,
  dtmServiceTaskScheduledDate DATETIME, dblServiceTaskScheduledTime DOUBLE, sCreatedUser VARCHAR(255),
  strCustomerPONumber VARCHAR(100), memWorkPerformed TEXT, sFollowUpReason VARCHAR(255), lngServiceTaskTypeID INT,
  lngSEID INT, lngPriorityID INT, lngRescheduledTaskID INT, memRescheduleNotes TEXT, lngServiceStatusID INT,
  dblPendingMins DOUBLE, ysnOpen BOOLEAN, ysnPMDue BOOLEAN, ysnSuppressOverdueNotifications BOOLEAN, ysnHoldEvents BOOLEAN,
  ysnEnableMFTCCustNotifications BOOLEAN, sEmailStatusUser VARCHAR(255), intEmailStatus INT, dtmEmailStatus DATETIME);
CREATE TABLE tblservicetaskextension (lngTaskID INT PRIMARY KEY, lngTimeToSLA INT);
CREATE TABLE tblServiceTaskTech (lngServiceTaskTechID INT AUTO_INCREMENT PRIMARY KEY, lngServiceTaskID INT, strProviderID VARCHAR(50));
CREATE TABLE tblServiceTaskLabour (lngServiceTaskTechID INT);
CREATE TABLE tblServiceTaskSEMulti (lngServiceTaskID INT, lngSEID INT);

-- sales, purchasing and stock
CREATE TABLE tblSalesOrder (lngID INT AUTO_INCREMENT PRIMARY KEY, strSalesOrderNumber VARCHAR(50), sCreatedUser VARCHAR(255),
  strCustomerPO VARCHAR(100), strShipTo VARCHAR(50), lngRequesterID INT,
  sEmailStatusUser VARCHAR(255), intEmailStatus INT, dtmEmailStatus DATETIME);
CREATE TABLE tblInvoice (lngID INT AUTO_INCREMENT PRIMARY KEY, sEmailStatusUser VARCHAR(255), intEmailStatus INT, dtmEmailStatus DATETIME);
CREATE TABLE tblPO (strPONumber VARCHAR(50) PRIMARY KEY, ysnReceived BOOLEAN, strStatus VARCHAR(50), ysnPrinted BOOLEAN,
  strApprovedBy VARCHAR(100), sEmailStatusUser VARCHAR(255), intEmailStatus INT, dtmEmailStatus DATETIME);
CREATE TABLE tblPOLineItem (strPONumber VARCHAR(50), strItemNumber VARCHAR(50), dblQuantityOrdered DOUBLE);
CREATE TABLE tblInventory (ItemNumber VARCHAR(50) PRIMARY KEY, Description VARCHAR(255), Serialized BOOLEAN, lngMCMNID INT);
CREATE TABLE tblWarehouses (WarehouseID VARCHAR(50) PRIMARY KEY, WarehouseName VARCHAR(255));
CREATE TABLE tblInventoryStockProf (ItemNumber VARCHAR(50), WarehouseID VARCHAR(50), ReorderPoint DOUBLE,
  ReorderQuantity DOUBLE, QuantityInStock DOUBLE);
CREATE TABLE tblInventorySerialized (ItemNumber VARCHAR(50), WarehouseID VARCHAR(50), SerialNumber VARCHAR(100));

-- the program's plainest working configuration: log folder beside the program, the mail
-- stand-in on this machine, SMTP (3), a 60 s email-status period and one user id
INSERT INTO tblOptions VALUES ('logs');
INSERT INTO tblPreferencesPaging VALUES ('localhost', 2525, 30, 1, 'serverconsole@localhost.example', 'Server Console',
  'serverconsole', 'serverconsole', 1);
INSERT INTO tblPreferencesEmail VALUES (3, 60000);
INSERT INTO tblMillennium VALUES (1001);

-- the login that db.getUserConnectionString names
CREATE USER IF NOT EXISTS '<db-user>'@'localhost' IDENTIFIED BY '<db-password>';
CREATE USER IF NOT EXISTS '<db-user>'@'127.0.0.1' IDENTIFIED BY '<db-password>';
GRANT ALL PRIVILEGES ON serverconsole.* TO '<db-user>'@'localhost';
GRANT ALL PRIVILEGES ON serverconsole.* TO '<db-user>'@'127.0.0.1';
