-- Table that the live data server's demo SQL data source (OpcDemo, template regularDoubleTag) reads and writes.
CREATE TABLE IF NOT EXISTS live_data_demo (tag varchar(16) PRIMARY KEY, value double precision);
INSERT INTO live_data_demo (tag, value) VALUES ('01', 1.5), ('02', 2.5), ('03', 3.5), ('04', 4.5) ON CONFLICT (tag) DO NOTHING;
-- Tags of the Silverlight demos: PipesAndTanksDemo (020) 101..131, SqlProviderDemo (021) sensor<n>_<i>[u].
INSERT INTO live_data_demo (tag, value) SELECT g::text, 0 FROM generate_series(101, 131) g ON CONFLICT (tag) DO NOTHING;
INSERT INTO live_data_demo (tag, value) SELECT 'sensor' || n || '_' || i || u, round((random() * 100)::numeric, 2)
  FROM unnest(ARRAY[1, 2, 4, 8, 10, 50, 100]) n, generate_series(0, 3) i, unnest(ARRAY['', 'u']) u
  WHERE u = '' OR n < 10 ON CONFLICT (tag) DO NOTHING;
-- Host and drive rows of the M2M demo: the M2M demo web service (055) writes them, the M2MDemo source reads them.
CREATE TABLE IF NOT EXISTS host_info (host_id varchar(36) PRIMARY KEY, host_name text, updated timestamp);
CREATE TABLE IF NOT EXISTS drive_info (host_id varchar(36), drive_number int, letter text, type text, format text,
  total_space bigint, available_space bigint, updated timestamp, volume_label text, PRIMARY KEY (host_id, drive_number));
