# Console opened by the web launcher (tplaunch:powershell).
Write-Host "DalroTo PowerShell console"
