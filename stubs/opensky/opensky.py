#!/usr/bin/env python3
"""Stand-in for the OpenSky Network REST service (the real one is outside this machine).

Answers the two requests the program makes, computed from a data file of aircraft it holds:
  GET /api/states/all
      {"time": now, "states": [[icao24, callsign, origin_country, time_position, last_contact,
        longitude, latitude, baro_altitude, on_ground, velocity, true_track, vertical_rate, sensors,
        geo_altitude, squawk, spi, position_source], ...]}
      (a callsign the data file leaves empty is null; "states" is null when it holds no aircraft). Each aircraft of the data file moves from its start position along its track at its velocity
      (great circle), its altitude changing at its vertical rate (not below 0), from the moment this
      stand-in starts.
  GET /api/flights/aircraft?icao24=<hex>&begin=<unix>&end=<unix>
      [{"icao24", "firstSeen", "estDepartureAirport", "lastSeen", "estArrivalAirport", "callsign",
        "estDepartureAirportHorizDistance", ...}] for the aircraft's one flight (seen since an hour
      before this stand-in started, until now) when it overlaps begin..end; 404 when there is none,
      400 without icao24, begin and end.
Usage: opensky.py PORT [DATAFILE]   (DATAFILE default: aircraft.csv beside this file)
Listens on 127.0.0.1 only.
"""
import csv, json, math, os, sys, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

EARTH_M = 6371008.8
START = time.time()


def load(path):
    rows = []
    with open(path) as f:
        for r in csv.reader(line for line in f if line.strip() and not line.startswith('#')):
            rows.append(dict(icao24=r[0], callsign=r[1], country=r[2], lat=float(r[3]), lon=float(r[4]),
                             alt=float(r[5]), on_ground=r[6].strip().lower() == 'true', velocity=float(r[7]),
                             track=float(r[8]), vrate=float(r[9]), dep=r[10] or None, arr=r[11] or None,
                             squawk=r[12] or None))
    return rows


def moved(lat, lon, track, dist_m):
    """Point dist_m metres from lat/lon along the initial course track (degrees), great circle."""
    d = dist_m / EARTH_M
    p1, l1, t = math.radians(lat), math.radians(lon), math.radians(track)
    p2 = math.asin(math.sin(p1) * math.cos(d) + math.cos(p1) * math.sin(d) * math.cos(t))
    l2 = l1 + math.atan2(math.sin(t) * math.sin(d) * math.cos(p1), math.cos(d) - math.sin(p1) * math.sin(p2))
    return math.degrees(p2), (math.degrees(l2) + 540) % 360 - 180


def state(a, now):
    t = now - START
    lat, lon = moved(a['lat'], a['lon'], a['track'], a['velocity'] * t)
    alt = max(0.0, a['alt'] + a['vrate'] * t)
    on_ground = a['on_ground'] or alt == 0
    ts = int(now)
    return [a['icao24'], a['callsign'].ljust(8) if a['callsign'] else None, a['country'], ts, ts, round(lon, 4), round(lat, 4),
            None if on_ground else round(alt, 2), on_ground, round(a['velocity'], 2), round(a['track'], 2),
            None if on_ground else round(a['vrate'], 2), None, None if on_ground else round(alt + 30, 2),
            a['squawk'], False, 0]


class Handler(BaseHTTPRequestHandler):
    def send(self, code, body):
        data = json.dumps(body).encode()
        self.send_response(code)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlparse(self.path)
        now = time.time()
        if url.path == '/api/states/all':
            return self.send(200, {'time': int(now), 'states': [state(a, now) for a in self.server.aircraft] or None})
        if url.path == '/api/flights/aircraft':
            q = parse_qs(url.query)
            try:
                icao24, begin, end = q['icao24'][0].lower(), int(q['begin'][0]), int(q['end'][0])
            except (KeyError, ValueError):
                return self.send(400, {'error': 'icao24, begin and end are needed'})
            first, last = int(START) - 3600, int(now)
            flights = [{'icao24': a['icao24'], 'firstSeen': first, 'estDepartureAirport': a['dep'], 'lastSeen': last,
                        'estArrivalAirport': a['arr'], 'callsign': a['callsign'].ljust(8) if a['callsign'] else None,
                        'estDepartureAirportHorizDistance': 900, 'estDepartureAirportVertDistance': 20,
                        'estArrivalAirportHorizDistance': None, 'estArrivalAirportVertDistance': None,
                        'departureAirportCandidatesCount': 1, 'arrivalAirportCandidatesCount': 0}
                       for a in self.server.aircraft if a['icao24'] == icao24 and first <= end and last >= begin]
            return self.send(200, flights) if flights else self.send(404, {'error': 'no flights'})
        self.send(404, {'error': 'not found'})

    def log_message(self, *args):
        pass


if __name__ == '__main__':
    port = int(sys.argv[1])
    path = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), 'aircraft.csv')
    server = ThreadingHTTPServer(('127.0.0.1', port), Handler)
    server.aircraft = load(path)
    print('OpenSky stand-in on 127.0.0.1:%d with %d aircraft' % (server.server_address[1], len(server.aircraft)), flush=True)
    server.serve_forever()
