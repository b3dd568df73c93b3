CREATE TABLE Guest (Name nvarchar(50));
