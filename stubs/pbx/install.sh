#!/usr/bin/env bash
# Stand-in for the PBX host: starts PostgreSQL (in place of the PBX's SQL Server), creates the
# roles, creates the production database from production.sql and writes the PBX's registry values
# where Mono keeps HKEY_LOCAL_MACHINE. Run as root; running it again recreates the same state.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
database=velvodexware
user=${SUDO_USER:-$(id -un)}

read -r version cluster _ status _ < <(pg_lsclusters --no-header)
[ "$status" = online ] || pg_ctlcluster "$version" "$cluster" start

as_postgres() { runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 "$@"; }
# The OS user logs in with its own role over the socket (the integrated login); pbxadmin is the
# login that the credentials dialog takes over TCP, and pbxservice is a service role to revoke.
as_postgres -v user="$user" <<'SQL'
SELECT format('CREATE ROLE %I LOGIN CREATEDB', :'user') WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = :'user') \gexec
SELECT 'CREATE ROLE pbxadmin LOGIN CREATEDB' WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'pbxadmin') \gexec
SELECT 'CREATE ROLE pbxservice' WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'pbxservice') \gexec
ALTER ROLE pbxadmin PASSWORD 'pbxadmin';
GRANT :"user" TO pbxadmin;
SQL
as_postgres -c "DROP DATABASE IF EXISTS $database WITH (FORCE)" -c "CREATE DATABASE $database OWNER \"$user\""
runuser -u "$user" -- psql -q -v ON_ERROR_STOP=1 -h /var/run/postgresql -d "$database" -f - < "$here/production.sql"

key=/etc/mono/registry/LocalMachine/software/velvodexware
mkdir -p "$key"
cat > "$key/values.xml" <<XML
<values>
<value name="DatabaseServer" type="string">${PBX_DATABASE_SERVER:-/var/run/postgresql}</value>
<value name="DatabaseName" type="string">$database</value>
<value name="Language" type="string">en-US</value>
</values>
XML
