#!/usr/bin/env python3
"""Stand-in for the daily-wallpaper archive server, which cannot be reached from here.

Serves the image files of one folder on 127.0.0.1: GET /HPImageArchive.aspx?format=js&idx=N&n=M
answers {"images": [{"url": ...}, ...]} for files N to N+M-1 of the folder, sorted by name, and
GET /images/NAME serves the file itself. It makes up no pictures.

Usage: python3 stubs/wallpaper_server.py FOLDER PORT
"""
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, unquote, urlparse

IMAGE_TYPES = {".jpg": "image/jpeg", ".jpeg": "image/jpeg", ".png": "image/png", ".bmp": "image/bmp"}


def pictures(folder):
    return sorted(name for name in os.listdir(folder)
                  if os.path.splitext(name)[1].lower() in IMAGE_TYPES)


class ArchiveHandler(BaseHTTPRequestHandler):
    folder = "."

    def do_GET(self):
        request = urlparse(self.path)
        if request.path == "/HPImageArchive.aspx":
            query = parse_qs(request.query)
            start = int(query.get("idx", ["0"])[0])
            count = int(query.get("n", ["1"])[0])
            names = pictures(self.folder)[start:start + count]
            body = json.dumps({"images": [{"url": "/images/" + quote(name)} for name in names]}).encode()
            self.answer(200, "application/json; charset=utf-8", body)
            return
        if request.path.startswith("/images/"):
            name = os.path.basename(unquote(request.path[len("/images/"):]))
            if name in pictures(self.folder):
                with open(os.path.join(self.folder, name), "rb") as picture:
                    self.answer(200, IMAGE_TYPES[os.path.splitext(name)[1].lower()], picture.read())
                return
        self.answer(404, "text/plain", b"not found")

    def answer(self, status, content_type, body):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


def main():
    if len(sys.argv) != 3:
        sys.exit("usage: wallpaper_server.py FOLDER PORT")
    ArchiveHandler.folder = sys.argv[1]
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2])), ArchiveHandler)
    print("serving %s on http://127.0.0.1:%d" % (sys.argv[1], server.server_port), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
