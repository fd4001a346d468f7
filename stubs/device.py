#!/usr/bin/env python3
"""Stand-in for the drone's flight controller, which is a device and is not rebuilt here.

python3 stubs/device.py LINK opens a pseudo-terminal, makes LINK a symlink to the end that the
host opens as its serial port, prints "ready LINK" and then takes lines on standard input:
  80 HEX...   telemetry payload, sent as a 0x80 frame every 100 ms from then on
  CC HEX...   one frame 55 AA CC len payload sum sum1 for any other command byte CC
  raw HEX...  these bytes exactly as given, once
  boot FILE   act as the YModem bootloader, write the file received to FILE
Every frame the host sends is printed as "got CC LEN HEX... ok" (or "bad checksum").
At end of input LINK is removed and the stand-in exits.
"""
import binascii
import os
import select
import sys
import time
import tty

ACK, NAK, EOT, C = b"\x06", b"\x15", 0x04, b"C"
BLOCK = 3 + 1024 + 2  # start byte, number, 255 - number, data, CRC high byte first


def frame(cmd, payload):
    """55 AA cmd len payload, then the running sum and the sum of running sums over cmd to payload."""
    body = bytes([cmd, len(payload)]) + payload
    total = total1 = 0
    for item in body:
        total = (total + item) & 0xFF
        total1 = (total1 + total) & 0xFF
    return b"\x55\xAA" + body + bytes([total, total1])


def hexs(data):
    return " ".join("%02X" % item for item in data)


class Device:
    def __init__(self, master):
        self.master = master
        self.telemetry = None
        self.boot = None
        self.pending = b""

    def send(self, data):
        try:
            os.write(self.master, data)
        except BlockingIOError:
            pass  # nobody reads the port: the bytes are lost, as on a serial line

    def command(self, line):
        words = line.split()
        if not words:
            return
        if words[0] == "boot":
            self.boot = {"file": " ".join(words[1:]), "started": False, "header": None,
                         "expected": 0, "eot": False, "data": bytearray()}
            return
        data = bytes.fromhex("".join(words[1:]))
        if words[0] == "raw":
            self.send(data)
        elif int(words[0], 16) == 0x80:
            self.telemetry = frame(0x80, data)
        else:
            self.send(frame(int(words[0], 16), data))

    def tick(self):
        """Every 100 ms: 'C' while the bootloader waits for its first block, else telemetry."""
        if self.boot:
            if not self.boot["started"]:
                self.send(C)
        elif self.telemetry:
            self.send(self.telemetry)

    def received(self, data):
        self.pending += data
        if self.boot:
            self.take_blocks()
        else:
            self.take_frames()

    def take_frames(self):
        while True:
            start = self.pending.find(b"\x55\xAA")
            if start < 0:
                self.pending = self.pending[-1:] if self.pending.endswith(b"\x55") else b""
                return
            self.pending = self.pending[start:]
            if len(self.pending) < 4 or len(self.pending) < self.pending[3] + 6:
                return
            got, self.pending = self.pending[:self.pending[3] + 6], self.pending[self.pending[3] + 6:]
            ok = frame(got[2], got[4:-2]) == got
            print("got", hexs(got[2:-2]), "ok" if ok else "bad checksum", flush=True)

    def take_blocks(self):
        boot = self.boot
        while self.pending:
            first = self.pending[0]
            if first == EOT and boot["header"]:
                boot["eot"] = True
                boot["expected"] = 0
                self.pending = self.pending[1:]
                self.send(ACK)
                continue
            if first not in (0x01, 0x02):
                self.pending = self.pending[1:]
                continue
            boot["started"] = True
            if len(self.pending) < BLOCK:
                return
            block, self.pending = self.pending[:BLOCK], self.pending[BLOCK:]
            number, data, crc = block[1], block[3:-2], block[-2] << 8 | block[-1]
            if block[2] != 0xFF - number or number != boot["expected"] or crc != binascii.crc_hqx(data, 0):
                self.send(NAK)
                continue
            if boot["header"] is None:
                name, size = data.split(b"\0")[:2]
                boot["header"] = (name.decode(), int(size))
                boot["expected"] = 1
                self.send(ACK + C)
            elif boot["eot"]:
                self.send(ACK)
                self.finish_boot()
                return
            else:
                boot["data"] += data
                boot["expected"] = (number + 1) & 0xFF
                self.send(ACK)

    def finish_boot(self):
        name, size = self.boot["header"]
        with open(self.boot["file"], "wb") as out:
            out.write(self.boot["data"][:size])
        print("received", name, size, flush=True)
        self.boot = None
        self.pending = b""


def main():
    link = sys.argv[1]
    master, slave = os.openpty()
    tty.setraw(master)
    tty.setraw(slave)
    os.set_blocking(master, False)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print("ready", link, flush=True)
    device = Device(master)
    lines = b""
    next_tick = time.monotonic()
    try:
        while True:
            ready, _, _ = select.select([0, master], [], [], max(0.0, next_tick - time.monotonic()))
            if master in ready:
                device.received(os.read(master, 4096))
            if 0 in ready:
                chunk = os.read(0, 4096)
                if not chunk:
                    break
                lines += chunk
                while b"\n" in lines:
                    line, lines = lines.split(b"\n", 1)
                    device.command(line.decode())
            if time.monotonic() >= next_tick:
                device.tick()
                next_tick = time.monotonic() + 0.1
    finally:
        os.remove(link)


if __name__ == "__main__":
    main()
