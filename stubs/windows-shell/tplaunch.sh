#!/usr/bin/env bash
# Start command for the launcher (008), as Windows would start it for a tplaunch: URL.
# Under Mono the System and CommonProgramFiles folders are empty, so the launcher's paths are
# relative to its working folder: this lays out its output folder the way Windows would
# (WindowsPowerShell\v1.0\powershell.exe, DalroTo\TPPowershellConsole.ps1) and puts the
# explorer.exe stand-in on PATH.
set -e
root=$(cd "$(dirname "$0")/../.." && pwd)
bin=$root/src/DalroTo.WebLauncher/bin/Debug
mkdir -p "$bin/WindowsPowerShell/v1.0"
ln -sf "$root/stubs/windows-shell/powershell.exe" "$bin/WindowsPowerShell/v1.0/powershell.exe"
cd "$bin"
PATH="$root/stubs/windows-shell:$PATH" MONO_IOMAP=all exec mono DalroTo.WebLauncher.exe "$@"
