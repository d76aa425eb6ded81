-- A small Cityworks data set for the README's start command (stands.sh seed): the service's login,
-- the yard supervisors, open service requests of the forms' problem types, a comment and an attachment.
DELETE FROM azteca.employee;
DELETE FROM azteca.request;
DELETE FROM azteca.requestcomment;
DELETE FROM azteca.servicerequestcomment;
DELETE FROM azteca.requestattachment;
DELETE FROM azteca.requestworkorder;
DELETE FROM azteca.workorder;
DELETE FROM azteca.activitylink;
DELETE FROM cwrca.cw_rca;
INSERT INTO azteca.employee (employeesid, loginname, uniquename, password) VALUES
  (1, 'PATROLSERVICE', 'Patrol Service', 'patrol-pass'),
  (11, 'SEYSUPERVISOR', 'Southeast Yard', 'x'), (12, 'SWYSUPERVISOR', 'Southwest Yard', 'x'),
  (13, 'CYSUPERVISOR', 'Central Yard', 'x'), (14, 'NYSUPERVISOR', 'North Yard', 'x');
INSERT INTO azteca.request (requestid, problemsid, status, datetimeinit, srx, sry, problocation) VALUES
  (4001, 1001, 'OPEN', NOW() - INTERVAL 3 DAY, 622001.5, 4898001.25, '12 King St'),
  (4002, 1002, 'IP', NOW() - INTERVAL 10 DAY, 623500.0, 4897100.0, 'Bay Rd at Elm'),
  (4003, 1001, 'OPEN', NOW() - INTERVAL 5 DAY, 624100.0, 4896500.0, '88 Queen St');
INSERT INTO azteca.requestcomment (requestid, seqid, comments) VALUES (4001, 1, 'Reported by resident');
INSERT INTO azteca.requestattachment (requestid, attachedby, attachment, comments, datetimeattached) VALUES
  (4001, 'JSMITH', 'D:/4001/resident photo.png', 'Sent by the resident', NOW());
