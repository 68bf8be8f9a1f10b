#!/usr/bin/env python3
"""Answers the app's internet probes on 127.0.0.1 (HTTP on 80, HTTPS on 443): http://www.google.com,
https://www.google.com/generate_204 and login.microsoftonline.com's OpenID configuration. Anything else is 404."""
import http.server, ssl, sys, threading

PROBES = {("www.google.com", "/"): 200, ("www.google.com", "/generate_204"): 204,
          ("login.microsoftonline.com", "/common/v2.0/.well-known/openid-configuration"): 200}

class Answer(http.server.BaseHTTPRequestHandler):
    def _answer(self):
        code = PROBES.get(((self.headers.get("Host") or "").split(":")[0], self.path), 404)
        body = b"" if code == 204 else b"<html><body>ok</body></html>" if code == 200 else b"not found"
        self.send_response(code)
        self.send_header("Content-Type", "text/html")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        return body
    def do_GET(self):
        self.wfile.write(self._answer())
    def do_HEAD(self):
        self._answer()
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
