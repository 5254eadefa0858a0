#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, for tests and runs where no SQL Server can be had.

Speaks TDS 7.4 (PRELOGIN without encryption, LOGIN7, SQL batches, RPC sp_executesql,
transaction begin/commit/rollback) on 127.0.0.1:PORT and keeps each database (the login's
Initial Catalog) in DATA_FOLDER/<name>.mdf, a SQLite file created from SCHEMA_SQL on first use,
in WAL mode so that, as under READ COMMITTED, a reader never holds up another connection's commit.
A pooled connection's reset rolls back a transaction that its last user left open.
The T-SQL that the program sends is rewritten where SQLite lacks it; sys.databases,
sys.master_files and BACKUP DATABASE answer about those files.

Usage: sqlserver.py PORT DATA_FOLDER SCHEMA_SQL
"""
import datetime, glob, os, re, socketserver, sqlite3, struct, sys, threading

PORT, DATA, SCHEMA = int(sys.argv[1]), sys.argv[2], sys.argv[3]
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
EPOCH = datetime.datetime(1900, 1, 1)
CREATING = threading.Lock()
STYLES = {'20': '%Y-%m-%d %H:%M:%S', '23': '%Y-%m-%d', '103': '%d/%m/%Y', '112': '%Y%m%d'}


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def done(status=0, count=0, kind=0xFD):
    return bytes([kind]) + struct.pack('<HHQ', status | (0x10 if count else 0), 0, count)


def error(message):
    body = struct.pack('<iBB', 50000, 1, 16) + struct.pack('<H', len(message)) + message.encode('utf-16-le')
    return token(0xAA, body + b_varchar('stub') + b_varchar('') + struct.pack('<i', 1))


def database_file(name):
    return os.path.join(DATA, name + '.mdf')


def open_database(name):
    path = database_file(name)
    with CREATING:
        create = not os.path.exists(path)
        conn = sqlite3.connect(path, timeout=30, isolation_level=None)
        if create:
            conn.execute('pragma journal_mode=wal')
            with open(SCHEMA) as f:
                ddl = re.sub(r'\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)', 'integer', f.read(), flags=re.I)
            ddl = re.sub(r'(n?varchar)\s*\((\d+|max)\)', r'\1 collate nocase', ddl, flags=re.I)
            conn.executescript(ddl)
    conn.execute("attach ':memory:' as sys")
    conn.execute('create table sys.databases (database_id integer, name text collate nocase)')
    conn.execute('create table sys.master_files (database_id integer, type_desc text collate nocase, physical_name text, size integer)')
    return conn


def refresh_sys(conn):
    conn.execute('delete from sys.databases')
    conn.execute('delete from sys.master_files')
    for i, path in enumerate(sorted(glob.glob(database_file('*'))), 1):
        name = os.path.basename(path)[:-4]
        conn.execute('insert into sys.databases values (?, ?)', (i, name))
        conn.execute('insert into sys.master_files values (?, ?, ?, ?)',
                     (i, 'ROWS', DATA + '\\' + name + '.mdf', (os.path.getsize(path) + 8191) // 8192))


def balanced(sql, start):
    """Index of the parenthesis that closes the one at start."""
    depth = 0
    for i in range(start, len(sql)):
        depth += {'(': 1, ')': -1}.get(sql[i], 0)
        if depth == 0:
            return i
    raise ValueError('unbalanced parentheses')


def top_level_split(text):
    parts, depth, last = [], 0, 0
    for i, c in enumerate(text):
        depth += {'(': 1, ')': -1}.get(c, 0)
        if c == ',' and depth == 0:
            parts.append(text[last:i])
            last = i + 1
    return parts + [text[last:]]


def translate(sql):
    """T-SQL as the program sends it, rewritten for SQLite."""
    literals = []

    def mask(m):
        literals.append(m.group(1))
        return '\x01%d\x01' % (len(literals) - 1)

    sql = re.sub(r"(?:\bN)?('(?:[^']|'')*')", mask, sql)
    sql = re.sub(r'with\s*\(\s*nolock\s*\)', '', sql, flags=re.I)
    sql = re.sub(r'getdate\s*\(\s*\)', "datetime('now','localtime')", sql, flags=re.I)
    while True:
        m = re.search(r'\bconvert\s*\(', sql, flags=re.I)
        if not m:
            break
        end = balanced(sql, m.end() - 1)
        kind, value, style = (top_level_split(sql[m.end():end]) + [''])[:3]
        size = re.search(r'\((\d+)\)', kind)
        converted = "strftime('%s', %s)" % (STYLES[style.strip()], value) if style.strip() else 'cast(%s as text)' % value
        sql = sql[:m.start()] + ('substr(%s, 1, %s)' % (converted, size.group(1)) if size else converted) + sql[end + 1:]
    while True:
        m = re.search(r'\bunion\s+all\s*\(', sql, flags=re.I)
        if not m:
            break
        end = balanced(sql, m.end() - 1)
        sql = sql[:m.start()] + ' union all ' + sql[m.end():end] + ' ' + sql[end + 1:]
    sql = re.sub(r'(\x01\d+\x01|as\s+n?varchar(?:\s*\(\d+\))?\s*\))\s*\+', r'\1 ||', sql, flags=re.I)
    sql = re.sub(r'\+(\s*\x01\d+\x01)', r'||\1', sql)
    return re.sub('\x01(\\d+)\x01', lambda m: literals[int(m.group(1))], sql)


def column_type(name, values, declared):
    declared = declared.get(name.lower(), '')
    values = [v for v in values if v is not None]
    for kind in ('bit', 'datetime', 'float', 'int'):
        if declared.startswith(kind):
            return kind
    if 'char' in declared or not values or any(isinstance(v, (str, bytes)) for v in values):
        return 'nvarchar'
    if all(isinstance(v, int) for v in values):
        return 'bigint' if any(abs(v) > 2 ** 31 - 1 for v in values) else 'int'
    return 'float'


TYPE_INFO = {'int': b'\x26\x04', 'bigint': b'\x26\x08', 'float': b'\x6d\x08', 'bit': b'\x68\x01',
             'datetime': b'\x6f\x08', 'nvarchar': b'\xe7\xff\xff' + COLLATION}


def encode(kind, value):
    if kind == 'nvarchar':
        if value is None:
            return b'\xff' * 8
        data = str(value).encode('utf-16-le')
        return struct.pack('<Q', len(data)) + (struct.pack('<I', len(data)) + data if data else b'') + b'\0\0\0\0'
    if value is None:
        return b'\0'
    if kind == 'datetime':
        moment = datetime.datetime.fromisoformat(str(value)) - EPOCH
        return b'\x08' + struct.pack('<iI', moment.days, round((moment.seconds + moment.microseconds / 1e6) * 300))
    return {'int': lambda v: b'\x04' + struct.pack('<i', int(v)), 'bigint': lambda v: b'\x08' + struct.pack('<q', int(v)),
            'float': lambda v: b'\x08' + struct.pack('<d', float(v)), 'bit': lambda v: b'\x01' + bytes([1 if v else 0])}[kind](value)


def result_set(cursor, declared):
    rows = cursor.fetchall()
    names = [d[0] for d in cursor.description]
    kinds = [column_type(n, [r[i] for r in rows], declared) for i, n in enumerate(names)]
    out = bytes([0x81]) + struct.pack('<H', len(names))
    for name, kind in zip(names, kinds):
        out += struct.pack('<IH', 0, 1) + TYPE_INFO[kind] + b_varchar(name)
    for row in rows:
        out += bytes([0xD1]) + b''.join(encode(k, v) for k, v in zip(kinds, row))
    return out, len(rows)


def read_value(buf, pos):
    kind = buf[pos]
    pos += 1
    if kind in (0x26, 0x68, 0x6D, 0x6F):
        size = buf[pos + 1]
        raw, pos = buf[pos + 2:pos + 2 + size], pos + 2 + size
        if not size:
            return None, pos
        if kind == 0x6F:
            days, ticks = struct.unpack('<iI', raw)
            return str(EPOCH + datetime.timedelta(days=days, seconds=ticks / 300)), pos
        if kind == 0x6D:
            return struct.unpack('<d' if size == 8 else '<f', raw)[0], pos
        return int.from_bytes(raw, 'little', signed=True), pos
    size = struct.unpack_from('<H', buf, pos)[0]
    pos += 2 + (5 if kind in (0xE7, 0xEF, 0xA7, 0xAF) else 0)
    if size == 0xFFFF:
        total = struct.unpack_from('<Q', buf, pos)[0]
        pos += 8
        if total == 0xFFFFFFFFFFFFFFFF:
            return None, pos
        raw = b''
        while True:
            chunk = struct.unpack_from('<I', buf, pos)[0]
            raw, pos = raw + buf[pos + 4:pos + 4 + chunk], pos + 4 + chunk
            if not chunk:
                break
    else:
        length = struct.unpack_from('<H', buf, pos)[0]
        if length == 0xFFFF:
            return None, pos + 2
        raw, pos = buf[pos + 2:pos + 2 + length], pos + 2 + length
    return (raw.decode('utf-16-le') if kind in (0xE7, 0xEF) else raw.decode('latin-1') if kind in (0xA7, 0xAF) else raw), pos


class Handler(socketserver.BaseRequestHandler):
    def receive(self):
        kind, payload = None, b''
        while True:
            header = self.read(8)
            if not header:
                return None, None
            kind = kind or header[0]
            if header[1] & 0x08 and self.conn and self.conn.in_transaction:
                self.conn.execute('rollback')
                self.explicit = False
            payload += self.read(struct.unpack('>H', header[2:4])[0] - 8)
            if header[1] & 1:
                return kind, payload

    def read(self, size):
        data = b''
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                return b''
            data += chunk
        return data

    def send(self, kind, payload):
        for start in range(0, max(len(payload), 1), 4088):
            chunk = payload[start:start + 4088]
            last = start + 4088 >= len(payload)
            self.request.sendall(struct.pack('>BBHHBB', kind, 1 if last else 0, len(chunk) + 8, 0, 1, 0) + chunk)

    def handle(self):
        self.conn = None
        self.explicit = False
        while True:
            kind, payload = self.receive()
            if kind is None:
                break
            if kind == 0x12:
                options = [(0, b'\x0f\x00\x07\xd0\x00\x00'), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
                offset, head, body = 5 * len(options) + 1, b'', b''
                for option, data in options:
                    head += struct.pack('>BHH', option, offset + len(body), len(data))
                    body += data
                self.send(0x04, head + b'\xff' + body)
            elif kind == 0x10:
                self.send(0x04, self.login(payload))
            elif kind == 0x0E:
                self.send(0x04, self.transaction(payload))
            elif kind in (0x01, 0x03):
                self.send(0x04, self.execute(kind, payload))
            elif kind == 0x06:
                self.send(0x04, done(0x20))
        if self.conn:
            self.conn.close()

    def login(self, payload):
        offset, length = struct.unpack_from('<HH', payload, 68)
        name = payload[offset:offset + 2 * length].decode('utf-16-le') or 'master'
        self.conn = open_database(name)
        self.declared = {}
        for (table,) in self.conn.execute("select name from sqlite_master where type='table'").fetchall():
            for column in self.conn.execute('pragma table_info([%s])' % table).fetchall():
                self.declared[column[1].lower()] = column[2].lower()
        return (token(0xE3, b'\x01' + b_varchar(name) + b_varchar('master'))
                + token(0xE3, b'\x07\x05' + COLLATION + b'\x00')
                + token(0xAD, b'\x01' + bytes([0x74, 0, 0, 4]) + b_varchar('stub') + b'\x01\x00\x00\x00')
                + done())

    def transaction(self, payload):
        request = struct.unpack_from('<H', payload, struct.unpack_from('<I', payload)[0])[0]
        descriptor = struct.pack('<Q', 1)
        try:
            self.explicit = request == 5
            if request == 5:
                self.conn.execute('begin')
                return token(0xE3, b'\x08\x08' + descriptor + b'\x00') + done()
            self.conn.execute('commit' if request == 7 else 'rollback')
            return token(0xE3, bytes([9 if request == 7 else 10]) + b'\x00\x08' + descriptor) + done()
        except sqlite3.Error as ex:
            return error(str(ex)) + done(0x02)

    def execute(self, kind, payload):
        pos = struct.unpack_from('<I', payload)[0]
        params = {}
        if kind == 0x01:
            sql = payload[pos:].decode('utf-16-le')
        else:
            pos += 4 if payload[pos:pos + 2] == b'\xff\xff' else 2 + 2 * struct.unpack_from('<H', payload, pos)[0]
            pos += 2
            values = []
            while pos < len(payload):
                name = payload[pos + 1:pos + 1 + 2 * payload[pos]].decode('utf-16-le')
                value, pos = read_value(payload, pos + 2 + 2 * payload[pos])
                values.append((name.lstrip('@'), value))
            sql = values[0][1]
            params = dict(values[2:])
        try:
            backup = re.match(r"\s*backup\s+database\s+\[?(\w+)\]?\s+to\s+disk\s*=\s*N?'((?:[^']|'')*)'", sql, flags=re.I)
            if backup:
                target = sqlite3.connect(backup.group(2).replace("''", "'"))
                source = sqlite3.connect(database_file(backup.group(1)))
                source.backup(target)
                source.close()
                target.close()
                out, count = b'', 0
            else:
                if re.search(r'\bsys\.', sql, flags=re.I):
                    refresh_sys(self.conn)
                cursor = self.conn.execute(translate(sql), params)
                out, count = result_set(cursor, self.declared) if cursor.description else (b'', max(cursor.rowcount, 0))
        except (sqlite3.Error, ValueError, KeyError) as ex:
            if self.conn.in_transaction and not self.explicit:
                self.conn.execute('rollback')
            return error(str(ex)) + (done(0x02) if kind == 0x01 else done(0x02, 0, 0xFE))
        if kind == 0x01:
            return out + done(0, count)
        return out + done(0, count, 0xFF) + b'\x79' + struct.pack('<i', 0) + done(0, 0, 0xFE)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == '__main__':
    os.makedirs(DATA, exist_ok=True)
    Server(('127.0.0.1', PORT), Handler).serve_forever()
