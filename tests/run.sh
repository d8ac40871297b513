#!/usr/bin/env bash
# Builds WBIOSMEUpdate and starts it under Mono as the README does, with network adapters of its
# own (ip netns) and a /proc/cpuinfo of its own (unshare --mount). Needs root.
cd "$(dirname "$0")/.." || exit 1
dotnet build -nologo -v q src/WBIOSMEUpdate.csproj || exit 1
EXE=$PWD/src/bin/Debug/net48/WBIOSMEUpdate.exe
W=$(mktemp -d)
trap 'ip netns del wbt 2>/dev/null; rm -rf "$W"' EXIT
cd "$W" || exit 1
# Each script notes its folder's name in $W/ran when it runs.
for d in Realtek Intel 69A3 69A4 6A71; do
    mkdir "$d"
    printf '#!/bin/sh\necho %s >> %s/ran\n' "$d" "$W" > "$d/a.sh"
    chmod +x "$d/a.sh"
done
passed=0 failed=0

# expect NAME RAN [+PATTERN|-PATTERN]...: the folder whose script ran ("" for none), and patterns
# that the output must or must not hold.
expect() {
    local name=$1 ran=$2 ok=1 got p
    shift 2
    for _ in 1 2 3 4 5 6 7 8 9 10; do [ -z "$ran" ] || [ -s ran ] && break; sleep 0.2; done
    [ -n "$ran" ] || sleep 1    # the program does not wait for the script
    got=$(cat ran 2>/dev/null); rm -f ran
    [ "$got" = "$ran" ] || { echo "  ran '$got', expected '$ran'"; ok=; }
    for p in "$@"; do
        if [ "${p:0:1}" = + ]; then grep -q -- "${p:1}" out || { echo "  no '${p:1}'"; ok=; }
        else ! grep -q -- "${p:1}" out || { echo "  has '${p:1}'"; ok=; }
        fi
    done
    if [ -n "$ok" ]; then passed=$((passed + 1)); echo "ok   $name"
    else failed=$((failed + 1)); echo "FAIL $name"; sed 's/^/  | /' out; fi
}

# lan ADAPTER PEER: the LAN job in a namespace holding only a veth pair.
lan() {
    ip netns add wbt
    ip -n wbt link add "$1" address 02:00:00:00:00:01 type veth peer name "$2"
    ip netns exec wbt env MONO_IOMAP=all mono "$EXE" l a.sh > out 2>&1
    ip netns del wbt
}
lan realtek0 wireless0
expect "l: a Realtek adapter starts Realtek's script; wireless left out" Realtek \
    +'^realtek0:020000000001$' -wireless0
lan intel0 bluetooth0
expect "l: an Intel adapter starts Intel's script; bluetooth left out" Intel \
    +'^intel0:020000000001$' -bluetooth0
lan realtek0 realtek1
expect "l: two Realtek ports start Realtek's script once" Realtek +'^realtek0:' +'^realtek1:'
lan eth0 eth1
expect "l: an adapter of neither vendor starts nothing" "" +'^eth0:' +'Run ERROR'
MONO_IOMAP=all mono "$EXE" l > out 2>&1
expect "fewer than two arguments: nothing runs" "" -.

# cpu MODE PROCESSOR...: the CPU job with a cpuinfo of processors given as "FAMILY MODEL STEPPING".
cpu() {
    local mode=$1 i=0 f m s
    shift
    for p in "$@"; do
        read -r f m s <<< "$p"
        printf 'processor\t: %s\nvendor_id\t: GenuineIntel\ncpu family\t: %s\nmodel\t\t: %s\n' $i "$f" "$m"
        printf 'model name\t: CPU\nstepping\t: %s\n\n' "$s"
        i=$((i + 1))
    done > cpuinfo
    unshare --mount sh -c "mount --bind cpuinfo /proc/cpuinfo && MONO_IOMAP=all mono '$EXE' $mode a.sh" > out 2>&1
}
cpu c "6 167 1" "6 154 4"
expect "c: the last processor counts, and 69A4 starts 69A3's script" 69A3 \
    +'^\*\*\*\*\*WBIOSMEUpdet V2\*\*\*\*\*$' +'^CPU Family=6 Model=9A Stepping=4$'
cpu C "6 167 1"
expect "C: the mode in upper case starts the CPU's folder's script" 6A71 +'^CPU Family=6 Model=A7 Stepping=1$'
cpu c "25 33 0"
expect "c: a CPU without a folder starts nothing" "" +'^CPU Family=19 Model=21 Stepping=0$' +'Run ERROR'
cpu x "6 167 1"
expect "an unknown mode: nothing runs" "" -.

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
