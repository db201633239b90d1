#!/usr/bin/env python3
"""Stand-in instruments (devices) for the serial-port drivers: plays the instrument named on the
command line (e3631a, e3646a, it8510 or tp04310) on its end of a socat pty pair, the path given
after it. Every answer is computed from the commands received."""
import os
import sys
import termios
import tty

LOAD_OHMS = 1.0  # the fixed load resistor on every output of the power supplies


class PowerSupply:
    """E3631A (outputs named in APPL and MEAS) and E3646A (output chosen by INST)."""

    def __init__(self, limits):
        self.outputs = {name: {'volts': 0.0, 'amps': amps} for name, amps in limits.items()}
        self.chosen = next(iter(limits))
        self.on = False

    def output(self, words):
        if words and words[0].upper() in self.outputs:
            return words[0].upper(), words[1:]
        return self.chosen, words

    def measure(self, name, current):
        out = self.outputs[name]
        volts = out['volts'] if self.on else 0.0
        if not current:
            return volts
        amps = volts / LOAD_OHMS
        return max(-out['amps'], min(out['amps'], amps))

    def line(self, text):
        head, _, rest = text.strip().partition(' ')
        words = [w for w in rest.replace(',', ' ').split() if w]
        head = head.upper()
        if head in ('APPL', 'APPLY'):
            name, values = self.output(words)
            self.outputs[name]['volts'] = float(values[0])
            if len(values) > 1:
                self.outputs[name]['amps'] = float(values[1])
        elif head in ('INST', 'INST:SEL', 'INSTRUMENT') and words:
            self.chosen = words[0].upper()
        elif head in ('OUTP', 'OUTPUT') and words:
            self.on = words[0].upper() in ('ON', '1')
        elif head in ('MEAS?', 'MEAS:VOLT?', 'MEAS:CURR?'):
            name, _ = self.output(words)
            return '%+.8E\r\n' % self.measure(name, head == 'MEAS:CURR?')
        return None


class TemperatureController:
    """TP04310: SETN chooses the set point, SETP sets its temperature, TEMP? reads it back."""

    def __init__(self):
        self.setpoints = {}
        self.chosen = 0

    def line(self, text):
        head, _, rest = text.strip().partition(' ')
        head = head.upper()
        if head == 'SETN':
            self.chosen = int(rest)
        elif head == 'SETP':
            self.setpoints[self.chosen] = float(rest)
        elif head == 'TEMP?':
            return '%.1f\r\n' % self.setpoints.get(self.chosen, 25.0)
        return None


class ElectronicLoad:
    """IT8510: 26-byte frames AA, address, command, 22 data bytes, sum of the first 25 bytes."""

    def __init__(self):
        self.state = {}

    def frame(self, frame):
        address, command, data = frame[1], frame[2], frame[3:25]
        if sum(frame[:25]) % 256 != frame[25]:
            status = 0x90
        elif command == 0x20:
            self.state['remote'], status = data[0] == 1, 0x80
        elif command == 0x21:
            self.state['load'], status = data[0] == 1, 0x80
        elif command == 0x24:
            self.state['max_current'], status = int.from_bytes(data[0:4], 'little'), 0x80
        elif command == 0x2A:
            self.state['current'], status = int.from_bytes(data[0:4], 'little'), 0x80
        elif command == 0x32:
            self.state['transition'] = (int.from_bytes(data[0:4], 'little'), int.from_bytes(data[4:6], 'little'),
                                        int.from_bytes(data[6:10], 'little'), int.from_bytes(data[10:12], 'little'))
            status = 0x80
        elif command == 0x5D:
            self.state['mode'], status = data[0], 0x80
        else:
            status = 0xB0
        answer = bytes([0xAA, address, 0x12, status]) + bytes(21)
        return answer + bytes([sum(answer) % 256])


def main():
    kind, path = sys.argv[1], sys.argv[2]
    fd = os.open(path, os.O_RDWR | os.O_NOCTTY)
    tty.setraw(fd)
    attrs = termios.tcgetattr(fd)
    attrs[3] &= ~termios.ECHO
    termios.tcsetattr(fd, termios.TCSANOW, attrs)
    device = {'e3631a': lambda: PowerSupply({'P6V': 5.0, 'P25V': 1.0, 'N25V': 1.0}),
              'e3646a': lambda: PowerSupply({'OUT1': 5.0, 'OUT2': 1.0}),
              'tp04310': TemperatureController,
              'it8510': ElectronicLoad}[kind]()
    pending = b''
    while True:
        try:
            pending += os.read(fd, 256)
        except OSError:  # the pair is gone
            return
        if kind == 'it8510':
            while pending and pending[0] != 0xAA:
                pending = pending[1:]
            while len(pending) >= 26:
                os.write(fd, device.frame(pending[:26]))
                pending = pending[26:]
        else:
            while b'\n' in pending:
                text, pending = pending.split(b'\n', 1)
                answer = device.line(text.decode('ascii', 'replace'))
                if answer is not None:
                    os.write(fd, answer.encode('ascii'))


if __name__ == '__main__':
    main()
