-- Tables and functions that the tests and the example runs use.
CREATE TABLE IF NOT EXISTS facility (name text NOT NULL, city text, state varchar(2) NOT NULL);
CREATE TABLE IF NOT EXISTS facility_load (name text NOT NULL, city text, state varchar(2) NOT NULL CHECK (state <> ''), batch int);
CREATE TABLE IF NOT EXISTS state_code (code varchar(2) PRIMARY KEY);
INSERT INTO state_code VALUES ('NJ'), ('NY') ON CONFLICT DO NOTHING;
CREATE OR REPLACE FUNCTION join_text(a text, b text) RETURNS text AS $$ SELECT a || '-' || b $$ LANGUAGE sql;
CREATE OR REPLACE FUNCTION facilities_in(state text) RETURNS TABLE (name text, city text)
  AS $$ SELECT f.name, f.city FROM facility f WHERE f.state = facilities_in.state ORDER BY f.name $$ LANGUAGE sql;
CREATE OR REPLACE FUNCTION greet(a text, OUT greeting varchar(200)) AS $$ SELECT 'hello ' || a $$ LANGUAGE sql;
