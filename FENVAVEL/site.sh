#!/usr/bin/env bash
# Starts or stops the DAP Manager web app (FENVAVEL.dll and site/) at http://localhost/FENVAVEL/ on this machine:
#   site.sh start STATE_DIR [DDS_SETTINGS]     site.sh stop STATE_DIR
# start writes the registry values the web app reads (HKLM\Software\Zentevik\DAP Controller: DataDir is
# STATE_DIR/SYS1, IniFilesDir STATE_DIR/ini, Version, System Type, SystemFolder STATE_DIR; the Diag@Net folder
# HKLM\SOFTWARE\Zentevik\Common\Diag@Net DiagDir is STATE_DIR/log, whose "DAP Controller" the archive takes; Mono
# keeps HKLM under /etc/mono/registry, or under $MONO_REGISTRY_PATH when set, which the fastcgi server then reads as
# well), makes the data dir with a dapcfg.txt pointing at the DDS stand-in, starts the DDS stand-in with
# DDS_SETTINGS (default: the sample stubs/DdsStandIn/dds.conf), Mono's fastcgi server on 127.0.0.1:9000, nginx on
# port 80 (nginx.conf) and the mail sink of web.config's SMTP server on port 25 (Debian's aiosmtpd), which keeps each
# mail the web app sends in the maildir STATE_DIR/mail (new/), and beside them the FWU service
# (CALTETIX.FWU.Service/fwu-service.sh, its data in STATE_DIR/fwu, on port 28010 as web.config names it) and the
# FWU agent stand-in on the port the web app gives the handsets: the first port of dapcfg.txt's [DAP] line plus 3;
# its handsets are G355s running G355_v0150. It writes STATE_DIR/ini/pp_data.ini, the handset models, when there is
# none. Logs (fastcgi, nginx, DDS, mail sink, FWU agent, the FWU service's Diag@Net log) go to STATE_DIR/log, the
# web app's Diag@Net log "DECT Manager.log" to STATE_DIR/log/DAP Controller. Build first:
#   dotnet build FENVAVEL/FENVAVEL.csproj; dotnet build CALTETIX.FWU.Service/FWU.Service.csproj;
#   dotnet build stubs/FwuAgent/FwuAgent.csproj
set -e
here=$(cd "$(dirname "$0")" && pwd)
state=$(realpath -m "${2:?usage: site.sh start|stop STATE_DIR [DDS_SETTINGS]}")
case "$1" in
start)
    agent=$here/../stubs/FwuAgent/bin/Debug/net48/FwuAgent.exe
    for built in "$here/site/bin/FENVAVEL.dll" "$here/../CALTETIX.FWU.Service/bin/Debug/net48/FWU.Service.exe" "$agent"; do
        [ -f "$built" ] || { echo "site.sh: build first: $built is missing" >&2; exit 1; }
    done
    data=$state/SYS1
    mkdir -p "$data" "$state/ini" "$state/log/DAP Controller" "$state/tmp"
    csharp -e "var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"Software\Zentevik\DAP Controller\");
key.SetValue(\"DataDir\", @\"$data\"); key.SetValue(\"IniFilesDir\", @\"$state/ini\"); key.SetValue(\"Version\", \"1.0\");
key.SetValue(\"System Type\", \"Single System\"); key.SetValue(\"SystemFolder\", @\"$state\"); key.Close();
key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\Zentevik\Common\Diag@Net\");
key.SetValue(\"DiagDir\", @\"$state/log\"); key.Close();"
    [ -f "$data/dapcfg.txt" ] || printf '%s\n' '[DAP-IMAGEFILE]' 'DAP.dwl' '[DS]' '127.0.0.1 41000-41009' \
        '[DAP]' '127.0.0.1 41000-41009 1' '[DAPPRF]' '127.0.0.1 41000' > "$data/dapcfg.txt"
    [ -f "$state/ini/pp_data.ini" ] || printf '%s\n' 'PP_1=415240,G355' 'PP_2=415241,G955' 'PP_3=415246,I755' \
        'PP_4=415245,M155' 'PP_5=415312,C124' > "$state/ini/pp_data.ini"
    DIAGNET_LOG_DIR="$state/log" "$here/../CALTETIX.FWU.Service/fwu-service.sh" "$state/fwu" > "$state/log/fwu-service.log" 2>&1
    port=$(sed -n '/\[DAP\]/,$s/^[^ ]* \([0-9]*\)-.*/\1/p' "$data/dapcfg.txt" | head -n 1)
    mono "$agent" $((port + 3)) 228196395 G355_v0150 > "$state/log/fwu-agent.log" 2>&1 &
    echo $! > "$state/fwu-agent.pid"
    "$here/../stubs/DdsStandIn/bin/dds-standin" "$(realpath "${3:-$here/../stubs/DdsStandIn/dds.conf}")" "$data" \
        > "$state/log/dds.log" 2>&1 &
    echo $! > "$state/dds.pid"
    aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox "$state/mail" > "$state/log/mail.log" 2>&1 &
    echo $! > "$state/mail.pid"
    # The bin assemblies run from a shadow copy, so the native stand-ins beside them are found through LD_LIBRARY_PATH.
    LD_LIBRARY_PATH="$here/site/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" MONO_IOMAP=all DIAGNET_LOG_DIR="$state/log/DAP Controller" \
        fastcgi-mono-server4 /applications=/FENVAVEL:"$here/site" \
        /socket=tcp:127.0.0.1:9000 > "$state/log/fastcgi.log" 2>&1 &
    echo $! > "$state/fastcgi.pid"
    nginx -p "$state/" -c "$here/nginx.conf" -e log/nginx-error.log
    for listener in 9000:fastcgi.log 28010:"FWU Service.log"; do
        for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/${listener%%:*}) 2>/dev/null && continue 2; sleep 0.2; done
        echo "site.sh: nothing listens on port ${listener%%:*}, see $state/log/${listener#*:}" >&2; exit 1
    done
    ;;
stop)
    for pidfile in nginx.pid fastcgi.pid dds.pid mail.pid fwu-agent.pid fwu/fwu-service.lock; do
        pid=$(cat "$state/$pidfile" 2>/dev/null) || continue
        kill "$pid" 2>/dev/null || true
        while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
        rm -f "$state/$pidfile"
    done
    ;;
*)
    echo "usage: site.sh start|stop STATE_DIR [DDS_SETTINGS]" >&2; exit 2
    ;;
esac
