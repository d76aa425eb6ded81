-- Stand-in for Cityworks' own AZTECA schema: just the tables and columns that CityWorksService's SQL
-- and the Cityworks stand-in (cityworks.js) use. Run on the stand-in MariaDB (lower_case_table_names=1).
CREATE DATABASE IF NOT EXISTS azteca;

CREATE TABLE IF NOT EXISTS azteca.employee (
  employeesid INT NOT NULL PRIMARY KEY,
  loginname VARCHAR(60) NOT NULL UNIQUE,
  uniquename VARCHAR(100) NOT NULL,
  password VARCHAR(100) NOT NULL
);

CREATE TABLE IF NOT EXISTS azteca.request (
  requestid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  problemsid INT NOT NULL,
  status VARCHAR(20) NOT NULL DEFAULT 'OPEN',
  datetimeinit DATETIME NOT NULL,
  datetimeclosed DATETIME NULL,
  srx DECIMAL(20,6) NULL,
  sry DECIMAL(20,6) NULL,
  problocation VARCHAR(255) NULL,
  probaddress VARCHAR(255) NULL,
  resolution VARCHAR(255) NULL,
  district VARCHAR(20) NULL,
  submitto INT NULL
) AUTO_INCREMENT = 5001;

CREATE TABLE IF NOT EXISTS azteca.requestcomment (
  requestid INT NOT NULL,
  seqid INT NOT NULL,
  comments VARCHAR(4000) NULL,
  PRIMARY KEY (requestid, seqid)
);

CREATE TABLE IF NOT EXISTS azteca.servicerequestcomment (
  commentid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  requestid INT NOT NULL,
  comments VARCHAR(4000) NULL,
  authorsid INT NULL,
  datecreated DATETIME NOT NULL
);

CREATE TABLE IF NOT EXISTS azteca.workorder (
  workordersid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  workorderid VARCHAR(30) NULL UNIQUE,
  wotemplateid VARCHAR(30) NOT NULL,
  entitytype VARCHAR(60) NULL,
  status VARCHAR(20) NOT NULL DEFAULT 'OPEN',
  district VARCHAR(20) NULL,
  wocategory VARCHAR(30) NULL,
  projstartdate DATETIME NULL,
  actualstartdate DATETIME NULL,
  actualfinishdate DATETIME NULL
) AUTO_INCREMENT = 9001;

CREATE TABLE IF NOT EXISTS azteca.requestworkorder (
  requestid INT NOT NULL,
  workorderid VARCHAR(30) NOT NULL,
  PRIMARY KEY (requestid, workorderid)
);

CREATE TABLE IF NOT EXISTS azteca.requestattachment (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  requestid INT NOT NULL,
  attachedby VARCHAR(60) NULL,
  attachedbysid INT NULL,
  attachment VARCHAR(500) NOT NULL,
  attachmenttype INT NULL,
  comments VARCHAR(4000) NULL,
  datetimeattached DATETIME NOT NULL
);

CREATE TABLE IF NOT EXISTS azteca.activitylink (
  activitylinkid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  sourcesid BIGINT NOT NULL,
  sourcetype INT NOT NULL,
  destsid BIGINT NOT NULL,
  desttype INT NOT NULL,
  linktype INT NOT NULL
);
