#!/bin/sh
# Stands in for delay2start.cmd, the batch file beside the kiosk's program that it runs when it quits to
# restart (CheckUpdate.RestartGame): waits 3 seconds, then starts the program of this folder again in the
# same working folder, with the same input and output.
sleep 3
exec "$(dirname "$0")/GameCenter"
