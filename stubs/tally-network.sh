#!/usr/bin/env bash
# Stand-in for the LAN that broadcast discovery needs: two network namespaces joined by one veth
# pair, with no end in the machine's own namespace. TallyDevice runs in one, the given command in
# the other; both namespaces are deleted on exit.
# usage (as root): bash stubs/tally-network.sh <device-display-name> <command> [args...]
set -euo pipefail
[[ $# -ge 2 ]] || { echo "usage: $0 <device-display-name> <command> [args...]" >&2; exit 2; }
name=$1; shift
here=$(cd "$(dirname "$0")" && pwd)
device=${TALLYDEVICE:-$(ls -t "$here"/TallyDevice/bin/*/net48/TallyDevice.exe | head -n 1)}
dev_ns=tally-device host_ns=tally-host

cleanup() {
    ip netns pids "$dev_ns" 2>/dev/null | xargs -r kill 2>/dev/null || true
    ip netns del "$dev_ns" 2>/dev/null || true
    ip netns del "$host_ns" 2>/dev/null || true
}
cleanup
trap cleanup EXIT

ip netns add "$dev_ns"
ip netns add "$host_ns"
ip -n "$host_ns" link add tally0 type veth peer name tally1 netns "$dev_ns"
ip -n "$host_ns" addr add 10.213.0.1/24 dev tally0
ip -n "$dev_ns" addr add 10.213.0.2/24 dev tally1
for ns in "$host_ns" "$dev_ns"; do
    ip -n "$ns" link set lo up
done
ip -n "$host_ns" link set tally0 up
ip -n "$dev_ns" link set tally1 up

ip netns exec "$dev_ns" mono "$device" 0.0.0.0 "$name" SN0002 02:00:00:00:00:02 1 &
for _ in $(seq 50); do
    ip netns exec "$dev_ns" ss -Hlun | grep -q ":8890 " && break
    sleep 0.2
done
ip netns exec "$host_ns" "$@"
