-- Table that the live data server's demo SQL data source (OpcDemo, template regularDoubleTag) reads and writes.
CREATE TABLE IF NOT EXISTS live_data_demo (tag varchar(16) PRIMARY KEY, value double precision);
INSERT INTO live_data_demo (tag, value) VALUES ('01', 1.5), ('02', 2.5), ('03', 3.5), ('04', 4.5) ON CONFLICT (tag) DO NOTHING;
