# Stand-in servers (not the real services): starts Azurite's blob service (127.0.0.1:10000) and the Backend stand-in
# (SELSAVIA_BACKEND_URL, default http://localhost:5080) in the background and waits until both answer.
# Source it (`. stubs/start-servers.sh`): it sets an EXIT trap that stops what it started. Run directly, it keeps them up
# until Ctrl-C. SELSAVIA_DATA_DIR keeps blobs and rows across runs (default: a temporary folder removed on exit).
_servers_root="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
_backend_url="${SELSAVIA_BACKEND_URL:-http://localhost:5080}"
_data_dir="${SELSAVIA_DATA_DIR:-}"
_temp_dir=""
_server_pids=()
if [ -z "$_data_dir" ]; then
    _temp_dir="$(mktemp -d)"
    _data_dir="$_temp_dir"
fi
mkdir -p "$_data_dir/azurite"

stop_servers()
{
    for pid in "${_server_pids[@]}"; do
        kill "$pid" 2>/dev/null || true
    done
    for pid in "${_server_pids[@]}"; do
        wait "$pid" 2>/dev/null || true
    done
    _server_pids=()
    if [ -n "$_temp_dir" ]; then
        rm -rf "$_temp_dir"
    fi
}
trap stop_servers EXIT

_answers()
{
    curl -s -o /dev/null --max-time 2 "$1"
}

_wait_for()
{
    for _ in $(seq 1 120); do
        if _answers "$2"; then
            echo "start-servers: $1 answers at $2"
            return 0
        fi
        sleep 1
    done
    echo "start-servers: $1 did not answer at $2 (log: $3)" >&2
    return 1
}

if [ ! -x "$_servers_root/stubs/Azurite/node_modules/.bin/azurite-blob" ]; then
    npm ci --prefix "$_servers_root/stubs/Azurite" --no-audit --no-fund
fi
if _answers "http://127.0.0.1:10000/devstoreaccount1"; then
    echo "start-servers: reusing the blob service already at 127.0.0.1:10000"
else
    "$_servers_root/stubs/Azurite/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 \
        --location "$_data_dir/azurite" --skipApiVersionCheck --loose > "$_data_dir/azurite.log" 2>&1 &
    _server_pids+=($!)
fi
if _answers "$_backend_url/bibleapi/v1/bibles"; then
    echo "start-servers: reusing the backend already at $_backend_url"
else
    dotnet build "$_servers_root/stubs/Backend/Backend.csproj" -c Release -nologo -v q -o "$_data_dir/backend-bin" > "$_data_dir/backend-build.log" 2>&1 \
        || { cat "$_data_dir/backend-build.log" >&2; return 1 2>/dev/null || exit 1; }
    BACKEND_DATA_FILE="${BACKEND_DATA_FILE:-$_data_dir/backend.json}" dotnet "$_data_dir/backend-bin/Backend.dll" --urls "$_backend_url" \
        > "$_data_dir/backend.log" 2>&1 &
    _server_pids+=($!)
fi
_wait_for "Azurite" "http://127.0.0.1:10000/devstoreaccount1" "$_data_dir/azurite.log" || { return 1 2>/dev/null || exit 1; }
_wait_for "Backend" "$_backend_url/bibleapi/v1/bibles" "$_data_dir/backend.log" || { return 1 2>/dev/null || exit 1; }

if [ "${BASH_SOURCE[0]}" = "$0" ]; then
    echo "start-servers: running; Ctrl-C stops them"
    wait
fi
