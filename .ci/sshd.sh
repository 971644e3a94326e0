#!/usr/bin/env bash
# Installs (when absent) and starts an SSH server on 127.0.0.1:22 for the monitored-host tests (jobs S8, S10, S11):
# a local user tmssh / tmssh with password login, passwordless sudo for sysctl, and sysstat (iostat, pidstat).
set -euo pipefail
if ! [ -x /usr/sbin/sshd ] || ! command -v iostat >/dev/null 2>&1 || ! command -v sudo >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq openssh-server sysstat sudo >/dev/null
fi
id tmssh >/dev/null 2>&1 || useradd -m -s /bin/bash tmssh
echo 'tmssh:tmssh' | chpasswd
mkdir -p /etc/sudoers.d
echo 'tmssh ALL=(root) NOPASSWD: /usr/sbin/sysctl' > /etc/sudoers.d/tmssh
chmod 440 /etc/sudoers.d/tmssh
mkdir -p /etc/ssh/sshd_config.d
cat > /etc/ssh/sshd_config.d/testmanager.conf <<'CONF'
ListenAddress 127.0.0.1
PasswordAuthentication yes
KbdInteractiveAuthentication yes
CONF
# The program reads a MariaDB server's settings from the RHEL path /etc/my.cnf.d/server.cnf; on Debian they live elsewhere.
if [ -f /etc/mysql/mariadb.conf.d/50-server.cnf ] && [ ! -e /etc/my.cnf.d/server.cnf ]; then
  mkdir -p /etc/my.cnf.d && ln -s /etc/mysql/mariadb.conf.d/50-server.cnf /etc/my.cnf.d/server.cnf
fi
ssh-keygen -A >/dev/null
if ! pgrep -x sshd >/dev/null 2>&1; then
  mkdir -p /run/sshd
  /usr/sbin/sshd
fi
