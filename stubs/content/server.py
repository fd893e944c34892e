#!/usr/bin/env python3
# Stand-in for the content server and the analytics service: serves this folder's files (GET) and takes the
# client's analytics posts at /track/, printing each event of a batch (from the form's Base64 data=).
import base64
import json
import os
import sys
import urllib.parse
from functools import partial
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer

TRACK_PATH = "/track/"


class Handler(SimpleHTTPRequestHandler):
    def do_POST(self):
        if self.path != TRACK_PATH:
            self.send_error(404)
            return
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("ascii", "replace")
        # The client posts "data=" followed by Base64 as it is; only %-escapes are undone, so '+' stays.
        data = urllib.parse.unquote(body[len("data="):] if body.startswith("data=") else body)
        try:
            events = json.loads(base64.b64decode(data))
        except ValueError as e:
            print("analytics: batch not read: %s" % e, flush=True)
            self.answer(b"0")
            return
        print("analytics: batch of %d events" % len(events), flush=True)
        for ev in events:
            props = ev.get("properties", {})
            print("  %s distinct_id=%s token=%s" % (ev.get("event"), props.get("distinct_id"), props.get("token")), flush=True)
        self.answer(b"1")

    def answer(self, text):
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(text)))
        self.end_headers()
        self.wfile.write(text)


def main():
    bind, port = "127.0.0.1", 8080
    if len(sys.argv) > 1:
        port = int(sys.argv[1])
    folder = os.path.dirname(os.path.abspath(__file__))
    server = ThreadingHTTPServer((bind, port), partial(Handler, directory=folder))
    print("Serving %s on http://%s:%d/ (analytics at %s)" % (folder, bind, port, TRACK_PATH), flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
