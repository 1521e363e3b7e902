' Installs and starts the MelteVia print-forwarding service (MelteVia/; MelteVia.exe beside this
' script) elevated and without a window; the desktop app runs it when the service is not running.
folder = CreateObject("Scripting.FileSystemObject").GetParentFolderName(WScript.ScriptFullName)
CreateObject("Shell.Application").ShellExecute "cmd.exe", "/c sc create MelteVia binPath= """ & folder & "\MelteVia.exe"" start= auto & sc start MelteVia", "", "runas", 0
