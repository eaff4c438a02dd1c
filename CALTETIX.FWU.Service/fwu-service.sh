#!/usr/bin/env bash
# Starts the FWU service (FWU.Service.exe) under mono-service, its data kept in DATA_DIR:
#   fwu-service.sh DATA_DIR [mono-service options, e.g. --debug to stay in the foreground]
# It writes the registry values the service reads (HKLM\SOFTWARE\Zentevik\DECT FWU Service: DataDir is
# DATA_DIR, SystemFolder is DATA_DIR/firmware; Mono keeps HKLM under /etc/mono/registry, or under
# $MONO_REGISTRY_PATH when set) and points FWU.Service.exe.config at the copy of FWUSettings.config in
# DATA_DIR, which the service makes at its first start and saves its settings and process state to.
# FWU_SERVICE_EXE names another FWU.Service.exe than this folder's Debug build.
# Stop it with: kill $(cat DATA_DIR/fwu-service.lock)
set -e
data=$(realpath -m "${1:?usage: fwu-service.sh DATA_DIR [mono-service options]}")
shift
exe=$(realpath "${FWU_SERVICE_EXE:-$(dirname "$0")/bin/Debug/net48/FWU.Service.exe}")
mkdir -p "$data"
csharp -e "var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\Zentevik\DECT FWU Service\");
key.SetValue(\"DataDir\", @\"$data\"); key.SetValue(\"SystemFolder\", @\"$data/firmware\"); key.Close();"
printf '<configuration>\n  <appSettings file="%s/FWUSettings.config" />\n</configuration>\n' "$data" > "$exe.config"
exec mono-service -d:"$(dirname "$exe")" -l:"$data/fwu-service.lock" -m:FWUService "$@" "$exe"
