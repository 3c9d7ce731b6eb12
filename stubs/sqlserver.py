#!/usr/bin/python3
"""STAND-IN for SQL Server: speaks TDS 7.4 (unencrypted) on 127.0.0.1:14330 to System.Data.SqlClient
and hands the SQL on to SQLite (Python's standard library).

Only what the program uses: PRELOGIN, LOGIN7 (user and password checked against
$STANDIN_SQL_USER / $STANDIN_SQL_PASSWORD, default SOLMEREN-Deploy / Standin-Pa55), SQL batches,
RPC sp_executesql with text and integer parameters, transaction manager requests (begin,
commit, rollback), result sets of text and integer columns, ERROR tokens. Each database is
$STANDIN_SERVERS/sql/<database>.sqlite, made at its first login from SelraRex/schema.sql.
T-SQL carried over: [name], @param, "IF @@ROWCOUNT=0 [Begin ... End]", @@IDENTITY, statements
back to back or joined by ';'. As in SQL Server, a failed statement fails alone and the batch goes on.
"""
import os
import re
import socketserver
import sqlite3
import struct
import threading

DATA = os.environ.get("STANDIN_SERVERS", "/tmp/standin-servers")
USER = os.environ.get("STANDIN_SQL_USER", "SOLMEREN-Deploy")
PASSWORD = os.environ.get("STANDIN_SQL_PASSWORD", "Standin-Pa55")
SCHEMA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "SelraRex", "schema.sql")
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS
lock = threading.Lock()


def ucs2(s):
    return s.encode("utf-16-le")


def b_varchar(s):
    return bytes([len(s)]) + ucs2(s)


def us_varchar(s):
    return struct.pack("<H", len(s)) + ucs2(s)


def done(status=0, count=None, token=0xFD):
    return bytes([token]) + struct.pack("<HHQ", status | (0x10 if count is not None else 0), 0xC1, count or 0)


def env_change(kind, new, old=b""):
    body = bytes([kind]) + new + old
    return b"\xE3" + struct.pack("<H", len(body)) + body


def error(number, message, cls=16, state=1):
    body = struct.pack("<iBB", number, state, cls) + us_varchar(message) + b_varchar("STANDIN") + b_varchar("") + struct.pack("<i", 1)
    return b"\xAA" + struct.pack("<H", len(body)) + body


# ---- the SQL ----
def database(name):
    path = os.path.join(DATA, "sql", re.sub(r"[^A-Za-z0-9_-]", "_", name or "master") + ".sqlite")
    with lock:
        if not os.path.exists(path):
            os.makedirs(os.path.dirname(path), exist_ok=True)
            db = sqlite3.connect(path)
            db.executescript(sqlite_ddl(open(SCHEMA).read()))
            db.commit()
            db.close()
    db = sqlite3.connect(path, isolation_level=None, check_same_thread=False, timeout=30)
    return db


def sqlite_ddl(tsql):
    """The schema's T-SQL DDL in SQLite's words."""
    tsql = re.sub(r"^\s*GO\s*$", ";", tsql, flags=re.M | re.I)
    tsql = re.sub(r"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY\b", "INTEGER PRIMARY KEY AUTOINCREMENT", tsql, flags=re.I)
    return re.sub(r"\bNVARCHAR\s*\(\s*MAX\s*\)", "TEXT", tsql, flags=re.I)


STATEMENT_START = re.compile(r"\b(UPDATE|INSERT|DELETE|IF|SELECT|BEGIN|END)\b", re.I)


