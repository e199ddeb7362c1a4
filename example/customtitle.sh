#!/bin/sh
# The window-title rules (plugin/Plugins/CustomTitle) from the example; run: sh example/customtitle.sh
# 1st start: the default rules file is created. Then an old jumplistrules.txt goes into the data
# folder; the 2nd start moves it into place, and the rules file is edited while it runs.
# 3rd start: a jump list under XDG_CONFIG_HOME (application data here); the jump-list setting, off
# at first, is turned on and off again while it runs.
set -e
cd "$(dirname "$0")"
data=customtitle-data
rules=$data/Plugins/Plugins.CustomTitle/CustomTitle.local.txt
run() { dotnet run --no-build --project . -- "$@"; }
rm -rf $data
dotnet build -v q --nologo . >/dev/null

echo quit | run customtitle.json
echo "== $rules:"; cat $rules

printf 'notepad\t^(.+) - Notepad$\ncode\t^(.+) - (.+) - Visual Studio Code$\t\t\t^(.+) - (.+) - Visual Studio Code$\t\t$2/$1\t$2\n' > $data/jumplistrules.txt
{
  sleep 2
  echo 'document notepad "readme.txt - Notepad"'
  echo 'document code "Program.cs - Plugins - Visual Studio Code"'
  echo 'document notepad "Notepad"'  # no rule matches: none, and the window's cached document ends
  sleep 2
  echo "(edit: the notepad rule gets a document regex and replacement)" >&2
  printf 'notepad\t^(.+) - Notepad$\t\t\t^(.+)\\.(\\w+) - Notepad$\t\t$2 file $1\n' > $rules
  sleep 2
  echo 'document notepad "readme.txt - Notepad"'
  echo quit
} | run customtitle.json
echo "== $data: $(ls $data)"; echo "== $rules:"; cat $rules

export XDG_CONFIG_HOME="$PWD/$data/config"
mkdir -p "$XDG_CONFIG_HOME/Microsoft/Windows/Recent/AutomaticDestinations"
printf '2026-12-01T10:00:00Z\t/home/me/old/readme.txt\n2026-12-02T09:30:00Z\t/home/me/docs/readme.txt\n2026-12-02T09:00:00Z\t/home/me/docs/notes.txt\n2026-12-02T08:00:00Z\t/home/me/docs/todo.txt\n' \
  > "$XDG_CONFIG_HOME/Microsoft/Windows/Recent/AutomaticDestinations/notepad.automaticDestinations-ms"
printf '%s\n' "document notepad \"notes.txt - Notepad\" $$" "set CustomTitle.JumpListRuleFilesEnabled true" \
  "document notepad \"readme.txt - Notepad\" $$" "set CustomTitle.JumpListRuleFilesEnabled false" \
  "document notepad \"todo.txt - Notepad\" $$" quit | run customtitle.json
