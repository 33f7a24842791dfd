#!/usr/bin/env python3
# Stand-in for the zip program Dm2ZipFiles.exe (a Windows program), which the start places where the code starts it
# (<GalaxyHome>\Base\Dm2ZipFiles.exe). It packs what its arguments name; paths are taken as given ('\' is part of a name here):
#   <downloadId> "<restoreFolder>" -webJob [-compliance] -cn C -vm V [-eml N -hierarchy N -oncompletecallback N]
#       the download's restored files (the folders named by the download id under the restore folder's root), or else the
#       files its items name (<root>/<downloadId>.items, which the database stand-in writes), into
#       <restoreFolder>\<downloadId>.zip, and leaves the zip's path in <root>/<downloadId>.done for the download's row; with
#       -oncompletecallback 1 it then makes the download's completion call (DownloadManager.OnDownloadJobComplete) to the host at
#       WebServiceURL, as the user of WebServiceAuthtoken.
#   -ZipEDRM "<txt>" ...              the files the list names into the list's name ending .zip
#   -appendEdrm "<txt>" "<cab>" ...   the package's entries and the other files the list names into the list's name ending .zip
# Anything else, or nothing to pack, is an error (exit 1).
import os, sys, zipfile, urllib.request

def fail(message):
    sys.exit("Dm2ZipFiles: " + message)

args = sys.argv[1:]
if len(args) > 1 and args[0] in ("-ZipEDRM", "-appendEdrm"):
    listed = [l.strip() for l in open(args[1], encoding="utf-8-sig") if l.strip()]
    package = args[2] if args[0] == "-appendEdrm" else None
    with zipfile.ZipFile(args[1][:-4] + ".zip", "w", zipfile.ZIP_DEFLATED) as out:
        if package:
            with zipfile.ZipFile(package) as cab:
                for entry in cab.infolist():
                    out.writestr(entry, cab.read(entry))
        for f in listed:
            if f != package:
                out.write(f, os.path.basename(f))
elif len(args) > 2 and args[2] == "-webJob":
    download, folder = args[0], args[1]
    root = folder.split("\\")[0].rstrip("/")
    files = []
    for parent, dirs, names in os.walk(os.path.dirname(root)):
        for name in names:
            path = os.path.join(parent, name).replace("\\", "/")
            if path.startswith(root + "/") and "/" + download + "/" in path:
                files.append((os.path.join(parent, name), path.split("/" + download + "/", 1)[1]))
    items = os.path.join(root, download + ".items")
    if not files and os.path.isfile(items):
        files = [(f, os.path.basename(f)) for f in (l.strip() for l in open(items, encoding="utf-8")) if os.path.isfile(f)]
    if not files:
        fail("no restored files of download " + download + " under " + root)
    with zipfile.ZipFile(folder + "\\" + download + ".zip", "w", zipfile.ZIP_DEFLATED) as out:
        for path, name in files:
            out.write(path, name)
    # The real program then writes the zip's path and the completed status to the download's row; the stand-in leaves the path
    # in <root>/<downloadId>.done (written whole, then renamed), which the database stand-in takes, as it hands the items the other way.
    with open(items + ".part", "w", encoding="utf-8") as done:
        done.write(folder + "\\" + download + ".zip")
    os.replace(items + ".part", os.path.join(root, download + ".done"))
    if "-oncompletecallback 1" in " ".join(args):
        body = ("<RestoreManagerRequest><callback><jobId>0</jobId><param>" + download + "</param></callback></RestoreManagerRequest>").encode()
        urllib.request.urlopen(urllib.request.Request(os.environ["WebServiceURL"] + "/DownloadManager/OnDownloadJobComplete", body,
                                                      {"Authtoken": os.environ.get("WebServiceAuthtoken", "")}))
else:
    fail("no such request: " + " ".join(args))
