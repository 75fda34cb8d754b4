-- Stand-in for Oracle, which cannot run here: the data dictionary views that
-- DBStructInformation.LoadFromOracle reads, made in a PostgreSQL database from PostgreSQL's own
-- catalog, for the tables of the current schema that the current user owns. Hand
-- DBDocumentLoader.LoadFromOracle an NpgsqlConnection to that database.
CREATE OR REPLACE VIEW user_tables AS
  SELECT c.relname::text AS table_name, c.oid AS table_oid
  FROM pg_class c
  WHERE c.relkind = 'r' AND c.relnamespace = current_schema()::regnamespace AND pg_get_userbyid(c.relowner) = current_user;

CREATE OR REPLACE VIEW user_tab_columns AS
  SELECT t.table_name, a.attname::text AS column_name, format_type(a.atttypid, NULL) AS data_type,
    CASE WHEN a.attlen > 0 THEN a.attlen WHEN a.atttypmod <= 4 THEN NULL
      WHEN a.atttypid = 'numeric'::regtype THEN (a.atttypmod - 4) >> 16 ELSE a.atttypmod - 4 END AS data_length,
    CASE WHEN a.attnotnull THEN 'N' ELSE 'Y' END AS nullable, a.attnum AS column_id
  FROM user_tables t JOIN pg_attribute a ON a.attrelid = t.table_oid AND a.attnum > 0 AND NOT a.attisdropped;

CREATE OR REPLACE VIEW user_constraints AS
  SELECT con.conname::text AS constraint_name, t.table_name,
    CASE con.contype WHEN 'f' THEN 'R' ELSE upper(con.contype::text) END AS constraint_type
  FROM user_tables t JOIN pg_constraint con ON con.conrelid = t.table_oid;

CREATE OR REPLACE VIEW user_cons_columns AS
  SELECT con.conname::text AS constraint_name, t.table_name, a.attname::text AS column_name
  FROM user_tables t JOIN pg_constraint con ON con.conrelid = t.table_oid
    JOIN pg_attribute a ON a.attrelid = t.table_oid AND a.attnum = ANY (con.conkey);

CREATE OR REPLACE VIEW user_ind_columns AS
  SELECT i.relname::text AS index_name, t.table_name, a.attname::text AS column_name
  FROM user_tables t JOIN pg_index x ON x.indrelid = t.table_oid JOIN pg_class i ON i.oid = x.indexrelid
    JOIN pg_attribute a ON a.attrelid = t.table_oid AND a.attnum = ANY (x.indkey::int2[]);

CREATE OR REPLACE VIEW user_col_comments AS
  SELECT t.table_name, a.attname::text AS column_name, col_description(t.table_oid, a.attnum) AS comments
  FROM user_tables t JOIN pg_attribute a ON a.attrelid = t.table_oid AND a.attnum > 0 AND NOT a.attisdropped;
