#!/usr/bin/env python3
"""Recompute Gemini/NotYetBuilt.props: start from every file, build, leave out each file with an
error (reason: the names the compiler could not find), repeat until Gemini builds.
Usage: python3 Gemini/NotYetBuilt.py [repo-root] (default: this checkout). Prints the count left out."""
import os, re, subprocess, sys, collections
root = os.path.abspath(sys.argv[1] if len(sys.argv) > 1 else os.path.join(os.path.dirname(os.path.abspath(__file__)), ".."))
props = os.path.join(root, "Gemini", "NotYetBuilt.props")
err = re.compile(r"^(.*?)\((\d+),\d+\): error (CS\d+): (.*?) \[.*Gemini\.csproj")
def write(ex):
    lines = ["<Project>", "  <ItemGroup>"]
    for f in sorted(ex):
        r = ex[f].replace("--", "-").replace("&", "and").replace("<", "(").replace(">", ")")
        lines.append(f'    <!-- {r} -->')
        lines.append(f'    <Compile Remove="{f}" />')
    lines += ["  </ItemGroup>", "</Project>", ""]
    open(props, "w").write("\n".join(lines))
# entries whose reason does not start with "needs " are fixed (repeats, files that cannot compile): kept
fixed = {}
if os.path.exists(props):
    for m in re.finditer(r'<!-- (.*?) -->\s*<Compile Remove="(.*?)" />', open(props).read()):
        if not m.group(1).startswith("needs "): fixed[m.group(2)] = m.group(1)
ex = dict(fixed)
write(ex)
subprocess.run(["dotnet", "build", "Gemini/Gemini.csproj", "-nologo", "-v", "q"], cwd=root, capture_output=True)
for it in range(40):
    p = subprocess.run(["dotnet", "build", "Gemini/Gemini.csproj", "--no-dependencies", "-nologo", "-v", "q",
                        "-clp:NoSummary;ErrorsOnly", "-p:WarningLevel=0"], cwd=root, capture_output=True, text=True)
    names = collections.defaultdict(list)
    other = []
    for line in p.stdout.splitlines():
        m = err.match(line.strip())
        if not m:
            if " error " in line: other.append(line)
            continue
        path = os.path.relpath(os.path.abspath(os.path.join(root, "Gemini", m.group(1)) if not os.path.isabs(m.group(1)) else m.group(1)), os.path.join(root, "Gemini"))
        msg = m.group(4)
        q = re.findall(r"'([^']+)'", msg)
        if m.group(3) in ("CS0246", "CS0103") and q: n = q[0]
        elif m.group(3) == "CS0234" and len(q) > 1: n = q[1] + "." + q[0]
        elif m.group(3) == "CS1061" and len(q) > 1: n = q[0] + "." + q[1]
        elif m.group(3) == "CS0117" and len(q) > 1: n = q[0] + "." + q[1]
        else: n = m.group(3) + " " + msg[:60]
        if n.endswith('Attribute') and n[:-9]: n = n[:-9]
        if n not in names[path]: names[path].append(n)
    if not names:
        if other: print("\n".join(other[:20])); sys.exit(1)
        break
    for f, ns in names.items():
        if f.startswith("obj/") or f.startswith(".."): print("unexpected", f); continue
        ex[f] = "needs " + ", ".join(ns[:5]) + (" and more" if len(ns) > 5 else "")
    write(ex)
    print(f"pass {it}: +{len(names)} left out, {len(ex)} in all", flush=True)
print(f"left out: {len(ex)}")
