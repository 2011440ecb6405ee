-- The seven schedule tables that DataLoader reads, with the columns that its row classes read.
CREATE TABLE activity (AN TEXT, Category TEXT, Name TEXT, Des TEXT, Du INTEGER, WPN TEXT,
	ES DATETIME, EF DATETIME, LS DATETIME, LF DATETIME, ESS DATETIME, EFS DATETIME,
	TSE DATETIME, TFE DATETIME, TSL DATETIME, TFL DATETIME, CSD DATETIME, CFD DATETIME,
	PC INTEGER, Wdu INTEGER, Rdu INTEGER, Direction INTEGER, Fixed INTEGER);
CREATE TABLE Availabirity (res_code TEXT, Dfra DATETIME, Dtoa DATETIME, wpn TEXT, qtya INTEGER);
CREATE TABLE Requirement (an TEXT, res_code TEXT, protype TEXT, qty INTEGER, leadr INTEGER, dur INTEGER);
CREATE TABLE resource (res_code TEXT, name TEXT, res_type TEXT, limit_type TEXT, cost INTEGER);
CREATE TABLE calendar (Wnum TEXT, Dfr TEXT, Dto TEXT, Tfr TEXT, Tto TEXT, Dow TEXT);
CREATE TABLE calendar_header (wnum TEXT, name TEXT);
CREATE TABLE Const (pan TEXT, san TEXT, duc INTEGER, wpnc INTEGER, typec TEXT);
