#!/usr/bin/env bash
# Starts the WeChat stand-in (wechat_server.py) on 127.0.0.1, HTTPS on 443 and HTTP on 80: makes a
# self-signed certificate for WeChat's host names and has Mono trust it, makes the merchant's client
# certificate (.p12), maps the names to 127.0.0.1 in /etc/hosts, starts the server, waits until it
# answers and records its pid in stubs/run/server.pid. stop.sh ends it.
set -eu
. "$(dirname "$0")/env.sh"
run="$stubs_dir/run"
mkdir -p "$run"
sudo=""; [ "$(id -u)" = 0 ] || sudo="sudo -E"
names="api.weixin.qq.com file.api.weixin.qq.com api.mch.weixin.qq.com mp.weixin.qq.com open.weixin.qq.com"
if [ ! -f "$run/server.pem" ]; then
  # Mono's store keeps certificates by subject, so each new one gets a subject of its own.
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/O=WeChat stand-in $(date +%s%N)/CN=api.weixin.qq.com" \
    -addext "subjectAltName=$(printf 'DNS:%s,' $names | sed 's/,$//')" \
    -keyout "$run/server.key" -out "$run/server.pem" 2>/dev/null
fi
cert-sync --user "$run/server.pem" >/dev/null
if [ ! -f "$WX_MCH_CERT" ]; then
  # The platform hands a merchant its client certificate as a .p12 file; Mono reads the older
  # 3DES/SHA1 form of that file.
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=$WX_MCH_ID" \
    -keyout "$run/merchant.key" -out "$run/merchant.pem" 2>/dev/null
  openssl pkcs12 -export -inkey "$run/merchant.key" -in "$run/merchant.pem" -out "$WX_MCH_CERT" \
    -passout "pass:$WX_MCH_CERT_PASSWORD" -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
fi
grep -q "api.mch.weixin.qq.com" /etc/hosts || echo "127.0.0.1 $names" | $sudo tee -a /etc/hosts >/dev/null
[ -f "$run/server.pid" ] && bash "$stubs_dir/stop.sh"
$sudo python3 "$stubs_dir/wechat_server.py" >"$run/server.log" 2>&1 &
echo $! >"$run/server.pid"
for i in $(seq 100); do
  if (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/80) 2>/dev/null; then
    exit 0
  fi
  sleep 0.1
done
echo "the WeChat stand-in did not start; see $run/server.log" >&2
exit 1
