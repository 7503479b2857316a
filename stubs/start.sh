#!/bin/sh
# Starts the YouTube stand-in (stubs/youtube/server.py) on PORT and then Rennonex under Mono;
# without a display it runs under Xvfb. Usage: stubs/start.sh [PORT] [MEDIA_DIR]
PORT=${1:-8765}; MEDIA=${2:-/tmp/rennonex-media}
cd "$(dirname "$0")/.." || exit 1
[ -d "$MEDIA/videos" ] || sh stubs/youtube/make_media.sh "$MEDIA" || exit 1
python3 stubs/youtube/server.py --port "$PORT" --media "$MEDIA" &
SERVER=$!
trap 'kill $SERVER' EXIT
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then mono Rennonex/bin/Debug/net48/Rennonex.exe; else xvfb-run -a mono Rennonex/bin/Debug/net48/Rennonex.exe; fi
