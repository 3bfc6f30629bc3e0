#!/usr/bin/env python3
# Stand-in scenery for the simulator install stand-in (stubs/sim): writes BGL scenery files in the
# record layout that the program's BGL readers (Bgl/*.cs) parse: the 56-byte file
# header, 20-byte section entries, 16-byte subsection entries, airport records (0x3C) with their
# name (0x19), runway (0x04), helipad (0x26), taxiway point (0x1A), parking (0x3D) and taxiway path
# (0x1C) records, and waypoint records (section 0x22) with their airway routes.
# The airports and waypoints come from a JSON data file (stubs/sim/scenery.json).
# Usage: make_bgl.py <data.json> <output folder>   (writes one .bgl file per entry of "files")
import json
import os
import struct
import sys


def lon_dword(lon):
    return int(round((lon + 180.0) * (1 << 30) / 480.0))


def lat_dword(lat):
    return int(round((90.0 - lat) * (1 << 30) / 360.0))


def ident_value(text):
    # base-38 digits, first character most significant: ' ' 0, '0'-'9' 2-11, 'A'-'Z' 12-37
    value = 0
    for ch in text.upper():
        if ch == ' ':
            d = 0
        elif ch.isdigit():
            d = 2 + ord(ch) - ord('0')
        else:
            d = 12 + ord(ch) - ord('A')
        value = value * 38 + d
    return value


def ident_dword(text, low_bits=0):
    # the ident sits above 5 low bits (the type of a waypoint reference, zero for an airport)
    return ((ident_value(text) << 5) | low_bits) & 0xFFFFFFFF


def record(rtype, body):
    return struct.pack('<hI', rtype, 6 + len(body)) + body


def runway_record(rw):
    number, designator = rw['number'], rw.get('designator', 0)
    body = struct.pack('<HBBBBII', rw.get('surface', 4), number, designator, 0, 0, 0, 0)
    body += struct.pack('<IIi', lon_dword(rw['lon']), lat_dword(rw['lat']), int(rw.get('alt_m', 0) * 1000))
    body += struct.pack('<ffff', rw['length_m'], rw['width_m'], rw['heading'], 300.0)
    body += struct.pack('<HBB', 0, 0, 0)  # marking flags (no shoulder bits: open), lights, pattern
    return record(0x04, body)


def helipad_record(hp):
    body = struct.pack('<BBI', 4, 0, 0xFFFFFFFF)
    body += struct.pack('<IIi', lon_dword(hp['lon']), lat_dword(hp['lat']), 0)
    body += struct.pack('<fff', hp.get('length_m', 20.0), hp.get('width_m', 20.0), hp.get('heading', 0.0))
    return record(0x26, body)


def taxipoints_record(points):
    body = struct.pack('<H', len(points))
    for p in points:
        body += struct.pack('<BBHII', p.get('type', 1), p.get('flag', 0), 0, lon_dword(p['lon']), lat_dword(p['lat']))
    return record(0x1A, body)


def parkings_record(parkings):
    body = struct.pack('<H', len(parkings))
    for p in parkings:
        codes = p.get('codes', [])
        type_data = (p['name'] & 63) | ((p['type'] & 15) << 8) | ((p['number'] & 4095) << 12) | (len(codes) << 24)
        tee = p.get('tee', [0.0, 0.0, 0.0, 0.0])
        body += struct.pack('<Iffffff', type_data, p['radius'], p['heading'], *tee)
        body += struct.pack('<II', lon_dword(p['lon']), lat_dword(p['lat']))
        for c in codes:
            body += c.encode('ascii')[:4].ljust(4, b'\0')
    return record(0x3D, body)


def paths_record(paths):
    body = struct.pack('<H', len(paths))
    for p in paths:
        # start, end (12 bits) with the runway designator above, type, runway number or name index
        body += struct.pack('<HHBBH', p['start'], p['end'] & 0xFFF, p['type'], p.get('rwnum', 0), 0)
        body += struct.pack('<ffI', p.get('width_m', 20.0), 0.0, 0)
    return record(0x1C, body)


