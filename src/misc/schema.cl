-- Run by clc through the schemadump entry point of poly.cfg (PolyhedraDoc.FetchCode):
--   clc -r output=out.sql -r data_service=<service> [-r skip_tables=N] schemadump
-- Writes to the output file, for each data table of the database at data_service,
--   create table <name>(CRLF <column> <type>[ not null], ... CRLF)
-- which is the shape FetchCode cuts the table code from. System tables are left
-- out unless skip_tables is N.

script schemadump

    on start
        local string crlf = numtochar(13) & numtochar(10)
        local string query = "select name from tables where type = 0"
        local string dump = ""
        local string separator
        local object db = connectdatabase(getresource("data_service"))
        local object tables
        local object columns
        local integer i
        local integer j

        if getresource("skip_tables") <> "N" then
            set query to query & " and system = false"
        end if
        set tables to db.query(query & " order by name")
        set columns to db.query("select table_name, name, type, not_null from attributes")

        repeat with i = 1 to tables.count
            set separator to ""
            set dump to dump & "create table " & tables.row(i).name & "(" & crlf
            repeat with j = 1 to columns.count
                if columns.row(j).table_name = tables.row(i).name then
                    set dump to dump & separator & "    " & columns.row(j).name & " " & columns.row(j).type
                    if columns.row(j).not_null then
                        set dump to dump & " not null"
                    end if
                    set separator to "," & crlf
                end if
            end repeat
            set dump to dump & crlf & ")" & crlf & crlf
        end repeat

        writefile getresource("output"), dump
        exit
    end start

end schemadump
