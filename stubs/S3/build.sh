#!/bin/bash
# Installs s3rver for the S3 stand-in (stubs/S3/start.sh) when it is missing.
cd "$(dirname "$0")"
[ -d node_modules/s3rver ] || npm ci --no-audit --no-fund
