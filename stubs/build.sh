#!/bin/bash
# Builds the native stand-ins into stubs/bin, the folder that goes on PATH. PatchBuilder starts
# msimsp.exe as "\MSI Patch Builder\Microsoft Windows Installer 3.1 Patch Tools\msimsp.exe" (its
# Program Files folder is "" on Mono); Mono looks that name up on PATH as written and then runs it
# with '/' for each '\', so bin holds both an entry of that literal name and the folders it maps to.
set -e
cd "$(dirname "$0")"
MSI="$(pkg-config --cflags --libs libmsi-1.0)"
TOOLS="MSI Patch Builder/Microsoft Windows Installer 3.1 Patch Tools"
mkdir -p "bin/$TOOLS"
gcc -shared -fPIC -Wall -o bin/msi-stub.so msi/msi.c $MSI
gcc -shared -fPIC -Wall -o bin/patchwiz-stub.so patchwiz/patchwiz.c $MSI
gcc -Wall -o "bin/$TOOLS/msimsp.exe" patchwiz/msimsp.c -Lbin -l:patchwiz-stub.so -Wl,-rpath,'$ORIGIN/../..' $MSI
ln -sfn "$TOOLS/msimsp.exe" "bin/\\${TOOLS//\//\\}\\msimsp.exe"
cp msiexec/msiexec.exe bin/msiexec.exe
