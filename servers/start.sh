#!/usr/bin/env bash
# Starts the local servers the program's jobs and tests use (DESIGN.md, "Servers"):
#  - dovecot (IMAP 143/993, POP3 110/995) on 127.0.0.1 with three test accounts and seeded folders:
#      alice@example.test / alice-pass   (INBOX, Sent, Projects, Projects/2024, Newsletters (30), Drafts, Trash)
#      bob@example.test   / bob-pass     (INBOX, ...)
#      carol@example.test / carol-pass   (INBOX 2, Sent 1, ...)
#  - answers for the internet probes: www.google.com and login.microsoftonline.com point at 127.0.0.1,
#    where probe.py answers HTTP (80) and HTTPS (443) with a certificate of a local CA that this script trusts.
# Run it again to put the mailboxes back as seeded. Needs root (apt-get, /etc/hosts, the CA store).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
dir="${TALSATIX_SERVER_DIR:-/tmp/talsatix-servers}"

if [ ! -x /usr/lib/dovecot/imap ] || [ ! -x /usr/lib/dovecot/pop3 ] || ! command -v update-ca-certificates >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq dovecot-imapd dovecot-pop3d ca-certificates openssl >/dev/null
fi
id vmail >/dev/null 2>&1 || useradd --system --no-create-home --shell /usr/sbin/nologin vmail
mkdir -p "$dir"

# Local CA and a certificate for 127.0.0.1/localhost and the probed host names.
if [ ! -f "$dir/server.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=TalsaTix local test CA" \
    -keyout "$dir/ca.key" -out "$dir/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$dir/server.key" -out "$dir/server.csr" 2>/dev/null
  printf "subjectAltName=DNS:localhost,IP:127.0.0.1,DNS:www.google.com,DNS:login.microsoftonline.com\n" > "$dir/san.ext"
  openssl x509 -req -in "$dir/server.csr" -CA "$dir/ca.crt" -CAkey "$dir/ca.key" -CAcreateserial -days 3650 \
    -extfile "$dir/san.ext" -out "$dir/server.crt" 2>/dev/null
  chmod 644 "$dir/server.key"
fi
cp "$dir/ca.crt" /usr/local/share/ca-certificates/talsatix-local-ca.crt
update-ca-certificates >/dev/null 2>&1
grep -q "www.google.com" /etc/hosts || echo "127.0.0.1 www.google.com login.microsoftonline.com" >> /etc/hosts

# Mailboxes, seeded anew.
printf "alice@example.test:{PLAIN}alice-pass\nbob@example.test:{PLAIN}bob-pass\ncarol@example.test:{PLAIN}carol-pass\n" > "$dir/users"
rm -rf "$dir/mail"
python3 "$here/seed.py" "$dir/mail" >/dev/null
chown -R vmail:vmail "$dir/mail"

cat > "$dir/dovecot.conf" <<CONF
protocols = imap pop3
listen = 127.0.0.1
base_dir = $dir/run
state_dir = $dir/state
log_path = $dir/dovecot.log
ssl = yes
ssl_cert = <$dir/server.crt
ssl_key = <$dir/server.key
disable_plaintext_auth = no
auth_mechanisms = plain login cram-md5
passdb {
  driver = passwd-file
  args = scheme=PLAIN username_format=%u $dir/users
}
userdb {
  driver = static
  args = uid=vmail gid=vmail home=$dir/mail/%u
}
mail_location = maildir:~
# the test runs start the program many times in one process; its connections close only when collected
mail_max_userip_connections = 100
# tests sign in with wrong passwords: no growing delay for the next sign-ins from 127.0.0.1
auth_failure_delay = 0
service anvil {
  unix_listener anvil-auth-penalty {
    mode = 0
  }
}
namespace inbox {
  inbox = yes
  separator = /
  mailbox Sent {
    special_use = \Sent
  }
  mailbox Drafts {
    special_use = \Drafts
  }
  mailbox Trash {
    special_use = \Trash
  }
}
service imap-login {
  inet_listener imap {
    port = 143
  }
  inet_listener imaps {
    port = 993
    ssl = yes
  }
}
service pop3-login {
  inet_listener pop3 {
    port = 110
  }
  inet_listener pop3s {
    port = 995
    ssl = yes
  }
}
CONF
mkdir -p "$dir/run" "$dir/state"
if [ -f "$dir/run/master.pid" ] && kill -0 "$(cat "$dir/run/master.pid")" 2>/dev/null; then
  doveadm -c "$dir/dovecot.conf" stop >/dev/null 2>&1 || true
  sleep 1
fi
dovecot -c "$dir/dovecot.conf"

if ! (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null; then
  nohup python3 "$here/probe.py" "$dir/server.crt" "$dir/server.key" >/dev/null 2>&1 &
fi
for i in $(seq 1 50); do
  (exec 3<>/dev/tcp/127.0.0.1/143) 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && break
  sleep 0.2
done
echo "servers ready: IMAP 127.0.0.1:143/993, POP3 110/995; probes answered on 80/443"
