-- Schema and seed of the bug tracker's database (MariaDB). Ids the code quotes are text, ids it
-- writes bare are integers, dates are text (yyyyMMdd or yyyyMMddHHmmss).
-- Deleting a project, a job or a user deletes the rows that depend on it.
CREATE TABLE bb_app (appid VARCHAR(10) PRIMARY KEY, description VARCHAR(50), textvalue VARCHAR(50), numvalue INT);
CREATE TABLE bb_user (userid VARCHAR(20) PRIMARY KEY, pwd VARCHAR(100), name VARCHAR(100), email VARCHAR(100),
  administrator CHAR(1), notifyaddproject CHAR(1), notifychgproject CHAR(1), notifyremproject CHAR(1),
  notifyownjobclosed CHAR(1), notifyassjob CHAR(1), notifyremjob CHAR(1));
CREATE TABLE bb_log (logid INT PRIMARY KEY, userid VARCHAR(20), logdate VARCHAR(14));
CREATE TABLE bb_project (projectid INT PRIMARY KEY, name VARCHAR(100), description TEXT, creationdate VARCHAR(8), insertuserid VARCHAR(20));
CREATE TABLE bb_userright (rightid VARCHAR(10) PRIMARY KEY, description VARCHAR(50));
CREATE TABLE bb_userproject (projectid INT, userid VARCHAR(20), rightid VARCHAR(10), PRIMARY KEY (projectid, userid),
  FOREIGN KEY (projectid) REFERENCES bb_project (projectid) ON DELETE CASCADE,
  FOREIGN KEY (userid) REFERENCES bb_user (userid) ON DELETE CASCADE);
CREATE TABLE bb_area (projectid INT, areaid INT, name VARCHAR(100), PRIMARY KEY (projectid, areaid),
  FOREIGN KEY (projectid) REFERENCES bb_project (projectid) ON DELETE CASCADE);
CREATE TABLE bb_status (statusid VARCHAR(10) PRIMARY KEY, description VARCHAR(50));
CREATE TABLE bb_priority (priorityid VARCHAR(10) PRIMARY KEY, description VARCHAR(50));
CREATE TABLE bb_jobtype (jobtypeid VARCHAR(10) PRIMARY KEY, description VARCHAR(50));
CREATE TABLE bb_job (jobid INT PRIMARY KEY, title VARCHAR(200), description TEXT, projectid INT, areaid INT,
  statusid VARCHAR(10), priorityid VARCHAR(10), jobtypeid VARCHAR(10), insertuserid VARCHAR(20), insertnote TEXT,
  insertdate VARCHAR(14), owneruserid VARCHAR(20), ownernote TEXT, assigneduserid VARCHAR(20), expirydate VARCHAR(14),
  assignmentdate VARCHAR(14), closedate VARCHAR(14), closenote TEXT, requestid INT NULL);
CREATE TABLE bb_jobhistory (jobid INT, historyid INT, owneruserid VARCHAR(20), assigneduserid VARCHAR(20),
  statusid VARCHAR(10), priorityid VARCHAR(10), assignmentdate VARCHAR(14), changedate VARCHAR(14), PRIMARY KEY (jobid, historyid),
  FOREIGN KEY (jobid) REFERENCES bb_job (jobid) ON DELETE CASCADE);
CREATE TABLE bb_jobcomment (jobid INT, commentid INT, userid VARCHAR(20), insertdate VARCHAR(14), note TEXT, PRIMARY KEY (jobid, commentid),
  FOREIGN KEY (jobid) REFERENCES bb_job (jobid) ON DELETE CASCADE);
CREATE TABLE bb_requeststatus (requeststatusid VARCHAR(10) PRIMARY KEY, description VARCHAR(50));
CREATE TABLE bb_request (requestid INT PRIMARY KEY, title VARCHAR(200), description TEXT, insertuserid VARCHAR(20),
  projectid INT, areaid INT, jobtypeid VARCHAR(10), progrid INT, priorityid VARCHAR(10) DEFAULT '3');
CREATE TABLE bb_requesthistory (requestid INT, progrid INT, notes TEXT, insertuserid VARCHAR(20), insertdate VARCHAR(14),
  requeststatusid VARCHAR(10));
CREATE TABLE bb_todostatus (todostatusid VARCHAR(10) PRIMARY KEY, description VARCHAR(50));
CREATE TABLE bb_todo (todoid INT PRIMARY KEY, title VARCHAR(200), description TEXT, userid VARCHAR(20), projectid INT,
  areaid INT, todostatusid VARCHAR(10), creationdate VARCHAR(8), closedate VARCHAR(8));
CREATE TABLE bb_error (errorid INT PRIMARY KEY, errordate VARCHAR(14), userid VARCHAR(20), page VARCHAR(255), message TEXT);
CREATE TABLE bb_errorvalues (errorid INT, valueid INT, name VARCHAR(255), value MEDIUMTEXT);

INSERT INTO bb_app VALUES ('1', '<All>', '', 0);
INSERT INTO bb_status VALUES ('1', 'Opened'), ('2', 'Assigned'), ('3', 'Suspended'), ('4', 'Closed');
INSERT INTO bb_userright VALUES ('0', 'Manager'), ('1', 'Developer'), ('2', 'Viewer'), ('3', 'Requester');
INSERT INTO bb_priority VALUES ('0', 'Critical'), ('1', 'High'), ('2', 'Medium'), ('3', 'Normal'), ('4', 'Low');
INSERT INTO bb_jobtype VALUES ('1', 'Bug'), ('2', 'Task'), ('3', 'Enhancement'), ('4', 'Documentation');
INSERT INTO bb_requeststatus VALUES ('1', 'Submitted'), ('2', 'Accepted'), ('3', 'Rejected');
INSERT INTO bb_todostatus VALUES ('1', 'Open'), ('2', 'Closed');
-- ADMIN's password is "admin", stored as TCipher encrypts it.
INSERT INTO bb_user VALUES ('ADMIN', 'ldJfq2+63CyZ5Zg8qfA4yA==', 'Administrator', '', 'Y', 'N', 'N', 'N', 'N', 'N', 'N');
