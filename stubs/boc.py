#!/usr/bin/env python3
"""Stand-in for the Bank of China's English exchange-rate page,
http://www.boc.cn/sourcedb/whpj/enindex.html, which can't be reached from here.
Listens on 127.0.0.1:8081 as the HTTP proxy that the handler's WebClient goes
through (http_proxy) and answers the page with one table whose rows are read
from rates.csv beside this file at each request."""
import csv
import os
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit

RATES = os.path.join(os.path.dirname(os.path.abspath(__file__)), "rates.csv")
HEADERS = ["Currency Name", "Buying Rate", "Cash Buying Rate", "Selling Rate",
           "Cash Selling Rate", "Middle Rate", "Pub Time"]


def row(tag, cells):
    return "<tr>" + "".join("<%s>%s</%s>" % (tag, cell, tag) for cell in cells) + "</tr>\n"


class Page(BaseHTTPRequestHandler):
    def do_GET(self):
        if urlsplit(self.path).path != "/sourcedb/whpj/enindex.html":
            self.send_error(404)
            return
        with open(RATES, newline="", encoding="utf-8") as f:
            rows = [row("td", cells) for cells in csv.reader(f) if cells]
        body = ("<html><body><table>\n" + row("th", HEADERS) + "".join(rows)
                + "</table></body></html>\n").encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", 8081), Page).serve_forever()
