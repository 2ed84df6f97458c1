#!/usr/bin/env bash
# Installs what the build, the host and the tests need (Debian packages).
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y mono-complete mono-fastcgi-server4 nginx-light sqlite3 fonts-dejavu-core curl
