#!/usr/bin/env bash
# Installs what is missing, builds every part and runs the tests; prints "Tests: N passed, N failed, N skipped".
set -u
cd "$(dirname "$0")"
# mono runs the net48 tests; the site tests start the site with start.sh; pdftotext reads the PDF reports;
# the mail tests run an SMTP sink (aiosmtpd) and a POP3 server (dovecot)
need=""
for p in mono:mono-complete fastcgi-mono-server4:mono-fastcgi-server4 nginx:nginx-light curl:curl pdftotext:poppler-utils aiosmtpd:python3-aiosmtpd; do
	command -v "${p%%:*}" >/dev/null || need="$need ${p#*:}"
done
ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || need="$need postgresql"
ls /usr/lib/dovecot/pop3 >/dev/null 2>&1 || need="$need dovecot-pop3d"
if [ -n "$need" ]; then
	apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $need || exit 1
fi
dotnet build helpdesk.slnx || exit 1
dotnet test helpdesk.slnx --no-build 2>&1 | tee test.log; rc=${PIPESTATUS[0]}
awk '/^(Passed|Failed)! +- Failed: / { gsub(/,/, ""); for (i = 1; i <= NF; i++) {
  if ($i == "Failed:") f += $(i+1); if ($i == "Passed:") p += $(i+1); if ($i == "Skipped:") s += $(i+1) } n++ }
  END { if (n) printf "Tests: %d passed, %d failed, %d skipped\n", p, f, s }' test.log
exit $rc
