#!/usr/bin/env bash
# ./run.sh test          builds the library, the stand-ins in stubs/ and the tests, and runs the tests under Mono
# ./run.sh ARGS [< IN]   builds the library, the stand-ins and the example, and starts the example with ARGS
set -e
cd "$(dirname "$0")"
for lib in user32 wininet; do gcc -shared -fPIC -o stubs/lib$lib.so stubs/$lib.c; done
export LD_LIBRARY_PATH=$PWD/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
if [ "$1" = test ]; then
    dotnet build tests/IPChum.Tests.csproj -nologo -v q
    runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
    # A fresh HOME gives Mono an empty registry.
    HOME=$(mktemp -d) exec mono "$runner" tests/bin/Debug/net48/IPChum.Tests.dll -parallel none
fi
dotnet build example/IPChum.Example.csproj -nologo -v q >&2
exec mono example/bin/Debug/net48/IPChum.Example.exe "$@"
