#!/usr/bin/env bash
# Installs what is missing, builds every part and runs the tests; prints "Tests: N passed, N failed, N skipped".
set -u
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null \
	|| ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1; then
	apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mono-fastcgi-server4 nginx-light postgresql || exit 1
fi
dotnet build helpdesk.slnx || exit 1
dotnet test helpdesk.slnx --no-build 2>&1 | tee test.log; rc=${PIPESTATUS[0]}
awk '/^(Passed|Failed)! +- Failed: / { gsub(/,/, ""); for (i = 1; i <= NF; i++) {
  if ($i == "Failed:") f += $(i+1); if ($i == "Passed:") p += $(i+1); if ($i == "Skipped:") s += $(i+1) } n++ }
  END { if (n) printf "Tests: %d passed, %d failed, %d skipped\n", p, f, s }' test.log
exit $rc
