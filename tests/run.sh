#!/usr/bin/env bash
# Builds everything and runs all tests against the stand-ins, which the tests start in-process.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet test BackEnd.slnx
