#!/usr/bin/env python3
"""Stand-in for the Wenku site and its page host, reached as the program's HTTP proxy.
python3 stubs/wenku.py [port]   (default 8080); it answers by path from the documents in stubs/docs/."""
import json, os, re, struct, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, unquote, urlsplit

DOCS = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'docs')
PAGE_URL = r'{\x22pageIndex\x22:%d,\x22pageLoadUrl\x22:\x22http:\\\/\\\/wkretype.bdimg.com\\\/retype\\\/text\\\/%s\\\/%d\x22}'


def load(doc):
    """(folder, title, type, listed, pages or None) of a document, None for an unknown one."""
    folder = os.path.join(DOCS, doc)
    if not doc or not os.path.isdir(folder):
        return None
    info = open(os.path.join(folder, 'info'), encoding='utf-8').read().splitlines()
    pages = os.path.join(folder, 'pages.txt')
    pages = open(pages, encoding='utf-8').read().splitlines() if os.path.exists(pages) else None
    return folder, info[0], info[1], 'list' in info[2:], pages


def swf(folder, n):
    """Page n's SWF: one DefineBitsJPEG2 tag holding n.jpg, one frame."""
    jpg = open(os.path.join(folder, '%d.jpg' % n), 'rb').read()
    body = b'\0' + struct.pack('<HHHIH', 0x0C00, 1, 21 << 6 | 0x3F, len(jpg) + 2, 1) + jpg + b'\x40\0\0\0'
    return b'FWS\x08' + struct.pack('<I', len(body) + 8) + body


class Wenku(BaseHTTPRequestHandler):
    def log_message(self, form, *args):
        sys.stderr.write(unquote(form % args) + '\n')

    def answer(self, body, ctype='text/html'):
        self.send_response(200)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlsplit(self.path)
        query = dict(parse_qsl(url.query))
        m = re.fullmatch(r'/(view|play|retype/swf|retype/text)/(\w+)(?:\.html|/(\d+))?', url.path)
        doc = m and load(m[2])
        if not doc:
            return self.send_error(404)
        folder, title, kind, listed, pages = doc
        if m[1] == 'view':
            html = "<html><head><title>%s</title></head><body><script>\nWkInfo.DocInfo = {'docType':'%s'};\n" % (title, kind)
            if kind != 'txt' and pages:
                urls = ','.join(PAGE_URL % (n, m[2], n) for n in range(1, len(pages) + 1))
                html += r"WkInfo.htmlUrls = '{\x22json\x22:[%s]}';" % urls + '\n'
            return self.answer((html + '</script></body></html>').encode('gb2312'))
        if pages is None:
            return self.send_error(404)
        if m[1] == 'retype/swf':
            return self.answer(swf(folder, int(m[3])), 'application/x-shockwave-flash')
        if m[1] == 'retype/text':
            return self.answer(json.dumps(pages[int(m[3]) - 1]).encode(), 'application/json')
        if listed:
            return self.answer(b'')
        first = int(query['pn'])
        last = min(first + int(query['rn']) - 1, len(pages))
        head = ('{"fromPage":%d,"toPage":%d,"totalPage":%d}' % (first, last, len(pages))).encode()
        if kind == 'txt':
            return self.answer(head + ''.join(p + '\n' for p in pages[first - 1:last]).encode('gb2312'))
        return self.answer(head + b''.join(swf(folder, n) for n in range(first, last + 1)))

    def do_POST(self):
        url = urlsplit(self.path)
        doc_id = dict(parse_qsl(url.query)).get('doc_id', '')
        doc = url.path == '/browse/getrequest' and load(doc_id)
        if not doc or doc[4] is None:
            return self.send_error(404)
        pages = [{'pageIndex': n, 'pageLoadUrl': 'http://wkretype.bdimg.com/retype/swf/%s/%d' % (doc_id, n)}
                 for n in range(1, len(doc[4]) + 1)]
        self.answer(json.dumps(pages).encode(), 'application/json')


if __name__ == '__main__':
    ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 8080), Wenku).serve_forever()
