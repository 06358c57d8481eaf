#!/usr/bin/env python3
# Stand-in for the maker's services: the version web service (SOAP 1.1, document/literal,
# the calls isCurrentVersion, getCurrentVersion and getCurrentDownloadURL of VersionSvc) and
# the crash-report receiver (the form post of App.AppUnhandledException: To, From, Subject,
# Body, AppKey). It answers from its own settings and stores each report as a file in --reports.
#
#   python3 stubs/services_server.py --port 8091 --current-version 2.0.0.0 \
#       --download-url http://127.0.0.1:8000/download.html --reports /tmp/reports
import argparse
import os
import time
import urllib.parse
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer
from xml.sax.saxutils import escape

SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/"
SVC_NS = "http://services.blogclient.example/version/"


def version_key(text):
	"""A version string ("1.0.0+build" too) as four ints, for comparing."""
	try:
		parts = [int(p) for p in text.strip().split("+")[0].split("-")[0].split(".")]
	except ValueError:
		return None
	return tuple((parts + [0, 0, 0, 0])[:4])


class Handler(BaseHTTPRequestHandler):
	def do_POST(self):
		body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
		if "xml" in self.headers.get("Content-Type", ""):
			self.soap(body)
		else:
			self.report(body)

	def soap(self, body):
		call = ET.fromstring(body).find("{%s}Body" % SOAP_NS)[0]
		name = call.tag.split("}")[-1]
		args = {c.tag.split("}")[-1]: (c.text or "") for c in call}
		cfg = self.server.cfg
		if name == "isCurrentVersion":
			# "Current" means the installed version is not older than the service's version.
			mine, theirs = version_key(args.get("version", "")), version_key(cfg.current_version)
			result = "true" if mine is not None and theirs is not None and mine >= theirs else "false"
		elif name == "getCurrentVersion":
			result = cfg.current_version
		elif name == "getCurrentDownloadURL":
			result = cfg.download_url
		else:
			self.send_error(500, "unknown call " + name)
			return
		xml = ('<?xml version="1.0" encoding="utf-8"?>'
			'<soap:Envelope xmlns:soap="%s" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance"'
			' xmlns:xsd="http://www.w3.org/2001/XMLSchema"><soap:Body>'
			'<%sResponse xmlns="%s"><%sResult>%s</%sResult></%sResponse>'
			'</soap:Body></soap:Envelope>') % (SOAP_NS, name, SVC_NS, name, escape(result), name, name)
		self.reply(200, "text/xml; charset=utf-8", xml.encode("utf-8"))

	def report(self, body):
		fields = urllib.parse.parse_qs(body.decode("utf-8"), keep_blank_values=True)
		os.makedirs(self.server.cfg.reports, exist_ok=True)
		path = os.path.join(self.server.cfg.reports, "report-%d.txt" % time.time_ns())
		with open(path, "w", encoding="utf-8") as f:
			for key in ("To", "From", "Subject", "AppKey"):
				f.write("%s: %s\n" % (key, fields.get(key, [""])[0]))
			f.write("\n" + fields.get("Body", [""])[0])
		self.reply(200, "text/plain", b"OK")

	def reply(self, code, ctype, data):
		self.send_response(code)
		self.send_header("Content-Type", ctype)
		self.send_header("Content-Length", str(len(data)))
		self.end_headers()
		self.wfile.write(data)


def main():
	ap = argparse.ArgumentParser()
	ap.add_argument("--port", type=int, default=8091)
	ap.add_argument("--current-version", default="1.0.0.0")
	ap.add_argument("--download-url", default="http://127.0.0.1:8091/download")
	ap.add_argument("--reports", default="reports")
	cfg = ap.parse_args()
	server = HTTPServer(("127.0.0.1", cfg.port), Handler)
	server.cfg = cfg
	print("services stand-in on 127.0.0.1:%d" % server.cfg.port, flush=True)
	server.serve_forever()


if __name__ == "__main__":
	main()
