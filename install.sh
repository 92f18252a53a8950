#!/usr/bin/env bash
# Installs what building, testing and running the game needs on Debian 12 (x64 or arm64).
set -euo pipefail
cd "$(dirname "$0")"
sudo=$([ "$(id -u)" = 0 ] || echo sudo)

$sudo apt-get update -qq
$sudo env DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends \
    libsdl2-2.0-0 libopenal-dev libfreeimage-dev libfreetype-dev fontconfig fonts-dejavu-core \
    libassimp5 ffmpeg xvfb xauth xdotool x11-apps imagemagick

# The content builder runs mgcb-ffmpeg and mgcb-ffprobe to import sounds.
$sudo ln -sf /usr/bin/ffmpeg /usr/local/bin/mgcb-ffmpeg
$sudo ln -sf /usr/bin/ffprobe /usr/local/bin/mgcb-ffprobe

# The content builder's own libassimp needs a newer glibc than Debian 12 has: use Debian's.
dotnet tool restore
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
ln -sf "$(ls /usr/lib/*/libassimp.so.5 | head -n 1)" "${packages%/}/dotnet-mgcb/3.8.3/tools/net8.0/any/libassimp.so"
