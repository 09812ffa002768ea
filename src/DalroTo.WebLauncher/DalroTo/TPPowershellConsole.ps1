# Console opened by the web launcher (tplaunch:powershell).
# The launcher runs from src/DalroTo.WebLauncher/bin/Debug with this script in DalroTo/ beside
# it; the module is the build output of src/DalroTo.PowerShell.
Import-Module "$PSScriptRoot/../../../../../src/DalroTo.PowerShell/bin/Debug/DalroTo.PowerShell.dll"
Write-Host "DalroTo PowerShell console"
