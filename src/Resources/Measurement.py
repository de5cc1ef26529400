"""Measures the distance between two points of a captured 640x480 frame.

Usage: Measurement.py FrameID row1 col1 row2 col2 [option]
The points are (row, column) in the frame. Prints one line: the distance in metres, or in
inches when the option is "Inch", written in five characters (1.234, 48.35), or an error text.
"""
import math
import sys

# How many metres one pixel of the 640x480 frame spans.
METRES_PER_PIXEL = 0.01
METRES_PER_INCH = 0.0254
ROWS, COLUMNS = 480, 640


def measure(argv):
    try:
        int(argv[0])
        row1, col1, row2, col2 = (float(a) for a in argv[1:5])
    except (IndexError, ValueError):
        return "Error: usage Measurement.py FrameID row1 col1 row2 col2 [option]"
    if not all(0 <= r < ROWS and 0 <= c < COLUMNS for r, c in ((row1, col1), (row2, col2))):
        return "Error: point outside the 640x480 frame"
    value = math.hypot(row2 - row1, col2 - col1) * METRES_PER_PIXEL
    if argv[5:6] == ["Inch"]:
        value /= METRES_PER_INCH
    for digits in (3, 2, 1, 0):
        text = "%.*f" % (digits, value)
        if len(text) <= 5:
            return text.rjust(5)
    return "Error: distance too large to show"


if __name__ == "__main__":
    print(measure(sys.argv[1:]))
