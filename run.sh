#!/usr/bin/env bash
# Builds and runs the bug tracker on this machine: MariaDB, an SMTP sink, fastcgi-mono-server4 and nginx,
# all on 127.0.0.1, with their files and logs under run/.
#   ./run.sh start   build, start everything, print the site's address
#   ./run.sh stop    stop what start started
#   ./run.sh test    build, start on a fresh database, run the tests, stop; exits with the tests' result
set -u
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/run
DB_PORT=3407 SMTP_PORT=2526 FCGI_PORT=9100 WEB_PORT=8480
SITE=http://127.0.0.1:$WEB_PORT
mkdir -p "$RUN"

install() {
	local missing=()
	command -v mono >/dev/null || missing+=(mono-complete)
	command -v fastcgi-mono-server4 >/dev/null || missing+=(mono-fastcgi-server4)
	command -v nginx >/dev/null || missing+=(nginx-light)
	command -v mariadbd >/dev/null || command -v mysqld >/dev/null || missing+=(mariadb-server)
	/usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null || missing+=(python3-aiosmtpd)
	if [ ${#missing[@]} -gt 0 ]; then
		echo "installing ${missing[*]}"
		(apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends "${missing[@]}") >"$RUN/apt.log" 2>&1 \
			|| { echo "apt-get failed, see $RUN/apt.log"; exit 1; }
	fi
}

build() {
	dotnet build "$ROOT/Web.csproj" -nologo >"$RUN/build.log" 2>&1 || { tail -30 "$RUN/build.log"; echo "build failed"; exit 1; }
}

sql() { mysql --protocol=socket -S "$RUN/mysql.sock" -uroot "$@"; }

start_db() {
	local fresh=$1
	if [ ! -d "$RUN/db/mysql" ]; then
		mysql_install_db --user=root --datadir="$RUN/db" --auth-root-authentication-method=socket >"$RUN/db-install.log" 2>&1 \
			|| { echo "database init failed, see $RUN/db-install.log"; exit 1; }
		fresh=1
	fi
	(setsid mysqld --no-defaults --user=root --datadir="$RUN/db" --socket="$RUN/mysql.sock" --pid-file="$RUN/mysqld.pid" \
		--bind-address=127.0.0.1 --port=$DB_PORT --lower-case-table-names=1 --skip-log-bin \
		--sql-mode=NO_BACKSLASH_ESCAPES,STRICT_TRANS_TABLES >"$RUN/mysqld.log" 2>&1 &)
	for i in $(seq 60); do sql -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 1; done
	sql -e 'SELECT 1' >/dev/null 2>&1 || { echo "MariaDB did not start, see $RUN/mysqld.log"; exit 1; }
	if [ "$fresh" = 1 ]; then
		sql -e "DROP DATABASE IF EXISTS tracker; CREATE DATABASE tracker; CREATE USER IF NOT EXISTS 'tracker'@'127.0.0.1' IDENTIFIED BY 'tracker'; GRANT ALL ON tracker.* TO 'tracker'@'127.0.0.1';"
		sql tracker <"$ROOT/db/schema.sql"
	fi
}

start() {
	local fresh=${1:-0}
	install
	build
	stop >/dev/null 2>&1
	mkdir -p "$RUN/mail/tmp" "$RUN/mail/new" "$RUN/mail/cur" "$RUN/nginx"
	start_db "$fresh"
	(setsid /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:$SMTP_PORT -c aiosmtpd.handlers.Mailbox "$RUN/mail" >"$RUN/smtp.log" 2>&1 & echo $! >"$RUN/smtp.pid")
	(MONO_IOMAP=all setsid fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:$FCGI_PORT >"$RUN/fastcgi.log" 2>&1 & echo $! >"$RUN/fastcgi.pid")
	cat >"$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
	access_log $RUN/nginx-access.log;
	client_body_temp_path $RUN/nginx/body;
	fastcgi_temp_path $RUN/nginx/fastcgi;
	proxy_temp_path $RUN/nginx/proxy;
	uwsgi_temp_path $RUN/nginx/uwsgi;
	scgi_temp_path $RUN/nginx/scgi;
	client_max_body_size 20m;
	server {
		listen 127.0.0.1:$WEB_PORT;
		root $ROOT/src;
		index default.aspx;
		location / {
			fastcgi_pass 127.0.0.1:$FCGI_PORT;
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
		}
	}
}
CONF
	nginx -c "$RUN/nginx.conf" -p "$RUN" >"$RUN/nginx.log" 2>&1 || { echo "nginx did not start, see $RUN/nginx.log"; exit 1; }
	for i in $(seq 120); do
		[ "$(curl -s -o /dev/null -w '%{http_code}' "$SITE/default.aspx")" = 200 ] && break
		sleep 1
	done
	echo "$SITE/default.aspx"
}

stop() {
	[ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null
	for name in fastcgi smtp; do
		[ -f "$RUN/$name.pid" ] && kill -- -"$(cat "$RUN/$name.pid")" 2>/dev/null
		[ -f "$RUN/$name.pid" ] && kill "$(cat "$RUN/$name.pid")" 2>/dev/null
		rm -f "$RUN/$name.pid"
	done
	if [ -f "$RUN/mysqld.pid" ]; then
		local pid; pid=$(cat "$RUN/mysqld.pid")
		kill "$pid" 2>/dev/null
		for i in $(seq 30); do kill -0 "$pid" 2>/dev/null || break; sleep 1; done
	fi
	rm -f "$RUN/nginx.pid" "$RUN/mysqld.pid"
}

case "${1:-}" in
	start) start 0 ;;
	stop) stop ;;
	test)
		start 1 >/dev/null || exit 1
		SITE_URL=$SITE MAIL_DIR=$RUN/mail DB_SOCKET=$RUN/mysql.sock \
			dotnet test "$ROOT/tests/Tests.csproj" -nologo 2>&1 | tee "$RUN/test.log" | grep -E "^(Passed!|Failed!|  Failed |Total tests)|error" 
		result=${PIPESTATUS[0]}
		stop
		exit "$result" ;;
	*) echo "usage: $0 start|stop|test"; exit 2 ;;
esac
