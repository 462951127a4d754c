#!/bin/sh
# Builds the program and the stand-ins into out/, then builds and runs the tests under Mono.
set -e
cd "$(dirname "$0")"
dotnet build WorkDrive.csproj -c Release -o out
gcc -shared -fPIC -O2 -o out/libwin32stub.so stubs/win32/win32stub.c
dotnet build stubs/BankRev/BankRev.csproj -c Release -o out/tools/bin/PboUtils
dotnet build stubs/CfgConvert/CfgConvert.csproj -c Release -o out/tools/Bin/CfgConvert
# Mono finds the native stand-in of kernel32/advapi32 through this map; App.config stays as on Windows.
mkdir -p ~/.mono
cat > ~/.mono/config <<'MAP'
<configuration>
  <dllmap dll="kernel32.dll" target="libwin32stub.so" />
  <dllmap dll="advapi32.dll" target="libwin32stub.so" />
</configuration>
MAP
dotnet build tests/WorkDrive.Tests/WorkDrive.Tests.csproj -c Release -o out/tests
cp out/libwin32stub.so out/tests/
MONO_IOMAP=all xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe out/tests/WorkDrive.Tests.dll -noshadow
