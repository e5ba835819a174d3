#!/usr/bin/env python3
"""Stand-in for the DWA100 board, for machines with no serial hardware.

Usage: dwa100_device.py LINK. Opens a pty in raw mode, links its name at LINK and answers
the board's protocol on it: a command is 5 bytes whose sum is 0 mod 256 (others are ignored).
ONnn/OFnn switch output nn (01-15), ON**/OF** all 15, ONAL/OFAL the buzzer (bit 0x8000);
each is answered OK and a check byte. STA? is answered ST, the status high byte, low byte and
a check byte; VER? is answered V, the three chars of VERSION and a check byte.
"""
import os, pty, sys, tty

VERSION = b'1.0'


def frame(body):
    return body + bytes([-sum(body) & 255])


def main(link):
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print('DWA100 ready at', link, flush=True)
    status, buf = 0, b''
    while True:
        buf += os.read(master, 64)
        while len(buf) >= 5:
            cmd, buf = buf[:5], buf[5:]
            if sum(cmd) & 255:
                buf = cmd[1:] + buf
                continue
            tag, arg = cmd[:2], cmd[2:4]
            if cmd[:4] == b'STA?':
                os.write(master, frame(b'ST' + status.to_bytes(2, 'big')))
            elif cmd[:4] == b'VER?':
                os.write(master, frame(b'V' + VERSION))
            elif tag in (b'ON', b'OF'):
                if arg == b'**':
                    bits = 0x7FFF
                elif arg == b'AL':
                    bits = 0x8000
                elif arg.isdigit() and 1 <= int(arg) <= 15:
                    bits = 1 << int(arg) - 1
                else:
                    continue
                status = status | bits if tag == b'ON' else status & ~bits
                os.write(master, frame(b'OK'))


if __name__ == '__main__':
    main(sys.argv[1])
