#!/usr/bin/env bash
# Installs what is missing (Debian packages) and starts the services that the programs and the
# tests need: an X display (Xvfb :99) and CUPS with the cups-pdf printer "PDF" as the default;
# poppler-utils' pdftotext reads the printouts.
# Sourced by test.sh and run.sh.
export MONO_IOMAP=all
# fontconfig with 宋体 and 黑体 resolved to WenQuanYi Zen Hei (tools/fonts.conf)
export FONTCONFIG_FILE=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)/fonts.conf
pkgs="mono-complete xvfb xauth cups printer-driver-cups-pdf fonts-wqy-zenhei nginx mono-fastcgi-server4 curl poppler-utils"
missing=$(for p in $pkgs; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null || exit 1
fi
if [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=:99
  pgrep -x Xvfb >/dev/null || { Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 & sleep 2; }
fi
if ! lpstat -d 2>/dev/null | grep -q PDF; then
  pgrep -x cupsd >/dev/null || { cupsd; sleep 2; }
  lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd && lpadmin -d PDF
fi
