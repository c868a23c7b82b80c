#!/usr/bin/env python3
"""Stand-in for the two outside servers that JobManagerIMUpdate talks to: the update website
(files served by URL path from a folder) and the IMKeyDelivery SOAP web service (ReportInstallResult,
each report appended as one line to a reports file). Not the real servers.

The program's URLs are fixed in its code, so it reaches this server through http_proxy: the request
line then holds the absolute URL, and only its path is used.

usage: server.py PORT [WWW_FOLDER] [REPORTS_FILE]    (PORT 0 takes a free one; the port is printed first)
"""
import os
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
WWW = os.path.abspath(sys.argv[2]) if len(sys.argv) > 2 else os.path.join(HERE, "www")
REPORTS = sys.argv[3] if len(sys.argv) > 3 else os.path.join(HERE, "reports.txt")
FIELDS = ("NatCode", "ClinSysID", "InstallerVersion", "Result", "InstallMessage")


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, code, body, content_type):
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        path = os.path.join(WWW, unquote(urlsplit(self.path).path).lstrip("/"))
        if not os.path.isfile(path):
            return self.answer(404, b"Not found", "text/plain")
        with open(path, "rb") as f:
            self.answer(200, f.read(), "application/octet-stream")

    def do_POST(self):
        envelope = ET.fromstring(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        call = next((e for e in envelope.iter() if e.tag.endswith("}ReportInstallResult")), None)
        if call is None:
            return self.answer(404, b"Unknown operation", "text/plain")
        values = {e.tag.split("}")[-1]: e.text or "" for e in call}
        with open(REPORTS, "a", encoding="utf-8") as f:
            f.write("\t".join(values.get(n, "").replace("\n", " ") for n in FIELDS) + "\n")
        ns = call.tag[1:].split("}")[0]
        soap = "http://schemas.xmlsoap.org/soap/envelope/"
        result = "Recorded %s ClinSysID %s result %s" % (values.get("NatCode"), values.get("ClinSysID"), values.get("Result"))
        response = ET.Element("{%s}Envelope" % soap)
        reply = ET.SubElement(ET.SubElement(response, "{%s}Body" % soap), "{%s}ReportInstallResultResponse" % ns)
        ET.SubElement(reply, "{%s}ReportInstallResultResult" % ns).text = result
        self.answer(200, ET.tostring(response, encoding="utf-8"), "text/xml; charset=utf-8")


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    print(server.server_address[1], flush=True)
    server.serve_forever()
