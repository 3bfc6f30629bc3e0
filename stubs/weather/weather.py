#!/usr/bin/env python3
"""Stand-in for the aviation weather data server and for the web server whose Date header sets the
simulator clock (both are outside services this machine cannot reach). Listens on 127.0.0.1 only.

Usage: weather.py PORT DATAFILE [CLOCK]
  DATAFILE  JSON file of stations and their observations (stations.json beside this file); each
            observation is given by its age in minutes.
  CLOCK     optional start time of the server's clock, e.g. 2024-02-29T23:58:00Z; the clock runs on
            from it. Without it the clock is the machine's UTC clock.

Routes (GET):
  .../httpparam?dataSource=metars&requestType=retrieve&format=xml&radialDistance=R;LON,LAT&hoursBeforeNow=H
      the METARs of the stations within R statute miles of LON,LAT observed within the last H hours,
      newest first, in the XML of the data server (response/data/METAR). raw_text and
      observation_time are computed from the observation and the clock.
  any other path: a small page. Every answer carries the clock in its Date header.
It ends when the process that started it ends.
"""
import datetime
import email.utils
import json
import math
import os
import sys
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs
from xml.sax.saxutils import escape, quoteattr

EARTH_RADIUS_MI = 3958.76


def miles(lat1, lon1, lat2, lon2):
    """Great-circle distance in statute miles."""
    p1, p2 = math.radians(lat1), math.radians(lat2)
    dp, dl = p2 - p1, math.radians(lon2 - lon1)
    a = math.sin(dp / 2) ** 2 + math.cos(p1) * math.cos(p2) * math.sin(dl / 2) ** 2
    return 2 * EARTH_RADIUS_MI * math.asin(math.sqrt(a))


def temp_group(c):
    return ("M%02d" % -c) if c < 0 else "%02d" % c


def raw_text(st, ob, when):
    """The coded report: station, time, wind, visibility, weather, sky, temperature, pressure."""
    us = st["id"].startswith("K")
    parts = [st["id"], when.strftime("%d%H%MZ")]
    wind = "%03d%02d" % (ob["wind_dir"], ob["wind_kt"])
    if ob.get("gust_kt"):
        wind += "G%02d" % ob["gust_kt"]
    parts.append(wind + "KT")
    vis = ob["visibility_mi"]
    if us:
        parts.append(("%g" % vis) + "SM")
    else:
        parts.append("9999" if vis >= 6.21 else "%04d" % (round(vis * 1609.34 / 100) * 100))
    if ob.get("wx"):
        parts.append(ob["wx"])
    for cover, base in ob.get("sky", []):
        parts.append(cover if base is None else "%s%03d" % (cover, base // 100))
    parts.append(temp_group(ob["temp_c"]) + "/" + temp_group(ob["dewpoint_c"]))
    inhg = ob["altim_in_hg"]
    parts.append("A%04d" % round(inhg * 100) if us else "Q%04d" % round(inhg * 33.8639))
    return " ".join(parts)


def metar_xml(st, ob, when):
    e = []
    add = lambda tag, val: e.append("<%s>%s</%s>" % (tag, escape(str(val)), tag))
    add("raw_text", raw_text(st, ob, when))
    add("station_id", st["id"])
    add("observation_time", when.strftime("%Y-%m-%dT%H:%M:%SZ"))
    add("latitude", st["lat"])
    add("longitude", st["lon"])
    add("temp_c", "%.1f" % ob["temp_c"])
    add("dewpoint_c", "%.1f" % ob["dewpoint_c"])
    add("wind_dir_degrees", ob["wind_dir"])
    add("wind_speed_kt", ob["wind_kt"])
    if ob.get("gust_kt"):
        add("wind_gust_kt", ob["gust_kt"])
    add("visibility_statute_mi", "%.2f" % ob["visibility_mi"])
    add("altim_in_hg", "%.2f" % ob["altim_in_hg"])
    if ob.get("wx"):
        add("wx_string", ob["wx"])
    for cover, base in ob.get("sky", []):
        if base is None:
            e.append("<sky_condition sky_cover=%s />" % quoteattr(cover))
        else:
            e.append("<sky_condition sky_cover=%s cloud_base_ft_agl=\"%d\" />" % (quoteattr(cover), base))
    add("metar_type", "METAR")
    add("elevation_m", st["elevation_m"])
    return "<METAR>" + "".join(e) + "</METAR>"


class Handler(BaseHTTPRequestHandler):
    def date_time_string(self, timestamp=None):
        return email.utils.formatdate(self.server.now().timestamp(), usegmt=True)

    def do_GET(self):
        url = urlsplit(self.path)
        if url.path.rstrip("/").endswith("httpparam"):
            status, body, ctype = self.httpparam(parse_qs(url.query))
        else:
            status, body, ctype = 200, "<html><body>clock</body></html>", "text/html"
        data = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def httpparam(self, q):
        head = '<?xml version="1.0" encoding="UTF-8"?>\n<response version="1.2">'
        source = q.get("dataSource", [""])[0]
        try:
            radius, center = q["radialDistance"][0].split(";")
            lon, lat = (float(v) for v in center.split(","))
            radius = float(radius)
            hours = float(q["hoursBeforeNow"][0])
        except (KeyError, ValueError):
            return 200, head + "<errors><error>Invalid radialDistance or hoursBeforeNow</error></errors><data num_results=\"0\" /></response>", "text/xml"
        if source != "metars":
            return 200, head + "<errors><error>Invalid dataSource: %s</error></errors><data num_results=\"0\" /></response>" % escape(source), "text/xml"
        now = self.server.now()
        found = []
        for st in self.server.stations:
            if miles(lat, lon, st["lat"], st["lon"]) > radius:
                continue
            for ob in st["observations"]:
                if ob["age_min"] <= hours * 60:
                    when = (now - datetime.timedelta(minutes=ob["age_min"])).replace(second=0, microsecond=0)
                    found.append((when, st, ob))
        found.sort(key=lambda f: f[0], reverse=True)
        items = "".join(metar_xml(st, ob, when) for when, st, ob in found)
        return 200, head + "<errors /><warnings /><data num_results=\"%d\">%s</data></response>" % (len(found), items), "text/xml"

    def log_message(self, fmt, *args):
        sys.stderr.write("weather stand-in: " + (fmt % args) + "\n")


class Server(ThreadingHTTPServer):
    daemon_threads = True

    def __init__(self, port, stations, clock):
        super().__init__(("127.0.0.1", port), Handler)
        self.stations = stations
        self.offset = 0.0 if clock is None else clock.timestamp() - time.time()

    def now(self):
        return datetime.datetime.fromtimestamp(time.time() + self.offset, datetime.timezone.utc)


def main():
    if len(sys.argv) < 3:
        sys.exit(__doc__)
    with open(sys.argv[2], encoding="utf-8") as f:
        stations = json.load(f)["stations"]
    clock = None
    if len(sys.argv) > 3:
        clock = datetime.datetime.fromisoformat(sys.argv[3].replace("Z", "+00:00"))
    server = Server(int(sys.argv[1]), stations, clock)
    parent = os.getppid()

    def watch_parent():
        while os.getppid() == parent:
            time.sleep(1)
        server.shutdown()

    threading.Thread(target=watch_parent, daemon=True).start()
    server.serve_forever()


if __name__ == "__main__":
    main()