def airport_record(ap):
    inner = record(0x19, ap['name'].encode('ascii') + b'\0' * (4 - len(ap['name']) % 4))
    for rw in ap.get('runways', []):
        inner += runway_record(rw)
    for hp in ap.get('helipads', []):
        inner += helipad_record(hp)
    if ap.get('taxipoints'):
        inner += taxipoints_record(ap['taxipoints'])
    if ap.get('parkings'):
        inner += parkings_record(ap['parkings'])
    if ap.get('paths'):
        inner += paths_record(ap['paths'])
    alt_mm = int(round(ap['alt_ft'] * 0.3048 * 1000))
    head = struct.pack('<BBBBBB', len(ap.get('runways', [])), 0, 0, 0, 0, len(ap.get('helipads', [])))
    head += struct.pack('<IIIIIi', lon_dword(ap['lon']), lat_dword(ap['lat']), alt_mm,
                        lon_dword(ap['lon']), lat_dword(ap['lat']), alt_mm)
    head += struct.pack('<fII', 0.0, ident_dword(ap['icao']), ident_dword(ap.get('region', '')))
    head += struct.pack('<IBBh', 0, 0, 0, 0)
    return struct.pack('<hI', 0x3C, 56 + len(inner)) + head + inner


def waypoint_records(waypoints, airways):
    # each airway is a list of waypoint names in order; a waypoint gets one route entry per airway
    by_name = {w['ident']: w for w in waypoints}
    routes = {w['ident']: [] for w in waypoints}
    for name, chain in airways.items():
        for i, ident in enumerate(chain):
            nxt = chain[i + 1] if i + 1 < len(chain) else None
            prv = chain[i - 1] if i > 0 else None
            routes[ident].append((name, nxt, prv))
    out = []
    for w in waypoints:
        body = struct.pack('<BBII', 1, len(routes[w['ident']]), lon_dword(w['lon']), lat_dword(w['lat']))
        body += struct.pack('<fII', 0.0, ident_dword(w['ident']), ident_dword(w.get('region', '')))
        for name, nxt, prv in routes[w['ident']]:
            body += struct.pack('<B', 2) + name.encode('ascii')[:8].ljust(8, b'\0')
            for ref in (nxt, prv):
                if ref is None:
                    body += struct.pack('<IIf', 0, 0, 0.0)
                else:
                    body += struct.pack('<IIf', ident_dword(ref, 1), ident_dword(by_name[ref].get('region', '')), 5000.0)
        out.append(record(0x22, body))
    return out


def bgl_file(airports, waypoints, airways):
    # sections: one airport section (0x03) and one waypoint section (0x22), one subsection each
    sections = []
    if airports:
        sections.append((0x03, [airport_record(a) for a in airports]))
    if waypoints:
        sections.append((0x22, waypoint_records(waypoints, airways)))
    header_size, section_size, sub_size = 56, 20, 16
    pos = header_size + section_size * len(sections)
    sub_offsets = []
    for _ in sections:
        sub_offsets.append(pos)
        pos += sub_size
    data_offsets = []
    for _, recs in sections:
        data_offsets.append(pos)
        pos += sum(len(r) for r in recs)
    out = struct.pack('<IIIIII', 0x19920201, header_size, 0, 0, 0x08051803, len(sections)) + struct.pack('<8I', *([0] * 8))
    for (stype, recs), so in zip(sections, sub_offsets):
        out += struct.pack('<IIIII', stype, 1, 1, so, sub_size)
    for (stype, recs), do in zip(sections, data_offsets):
        out += struct.pack('<IIII', 0, len(recs), do, sum(len(r) for r in recs))
    for _, recs in sections:
        out += b''.join(recs)
    return out


def main():
    if len(sys.argv) != 3:
        sys.exit('usage: make_bgl.py <data.json> <output folder>')
    with open(sys.argv[1]) as f:
        data = json.load(f)
    for entry in data['files']:
        path = os.path.join(sys.argv[2], entry['path'])
        os.makedirs(os.path.dirname(path), exist_ok=True)
        airports = [data['airports'][i] for i in entry.get('airports', [])]
        waypoints = data['waypoints'] if entry.get('waypoints') else []
        with open(path, 'wb') as f:
            f.write(bgl_file(airports, waypoints, data.get('airways', {})))


if __name__ == '__main__':
    main()
