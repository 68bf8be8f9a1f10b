#!/usr/bin/env python3
"""Answers the app's internet probes (www.google.com, login.microsoftonline.com) on 127.0.0.1: HTTP on 80, HTTPS on 443."""
import http.server, ssl, sys, threading

class Answer(http.server.BaseHTTPRequestHandler):
    def _answer(self, body):
        self.send_response(200)
        self.send_header("Content-Type", "text/html")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        return body
    def do_GET(self):
        self.wfile.write(self._answer(b"<html><body>ok</body></html>"))
    def do_HEAD(self):
        self._answer(b"<html><body>ok</body></html>")
    def log_message(self, *args):
        pass

cert, key = sys.argv[1], sys.argv[2]
plain = http.server.ThreadingHTTPServer(("127.0.0.1", 80), Answer)
secure = http.server.ThreadingHTTPServer(("127.0.0.1", 443), Answer)
ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
ctx.load_cert_chain(cert, key)
secure.socket = ctx.wrap_socket(secure.socket, server_side=True)
threading.Thread(target=plain.serve_forever, daemon=True).start()
secure.serve_forever()
