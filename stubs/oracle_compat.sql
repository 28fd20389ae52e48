-- Part of the Oracle stand-in: the Oracle syntax that the given SQL uses, on PostgreSQL.
CREATE VIEW dual AS SELECT 'X'::varchar(1) AS dummy;
CREATE FUNCTION to_char(bigint) RETURNS text AS $$ SELECT $1::text $$ LANGUAGE sql IMMUTABLE;
