#!/usr/bin/env bash
# Starts the stand-ins and the web service (start.sh), runs the tests, stops them.
set -uo pipefail
cd "$(dirname "$0")"
rm -f .run/ready
bash start.sh > start.log 2>&1 &
START=$!
until [ -f .run/ready ]; do
    kill -0 $START 2>/dev/null || { cat start.log; exit 1; }
    sleep 1
done
dotnet test tests --no-build
STATUS=$?
kill $START
wait $START
exit $STATUS
