#!/usr/bin/env python3
"""Stand-in for the route-finder web site the program's RouteFinderBrowserClient uses (the real
site is outside this machine). HTTP on 127.0.0.1 only, Python 3 standard library only.

Usage: routefinder.py PORT [AIRWAY-DATA-FILE]   (default data file: airways.txt beside this script)

GET  <any path>             the start page: the route form with the fields the client fills and
                            scrapes (id1, id2, minalt, maxalt, usesid, usestar, the hidden session
                            key k and the AIRAC cycle select dbid).
POST .../autoroute_rtx.php  form fields id1 (from), id2 (to): computes the shortest route along the
                            airways of the data file (Dijkstra over great-circle distances; each
                            airport joins the airways at its three nearest fixes) and answers it as
                            a <pre> table under the header "Name/Remarks", one row per point:
                            ident, airway, track, leg distance, latitude, longitude, name.
An unknown airport or no connection gives a page without the table.
"""
import datetime
import heapq
import math
import os
import random
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

EARTH_NM = 3440.065


def load(path):
    airports, fixes, airways = {}, {}, {}
    with open(path, encoding="utf-8") as f:
        for line in f:
            p = line.split()
            if not p or p[0].startswith("#"):
                continue
            if p[0] == "APT":
                airports[p[1].upper()] = (float(p[2]), float(p[3]), p[4] if len(p) > 4 else p[1])
            elif p[0] == "FIX":
                fixes[p[1].upper()] = (float(p[2]), float(p[3]))
            elif p[0] == "AWY":
                airways[p[1].upper()] = [x.upper() for x in p[2:]]
    return airports, fixes, airways


def distance(a, b):
    la1, lo1, la2, lo2 = map(math.radians, (a[0], a[1], b[0], b[1]))
    h = math.sin((la2 - la1) / 2) ** 2 + math.cos(la1) * math.cos(la2) * math.sin((lo2 - lo1) / 2) ** 2
    return 2 * EARTH_NM * math.asin(math.sqrt(h))


def track(a, b):
    la1, lo1, la2, lo2 = map(math.radians, (a[0], a[1], b[0], b[1]))
    y = math.sin(lo2 - lo1) * math.cos(la2)
    x = math.cos(la1) * math.sin(la2) - math.sin(la1) * math.cos(la2) * math.cos(lo2 - lo1)
    return (math.degrees(math.atan2(y, x)) + 360) % 360


def route(data, dep, arr):
    """Shortest path dep -> arr as a list of (ident, airway, (lat, lon), name), or None."""
    airports, fixes, airways = data
    if dep not in airports or arr not in airports:
        return None
    pos = dict(fixes)
    pos[dep] = airports[dep][:2]
    pos[arr] = airports[arr][:2]
    edges = {}

    def link(a, b, via):
        d = distance(pos[a], pos[b])
        edges.setdefault(a, []).append((b, via, d))
        edges.setdefault(b, []).append((a, via, d))

    for name, chain in airways.items():
        for a, b in zip(chain, chain[1:]):
            link(a, b, name)
    for apt, via in ((dep, "SID"), (arr, "STAR")):
        for fix in sorted(fixes, key=lambda f: distance(pos[apt], fixes[f]))[:3]:
            link(apt, fix, via)
    best, prev, todo = {dep: 0.0}, {}, [(0.0, dep)]
    while todo:
        d, n = heapq.heappop(todo)
        if n == arr:
            break
        if d > best[n]:
            continue
        for m, via, w in edges.get(n, []):
            if m in (dep, arr) and m != arr:
                continue
            if d + w < best.get(m, float("inf")):
                best[m] = d + w
                prev[m] = (n, via)
                heapq.heappush(todo, (d + w, m))
    if arr not in prev:
        return None
    out, n = [], arr
    while n != dep:
        p, via = prev[n]
        out.append((n, via))
        n = p
    out.append((dep, ""))
    out.reverse()
    return [(n, via, pos[n], airports[n][2] if n in airports else n) for n, via in out]


def dms(value, pos, neg, width):
    h = pos if value >= 0 else neg
    v = abs(value)
    s = int(round(v * 3600))
    return "%s%0*d&deg;%02d'%02d\"" % (h, width, s // 3600, (s // 60) % 60, s % 60)


def airac_cycle(day):
    # cycles of 28 days; cycle 2001 began on 2020-01-02
    start = datetime.date(2020, 1, 2)
    n = (day - start).days // 28
    year, first = 2020, start
    while True:
        nxt = datetime.date(year + 1, 1, 1)
        count = ((nxt - first).days + 27) // 28
        if n < count:
            return "%02d%02d" % (year % 100, n + 1)
        n -= count
        first = first + datetime.timedelta(days=28 * count)
        year += 1


class Handler(BaseHTTPRequestHandler):
    data = None

    def send_page(self, body):
        raw = body.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(raw)))
        self.end_headers()
        self.wfile.write(raw)

    def do_GET(self):
        key = random.randint(100000000, 999999999)
        cycle = airac_cycle(datetime.date.today())
        self.send_page(
            "<html><head><title>Route finder</title></head><body>\n"
            "<form method=post action=autoroute_rtx.php>\n"
            "<table><tr><td>From <input id=id1 name=id1 value=\"\"></td>"
            "<td>To <input id=id2 name=id2 value=\"\"></td></tr>\n"
            "<tr><td>Min <input id=minalt name=minalt value=FL330></td>"
            "<td>Max <input id=maxalt name=maxalt value=FL330></td></tr>\n"
            "<tr><td><input type=checkbox id=usesid name=usesid value=Y checked> SID</td>"
            "<td><input type=checkbox id=usestar name=usestar value=Y checked> STAR</td></tr>\n"
            "<tr><td><input type=hidden value=%d name=k></td>"
            "<td><select name=dbid><option selected value=%s>AIRAC %s</option></select></td></tr>\n"
            "</table><input type=submit value=\"Find route\"></form>\n</body></html>\n" % (key, cycle, cycle))

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        form = urllib.parse.parse_qs(self.rfile.read(length).decode("latin-1"))
        dep = (form.get("id1", [""])[0]).strip().upper()
        arr = (form.get("id2", [""])[0]).strip().upper()
        if not self.path.rstrip("/").endswith("autoroute_rtx.php"):
            self.send_error(404)
            return
        pts = route(self.data, dep, arr)
        if pts is None:
            self.send_page("<html><body><p>No route found from %s to %s.</p></body></html>\n" % (dep, arr))
            return
        rows, total = [], 0.0
        for i, (ident, via, p, name) in enumerate(pts):
            leg = distance(pts[i - 1][2], p) if i else 0.0
            trk = track(pts[i - 1][2], p) if i else 0.0
            total += leg
            rows.append("%-6s %-5s %03d %4d %s %s %s" % (ident, via or "-", round(trk) % 360, round(leg),
                                                        dms(p[0], "N", "S", 2), dms(p[1], "E", "W", 3), name.replace(" ", "_")))
        self.send_page(
            "<html><head><title>Route %s - %s</title></head><body>\n<pre>\n"
            "ID     AWY   TRK DIST Coords                     Name/Remarks\n%s\n</pre>\n"
            "<pre>Total distance %d nm</pre>\n</body></html>\n" % (dep, arr, "\n".join(rows), round(total)))

    def log_message(self, fmt, *args):
        pass


def main():
    port = int(sys.argv[1])
    path = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "airways.txt")
    Handler.data = load(path)
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()


if __name__ == "__main__":
    main()
