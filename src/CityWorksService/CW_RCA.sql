-- CityWorksService's own table: the patrol (RCA) deficiency id of each Cityworks service request.
CREATE DATABASE IF NOT EXISTS CWRCA;
CREATE TABLE IF NOT EXISTS CWRCA.CW_RCA (
  REQUESTID INT NOT NULL PRIMARY KEY,
  RCAID VARCHAR(30) NOT NULL
);
