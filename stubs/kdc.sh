# Stand-in for Windows sign-in (Integrated Security=SSPI), which Mono's SqlClient does with Kerberos:
# a realm of its own in a folder, with Debian's krb5-kdc, krb5-user and krb5-admin-server.
# Source it: . stubs/kdc.sh [folder] [instance ...]
# It creates the user and the service principals the client asks for (MSSQLSvc/localhost for ".",
# MSSQLSvc/localhost:<instance in lower case> for ".\<instance>", SQLEXPRESS when none is given), starts
# krb5kdc on a free loopback port, gets the user a ticket, and exports KRB5_CONFIG, KRB5_KDC_PROFILE and
# KRB5CCNAME, which point into the folder: no file under /etc is changed.
KDC_DIR=$(mkdir -p "${1:-/tmp/databasesyn-kdc}" && cd "${1:-/tmp/databasesyn-kdc}" && pwd)
shift $(( $# > 0 ? 1 : 0 ))
KDC_REALM=DATABASESYN.TEST
KDC_PORT=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
[ -f "$KDC_DIR/kdc.pid" ] && kill "$(cat "$KDC_DIR/kdc.pid")" 2>/dev/null
rm -f "$KDC_DIR"/principal* "$KDC_DIR"/stash "$KDC_DIR"/ccache
export KRB5_CONFIG=$KDC_DIR/krb5.conf KRB5_KDC_PROFILE=$KDC_DIR/kdc.conf KRB5CCNAME=FILE:$KDC_DIR/ccache
cat > "$KRB5_CONFIG" <<CONF
[libdefaults]
    default_realm = $KDC_REALM
    dns_lookup_kdc = false
    dns_lookup_realm = false
    dns_canonicalize_hostname = false
    rdns = false
[realms]
    $KDC_REALM = {
        kdc = 127.0.0.1:$KDC_PORT
    }
CONF
cat > "$KRB5_KDC_PROFILE" <<CONF
[kdcdefaults]
    kdc_ports = $KDC_PORT
    kdc_tcp_ports = $KDC_PORT
[realms]
    $KDC_REALM = {
        database_name = $KDC_DIR/principal
        key_stash_file = $KDC_DIR/stash
        acl_file = $KDC_DIR/kadm5.acl
    }
[logging]
    kdc = FILE:$KDC_DIR/kdc.log
CONF
touch "$KDC_DIR/kadm5.acl"
kdb5_util create -s -r $KDC_REALM -P "$(od -An -tx8 -N16 /dev/urandom | tr -d ' ')" >/dev/null
KDC_PASSWORD=$(od -An -tx8 -N16 /dev/urandom | tr -d ' ')
kadmin.local -q "addprinc -pw $KDC_PASSWORD backup" >/dev/null 2>&1
kadmin.local -q "addprinc -randkey MSSQLSvc/localhost" >/dev/null 2>&1
for instance in "${@:-SQLEXPRESS}"; do
    kadmin.local -q "addprinc -randkey MSSQLSvc/localhost:${instance,,}" >/dev/null 2>&1
done
krb5kdc -P "$KDC_DIR/kdc.pid"
echo "$KDC_PASSWORD" | kinit backup >/dev/null
klist
