-- A small Cityworks data set for the README's start command (stands.sh seed): the service's login,
-- the yard supervisors and a few open service requests of the forms' problem types.
DELETE FROM azteca.employee;
INSERT INTO azteca.employee (employeesid, loginname, uniquename, password) VALUES
  (1, 'PATROLSERVICE', 'Patrol Service', 'patrol-pass'),
  (11, 'SEYSUPERVISOR', 'Southeast Yard', 'x'), (12, 'SWYSUPERVISOR', 'Southwest Yard', 'x'),
  (13, 'CYSUPERVISOR', 'Central Yard', 'x'), (14, 'NYSUPERVISOR', 'North Yard', 'x');
INSERT INTO azteca.request (requestid, problemsid, status, datetimeinit, srx, sry, problocation) VALUES
  (4001, 1001, 'OPEN', NOW() - INTERVAL 3 DAY, 622001.5, 4898001.25, '12 King St'),
  (4002, 1002, 'IP', NOW() - INTERVAL 10 DAY, 623500.0, 4897100.0, 'Bay Rd at Elm');
INSERT INTO azteca.requestcomment (requestid, seqid, comments) VALUES (4001, 1, 'Reported by resident');
