#!/bin/sh
# Stand-in for Windows' format.com, found on PATH: "format.com X: /FS:FAT32 /V:label [/Q] /Y".
# The memory card here is the folder named like its drive in the working folder; formatting empties it.
# The switches are taken and have no effect.
find "$1" -mindepth 1 -delete && echo "Format of $1 complete."
