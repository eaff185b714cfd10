#!/usr/bin/env python3
"""Stand-in for the maker's web services that the program calls over HTTP, on this machine.

It stands in for the update feed that the update check reads (UpdateService: the first line of
UpdateUrl + "/version.txt" is the newest version) and the page of the version history that the
update window shows (UpdateUrl + "/history.html"). Client/App.config points UpdateUrl at
http://127.0.0.1:8780/update.

    python3 stubs/webservices/server.py [--port 8780] [--version 2025.1.0.0]

The version served is newer than the program's own (its assemblies carry 0.0.0.0), so the check
finds an update. More services can join ROUTES: a path and a function that answers it.

The online services (sign-in service, online service web API, online drive, hub) are in
online.py beside this file and answer under /login/, /api/, /drive/ and /hub/:

    python3 stubs/webservices/server.py [--account user:password ...] [--data state.json]
"""
import argparse
import html
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
import online  # noqa: E402

VERSION = "2025.1.0.0"


def version_txt():
    return "text/plain; charset=utf-8", VERSION + "\n"


def history_html():
    v = html.escape(VERSION)
    return "text/html; charset=utf-8", (
        "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Version history</title></head>"
        "<body style=\"font-family: sans-serif\">"
        f"<h2>Version {v}</h2>"
        "<p>This is the stand-in update server of the development machine "
        "(stubs/webservices/server.py): it offers this version so that the update check has a "
        "newer one to find.</p>"
        "<ul><li>Update check: the feed gives this version.</li>"
        "<li>Version history: this page.</li></ul>"
        "</body></html>\n")


ROUTES = {
    "/update/version.txt": version_txt,
    "/update/history.html": history_html,
}


class Handler(BaseHTTPRequestHandler):
    server_version = "StandInWebServices/1.0"

    def do_GET(self):
        if online.handle(self):
            return
        route = ROUTES.get(self.path.split("?", 1)[0])
        if route is None:
            self.send_error(404, "Not served by the stand-in")
            return
        content_type, body = route()
        data = body.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_HEAD(self):
        self.do_GET()

    def do_POST(self):
        if not online.handle(self):
            self.send_error(404, "Not served by the stand-in")

    def do_PUT(self):
        self.do_POST()

    def log_message(self, format, *args):
        if os.environ.get("STANDIN_QUIET") is None:
            super().log_message(format, *args)


def main():
    global VERSION
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8780)
    parser.add_argument("--version", default=VERSION, help="the version that the feed gives")
    parser.add_argument("--account", action="append", default=[],
                        help="an account of the online services, user:password (repeatable)")
    parser.add_argument("--data", help="a JSON file that keeps the online services' data")
    args = parser.parse_args()
    VERSION = args.version
    accounts = [tuple(a.split(":", 1)) for a in args.account] or [("demo@example.test", "demo-password")]
    online.init(accounts, args.data)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print(f"stand-in web services on http://127.0.0.1:{args.port} (update feed: {VERSION}; "
          f"accounts: {', '.join(a[0] for a in accounts)})", flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
