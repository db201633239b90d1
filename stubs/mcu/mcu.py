#!/usr/bin/env python3
"""Stand-in for the MCU that TCPIP talks to (a device): listens on 127.0.0.1 at the port given on
the command line and answers each frame (two bytes of length, then the data) with a frame of the
same form holding the data it received. One frame per connection."""
import socket
import sys


def read(conn, count):
    data = b''
    while len(data) < count:
        part = conn.recv(count - len(data))
        if not part:
            break
        data += part
    return data


def main():
    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(('127.0.0.1', int(sys.argv[1])))
    server.listen(5)
    while True:
        conn, _ = server.accept()
        with conn:
            head = read(conn, 2)
            if len(head) == 2:
                data = read(conn, int.from_bytes(head, 'big'))
                conn.sendall(len(data).to_bytes(2, 'big') + data)


if __name__ == '__main__':
    main()
