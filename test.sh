#!/bin/bash
# Baut alles und führt alle Tests aus; installiert Mono und Xvfb aus Debians Paketen, wenn sie fehlen.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libmono-system-windows-forms4.0-cil xvfb xauth
fi
dotnet build all.slnx
cd tests/bin/Debug/net48
xvfb-run -a mono Tests.exe
