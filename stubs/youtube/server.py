#!/usr/bin/env python3
# Stand-in for YouTube (watch/playlist pages, DASH and HLS manifests, googlevideo media, captions, thumbnails,
# signature decipher service), for the UVDesk, Freshdesk and OpenSupports helpdesks and for the ad banner page.
# Python 3 stdlib only.
import argparse, base64, hashlib, json, math, os, re, threading, time
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs

# itag -> (mime, codecs, width, height); the names of the media files carry the itag.
ITAGS = {92: ('video/mp2t', 'avc1.4d4015,mp4a.40.2', 426, 240), 93: ('video/mp2t', 'avc1.4d401e,mp4a.40.2', 640, 360),
         133: ('video/mp4', 'avc1.4d4015', 426, 240), 134: ('video/mp4', 'avc1.4d401e', 640, 360),
         140: ('audio/mp4', 'mp4a.40.2', 0, 0)}
THUMBS = [('default', 120, 90), ('mqdefault', 320, 180), ('hqdefault', 480, 360)]
HELPDESKS = ('uvdesk', 'freshdesk', 'opensupports')
LOCK = threading.Lock()
START = time.time()


def info(vid):
    p = os.path.join(ARGS.media, 'videos', vid, 'info.json')
    return json.load(open(p)) if re.fullmatch(r'[\w-]{11}', vid or '') and os.path.isfile(p) else None


def vdir(vid, *names):
    return os.path.join(ARGS.media, 'videos', vid, *names)


def streams(vid):
    out = []
    for f in sorted(os.listdir(vdir(vid))):
        m = re.fullmatch(r'(video|audio)_(\d+)\.(mp4|m4a)', f)
        if m and int(m.group(2)) in ITAGS:
            out.append((int(m.group(2)), f))
    return out


def enc_sig(vid):
    h = hashlib.md5(vid.encode()).hexdigest().upper()
    return h[:16] + '.' + h[16:]


def js(obj):
    # JSON as the pages carry it inside <script>: compact, with < and & escaped.
    return json.dumps(obj, separators=(',', ':')).replace('<', '\\u003c').replace('&', '\\u0026')


def token(list_id, offset):
    return base64.urlsafe_b64encode(('%s:%d' % (list_id, offset)).encode()).decode().rstrip('=')


