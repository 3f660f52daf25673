# Shared steps of the test and start commands: install what is missing, build, and start
# MariaDB and the stand-ins of stubs/ on 127.0.0.1 (each only when its port is not answering).
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN=/tmp/eltato-run
mkdir -p "$RUN"
# The ids of the stand-ins this command started: each command stops only its own.
PIDS="$RUN/pids.$$"
export MONO_IOMAP=all
export AWS_ENDPOINT_URL_S3=http://127.0.0.1:4569
PORT_SQL=14330 PORT_S3=4569 PORT_DBWEB=8081 PORT_WCF=8082

install_deps() {
  local need="" p
  for p in mono-complete xvfb xauth mariadb-server; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
  done
  if [ -n "$need" ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
  fi
}

build_all() {
  dotnet build "$ROOT/EltaTo.slnx" -v q -nologo || return 1
  dotnet build "$ROOT/stubs/SqlServer/SqlServer.csproj" -c Release -v q -nologo || return 1
  local f
  for f in "$ROOT"/stubs/*/build.sh; do [ -f "$f" ] && { bash "$f" || return 1; }; done
  return 0
}

port_open() { (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# start_bg NAME PORT COMMAND...: runs COMMAND in the background unless PORT answers, waits for it.
start_bg() {
  local name=$1 port=$2 i; shift 2
  port_open "$port" && return 0
  ( cd "$ROOT" && exec "$@" ) > "$RUN/$name.log" 2>&1 &
  echo $! >> "$PIDS"
  for i in $(seq 1 120); do port_open "$port" && return 0; sleep 0.5; done
  echo "$name did not start on port $port; see $RUN/$name.log" >&2; return 1
}

start_mariadb() {
  if ! mysqladmin ping >/dev/null 2>&1; then
    (service mariadb start || service mysql start) >/dev/null 2>&1 || (setsid mysqld_safe >/dev/null 2>&1 &)
    local i; for i in $(seq 1 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 0.5; done
  fi
  mysql -e "CREATE DATABASE IF NOT EXISTS EltaTo;
    CREATE USER IF NOT EXISTS 'eltato'@'localhost' IDENTIFIED BY 'eltato';
    CREATE USER IF NOT EXISTS 'eltato'@'127.0.0.1' IDENTIFIED BY 'eltato';
    GRANT ALL ON EltaTo.* TO 'eltato'@'localhost'; GRANT ALL ON EltaTo.* TO 'eltato'@'127.0.0.1';"
}

# Loads DataAccess/Database/*.sql in name order; with "fresh", into an emptied database.
load_schema() {
  [ "$1" = fresh ] && mysql -e "DROP DATABASE IF EXISTS EltaTo; CREATE DATABASE EltaTo;"
  local f
  for f in "$ROOT"/DataAccess/Database/*.sql; do
    [ -f "$f" ] && { mysql EltaTo < "$f" || { echo "schema: $f failed" >&2; return 1; }; }
  done
  return 0
}

start_sqlserver() { start_bg sqlserver $PORT_SQL dotnet "$ROOT/stubs/SqlServer/bin/Release/net10.0/SqlServer.dll" $PORT_SQL; }
start_s3() { [ -f "$ROOT/stubs/S3/start.sh" ] && start_bg s3 $PORT_S3 bash "$ROOT/stubs/S3/start.sh" $PORT_S3; return 0; }
start_dbweb() { [ -f "$ROOT/stubs/DBWebService/start.sh" ] && start_bg dbweb $PORT_DBWEB bash "$ROOT/stubs/DBWebService/start.sh" $PORT_DBWEB; return 0; }
start_wcf() { [ -f "$ROOT/stubs/EltatoWCFService/start.sh" ] && start_bg wcf $PORT_WCF bash "$ROOT/stubs/EltatoWCFService/start.sh" $PORT_WCF; return 0; }

start_all() { start_mariadb && start_sqlserver && start_s3 && start_dbweb && start_wcf; }

# Stops what start_bg started (their process groups' children too).
stop_started() {
  local p
  [ -f "$PIDS" ] || return 0
  for p in $(cat "$PIDS"); do pkill -TERM -P "$p" 2>/dev/null; kill -TERM "$p" 2>/dev/null; done
  rm -f "$PIDS"
}