def split_batch(sql):
    """Statements of a batch as (kind, text): kind 'if' opens a condition on @@ROWCOUNT, 'begin' and
    'end' its block, 'sql' a statement. Statements end at ';' or where the next one starts."""
    parts, current, depth, i = [], "", 0, 0
    in_insert = False

    def flush():
        nonlocal current
        if current.strip():
            parts.append(("sql", current.strip()))
        current = ""

    while i < len(sql):
        c = sql[i]
        if c == "'":
            j = i + 1
            while j < len(sql):
                if sql[j] == "'" and (j + 1 >= len(sql) or sql[j + 1] != "'"):
                    break
                j += 2 if sql[j] == "'" else 1
            current += sql[i:j + 1]
            i = j + 1
            continue
        if c == "[":
            j = sql.index("]", i)
            current += sql[i:j + 1]
            i = j + 1
            continue
        if c in "()":
            depth += 1 if c == "(" else -1
        if c == ";" and depth == 0:
            flush()
            in_insert = False
            i += 1
            continue
        m = STATEMENT_START.match(sql, i) if depth == 0 and (i == 0 or not (sql[i - 1].isalnum() or sql[i - 1] in "_@")) else None
        if m:
            word = m.group(1).upper()
            if word == "SELECT" and in_insert:  # INSERT ... SELECT ... FROM
                current += m.group(0)
                i = m.end()
                continue
            if word == "IF":
                flush()
                cond = re.match(r"IF\s+@@ROWCOUNT\s*=\s*0", sql[i:], re.I)
                parts.append(("if", ""))
                i += cond.end()
                in_insert = False
                continue
            if word in ("BEGIN", "END"):
                if word == "BEGIN" and re.match(r"BEGIN\s+TRAN", sql[i:], re.I):
                    current += m.group(0)
                    i = m.end()
                    continue
                flush()
                parts.append((word.lower(), ""))
                i = m.end()
                in_insert = False
                continue
            flush()
            in_insert = word == "INSERT"
        current += c if not m else m.group(0)
        i = m.end() if m else i + 1
    flush()
    return parts


class NoCaseParams(dict):
    def __missing__(self, key):
        for k, v in self.items():
            if k.lower() == key.lower():
                return v
        raise KeyError(key)


def duplicate_message(db, exc, sql):
    m = re.search(r"UNIQUE constraint failed: (\w+)\.(\w+)", str(exc))
    table = m.group(1) if m else "?"
    index = db.execute("SELECT name FROM sqlite_master WHERE type='index' AND tbl_name=?", (table,)).fetchone()
    return ("Cannot insert duplicate key row in object 'dbo.%s' with unique index '%s'. The duplicate key value is (%s)."
            % (table, index[0] if index else "?", m.group(2) if m else "?"))


def run_batch(db, sql, params, in_proc):
    """Runs a batch; returns the response tokens."""
    out = b""
    rowcount = 0
    parts = split_batch(sql)
    skip_depth = 0  # > 0 while inside a block whose condition failed
    pending_if = False
    i = 0
    while i < len(parts):
        kind, text = parts[i]
        i += 1
        if kind == "if":
            pending_if = True
            continue
        if kind == "begin":
            if skip_depth or (pending_if and rowcount != 0):
                skip_depth += 1
            pending_if = False
            continue
        if kind == "end":
            if skip_depth:
                skip_depth -= 1
            continue
        if skip_depth or (pending_if and rowcount != 0):
            pending_if = False
            continue
        pending_if = False
        text = re.sub(r"@@IDENTITY", "last_insert_rowid()", text, flags=re.I)
        text = re.sub(r"\bBEGIN\s+TRAN(SACTION)?\b", "BEGIN", text, flags=re.I)
        try:
            cur = db.execute(text, NoCaseParams(params) if params else ())
            if cur.description:
                rows = cur.fetchall()
                out += result_set(cur.description, rows)
                rowcount = len(rows)
            else:
                rowcount = cur.rowcount if cur.rowcount >= 0 else 0
            out += done(0x01, rowcount, 0xFF if in_proc else 0xFD)
        except sqlite3.IntegrityError as e:
            if "UNIQUE" in str(e):
                out += error(2601, duplicate_message(db, e, text), 14) + done(0x03, None, 0xFF if in_proc else 0xFD)
            else:
                out += error(547, str(e)) + done(0x03, None, 0xFF if in_proc else 0xFD)
            rowcount = 0
        except sqlite3.Error as e:
            out += error(50000, "%s: %s" % (e, text)) + done(0x03, None, 0xFF if in_proc else 0xFD)
            rowcount = 0
    return out


