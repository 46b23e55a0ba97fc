#!/bin/sh
# Example: lays out a stand-in game, patches its engine library with the preloader, then plays
# frames on the Unity stand-in until the example mod's notice has been shown.
set -e
here=$(cd "$(dirname "$0")" && pwd)
game=$(mktemp -d)
dotnet build "$here/InteractiveMod" -o "$game" -nologo -v q
dotnet build "$here/ExampleHost" -o "$game" -nologo -v q
mkdir -p "$game/Game_Data/Managed" "$game/ModData"
mv "$game/UnityEngine.dll" "$game/Game_Data/Managed/"
touch "$game/Game.exe"
# a background image (only a PNG header: 512x128) and the notice settings
printf '\211PNG\r\n\032\n\0\0\0\rIHDR\0\0\2\0\0\0\0\200' > "$game/ModData/notify.png"
echo '{"notifyParameters":[{"type":"default","imageFileName":"notify.png","showMessageDuration":2,"fontSize":30}]}' \
  > "$game/ModData/notify_settings.data"
cd "$game"
echo "== preloader in $game"
mono ExampleHost.exe preload
ls Game_Data/Managed
cat ModData/patcher_log.txt
echo "== game"
mono ExampleHost.exe
