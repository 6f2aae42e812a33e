#!/usr/bin/env bash
# Starts and stops the services the editor talks to, all on 127.0.0.1:
#   MariaDB  database vr_editor, user vr / vr-pass, loaded from db/schema.sql
#   FTP      port 2121, user vrftp / vrftp-pass (Debian's python3-pyftpdlib)
#   HTTP     port 8089, the stand-in for the PHP server (stubs/server)
# FTP and HTTP share the files root ${VR_STATE:-/tmp/vr-editor}/files, which starts with the
# default library's images in files/Default. Logs and pids go to ${VR_STATE:-/tmp/vr-editor}.
# VR_HTTP_PORT, VR_FTP_PORT and VR_DB change the ports and the database name (the editor's start
# and tests read the same variables).
#
# Usage: stubs/server/services.sh start|stop|reset
#   start  installs what is missing (apt-get), starts MariaDB if it is not running, makes the
#          database and the files root if the database is absent, starts FTP and HTTP, waits
#          until they answer.
#          When already started, stops FTP and HTTP first.
#   stop   stops FTP and HTTP, and MariaDB if start started it.
#   reset  reloads the database and empties the files root but the default library (for tests).
set -euo pipefail

HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
REPO="$(cd "$HERE/../.." && pwd)"
VR_STATE="${VR_STATE:-/tmp/vr-editor}"
FILES="$VR_STATE/files"
PIDS="$VR_STATE/pids"

HTTP_PORT="${VR_HTTP_PORT:-8089}"
FTP_PORT="${VR_FTP_PORT:-2121}"
FTP_USER=vrftp
FTP_PASS=vrftp-pass
DB_NAME="${VR_DB:-vr_editor}"
DB_USER=vr
DB_PASS=vr-pass
CONNECTION="Server=127.0.0.1;Port=3306;Database=$DB_NAME;User ID=$DB_USER;Password=$DB_PASS"
SERVER_DLL="$HERE/bin/Release/net10.0/Server.dll"

log() { echo "[services] $*"; }
fail() { echo "[services] ERROR: $*" >&2; exit 1; }

#region Install

install_missing() {
    local missing=()
    local package
    for package in mariadb-server mariadb-client python3-pyftpdlib curl; do
        if ! dpkg -s "$package" >/dev/null 2>&1; then
            missing+=("$package")
        fi
    done
    if [ "${#missing[@]}" -gt 0 ]; then
        log "installing ${missing[*]} (log: $VR_STATE/apt.log)"
        {
            apt-get update
            DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends "${missing[@]}"
        } >>"$VR_STATE/apt.log" 2>&1 || fail "apt-get failed, see $VR_STATE/apt.log"
    fi
}

#endregion

#region MariaDB

db_client() {
    if command -v mariadb >/dev/null 2>&1; then mariadb "$@"; else mysql "$@"; fi
}

db_admin() {
    if command -v mariadb-admin >/dev/null 2>&1; then mariadb-admin "$@"; else mysqladmin "$@"; fi
}

db_alive() {
    db_admin --protocol=socket -u root ping >/dev/null 2>&1
}

# Starts MariaDB when it is not running and records in the pids file that this script did.
start_mariadb() {
    if db_alive; then
        return
    fi
    log "starting MariaDB"
    if ! service mariadb start >>"$VR_STATE/mariadb.log" 2>&1; then
        log "service mariadb start failed, trying mysqld_safe"
        mkdir -p /run/mysqld
        chown mysql:mysql /run/mysqld 2>/dev/null || true
        nohup mysqld_safe --user=mysql >>"$VR_STATE/mariadb.log" 2>&1 &
    fi
    local i
    for i in $(seq 1 60); do
        if db_alive; then
            echo "mariadb started" >>"$PIDS"
            return
        fi
        sleep 1
    done
    fail "MariaDB did not start, see $VR_STATE/mariadb.log"
}

