# A stand-in for SQL Server, not SQL Server: it speaks enough TDS for SqlClient, takes any user
# and password, and runs each SQL batch on a SQLite file. python3 stubs/sqlserver.py PORT DBFILE
import socketserver, sqlite3, struct, sys

def text(value, size='B', unit=2):
    data = value.encode('utf-16-le')
    return struct.pack('<' + size, len(data) // unit) + data

def done(status=0, count=0):
    return struct.pack('<BHHQ', 0xFD, status, 0xC1, count)

def run(db, sql):
    try:
        cursor = db.execute(sql)
        rows = cursor.fetchall()
        db.commit()
    except sqlite3.Error as e:
        error = struct.pack('<iBB', 50000, 1, 16) + text(str(e), 'H') + b'\0\0' + struct.pack('<i', 1)
        return struct.pack('<BH', 0xAA, len(error)) + error + done(2)
    if not cursor.description:
        return done()
    reply = struct.pack('<BH', 0x81, len(cursor.description))
    for column in cursor.description:
        reply += struct.pack('<IHBH', 0, 1, 0xE7, 8000) + bytes([9, 4, 0xD0, 0, 0x34]) + text(column[0])
    for row in rows:
        reply += b'\xD1' + b''.join(b'\xFF\xFF' if v is None else text(str(v), 'H', 1) for v in row)
    return reply + done(0x10, len(rows))

class Handler(socketserver.StreamRequestHandler):
    def send(self, reply):
        for start in range(0, len(reply), 4000):
            part = reply[start:start + 4000]
            self.wfile.write(struct.pack('>BBHI', 4, start + 4000 >= len(reply), len(part) + 8, 0) + part)

    def handle(self):
        db, message = sqlite3.connect(sys.argv[2]), b''
        try:
            while True:
                kind, status, length = struct.unpack('>BBH4x', self.rfile.read(8))
                message += self.rfile.read(length - 8)
                if not status & 1:
                    continue
                if kind == 0x12:
                    self.send(bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2]))
                elif kind == 0x10:
                    ack = b'\x01\x74\x00\x00\x04' + text('sqlserver.py') + bytes(4)
                    self.send(struct.pack('<BH', 0xAD, len(ack)) + ack + done())
                elif kind == 0x01:
                    self.send(run(db, message[struct.unpack('<I', message[:4])[0]:].decode('utf-16-le')))
                message = b''
        except (struct.error, ConnectionError):
            pass

socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer.daemon_threads = True
socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
