#!/usr/bin/env python3
"""Stand-in for the RealTraffic feeder program (an outside program this machine lacks).

It connects to the program's TCP port (10747), reads the position lines the program sends,
  Qs121=<pitch>;<bank>;<heading>;<altitude*1000>;<IAS*1000>;<latitude rad>;<longitude rad>
and once a second sends, for every aircraft of its data file within RANGE nautical miles of the last
position read, one UDP datagram to the program's port (49003):
  AITFC,<hexid>,<lat>,<lon>,<alt ft>,<vs fpm>,<airborne 1/0>,<heading>,<speed kt>,<callsign>,<type>,<tail>,<from>,<to>,<unix time>
Each aircraft moves from its start position along its heading at its speed (great circle), its altitude
changing at its vertical speed (not below 0), from the moment the feeder starts. It retries the TCP
connection every half second until the program listens, and connects again when the program closes it.
Usage: feeder.py [TCPPORT [UDPPORT [DATAFILE [RANGE]]]]   (defaults 10747, 49003, aircraft.csv beside
this file, 100). Talks to 127.0.0.1 only.
"""
import csv, math, os, socket, sys, time

EARTH_NM = 3440.065
START = time.time()


def load(path):
    with open(path) as f:
        return [dict(hexid=r[0], lat=float(r[1]), lon=float(r[2]), alt=float(r[3]), vs=float(r[4]), hdg=float(r[5]),
                     spd=float(r[6]), cs=r[7], type=r[8], tail=r[9], frm=r[10], to=r[11])
                for r in csv.reader(line for line in f if line.strip() and not line.startswith('#'))]


def moved(lat, lon, course, dist_nm):
    d = dist_nm / EARTH_NM
    p1, l1, t = math.radians(lat), math.radians(lon), math.radians(course)
    p2 = math.asin(math.sin(p1) * math.cos(d) + math.cos(p1) * math.sin(d) * math.cos(t))
    l2 = l1 + math.atan2(math.sin(t) * math.sin(d) * math.cos(p1), math.cos(d) - math.sin(p1) * math.sin(p2))
    return math.degrees(p2), (math.degrees(l2) + 540) % 360 - 180


def distance_nm(lat1, lon1, lat2, lon2):
    p1, p2 = math.radians(lat1), math.radians(lat2)
    a = math.sin((p2 - p1) / 2) ** 2 + math.cos(p1) * math.cos(p2) * math.sin(math.radians(lon2 - lon1) / 2) ** 2
    return 2 * EARTH_NM * math.asin(math.sqrt(a))


def datagrams(aircraft, lat, lon, rng, now):
    t = now - START
    for a in aircraft:
        alat, alon = moved(a['lat'], a['lon'], a['hdg'], a['spd'] * t / 3600)
        if distance_nm(lat, lon, alat, alon) > rng:
            continue
        alt = max(0.0, a['alt'] + a['vs'] * t / 60)
        yield ('AITFC,%s,%.5f,%.5f,%.0f,%.0f,%d,%.0f,%.0f,%s,%s,%s,%s,%s,%d' % (
            a['hexid'], alat, alon, alt, a['vs'] if alt > 0 else 0, 1 if alt > 0 else 0, a['hdg'], a['spd'], a['cs'],
            a['type'], a['tail'], a['frm'], a['to'], int(now))).encode()


def parse_position(line):
    """Latitude and longitude in degrees from a Qs121= line, or None."""
    if not line.startswith('Qs121='):
        return None
    f = line[6:].split(';')
    try:
        return math.degrees(float(f[5])), math.degrees(float(f[6]))
    except (IndexError, ValueError):
        return None


def main():
    tcp_port = int(sys.argv[1]) if len(sys.argv) > 1 else 10747
    udp_port = int(sys.argv[2]) if len(sys.argv) > 2 else 49003
    here = os.path.dirname(os.path.abspath(__file__))
    aircraft = load(sys.argv[3] if len(sys.argv) > 3 else os.path.join(here, 'aircraft.csv'))
    rng = float(sys.argv[4]) if len(sys.argv) > 4 else 100.0
    udp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    while True:
        try:
            conn = socket.create_connection(('127.0.0.1', tcp_port), timeout=2)
        except OSError:
            time.sleep(0.5)
            continue
        print('feeder connected to 127.0.0.1:%d' % tcp_port, flush=True)
        conn.settimeout(0.2)
        buf, pos, last_sent = b'', None, 0.0
        while True:
            try:
                chunk = conn.recv(4096)
                if not chunk:
                    break
                buf += chunk
                while b'\n' in buf:
                    line, buf = buf.split(b'\n', 1)
                    pos = parse_position(line.decode('utf-8', 'replace').strip()) or pos
            except socket.timeout:
                pass
            except OSError:
                break
            now = time.time()
            if pos and now - last_sent >= 1:
                last_sent = now
                for d in datagrams(aircraft, pos[0], pos[1], rng, now):
                    udp.sendto(d, ('127.0.0.1', udp_port))
        conn.close()
        print('feeder disconnected', flush=True)


if __name__ == '__main__':
    main()
