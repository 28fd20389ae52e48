#!/usr/bin/env bash
# Builds everything, starts the database server the tests need (scripts/db.sh) and runs all tests.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
bash scripts/db.sh
dotnet build Settlement.slnx
dotnet test Settlement.slnx --no-build
