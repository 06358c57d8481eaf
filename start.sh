#!/bin/sh
# Starts the stand-in servers the program talks to, then the program under Mono.
# Arguments are passed on to the program (for example a .blog, .ba or .plop file).
# Settings (environment): VERSION_CURRENT (the version the update service calls current; default:
# 2.0.0.0, the program's own, so no update is offered), BLOGGER_USER / BLOGGER_PASSWORD (the blog host's
# login), STANDIN_DATA (where the stand-ins keep their files; default ~/.powerblog-standins).
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/src/PowerBlog.csproj" -v q -nologo || exit 1
data=${STANDIN_DATA:-$HOME/.powerblog-standins}
mkdir -p "$data/reports"
python3 "$here/stubs/services_server.py" --port 8091 --current-version "${VERSION_CURRENT:-2.0.0.0}" \
	--download-url "http://127.0.0.1:8091/download" --reports "$data/reports" &
services=$!
python3 "$here/stubs/blogger_server.py" --port 8090 --user "${BLOGGER_USER:-blogger}" \
	--password "${BLOGGER_PASSWORD:-secret}" --data "$data/blogger.json" &
blogger=$!
trap 'kill $services $blogger 2>/dev/null' EXIT INT TERM
sleep 1
PATH="$here/stubs:$PATH" MONO_IOMAP=all mono "$here/src/bin/Debug/net48/PowerBlog.exe" "$@"
