#!/usr/bin/env python3
"""Stand-in for the Calleria activation (licence) server: refuses every request with 403.

Usage: licenceserver.py PORT
"""
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        body = b'Licence refused'
        self.send_response(403)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    do_POST = do_GET


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
