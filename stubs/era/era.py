#!/usr/bin/env python3
"""Stand-in for the ERA (Эра-ремонты) web service: answers GET <prefix><ID> with the JSON of the well
<ID> (uidSmbGtm) that it holds in its data folder as <ID>.json (any case), 404 for a well it does not
hold. Listens on 127.0.0.1.

    python3 stubs/era/era.py [PORT [DATA_FOLDER [PREFIX]]]   (18765, stubs/era/wells, /era/wells/)
"""
import http.server, os, sys

port = int(sys.argv[1]) if len(sys.argv) > 1 else 18765
folder = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "wells")
prefix = sys.argv[3] if len(sys.argv) > 3 else "/era/wells/"


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        well = self.path[len(prefix):].upper() if self.path.startswith(prefix) else ""
        files = {f.upper(): f for f in os.listdir(folder)}
        name = files.get(well + ".JSON") if well and "/" not in well else None
        if name is None:
            self.send_error(404)
            return
        with open(os.path.join(folder, name), "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


print(f"ERA stand-in: http://127.0.0.1:{port}{prefix}<ID> from {folder}", flush=True)
http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
