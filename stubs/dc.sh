#!/usr/bin/env bash
# Stand-in for the customer's Active Directory: a real Samba AD domain controller (TEST.LOCAL),
# provisioned into a folder outside the tracked tree and listening on 127.0.0.1 only.
#   stubs/dc.sh start | stop | env | run COMMAND...   (run: start, run the command, stop)
# The settings that the example and the tests use are printed by `env`.
set -eu
DIR=${AD_DC_DIR:-/tmp/automate-ad-dc}
PASSWORD='Passw0rd!Test'
settings() {
    echo "export AD_DOMAIN_PATH='LDAP://127.0.0.1/DC=test,DC=local'"
    echo "export AD_USERNAME='Administrator@test.local'"
    echo "export AD_PASSWORD='$PASSWORD'"
}
ready() { ldapsearch -x -H ldap://127.0.0.1 -D Administrator@test.local -w "$PASSWORD" -b DC=test,DC=local -s base >/dev/null 2>&1; }
running() { [ -f "$DIR/run/samba.pid" ] && ps -o stat= -p "$(cat "$DIR/run/samba.pid")" | grep -qv Z; }
start() {
    if running && ready; then return; fi
    if [ ! -f "$DIR/private/sam.ldb" ]; then
        rm -rf "$DIR"; mkdir -p "$DIR/run" "$DIR/log"
        samba-tool domain provision -s /dev/null --targetdir="$DIR" --realm=TEST.LOCAL --domain=TEST \
            --server-role=dc --dns-backend=NONE --adminpass="$PASSWORD" --host-name=dc1 \
            --option="interfaces = 127.0.0.1/8" --option="bind interfaces only = yes" \
            --option="server services = ldap" --option="pid directory = $DIR/run" \
            --option="ncalrpc dir = $DIR/run/ncalrpc" --option="winbindd socket directory = $DIR/run/winbindd" \
            --option="ntp signd socket directory = $DIR/run/ntp_signd" --option="log file = $DIR/log/samba.log" >"$DIR/provision.log" 2>&1 \
            || { tail "$DIR/provision.log" >&2; exit 1; }
        sed -i 's/^\[global\]/[global]\n\tldap server require strong auth = no\n\ttls enabled = no/' "$DIR/etc/smb.conf"
    fi
    if ready; then echo "port 389 on 127.0.0.1 is taken by another server" >&2; exit 1; fi
    samba -D -M single -s "$DIR/etc/smb.conf" </dev/null
    for _ in $(seq 100); do ready && return; sleep 0.2; done
    echo "the domain controller did not answer; see $DIR/log" >&2; exit 1
}
stop() { if running; then kill -TERM "$(cat "$DIR/run/samba.pid")"; fi; }
case "${1:-}" in
    start) start; settings ;;
    stop) stop ;;
    env) settings ;;
    run) shift; start; eval "$(settings)"; trap stop EXIT; "$@" ;;
    *) echo "usage: $0 start|stop|env|run COMMAND..." >&2; exit 2 ;;
esac