def result_set(description, rows):
    ints = [all(isinstance(r[c], int) for r in rows if r[c] is not None) and any(r[c] is not None for r in rows)
            for c in range(len(description))]
    meta = b"\x81" + struct.pack("<H", len(description))
    for c, d in enumerate(description):
        meta += struct.pack("<IH", 0, 0x09)  # user type, flags: nullable, updatable unknown
        meta += b"\x26\x08" if ints[c] else b"\xE7" + struct.pack("<H", 8000) + COLLATION
        meta += b_varchar(d[0])
    out = meta
    for r in rows:
        out += b"\xD1"
        for c, v in enumerate(r):
            if ints[c]:
                out += b"\x00" if v is None else b"\x08" + struct.pack("<q", v)
            elif v is None:
                out += b"\xFF\xFF"
            else:
                data = ucs2(str(v))[:8000]
                out += struct.pack("<H", len(data)) + data
    return out


# ---- TDS ----
def parse_value(buf, p):
    """A parameter's TYPE_INFO and value at p; returns (value, new p)."""
    t = buf[p]
    p += 1
    if t in (0x26, 0x68, 0x6D, 0x6E):  # INTN, BITN, FLTN, MONEYN
        size = buf[p]
        n = buf[p + 1]
        p += 2
        raw = buf[p:p + n]
        p += n
        if n == 0:
            return None, p
        if t == 0x6D:
            return struct.unpack("<d" if n == 8 else "<f", raw)[0], p
        return int.from_bytes(raw, "little", signed=True), p
    if t in (0x30, 0x34, 0x38, 0x7F, 0x32):  # fixed INT1, INT2, INT4, INT8, BIT
        n = {0x30: 1, 0x34: 2, 0x38: 4, 0x7F: 8, 0x32: 1}[t]
        return int.from_bytes(buf[p:p + n], "little", signed=t != 0x30), p + n
    if t in (0xE7, 0xEF, 0xA7, 0xAF):  # NVARCHAR, NCHAR, VARCHAR, CHAR
        maxlen = struct.unpack_from("<H", buf, p)[0]
        p += 2 + 5  # collation
        if maxlen == 0xFFFF:  # PLP
            total = struct.unpack_from("<Q", buf, p)[0]
            p += 8
            if total == 0xFFFFFFFFFFFFFFFF:
                return None, p
            data = b""
            while True:
                n = struct.unpack_from("<I", buf, p)[0]
                p += 4
                if n == 0:
                    break
                data += buf[p:p + n]
                p += n
        else:
            n = struct.unpack_from("<H", buf, p)[0]
            p += 2
            if n == 0xFFFF:
                return None, p
            data = buf[p:p + n]
            p += n
        return data.decode("utf-16-le" if t in (0xE7, 0xEF) else "latin-1"), p
    if t in (0x63, 0x23):  # NTEXT, TEXT: LONGLEN max length, collation, LONGLEN length, data
        p += 4 + 5
        n = struct.unpack_from("<I", buf, p)[0]
        p += 4
        if n == 0xFFFFFFFF:
            return None, p
        return buf[p:p + n].decode("utf-16-le" if t == 0x63 else "latin-1"), p + n
    raise ValueError("parameter type 0x%02x" % t)


def skip_headers(buf):
    return struct.unpack_from("<I", buf, 0)[0]


