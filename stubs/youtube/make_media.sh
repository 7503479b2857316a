#!/bin/sh
# Stand-in for YouTube's media: makes the test videos, live segments, captions, thumbnails and playlist that server.py serves.
# Usage: make_media.sh DIR   (files are generated, never committed)
set -e
[ -n "$1" ] || { echo "usage: $0 DIR" >&2; exit 1; }
D="$1"; V="$D/videos"
mkdir -p "$V" "$D/playlists"
FF="ffmpeg -hide_banner -loglevel error -y"

# video id, seconds, title, extra info.json fields; videos of the same length share the same encoded files.
video() {
  o="$V/$1"; mkdir -p "$o"; c="$D/.cache/$2s"
  if [ ! -d "$c" ]; then
    mkdir -p "$c"
    cbr="-c:v libx264 -preset veryfast -pix_fmt yuv420p -g 50 -x264-params nal-hrd=cbr -an -movflags +faststart"
    $FF -f lavfi -i "testsrc=size=426x240:rate=25:duration=$2" $cbr -b:v 200k -minrate 200k -maxrate 200k -bufsize 400k "$c/video_133.mp4"
    $FF -f lavfi -i "testsrc=size=640x360:rate=25:duration=$2" $cbr -b:v 400k -minrate 400k -maxrate 400k -bufsize 800k "$c/video_134.mp4"
    $FF -f lavfi -i "sine=frequency=440:duration=$2" -c:a aac -b:a 128k -vn -movflags +faststart "$c/audio_140.m4a"
  fi
  cp "$c"/* "$o"/
  thumbs "$o"
  printf '{"title": "%s", "description": "Stand-in video %s", "lengthSeconds": %s, "author": "Stub Channel"%s}\n' "$3" "$1" "$2" "$4" > "$o/info.json"
}

thumbs() {
  c="$D/.cache/thumbs"
  if [ ! -d "$c" ]; then
    mkdir -p "$c"
    $FF -f lavfi -i "testsrc=size=120x90:rate=1" -frames:v 1 "$c/default.jpg"
    $FF -f lavfi -i "testsrc=size=320x180:rate=1" -frames:v 1 "$c/mqdefault.jpg"
    $FF -f lavfi -i "testsrc=size=480x360:rate=1" -frames:v 1 "$c/hqdefault.jpg"
  fi
  cp "$c"/*.jpg "$1"/
}

captions() {
  printf '<?xml version="1.0" encoding="utf-8" ?><transcript><text start="0.5" dur="2.5">%s one</text><text start="3" dur="2">%s two &amp;amp; more</text><text start="5.25" dur="3.75">%s three</text></transcript>\n' "$3" "$3" "$3" > "$V/$1/captions_$2.xml"
}

video vid00000001 20 "Stub video one" ', "captionNames": {"en": "English", "de": "Deutsch"}'
captions vid00000001 en Line
captions vid00000001 de Zeile
video vid00000002 6 "Stub video two" ''
video vid00000003 6 "Stub video three" ''
# DASH manifest address carries an encrypted signature (/s/...) that the decipher service must turn round.
video sig00000001 6 "Stub video with signature" ', "cipher": true'

# Unplayable items: only the page is served.
for x in "gone0000001|UNPLAYABLE|This video is no longer available." "prv00000001|LOGIN_REQUIRED|Sign in to confirm your age"; do
  id=${x%%|*}; r=${x#*|}; st=${r%%|*}; rs=${r#*|}
  mkdir -p "$V/$id"; thumbs "$V/$id"
  printf '{"title": "Unavailable %s", "description": "", "lengthSeconds": 0, "author": "Stub Channel", "status": "%s", "reason": "%s"}\n' "$id" "$st" "$rs" > "$V/$id/info.json"
done

# Live item: 20 s of 2 s MPEG-TS segments per variant (itag 92 = 240p, 93 = 360p); the server serves them as an
# endless live window, shifting the timestamps on every repeat. The audio is one AAC frame (32 ms at 32 kHz) short
# so that, with the encoder's priming frame, it lasts exactly as long as the video and the repeats join cleanly.
LS=20
L="$V/liv00000001"; mkdir -p "$L"
for v in "92 426x240 150k" "93 640x360 250k"; do
  set -- $v; mkdir -p "$L/hls_$1"
  $FF -f lavfi -i "testsrc=size=$2:rate=25:duration=$LS" -f lavfi -i "sine=frequency=660:sample_rate=32000:duration=$((LS - 1)).968" \
    -c:v libx264 -preset veryfast -pix_fmt yuv420p -b:v $3 -g 50 -keyint_min 50 -sc_threshold 0 -c:a aac -b:a 64k \
    -f hls -hls_time 2 -hls_list_size 0 -hls_segment_filename "$L/hls_$1/seg_%03d.ts" "$L/hls_$1/index.m3u8"
done
thumbs "$L"
printf '{"title": "Stub live stream", "description": "Stand-in live stream", "lengthSeconds": 0, "author": "Stub Channel", "live": true}\n' > "$L/info.json"

printf '{"title": "Stub playlist", "description": "Three stand-in videos", "author": "Stub Channel", "items": ["vid00000001", "vid00000002", "vid00000003"]}\n' > "$D/playlists/PLtest0001.json"
rm -rf "$D/.cache"
echo "media written to $D"
