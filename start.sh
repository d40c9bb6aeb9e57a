#!/bin/bash
# Starts the helpdesk site: a private PostgreSQL cluster, fastcgi-mono-server4 and nginx.
#   ./start.sh        installs what is missing, builds, creates the database if absent, starts,
#                     and serves http://localhost:$HTTP_PORT/helpdesk/rma_htm/skins/Skin_A/tabpane.aspx
#   ./start.sh stop   stops what the start started, by PID
# Variables: HTTP_PORT (80), FCGI_PORT (9000), PG_PORT (5433), STATE_DIR (/var/tmp/helpdesk: pids, tmp,
# database cluster, logs, the instance's registry folder and site folder), NO_BUILD=1 to skip the build.
# $STATE_DIR/settings.config, if present, holds more <add key="..." value="..."/> settings of this instance.
set -e
REPO=$(cd "$(dirname "$0")" && pwd)
SITE=$REPO/galraria.rma/site
HTTP_PORT=${HTTP_PORT:-80}
FCGI_PORT=${FCGI_PORT:-9000}
PG_PORT=${PG_PORT:-5433}
STATE_DIR=${STATE_DIR:-/var/tmp/helpdesk}
DB_NAME=helpdesk

stop() {
	for p in nginx fcgi; do
		if [ -f "$STATE_DIR/$p.pid" ]; then
			pid=$(cat "$STATE_DIR/$p.pid")
			kill "$pid" 2>/dev/null || true
			# its port is free once it has gone
			for i in $(seq 1 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
			rm -f "$STATE_DIR/$p.pid"
		fi
	done
	if [ -f "$STATE_DIR/pg/data/postmaster.pid" ]; then
		runuser -u postgres -- "$PGBIN/pg_ctl" -D "$STATE_DIR/pg/data" -m fast -w stop >/dev/null || true
	fi
}

port_free() {
	if (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; then
		echo "port $1 is taken" >&2
		exit 1
	fi
}

PGBIN=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1)
if [ "$1" = "stop" ]; then
	stop
	exit 0
fi

# packages
missing=""
command -v mono >/dev/null || missing="$missing mono-complete"
command -v fastcgi-mono-server4 >/dev/null || missing="$missing mono-fastcgi-server4"
command -v nginx >/dev/null || missing="$missing nginx-light"
command -v curl >/dev/null || missing="$missing curl"
[ -n "$PGBIN" ] || missing="$missing postgresql"
if [ -n "$missing" ]; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
	PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
fi

# build (the web parts land in $SITE/bin)
if [ "$NO_BUILD" != "1" ]; then
	(cd "$REPO" && dotnet build helpdesk.slnx)
fi

stop
port_free "$HTTP_PORT"
port_free "$FCGI_PORT"
port_free "$PG_PORT"
mkdir -p "$STATE_DIR/pg" "$STATE_DIR/tmp" "$STATE_DIR/logs" "$STATE_DIR/nginx" "$STATE_DIR/site"
chown postgres "$STATE_DIR/pg"

# database: a private cluster on loopback
if [ ! -f "$STATE_DIR/pg/data/PG_VERSION" ]; then
	runuser -u postgres -- "$PGBIN/initdb" -D "$STATE_DIR/pg/data" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >/dev/null
fi
runuser -u postgres -- "$PGBIN/pg_ctl" -D "$STATE_DIR/pg/data" -l "$STATE_DIR/pg/server.log" \
	-o "-c listen_addresses=127.0.0.1 -p $PG_PORT -k $STATE_DIR/pg" -w start >/dev/null
PGUSER=postgres "$REPO/galraria.rma/sql/createdb.sh" 127.0.0.1 "$PG_PORT" "$DB_NAME"

# the instance's site folder: the repository's site, and the settings of this instance
for f in "$SITE"/*; do
	ln -sfn "$f" "$STATE_DIR/site/"
done
cat > "$STATE_DIR/site/instance.config" <<EOF
<appSettings>
  <add key="ConfigPath" value="$SITE/solsania.xml"/>
  <add key="EventLogPath" value="$STATE_DIR/logs"/>
  <add key="AttachmentDir" value="$STATE_DIR/attachments"/>
  <add key="ElementUploadPath" value="$STATE_DIR/tmp/"/>
  <add key="ROOTDIR" value="$STATE_DIR/downloads"/>
  <add key="DATABASE_CXN_STRING" value="Host=127.0.0.1;Port=$PG_PORT;Database=$DB_NAME;Username=postgres"/>
$(cat "$STATE_DIR/settings.config" 2>/dev/null)
</appSettings>
EOF

# fastcgi-mono-server4 (compiled pages go to this instance's TMPDIR; the registry is this instance's own)
cd "$STATE_DIR"
TMPDIR=$STATE_DIR/tmp MONO_REGISTRY_PATH=$STATE_DIR/registry nohup fastcgi-mono-server4 \
	/applications=/helpdesk:"$STATE_DIR/site" /socket=tcp:127.0.0.1:"$FCGI_PORT" >"$STATE_DIR/logs/fcgi.log" 2>&1 &
echo $! > "$STATE_DIR/fcgi.pid"

# nginx
N=$STATE_DIR/nginx
cat > "$N/nginx.conf" <<EOF
worker_processes 1; daemon off; pid $N/nginx.pid; error_log $N/error.log;
events { worker_connections 64; }
http {
  access_log $N/access.log;
  client_body_temp_path $N/body; fastcgi_temp_path $N/fcgi; proxy_temp_path $N/proxy;
  uwsgi_temp_path $N/uwsgi; scgi_temp_path $N/scgi;
  server {
    listen 127.0.0.1:$HTTP_PORT;
    location ~ ^/helpdesk(/.*)?\$ {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME $STATE_DIR/site\$1;
      fastcgi_param PATH_INFO "";
    }
    # TabSet names the host's /transparent.gif
    location = /transparent.gif { alias $STATE_DIR/site/transparent.gif; }
  }
}
EOF
nohup nginx -c "$N/nginx.conf" -p "$N" >"$STATE_DIR/logs/nginx.log" 2>&1 &
echo $! > "$STATE_DIR/nginx.pid"

URL=http://localhost:$HTTP_PORT/helpdesk/rma_htm/skins/Skin_A/tabpane.aspx
for i in $(seq 1 120); do
	if curl -sf -o /dev/null "$URL"; then
		echo "serving $URL"
		exit 0
	fi
	sleep 1
done
echo "the site did not answer at $URL; see $STATE_DIR/logs" >&2
exit 1
