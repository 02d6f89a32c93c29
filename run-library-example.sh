#!/usr/bin/env bash
# The library example: builds, starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1,14331 with the schema
# and the example rows in a fresh data folder, puts HelpColumns.xml and the report files into the example installation
# (LibraryExample/example, which holds SQLINFO.SYS), starts the registers' stand-in (stubs/Registers) on 127.0.0.1:14380
# with the files of LibraryExample/example/registers, runs one job and stops the stand-ins.
#   ./run-library-example.sh <job id> [arguments]      e.g. ./run-library-example.sh H1 EQNR 2024-12-31 272.4 SEK
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BackEnd.sln -v q -nologo > /dev/null
data=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port 14331 --data "$data" \
  003_DatabaseDefinitionCore/Database/BackEnd.sql LibraryExample/example/example-data.sql > "$data/sqlserver.log" 2>&1 &
sql=$!
dotnet stubs/Registers/bin/Debug/net10.0/Registers.dll --port 14380 --files LibraryExample/example/registers > "$data/registers.log" 2>&1 &
registers=$!
trap 'kill $sql $registers 2>/dev/null || true' EXIT
until grep -qs listening "$data/sqlserver.log" && grep -qs listening "$data/registers.log"; do sleep 0.5; done
cat "$data/sqlserver.log"
cp 003_DatabaseDefinitionCore/Database/HelpColumns.xml 001_BusinessBaseCoreModels/Reports/*.xml LibraryExample/example/
cd LibraryExample
dotnet bin/Debug/net10.0/LibraryExample.dll "$@" < /dev/null
echo
echo "Databases (SQLite files of the stand-in) are in $data"
