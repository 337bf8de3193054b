#!/usr/bin/env python3
"""Stand-in for the update server: plain static files served over HTTP on this machine.

Lays out ROOT/solarupdate/ with
  index.html      the version on offer (what SMUpdate reads at its update URL)
  indextest.htm   the same, read in test mode
  VERSION.zip     the folder NEW zipped under SolarMon/, plus SMUpdate.exe and the files it loads at the
                  top when --self is given (SMUpdate then replaces itself)
  CloudData.zip   the CloudData.mdb that SMUpdate downloads when its own is missing
and serves ROOT on 127.0.0.1:PORT, so SMUpdate's UpdateUrl is http://127.0.0.1:PORT/solarupdate.

    update_server.py ROOT VERSION NEW CLOUDDATA.mdb [--port 8000] [--self INSTALL_DIR]
"""
import argparse, functools, http.server, os, shutil, zipfile

def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("root")
    parser.add_argument("version")
    parser.add_argument("new", help="folder whose files the update brings")
    parser.add_argument("clouddata")
    parser.add_argument("--port", type=int, default=8000)
    parser.add_argument("--self", dest="self_dir", help="folder holding SMUpdate.exe to ship at the top")
    args = parser.parse_args()

    site = os.path.join(args.root, "solarupdate")
    os.makedirs(site, exist_ok=True)
    for page in ("index.html", "indextest.htm"):
        with open(os.path.join(site, page), "w") as f:
            f.write(args.version)
    with zipfile.ZipFile(os.path.join(site, args.version + ".zip"), "w") as z:
        for folder, _, files in os.walk(args.new):
            for name in files:
                path = os.path.join(folder, name)
                z.write(path, "SolarMon/" + os.path.relpath(path, args.new))
        if args.self_dir:
            for name in os.listdir(args.self_dir):
                if name.startswith(("SMUpdate.exe", "ICSharpCode.", "System.", "libgettickcount")):
                    z.write(os.path.join(args.self_dir, name), name)
    shutil.copyfile(args.clouddata, os.path.join(site, "CloudData.zip"))

    handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=args.root)
    http.server.ThreadingHTTPServer(("127.0.0.1", args.port), handler).serve_forever()

if __name__ == "__main__":
    main()
