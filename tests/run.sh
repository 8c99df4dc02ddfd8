#!/usr/bin/env bash
# Runs the program against the SQL Server stand-in on a SQLite file made from schema.sql.
set -u
cd "$(dirname "$0")/.."
dir=$(mktemp -d)
port=$((20000 + RANDOM % 20000))
sqlite3 "$dir/db" < src/CorporaAggregate/schema.sql
sqlite3 "$dir/db" "insert into categories_tokens_real_wide values (1), (2), (5);
insert into categories values (1, 0), (2, 1), (3, 3), (4, 4);
insert into categories_tribe_top3 values (1), (2), (2), (3), (4);"
python3 stubs/sqlserver.py $port "$dir/db" &
trap "kill $!; rm -rf '$dir'" EXIT
dotnet build src/CorporaAggregate -o "$dir/bin" -v q -nologo > "$dir/build.log" || { cat "$dir/build.log"; echo "0 passed, 1 failed"; exit 1; }
passed=0 failed=0
run() { out=$(CORPORA_DB="Data Source=127.0.0.1,$port;User ID=any;Password=any" dotnet "$dir/bin/CorporaAggregate.dll" < /dev/null 2>&1); }
check() {
  name=$1; shift
  for line; do
    grep -qx "$line" <<< "$out" || { failed=$((failed + 1)); printf 'FAILED %s: no line "%s" in:\n%s\n' "$name" "$line" "$out"; return; }
  done
  passed=$((passed + 1))
}
run
check "real tokens" "requesting real tokens from DB at .*" "Got real tokens reply from DB (3)"
check "cat tribe of depth 1 to 3" "requesting cat tribe tokens from DB at .*" "Got cat tribe reply from DB (3)"
sqlite3 "$dir/db" "drop table categories_tokens_real_wide"
run
check "missing table, then the next request" "err: categories_tokens_real_wide " "no such table: categories_tokens_real_wide" "Got cat tribe reply from DB (3)"
echo "$passed passed, $failed failed"
[ $failed = 0 ]