class Session(socketserver.BaseRequestHandler):
    def read_message(self):
        data, kind, status = b"", None, 0
        while not status & 0x01:
            head = self.recv_exact(8)
            if head is None:
                return None, None
            kind, status, length = head[0], head[1], struct.unpack(">H", head[2:4])[0]
            data += self.recv_exact(length - 8)
        return kind, data

    def recv_exact(self, n):
        buf = b""
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return buf

    def send(self, kind, payload, size=4096):
        chunks = [payload[i:i + size - 8] for i in range(0, len(payload), size - 8)] or [b""]
        for n, chunk in enumerate(chunks):
            last = n == len(chunks) - 1
            self.request.sendall(struct.pack(">BBHHBB", kind, 1 if last else 0, len(chunk) + 8, 0, (n + 1) % 256, 0) + chunk)

    def handle(self):
        self.db = None
        self.tran = 0
        while True:
            kind, data = self.read_message()
            if kind is None:
                break
            if kind == 0x12:
                self.prelogin()
            elif kind == 0x10:
                if not self.login(data):
                    break
            elif kind == 0x01:
                sql = data[skip_headers(data):].decode("utf-16-le")
                self.send(0x04, run_batch(self.db, sql, None, False) + done(0))
            elif kind == 0x03:
                self.rpc(data)
            elif kind == 0x0E:
                self.transaction(data)
            elif kind == 0x06:
                self.send(0x04, done(0x20))
        if self.db:
            self.db.close()

    def prelogin(self):
        options = [(0x00, bytes([15, 0, 0x07, 0xD0, 0, 0])), (0x01, b"\x02"), (0x02, b"\x00"), (0x03, b""), (0x04, b"\x00")]
        head_len = 5 * len(options) + 1
        head, body = b"", b""
        for token, value in options:
            head += struct.pack(">BHH", token, head_len + len(body), len(value))
            body += value
        self.send(0x04, head + b"\xFF" + body)

    def login(self, data):
        def field(offset):
            ib, cch = struct.unpack_from("<HH", data, offset)
            return data[ib:ib + 2 * cch]
        user = field(40).decode("utf-16-le")
        pw = bytes((((b ^ 0xA5) << 4) & 0xF0) | (((b ^ 0xA5) >> 4) & 0x0F) for b in field(44)).decode("utf-16-le")
        name = field(68).decode("utf-16-le")
        if user != USER or pw != PASSWORD:
            self.send(0x04, error(18456, "Login failed for user '%s'." % user, 14) + done(0x02))
            return False
        self.db = database(name)
        ack = bytes([1]) + bytes([0x74, 0, 0, 4]) + b_varchar("Microsoft SQL Server") + bytes([15, 0, 0x07, 0xD0])
        out = env_change(1, b_varchar(name or "master"), b_varchar("master"))
        out += env_change(7, bytes([5]) + COLLATION, b"\x00")
        out += env_change(4, b_varchar("4096"), b_varchar("4096"))
        out += b"\xAD" + struct.pack("<H", len(ack)) + ack + done(0)
        self.send(0x04, out)
        return True

    def rpc(self, data):
        p = skip_headers(data)
        name_len = struct.unpack_from("<H", data, p)[0]
        p += 2
        if name_len == 0xFFFF:
            proc = struct.unpack_from("<H", data, p)[0]
            p += 2
        else:
            proc = data[p:p + 2 * name_len].decode("utf-16-le")
            p += 2 * name_len
        p += 2  # option flags
        values = []
        while p < len(data):
            n = data[p]
            pname = data[p + 1:p + 1 + 2 * n].decode("utf-16-le")
            p += 1 + 2 * n + 1  # name, status flags
            value, p = parse_value(data, p)
            values.append((pname, value))
        if proc not in (10, "sp_executesql"):
            self.send(0x04, error(2812, "Could not find stored procedure '%s'." % proc) + done(0x02))
            return
        sql = values[0][1]
        params = {k.lstrip("@"): v for k, v in values[2:]}
        out = run_batch(self.db, sql, params, True)
        out += b"\x79" + struct.pack("<i", 0) + done(0, None, 0xFE)
        self.send(0x04, out)

    def transaction(self, data):
        p = skip_headers(data)
        request = struct.unpack_from("<H", data, p)[0]
        if request == 5:  # begin
            if not self.db.in_transaction:
                self.db.execute("BEGIN")
            self.tran += 1
            self.send(0x04, env_change(8, b"\x08" + struct.pack("<Q", self.tran), b"\x00") + done(0))
        elif request in (7, 8):  # commit, rollback
            if self.db.in_transaction:
                self.db.execute("COMMIT" if request == 7 else "ROLLBACK")
            self.send(0x04, env_change(9 if request == 7 else 10, b"\x00", b"\x08" + struct.pack("<Q", self.tran)) + done(0))
        else:
            self.send(0x04, done(0))


class Server(socketserver.ThreadingMixIn, socketserver.TCPServer):
    daemon_threads = True
    allow_reuse_address = True


if __name__ == "__main__":
    Server(("127.0.0.1", 14330), Session).serve_forever()
