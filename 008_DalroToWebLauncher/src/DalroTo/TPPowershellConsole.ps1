# Console opened by the web launcher (tplaunch:powershell).
# The launcher runs from 008_DalroToWebLauncher/src/bin/Debug with this script in DalroTo/ beside
# it; the module is the build output of 009_DalroToPowerShell.
Import-Module "$PSScriptRoot/../../../../../009_DalroToPowerShell/src/bin/Debug/DalroTo.PowerShell.dll"
Write-Host "DalroTo PowerShell console"
