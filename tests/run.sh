#!/bin/bash
# Installs what the build, the tests and the stand-ins need (Debian packages, as root), builds, and
# runs the tests under Mono as a new user: its own HOME, so its own registry, trial count and outbox.
set -e
cd "$(dirname "$0")/.."
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth msitools wixl libmsi-dev libglib2.0-dev
dotnet build MSIPatchBuilder.sln
export DOTNET_CLI_HOME="$HOME" HOME="$(mktemp -d)" MONO_IOMAP=all PATH="$PWD/stubs/bin:$PATH"
xvfb-run -a dotnet test --no-build tests/MSIPatchBuilder.Tests