def untoken(tok):
    list_id, _, off = base64.urlsafe_b64decode(tok + '=' * (-len(tok) % 4)).decode().rpartition(':')
    return list_id, int(off)


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def handle(self):
        try:
            super().handle()
        except (BrokenPipeError, ConnectionResetError):
            pass

    def log_message(self, fmt, *a):
        if ARGS.verbose:
            super().log_message(fmt, *a)

    # ---- plumbing
    @property
    def base(self):
        return 'http://' + (self.headers.get('Host') or '127.0.0.1:%d' % self.server.server_address[1])

    def send(self, body, ctype='text/html; charset=utf-8', status=200, extra=None):
        if isinstance(body, str):
            body = body.encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(body)))
        for k, v in (extra or {}).items():
            self.send_header(k, v)
        self.end_headers()
        if self.command != 'HEAD':
            self.wfile.write(body)

    def send_json(self, obj, status=200):
        self.send(json.dumps(obj, separators=(',', ':')), 'application/json; charset=utf-8', status)

    def not_found(self):
        self.send('not found', 'text/plain', 404)

    def read_body(self):
        if 'chunked' in self.headers.get('Transfer-Encoding', '').lower():
            data = b''
            while True:
                n = int(self.rfile.readline().split(b';')[0].strip() or b'0', 16)
                chunk = self.rfile.read(n + 2)
                if n == 0:
                    return data
                data += chunk[:-2]
        return self.rfile.read(int(self.headers.get('Content-Length') or 0))

    def send_file(self, path, ctype):
        with open(path, 'rb') as f:
            self.send_data(f.read(), ctype, os.path.getmtime(path))

    def send_data(self, data, ctype, mtime):
        size = len(data)
        start, end, status, rng = 0, size - 1, 200, self.headers.get('Range')
        if rng:
            m = re.fullmatch(r'bytes=(\d*)-(\d*)', rng.strip())
            if m and m.group(1):
                start, end = int(m.group(1)), min(int(m.group(2) or size - 1), size - 1)
            elif m and m.group(2):
                start = max(0, size - int(m.group(2)))
            if not m or not (m.group(1) or m.group(2)) or start >= size or start > end:
                return self.send('', 'text/plain', 416, {'Content-Range': 'bytes */%d' % size})
            status = 206
        self.send_response(status)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(end - start + 1))
        self.send_header('Accept-Ranges', 'bytes')
        self.send_header('Last-Modified', self.date_time_string(int(mtime)))
        if status == 206:
            self.send_header('Content-Range', 'bytes %d-%d/%d' % (start, end, size))
        self.end_headers()
        if self.command == 'HEAD':
            return
        for pos in range(start, end + 1, 16384):
            chunk = data[pos:min(pos + 16384, end + 1)]
            self.wfile.write(chunk)
            if ARGS.rate:
                time.sleep(len(chunk) / (ARGS.rate * 1024.0))

    # ---- dispatch
    def do_HEAD(self):
        self.do_GET()

    def do_POST(self):
        self.do_GET(self.read_body())

    def do_GET(self, body=None):
        try:
            self.route(body)
        except Exception as e:  # a bad request answers 500 instead of dropping the connection
            self.send('%s: %s' % (type(e).__name__, e), 'text/plain', 500)

    def route(self, body):
        u = urlsplit(self.path)
        segs = u.path.split('/')
        # The stand-in is addressed as http://127.0.0.1:PORT/<real host>/<real path>; drop the host part.
        path = '/' + '/'.join(segs[2:]) if len(segs) > 1 and '.' in segs[1] else u.path
        q = {k: v[0] for k, v in parse_qs(u.query).items()}
        if body is not None and segs[1] in HELPDESKS:
            return self.helpdesk(segs[1], body)
        if u.path.startswith('/ads/'):  # the free-mode ad banner (Settings.AdsUrl)
            return self.send('<html><body style="margin:0;font:12px sans-serif">Stand-in ad: '
                             '<a href="/ads/offer.html" target="_blank">Rennonex Pro</a></body></html>')
        if path == '/watch':
            return self.watch(q.get('v'), q.get('list'))
        if path == '/playlist':
            return self.playlist(q.get('list'))
        if path == '/youtubei/v1/browse':
            tok = q.get('continuation') or q.get('ctoken') or json.loads(body or b'{}').get('continuation')
            return self.browse(tok, False)
        if path == '/browse_ajax':
            return self.browse(q.get('continuation') or q.get('ctoken'), True)
        if path == '/api/timedtext':
            f = vdir(q.get('v', ''), 'captions_%s.xml' % q.get('lang', ''))
            ok = info(q.get('v')) and re.fullmatch(r'[\w-]+', q.get('lang', '')) and os.path.isfile(f)
            return self.send(open(f, 'rb').read() if ok else b'', 'text/xml; charset=UTF-8')
        m = re.fullmatch(r'/vi/([\w-]{11})/(\w+)\.jpg', path)
        if m and info(m.group(1)) and os.path.isfile(vdir(*m.groups()) + '.jpg'):
            return self.send_file(vdir(*m.groups()) + '.jpg', 'image/jpeg')
        if path.startswith('/api/manifest/dash/'):
            return self.dash(path)
        if path.startswith('/api/manifest/hls_variant/'):
            return self.hls_master(path)
        if path.startswith('/api/manifest/hls_playlist/'):
            return self.hls_media(path)
        if path.startswith('/videoplayback/'):
            return self.media(path)
        if path.startswith('/s/player/') and path.endswith('/base.js'):
            return self.send('var _yt_player={};', 'text/javascript')
        if path == '/decipher':
            # Stand-in for the online signature service: this stand-in's "cipher" is the reversed string.
            return self.send(q.get('s', '')[::-1], 'text/plain; charset=utf-8')
        self.not_found()

    # ---- YouTube pages
    def thumbs(self, vid):
        return [{'url': '%s/i.ytimg.com/vi/%s/%s.jpg' % (self.base, vid, n), 'width': w, 'height': h}
                for n, w, h in THUMBS if os.path.isfile(vdir(vid, n + '.jpg'))]

    def player_response(self, vid):
        i = info(vid)
        if i is None:
            return {'playabilityStatus': {'status': 'ERROR', 'reason': 'Video unavailable'}}
        live = bool(i.get('live'))
        details = {'videoId': vid, 'title': i['title'], 'lengthSeconds': str(i.get('lengthSeconds', 0)),
                   'shortDescription': i.get('description', ''), 'author': i.get('author', ''),
                   'thumbnail': {'thumbnails': self.thumbs(vid)}, 'isLiveContent': live}
        if live:
            details['isLive'] = True
        pr = {'playabilityStatus': {'status': i.get('status', 'OK')}, 'videoDetails': details}
        if i.get('status', 'OK') != 'OK':
            pr['playabilityStatus']['reason'] = i.get('reason', '')
            return pr
        exp = int(time.time()) + 6 * 3600
        if live:
            pr['streamingData'] = {'expiresInSeconds': '21540', 'hlsManifestUrl':
                                   '%s/manifest.googlevideo.com/api/manifest/hls_variant/expire/%d/id/%s/source/yt_live_broadcast/file/index.m3u8' % (self.base, exp, vid)}
        else:
            sig = ('s/' + enc_sig(vid)) if i.get('cipher') else 'signature/' + enc_sig(vid)[::-1]
            pr['streamingData'] = {'expiresInSeconds': '21540', 'dashManifestUrl':
                                   '%s/manifest.googlevideo.com/api/manifest/dash/expire/%d/id/%s/source/youtube/sparams/expire,id,source/%s/' % (self.base, exp, vid, sig)}
        tracks = []
        for f in sorted(os.listdir(vdir(vid))):
            m = re.fullmatch(r'captions_([\w-]+)\.xml', f)
            if m:
                lang = m.group(1)
                tracks.append({'baseUrl': '%s/www.youtube.com/api/timedtext?v=%s&lang=%s' % (self.base, vid, lang),
                               'name': {'simpleText': i.get('captionNames', {}).get(lang, lang)},
                               'vssId': '.' + lang, 'languageCode': lang, 'isTranslatable': True})
        if tracks:
            pr['captions'] = {'playerCaptionsTracklistRenderer': {'captionTracks': tracks}}
        return pr

    def page(self, title, *scripts):
        t = title.replace('&', '&amp;').replace('"', '&quot;').replace('<', '&lt;')
        return ('<!DOCTYPE html><html lang="en"><head><title>%s - YouTube</title>\n'
                '<meta property="og:title" content="%s">\n'
                '<script src="/s/player/stub0001/player_ias.vflset/en_US/base.js" name="player/base"></script>\n'
                '<script>ytcfg.set({"INNERTUBE_API_KEY":"stubkey","INNERTUBE_CONTEXT":{"client":{"clientName":"WEB","clientVersion":"2.20201021.03.00"}}});</script>\n'
                '</head><body>\n%s\n</body></html>\n') % (t, t, '\n'.join('<script>%s</script>' % s for s in scripts))

    def watch(self, vid, list_id):
        pr = self.player_response(vid)
        scripts = ['var ytInitialPlayerResponse = %s;' % js(pr)]
        pl = self.load_playlist(list_id)
        if pl:
            items = [{'playlistPanelVideoRenderer': dict(self.pl_item(v, n, list_id)['playlistVideoRenderer'],
                                                        indexText={'simpleText': str(n + 1)}, selected=v == vid)}
                     for n, v in enumerate(pl['items'])]
            scripts.append('var ytInitialData = %s;' % js({'contents': {'twoColumnWatchNextResults': {'playlist': {'playlist': {
                'playlistId': list_id, 'title': pl['title'], 'totalVideos': len(items), 'contents': items}}}}}))
        self.send(self.page(pr.get('videoDetails', {}).get('title', 'YouTube'), *scripts))

    def load_playlist(self, list_id):
        p = os.path.join(ARGS.media, 'playlists', '%s.json' % list_id)
        return json.load(open(p)) if re.fullmatch(r'[\w-]+', list_id or '') and os.path.isfile(p) else None

    def pl_item(self, vid, n, list_id):
        i = info(vid) or {'title': '[Deleted video]', 'lengthSeconds': 0}
        s = int(i.get('lengthSeconds', 0))
        return {'playlistVideoRenderer': {
            'videoId': vid, 'thumbnail': {'thumbnails': self.thumbs(vid) if info(vid) else []},
            'title': {'runs': [{'text': i['title']}]}, 'index': {'simpleText': str(n + 1)},
            'shortBylineText': {'runs': [{'text': i.get('author', '')}]},
            'lengthText': {'simpleText': '%d:%02d' % (s // 60, s % 60)}, 'lengthSeconds': str(s),
            'navigationEndpoint': {'commandMetadata': {'webCommandMetadata': {'url': '/watch?v=%s&list=%s&index=%d' % (vid, list_id, n + 1)}},
                                   'watchEndpoint': {'videoId': vid, 'playlistId': list_id, 'index': n}},
            'isPlayable': True}}

    def pl_slice(self, list_id, pl, offset):
        """Items from offset, one page long, plus the continuation (new and older style) when more remain."""
        end = offset + ARGS.page_size
        items = [self.pl_item(v, n, list_id) for n, v in enumerate(pl['items']) if offset <= n < end]
        more = end < len(pl['items'])
        tok = token(list_id, end)
        if more:
            items.append({'continuationItemRenderer': {'trigger': 'CONTINUATION_TRIGGER_ON_ITEM_SHOWN', 'continuationEndpoint': {
                'commandMetadata': {'webCommandMetadata': {'sendPost': True, 'apiUrl': '/youtubei/v1/browse'}},
                'continuationCommand': {'token': tok, 'request': 'CONTINUATION_REQUEST_TYPE_BROWSE'}}}})
        return items, ([{'nextContinuationData': {'continuation': tok, 'clickTrackingParams': 'stub'}}] if more else [])

    def playlist(self, list_id):
        pl = self.load_playlist(list_id)
        if pl is None:
            data = {'alerts': [{'alertRenderer': {'type': 'ERROR', 'text': {'runs': [{'text': 'The playlist does not exist.'}]}}}]}
            return self.send(self.page('YouTube', 'var ytInitialData = %s;' % js(data)))
        items, conts = self.pl_slice(list_id, pl, 0)
        renderer = {'contents': items, 'playlistId': list_id, 'isEditable': False, 'targetId': 'pl-video-list'}
        if conts:
            renderer['continuations'] = conts
        data = {
            'contents': {'twoColumnBrowseResultsRenderer': {'tabs': [{'tabRenderer': {'selected': True, 'content': {
                'sectionListRenderer': {'contents': [{'itemSectionRenderer': {'contents': [{'playlistVideoListRenderer': renderer}]}}]}}}}]}},
            'header': {'playlistHeaderRenderer': {
                'playlistId': list_id, 'title': {'simpleText': pl['title']},
                'numVideosText': {'runs': [{'text': str(len(pl['items']))}, {'text': ' videos'}]},
                'descriptionText': {'simpleText': pl.get('description', '')}, 'ownerText': {'runs': [{'text': pl.get('author', '')}]}}},
            'metadata': {'playlistMetadataRenderer': {'title': pl['title'], 'description': pl.get('description', '')}},
        }
        self.send(self.page(pl['title'], 'var ytInitialData = %s;' % js(data)))

    def browse(self, tok, old_style):
        try:
            list_id, offset = untoken(tok)
            pl = self.load_playlist(list_id)
        except Exception:
            pl = None
        if pl is None:
            return self.send_json({'error': {'code': 400, 'message': 'Request contains an invalid argument.', 'status': 'INVALID_ARGUMENT'}}, 400)
        items, conts = self.pl_slice(list_id, pl, offset)
        if old_style:
            cont = {'contents': [x for x in items if 'playlistVideoRenderer' in x]}
            if conts:
                cont['continuations'] = conts
            return self.send_json([{'page': 'browse'}, {'page': 'browse', 'response': {
                'continuationContents': {'playlistVideoListContinuation': cont}}}])
        self.send_json({'responseContext': {}, 'onResponseReceivedActions': [
            {'appendContinuationItemsAction': {'continuationItems': items, 'targetId': 'pl-video-list'}}]})

    # ---- manifests and media
    def dash(self, path):
        vid = re.search(r'/id/([\w-]{11})/', path)
        vid = vid and vid.group(1)
        i = info(vid)
        sig = re.search(r'/signature/([\w.]+)', path)
        if not i or i.get('status', 'OK') != 'OK' or i.get('live'):
            return self.not_found()
        if not sig or sig.group(1) != enc_sig(vid)[::-1]:
            return self.send('signature mismatch', 'text/plain', 403)
        exp = int(time.time()) + 6 * 3600
        dur = int(i.get('lengthSeconds', 0)) or 1
        sets = {}
        for itag, f in streams(vid):
            mime, codecs, w, h = ITAGS[itag]
            clen = os.path.getsize(vdir(vid, f))
            url = '%s/rr1---sn-stub.googlevideo.com/videoplayback/id/%s/itag/%d/source/youtube/expire/%d/mime/%s/clen/%d/dur/%d.000/' % (
                self.base, vid, itag, exp, mime.replace('/', '%2F'), clen, dur)
            dims = ' width="%d" height="%d" frameRate="25"' % (w, h) if w else ' audioSamplingRate="44100"'
            sets.setdefault(mime, []).append('<Representation id="%d" codecs="%s" bandwidth="%d"%s><BaseURL>%s</BaseURL></Representation>'
                                             % (itag, codecs, clen * 8 // dur, dims, url))
        body = ''.join('<AdaptationSet id="%d" mimeType="%s" subsegmentAlignment="true">%s</AdaptationSet>' % (n, m, ''.join(r))
                       for n, (m, r) in enumerate(sorted(sets.items())))
        self.send('<?xml version="1.0" encoding="UTF-8"?>\n<MPD xmlns="urn:mpeg:DASH:schema:MPD:2011" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" '
                  'minBufferTime="PT1.500S" profiles="urn:mpeg:dash:profile:isoff-on-demand:2011" type="static" '
                  'mediaPresentationDuration="PT%dS"><Period duration="PT%dS">%s</Period></MPD>\n' % (dur, dur, body),
                  'video/vnd.mpeg.dash.mpd')

    def live_segments(self, vid, itag):
        """(duration, file) pairs of the generated HLS rendition, from the index ffmpeg wrote beside the segments."""
        p = vdir(vid, 'hls_%d' % itag, 'index.m3u8')
        if not (info(vid) or {}).get('live') or not os.path.isfile(p):
            return []
        return [(float(d), f) for d, f in re.findall(r'#EXTINF:([\d.]+),\s*\n(\S+)', open(p).read())]

    def hls_master(self, path):
        vid = re.search(r'/id/([\w-]{11})/', path)
        vid = vid and vid.group(1)
        itags = [t for t in sorted(ITAGS) if ITAGS[t][0] == 'video/mp2t' and self.live_segments(vid, t)]
        if not itags:
            return self.not_found()
        exp = int(time.time()) + 6 * 3600
        out = ['#EXTM3U', '#EXT-X-INDEPENDENT-SEGMENTS']
        for t in itags:
            segs = self.live_segments(vid, t)
            size = sum(os.path.getsize(vdir(vid, 'hls_%d' % t, f)) for _, f in segs)
            out.append('#EXT-X-STREAM-INF:BANDWIDTH=%d,CODECS="%s",RESOLUTION=%dx%d,FRAME-RATE=25,CLOSED-CAPTIONS=NONE'
                       % (size * 8 / sum(d for d, _ in segs), ITAGS[t][1], ITAGS[t][2], ITAGS[t][3]))
            out.append('%s/manifest.googlevideo.com/api/manifest/hls_playlist/expire/%d/id/%s/itag/%d/source/yt_live_broadcast/playlist_type/DVR/playlist/index.m3u8'
                       % (self.base, exp, vid, t))
        self.send('\n'.join(out) + '\n', 'application/vnd.apple.mpegurl')

    def hls_media(self, path):
        m = re.search(r'/id/([\w-]{11})/itag/(\d+)/', path)
        segs = self.live_segments(m.group(1), int(m.group(2))) if m else []
        if not segs:
            return self.not_found()
        vid, itag, n = m.group(1), int(m.group(2)), len(segs)
        seg_len = sum(d for d, _ in segs) / n
        # Live window: the newest 5 segments; the stream "started" 4 segments before the server. The files repeat
        # after n segments, with timestamps and continuity counters carried on (shift_ts).
        now = 4 + int((time.time() - START) / seg_len)
        first = max(0, now - 4)
        exp = int(time.time()) + 6 * 3600
        out = ['#EXTM3U', '#EXT-X-VERSION:3', '#EXT-X-TARGETDURATION:%d' % math.ceil(max(d for d, _ in segs)),
               '#EXT-X-MEDIA-SEQUENCE:%d' % first]
        for sq in range(first, now + 1):
            out.append('#EXTINF:%.3f,' % segs[sq % n][0])
            out.append('%s/rr1---sn-stub.googlevideo.com/videoplayback/id/%s/itag/%d/source/yt_live_broadcast/expire/%d/sq/%d/file/seg.ts'
                       % (self.base, vid, itag, exp, sq))
        self.send('\n'.join(out) + '\n', 'application/vnd.apple.mpegurl')

    def media(self, path):
        m = re.search(r'/id/([\w-]{11})/itag/(\d+)/', path)
        if not m or not info(m.group(1)):
            return self.not_found()
        vid, itag = m.group(1), int(m.group(2))
        sq = re.search(r'/sq/(\d+)/', path)
        if sq:
            segs = self.live_segments(vid, itag)
            if not segs:
                return self.not_found()
            loop, k = divmod(int(sq.group(1)), len(segs))
            path = vdir(vid, 'hls_%d' % itag, segs[k][1])
            return self.send_data(shift_ts(path, loop, *loop_info(vid, itag, segs)), 'video/mp2t', os.path.getmtime(path))
        for t, f in streams(vid):
            if t == itag:
                return self.send_file(vdir(vid, f), ITAGS[t][0])
        self.not_found()

    # ---- helpdesks
    def helpdesk(self, service, body):
        if service == 'opensupports' and self.path.rstrip('/').endswith('/user/login'):
            return self.send_json({'status': 'success', 'found': 'true', 'data': {'userId': '1', 'userEmail': 'stub@127.0.0.1', 'token': 'stubtoken0001'}})
        folder = os.path.join(ARGS.media, 'tickets')
        ctype = self.headers.get('Content-Type', '')
        fields, files = {}, []
        if 'multipart/form-data' in ctype:
            fields, files = parse_multipart(body, ctype)
        elif 'json' in ctype:
            try:
                fields = json.loads(body.decode('utf-8'))
            except ValueError:
                pass
        elif 'x-www-form-urlencoded' in ctype:
            fields = {k: v if len(v) > 1 else v[0] for k, v in parse_qs(body.decode('utf-8', 'replace')).items()}
        with LOCK:
            os.makedirs(folder, exist_ok=True)
            n = 1 + max([int(f[:-5]) for f in os.listdir(folder) if re.fullmatch(r'\d+\.json', f)] or [0])
            open(os.path.join(folder, '%d.json' % n), 'w').close()
        with open(os.path.join(folder, '%d.body' % n), 'wb') as f:
            f.write(body)
        saved = []
        for field, name, data in files:
            os.makedirs(os.path.join(folder, str(n)), exist_ok=True)
            rel = os.path.join(str(n), '%d_%s' % (len(saved), re.sub(r'[^\w.-]', '_', os.path.basename(name)) or 'file'))
            with open(os.path.join(folder, rel), 'wb') as f:
                f.write(data)
            saved.append({'field': field, 'filename': name, 'file': rel, 'size': len(data)})
        record = {'id': n, 'service': service, 'method': self.command, 'path': self.path, 'headers': dict(self.headers.items()),
                  'fields': fields, 'attachments': saved, 'body': '%d.body' % n}
        with open(os.path.join(folder, '%d.json' % n), 'w') as f:
            json.dump(record, f, indent=1)
        if service == 'uvdesk':
            return self.send_json({'message': 'Success ! Ticket has been created successfully.', 'ticketId': n})
        if service == 'freshdesk':
            return self.send_json({'id': n, 'subject': fields.get('subject') if isinstance(fields, dict) else None, 'status': 2,
                                   'priority': 1, 'created_at': time.strftime('%Y-%m-%dT%H:%M:%SZ', time.gmtime())}, 201)
        self.send_json({'status': 'success', 'data': {'ticketNumber': n}})


LOOPS = {}


def loop_info(vid, itag, segs):
    """Length of one pass over the segments in 90 kHz ticks, and the payload packet count per PID (for the
    continuity counters)."""
    key = (vid, itag)
    if key not in LOOPS:
        counts = {}
        for _, f in segs:
            data = open(vdir(vid, 'hls_%d' % itag, f), 'rb').read()
            for i in range(0, len(data) - 187, 188):
                if data[i + 3] & 0x10:
                    pid = (data[i + 1] & 0x1f) << 8 | data[i + 2]
                    counts[pid] = counts.get(pid, 0) + 1
        LOOPS[key] = (round(sum(d for d, _ in segs) * 90000), counts)
    return LOOPS[key]


def shift_ts(path, loop, ticks, counts):
    """The MPEG-TS segment as the loop-th repeat: PCR, PTS and DTS moved on by loop * ticks, continuity counters
    carried on, so the repeated stream stays continuous."""
    b = bytearray(open(path, 'rb').read())
    if not loop:
        return bytes(b)
    off = loop * ticks

    def ts(p):
        v = ((b[p] >> 1) & 7) << 30 | b[p + 1] << 22 | (b[p + 2] >> 1) << 15 | b[p + 3] << 7 | b[p + 4] >> 1
        v = (v + off) % (1 << 33)
        b[p:p + 5] = bytes([(b[p] & 0xF1) | ((v >> 29) & 0x0E), (v >> 22) & 0xFF, ((v >> 14) & 0xFE) | 1, (v >> 7) & 0xFF, ((v << 1) & 0xFE) | 1])

    for i in range(0, len(b) - 187, 188):
        pid, afc, p = (b[i + 1] & 0x1f) << 8 | b[i + 2], b[i + 3] >> 4 & 3, i + 4
        if afc & 1:
            b[i + 3] = (b[i + 3] & 0xF0) | ((b[i + 3] + loop * counts.get(pid, 0)) & 0x0F)
        if afc & 2:
            if b[p] and b[p + 1] & 0x10:
                base = (b[p + 2] << 25 | b[p + 3] << 17 | b[p + 4] << 9 | b[p + 5] << 1 | b[p + 6] >> 7) + off
                base %= 1 << 33
                b[p + 2:p + 7] = bytes([base >> 25 & 0xFF, base >> 17 & 0xFF, base >> 9 & 0xFF, base >> 1 & 0xFF, (b[p + 6] & 0x7F) | (base & 1) << 7])
            p += 1 + b[p]
        if b[i + 1] & 0x40 and afc & 1 and b[p:p + 3] == b'\x00\x00\x01' and p + 19 <= i + 188:
            flags = b[p + 7] >> 6
            if flags & 2:
                ts(p + 9)
            if flags == 3:
                ts(p + 14)
    return bytes(b)

def parse_multipart(body, ctype):
    m = re.search(r'boundary="?([^";]+)"?', ctype)
    fields, files = {}, []
    if not m:
        return fields, files
    for part in body.split(b'--' + m.group(1).encode())[1:]:
        if part.startswith(b'--'):
            break
        head, _, data = part[2:].partition(b'\r\n\r\n') if part.startswith(b'\r\n') else part.partition(b'\r\n\r\n')
        data = data[:-2] if data.endswith(b'\r\n') else data
        h = head.decode('utf-8', 'replace')
        name = re.search(r'(?:^|[;\s])name="?([^";\r\n]*)', h)
        fn = re.search(r'(?:^|[;\s])filename="?([^";\r\n]*)', h)
        name = name.group(1) if name else ''
        if fn:
            files.append((name, fn.group(1), data))
        else:
            v = data.decode('utf-8', 'replace')
            fields[name] = fields[name] + [v] if isinstance(fields.get(name), list) else [fields[name], v] if name in fields else v
    return fields, files


if __name__ == '__main__':
    ap = argparse.ArgumentParser(description='YouTube and helpdesk stand-in')
    ap.add_argument('--port', type=int, default=8765)
    ap.add_argument('--media', required=True, help='folder made by make_media.sh; tickets are written to MEDIA/tickets')
    ap.add_argument('--page-size', type=int, default=2, help='playlist items per page before a continuation')
    ap.add_argument('--rate', type=float, default=0, help='limit each media response to this many KiB/s (0 = no limit)')
    ap.add_argument('--verbose', action='store_true')
    ARGS = ap.parse_args()
    srv = ThreadingHTTPServer(('127.0.0.1', ARGS.port), Handler)
    srv.daemon_threads = True
    print('listening on http://127.0.0.1:%d' % srv.server_address[1], flush=True)
    srv.serve_forever()
