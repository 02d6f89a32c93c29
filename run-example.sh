#!/usr/bin/env bash
# Builds, starts the SQL Server and market-data stand-ins (stubs/) on 127.0.0.1 with the schema, the example
# rows and the example price file, runs MarketDataProvider from the example installation
# (006_MarketDataProviderCore2/example, GarrofenPath "example") and stops the stand-ins.
# Arguments go on to the program, e.g. ./run-example.sh /SymbolList=EQNR
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BackEnd.sln -v q -nologo
data=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port 14330 --data "$data" \
  003_DatabaseDefinitionCore/Database/BackEnd.sql 006_MarketDataProviderCore2/example/example-data.sql > "$data/sqlserver.log" 2>&1 &
sql=$!
dotnet stubs/MarketData/bin/Debug/net10.0/MarketData.dll --port 18080 --prices 006_MarketDataProviderCore2/example/prices.csv > "$data/marketdata.log" 2>&1 &
market=$!
trap 'kill $sql $market 2>/dev/null || true' EXIT
until grep -qs listening "$data/sqlserver.log" && grep -qs listening "$data/marketdata.log"; do sleep 0.5; done
cat "$data/sqlserver.log" "$data/marketdata.log"
cd 006_MarketDataProviderCore2
dotnet bin/Debug/net10.0/MarketDataProvider.dll example "$@" < /dev/null
echo
echo "Databases (SQLite files of the stand-in) are in $data"