load_database() {
    log "creating database $DB_NAME and loading db/schema.sql"
    {
        db_client --protocol=socket -u root <<SQL
DROP DATABASE IF EXISTS \`$DB_NAME\`;
CREATE DATABASE \`$DB_NAME\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASS';
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASS';
ALTER USER '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASS';
ALTER USER '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASS';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'localhost';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'127.0.0.1';
FLUSH PRIVILEGES;
SQL
        db_client --protocol=socket -u root "$DB_NAME" <"$REPO/db/schema.sql"
    } >>"$VR_STATE/db.log" 2>&1 || fail "loading the database failed, see $VR_STATE/db.log"
}

#endregion

#region Processes

# The pid recorded under a name in the pids file, if any.
recorded_pid() {
    [ -f "$PIDS" ] || return 0
    awk -v name="$1" '$1 == name { print $2 }' "$PIDS" | tail -n 1
}

# Stops a recorded process if it is still the one that was started (its command line matches).
stop_process() {
    local name="$1" pattern="$2" pid
    pid="$(recorded_pid "$name")"
    [ -n "$pid" ] || return 0
    if [ -r "/proc/$pid/cmdline" ] && tr '\0' ' ' <"/proc/$pid/cmdline" | grep -q -- "$pattern"; then
        log "stopping $name ($pid)"
        kill "$pid" 2>/dev/null || true
        local i
        for i in $(seq 1 50); do
            kill -0 "$pid" 2>/dev/null || break
            sleep 0.1
        done
        if kill -0 "$pid" 2>/dev/null; then
            kill -9 "$pid" 2>/dev/null || true
        fi
    fi
    if [ -f "$PIDS" ]; then
        awk -v name="$name" '$1 != name' "$PIDS" >"$PIDS.tmp" || true
        mv "$PIDS.tmp" "$PIDS"
    fi
}

stop_apps() {
    stop_process server "Server.dll"
    stop_process ftp "pyftpdlib"
}

stop_mariadb() {
    if [ -f "$PIDS" ] && grep -q '^mariadb started' "$PIDS"; then
        log "stopping MariaDB (started by this script)"
        service mariadb stop >>"$VR_STATE/mariadb.log" 2>&1 || db_admin --protocol=socket -u root shutdown >>"$VR_STATE/mariadb.log" 2>&1 || true
        awk '$1 != "mariadb"' "$PIDS" >"$PIDS.tmp" || true
        mv "$PIDS.tmp" "$PIDS"
    fi
}

http_answers() {
    curl -s -o /dev/null --max-time 2 "http://127.0.0.1:$HTTP_PORT/Default/Spot.png"
}

ftp_answers() {
    curl -s -o /dev/null --max-time 2 "ftp://$FTP_USER:$FTP_PASS@127.0.0.1:$FTP_PORT/"
}

# Waits until a check passes while the process is alive.
wait_for() {
    local name="$1" check="$2" pid="$3" logfile="$4" i
    for i in $(seq 1 120); do
        if "$check"; then
            return 0
        fi
        if ! kill -0 "$pid" 2>/dev/null; then
            tail -n 20 "$logfile" >&2 || true
            fail "$name exited, see $logfile"
        fi
        sleep 0.5
    done
    tail -n 20 "$logfile" >&2 || true
    fail "$name does not answer, see $logfile"
}

#endregion

#region Commands

fresh_files() {
    log "files root $FILES"
    mkdir -p "$FILES"
    find "$FILES" -mindepth 1 -delete
    mkdir -p "$FILES/Default"
    cp "$REPO"/db/Default/* "$FILES/Default/"
}

do_start() {
    mkdir -p "$VR_STATE"
    stop_apps
    if http_answers; then
        fail "port $HTTP_PORT is already used by another program"
    fi

    install_missing
    start_mariadb
    # The server keeps its data from one start to the next: the database and the files root are
    # made only when absent (reset remakes both).
    if [ -z "$(db_client --protocol=socket -u root -N -e "SHOW DATABASES LIKE '$DB_NAME'")" ]; then
        load_database
        fresh_files
    fi
    [ -d "$FILES/Default" ] || fresh_files

    log "starting FTP on 127.0.0.1:$FTP_PORT"
    nohup /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "$FTP_PORT" -w -d "$FILES" -u "$FTP_USER" -P "$FTP_PASS" \
        >"$VR_STATE/ftp.log" 2>&1 </dev/null &
    echo "ftp $!" >>"$PIDS"

    log "building the server stand-in (log: $VR_STATE/build.log)"
    dotnet build -c Release -nologo "$HERE/Server.csproj" >"$VR_STATE/build.log" 2>&1 \
        || { tail -n 20 "$VR_STATE/build.log" >&2; fail "build failed, see $VR_STATE/build.log"; }

    log "starting HTTP on 127.0.0.1:$HTTP_PORT"
    nohup dotnet "$SERVER_DLL" "$HTTP_PORT" "$FILES" "$CONNECTION" >"$VR_STATE/server.log" 2>&1 </dev/null &
    echo "server $!" >>"$PIDS"

    wait_for FTP ftp_answers "$(recorded_pid ftp)" "$VR_STATE/ftp.log"
    wait_for HTTP http_answers "$(recorded_pid server)" "$VR_STATE/server.log"
    log "started: http://127.0.0.1:$HTTP_PORT/ ftp://127.0.0.1:$FTP_PORT/ database $DB_NAME (pids in $PIDS)"
}

do_stop() {
    stop_apps
    stop_mariadb
    if [ -f "$PIDS" ] && [ ! -s "$PIDS" ]; then
        rm -f "$PIDS"
    fi
    log "stopped"
}

case "${1:-}" in
    start) do_start ;;
    stop) do_stop ;;
    reset) load_database; fresh_files ;;
    *) echo "usage: $0 start|stop|reset" >&2; exit 2 ;;
esac

#endregion
