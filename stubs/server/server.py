#!/usr/bin/env python3
"""Stand-in for the servers the program talks to, which cannot be had here: the plate server
(ApplicationData.PlatesRootUrl), the hosts of web plates, the airport and navaid info pages, the
update server (SimPlatesHelper.AppStatusAndUpdatesUrl) and the reachability probe of
www.google.com. One HTTP server on 127.0.0.1; the program reaches it through the proxy setting
http_proxy=http://127.0.0.1:PORT, so no address in the program changes.

- http://HOST/PATH is the file FOLDER/HOST/PATH (404 when there is none); / of any host is 200.
- ?action=getversion answers "program version;data version": the program version it is given and
  the DataVersion setting of the update database it serves.
- ?action=getdataupdate answers a zip holding that update database as GridComCtl.ocx.
"""
import argparse
import http.server
import io
import os
import sqlite3
import sys
import urllib.parse
import zipfile


def data_version(update_db):
    with sqlite3.connect(update_db) as db:
        row = db.execute("SELECT SettingValue FROM Settings WHERE SettingKey = 'DataVersion'").fetchone()
    return row[0] if row else ''


def update_zip(update_db):
    buffer = io.BytesIO()
    with zipfile.ZipFile(buffer, 'w', zipfile.ZIP_DEFLATED) as archive:
        archive.write(update_db, 'GridComCtl.ocx')
    return buffer.getvalue()


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        host = (url.netloc or self.headers.get('Host', '')).split(':')[0].lower()
        action = urllib.parse.parse_qs(url.query).get('action', [''])[0]
        if action == 'getversion':
            self.answer(200, ('%s;%s' % (self.server.program_version, data_version(self.server.update_db))).encode(), 'text/plain')
        elif action == 'getdataupdate':
            self.answer(200, update_zip(self.server.update_db), 'application/zip')
        elif url.path in ('', '/'):
            self.answer(200, b'OK', 'text/plain')
        else:
            folder = os.path.realpath(self.server.folder)
            path = os.path.realpath(os.path.join(folder, host, urllib.parse.unquote(url.path).lstrip('/')))
            if path.startswith(folder + os.sep) and os.path.isfile(path):
                with open(path, 'rb') as f:
                    self.answer(200, f.read(), 'text/html' if path.endswith('.htm') else 'application/octet-stream')
            else:
                self.answer(404, b'Not found', 'text/plain')

    def answer(self, status, body, content_type):
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        sys.stderr.write('server: %s\n' % (format % args))


def main():
    parser = argparse.ArgumentParser(description=__doc__.split('\n')[0])
    parser.add_argument('--folder', required=True, help='files to serve, as FOLDER/HOST/PATH')
    parser.add_argument('--update-db', required=True, help='the update database (SQLite) to offer')
    parser.add_argument('--program-version', required=True, help='the latest program version to announce')
    parser.add_argument('--port', type=int, default=0, help='0 picks a free port')
    args = parser.parse_args()
    server = http.server.ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
    server.folder, server.update_db, server.program_version = args.folder, args.update_db, args.program_version
    print('listening on %d' % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
