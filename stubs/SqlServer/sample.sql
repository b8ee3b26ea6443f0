-- Schema for the SQL Server stand-in: one CREATE TABLE per table, each ending with ';'.
-- Column types: int, float, nvarchar(n), datetime.
CREATE TABLE Sales (Id int, Name nvarchar(50), Amount float, Day datetime);
CREATE TABLE Archive (Id int, Name nvarchar(50), Amount float, Day datetime);
