#!/usr/bin/env bash
# Starts and stops the stand-ins of stubs/ on 127.0.0.1: the platform's web API (58080), Debian's
# slapd with the seed directory (53389), and the Microsoft identity platform and Graph HTTPS proxy
# (58443), whose variables it writes to .stubs-run/stand-ins.env with the one that makes the LDAP
# client trust slapd's certificate.
#   bash stubs/stand-ins.sh start | stop | test
set -euo pipefail
cd "$(dirname "$0")/.."
run=$PWD/.stubs-run

wait_for() {
  for _ in $(seq 120); do (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.5; done
  echo "stand-in on port $1 did not answer" >&2; return 1
}

start() {
  if ! command -v slapd > /dev/null || ! command -v openssl > /dev/null; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq slapd ldap-utils openssl > /dev/null
  fi
  stop
  mkdir -p "$run/ldap-data"
  dotnet build DaldavexMessagingSynchronizer.slnx -nologo -v q
  openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 \
    -keyout "$run/ldap-key.pem" -out "$run/ldap-cert.pem" 2> /dev/null
  sed -e "s|^directory .*|directory $run/ldap-data|" -e "s|^\(TLSCertificate[A-Za-z]*File\) |\1 $run/|" stubs/ldap/slapd.conf > "$run/slapd.conf"
  slapadd -s -f "$run/slapd.conf" -l stubs/ldap/seed.ldif
  slapd -d 0 -f "$run/slapd.conf" -h ldap://127.0.0.1:53389/ > "$run/slapd.log" 2>&1 &
  echo $! >> "$run/pids"
  dotnet stubs/PlatformWebApi/bin/Debug/net10.0/PlatformWebApi.dll --user admin --password secret --urls http://127.0.0.1:58080 > "$run/web-api.log" 2>&1 &
  echo $! >> "$run/pids"
  dotnet stubs/GraphProxy/bin/Debug/net10.0/GraphProxy.dll 58443 "$run/graph-ca.pem" stubs/graph-directory.json daldavex-synchronizer secret > "$run/graph-proxy.log" 2>&1 &
  echo $! >> "$run/pids"
  printf 'export HTTPS_PROXY=http://127.0.0.1:58443\nexport SSL_CERT_FILE=%s\nexport LDAPTLS_CACERT=%s\n' "$run/graph-ca.pem" "$run/ldap-cert.pem" > "$run/stand-ins.env"
  wait_for 53389 && wait_for 58080 && wait_for 58443
  echo "stand-ins started"
}

stop() {
  if [ -f "$run/pids" ]; then kill $(cat "$run/pids") 2> /dev/null || true; sleep 1; fi
  rm -rf "$run"
}

case "${1:-}" in
  start) start ;;
  stop) stop ;;
  test)
    start
    trap stop EXIT
    (. "$run/stand-ins.env" && dotnet test DaldavexMessagingSynchronizer.slnx --no-build)
    ;;
  *) echo "usage: bash stubs/stand-ins.sh start | stop | test" >&2; exit 2 ;;
esac
