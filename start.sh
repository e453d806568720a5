#!/usr/bin/env bash
# Starts the game: builds the game-server stand-in and the player stand-in, starts the server on a
# free local port and runs the player against it (GAME_SERVER_URL).
#
#   ./start.sh [seconds]     seconds of play (none or 0: until the game quits)
#
# Runs under .run/ (git-ignored): server-data/ (the server's saves), server.log, player/ (the
# player's persistentData and streamingAssets) and player.log (the game's log, also shown here).
# Lines typed on standard input go to the game ("tap ObjectName", "back").
set -euo pipefail
cd "$(dirname "$0")"
seconds=${1:-0}
run=.run
mkdir -p "$run"

dotnet build stubs/GameServer/GameServer.csproj -nologo -v q -clp:ErrorsOnly
dotnet build stubs/Player/Player.csproj -nologo -v q -clp:ErrorsOnly

port=
for _ in $(seq 1 100); do
  p=$((20000 + RANDOM % 40000))
  if ! (exec 3<>"/dev/tcp/127.0.0.1/$p") 2>/dev/null; then port=$p; break; fi
done
[ -n "$port" ] || { echo "no free local port found" >&2; exit 1; }

dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll "$port" "$run/server-data" >"$run/server.log" 2>&1 &
server=$!
trap 'kill "$server" 2>/dev/null || true' EXIT
for _ in $(seq 1 300); do
  grep -q "listening" "$run/server.log" 2>/dev/null && break
  kill -0 "$server" 2>/dev/null || { cat "$run/server.log" >&2; exit 1; }
  sleep 0.1
done
grep -q "listening" "$run/server.log" || { echo "the game server did not start" >&2; exit 1; }
echo "game server stand-in on http://127.0.0.1:$port (log: $run/server.log)"

GAME_SERVER_URL="http://127.0.0.1:$port" dotnet stubs/Player/bin/Debug/net10.0/Player.dll "$seconds" "$run/player" 2>&1 | tee "$run/player.log"
