#!/usr/bin/env python3
"""Stand-in for an HTTP SMS gateway, for tests and runs where no gateway can be reached.

Takes a message as GET query or POST form with the keys `to` (comma-separated numbers) and
`text`, appends what it got as one JSON line to LOG_FILE, and answers `SENT <count> to <to>`,
or `ERROR missing to` / `ERROR missing text`.

Usage: smsgateway.py PORT LOG_FILE
"""
import json, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PORT, LOG = int(sys.argv[1]), sys.argv[2]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.answer(urlsplit(self.path).query)

    def do_POST(self):
        self.answer(self.rfile.read(int(self.headers.get('Content-Length', 0))).decode())

    def answer(self, query):
        message = {k: v[0] for k, v in parse_qs(query, keep_blank_values=True).items()}
        with open(LOG, 'a') as f:
            f.write(json.dumps(message) + '\n')
        missing = [k for k in ('to', 'text') if not message.get(k)]
        numbers = [n for n in message.get('to', '').split(',') if n]
        body = ('ERROR missing ' + missing[0] if missing else 'SENT %d to %s' % (len(numbers), message['to'])).encode()
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


ThreadingHTTPServer(('127.0.0.1', PORT), Handler).serve_forever()
