#!/usr/bin/env bash
# Builds both programs, the stand-ins and the tests, then runs all tests under Xvfb with Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SelraRex.Tests/SelraRex.Tests.csproj -nologo -v q
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
set +e
# The tests get a machine certificate store of their own (a private mount namespace).
store=$(mktemp -d)
mkdir -p /usr/share/.mono
MONO_IOMAP=all unshare -m bash -c 'mount --bind "$0" /usr/share/.mono && exec xvfb-run -a mono "$@"' "$store" \
  "$runner" SelraRex.Tests/bin/Debug/net48/SelraRex.Tests.dll -noshadow -appdomains denied "$@" | tee /tmp/xunit-summary.txt
rc=${PIPESTATUS[0]}
set -e
# The closing line in the plain form: "N passed, N failed".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/xunit-summary.txt | tail -1 |
  while read -r total errors failed skipped; do echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"; done
exit "$rc"
