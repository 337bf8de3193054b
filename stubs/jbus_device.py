#!/usr/bin/env python3
"""Stand-in for the plant's JBUS (Modbus RTU) devices: inverters, temperature and sunlight sensors.

Answers function-3 (read holding registers) requests for the slave IDs of a register map, with a
correct CRC, over TCP (as the RJ45 converter does) and/or over a serial device such as one end of a
socat pseudo-terminal pair. Slave IDs missing from the map stay silent; frames it cannot parse are
dropped. The map is a JSON file {"<slave id>": {"<register>": value, ...}, ...} (registers in
decimal or 0x hex, 16-bit values) and is read again whenever it changes, so values can be changed
while it runs.

    jbus_device.py MAP.json [--tcp PORT] [--host 127.0.0.1] [--serial /dev/pts/N]
"""
import argparse, json, os, socketserver, struct, sys, threading

def crc16(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc

class RegisterMap:
    def __init__(self, path):
        self.path, self.stamp, self.slaves = path, None, {}

    def get(self):
        stamp = os.stat(self.path).st_mtime_ns
        if stamp != self.stamp:
            with open(self.path) as f:
                raw = json.load(f)
            self.slaves = {int(k): {int(r, 0): int(v) & 0xFFFF for r, v in regs.items()} for k, regs in raw.items()}
            self.stamp = stamp
        return self.slaves

def answer(frame, registers):
    """The reply to one 8-byte request, or None when it is not for a mapped slave."""
    slave, func, start, count = struct.unpack(">BBHH", frame[:6])
    regs = registers.get().get(slave)
    if regs is None or func != 3:
        return None
    body = bytes([slave, 3, count * 2]) + b"".join(struct.pack(">H", regs.get(start + i, 0)) for i in range(count))
    return body + struct.pack("<H", crc16(body))

def take_frames(buffer):
    """Splits complete, valid requests off the buffer; junk before them is dropped."""
    frames = []
    while len(buffer) >= 8:
        candidate = bytes(buffer[:8])
        if candidate[1] == 3 and struct.unpack("<H", candidate[6:])[0] == crc16(candidate[:6]):
            frames.append(candidate)
            del buffer[:8]
        else:
            del buffer[0]
    return frames

def pump(read, write, registers):
    """Answers the requests that read() brings until it brings nothing."""
    buffer = bytearray()
    while True:
        data = read()
        if not data:
            return
        buffer += data
        for frame in take_frames(buffer):
            reply = answer(frame, registers)
            if reply:
                write(reply)

def serve_serial(path, registers):
    fd = os.open(path, os.O_RDWR | os.O_NOCTTY)
    try:
        import tty
        tty.setraw(fd)
    except Exception:
        pass
    pump(lambda: os.read(fd, 256), lambda reply: os.write(fd, reply), registers)

def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("map")
    parser.add_argument("--tcp", type=int)
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--serial")
    args = parser.parse_args()
    registers = RegisterMap(args.map)

    class Handler(socketserver.BaseRequestHandler):
        def handle(self):
            pump(lambda: self.request.recv(256), self.request.sendall, registers)

    if args.serial:
        threading.Thread(target=serve_serial, args=(args.serial, registers), daemon=True).start()
    if args.tcp:
        socketserver.ThreadingTCPServer.allow_reuse_address = True
        socketserver.ThreadingTCPServer.daemon_threads = True
        with socketserver.ThreadingTCPServer((args.host, args.tcp), Handler) as server:
            print("JBUS device stand-in on %s:%d" % (args.host, args.tcp), flush=True)
            server.serve_forever()
    elif args.serial:
        threading.Event().wait()

if __name__ == "__main__":
    main()
