#!/usr/bin/env bash
# Starts the database server and loads the schema anew (scripts/db.sh), builds, and serves the
# Monthly Settlement page at http://127.0.0.1:${PORT:-8080}/Business/MonthlySettlement.aspx.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/db.sh
dotnet build Settlement.slnx
export MONO_IOMAP=all
exec mono MonthlySettlement/bin/WebHost.exe "${PORT:-8080}"
