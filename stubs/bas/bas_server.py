#!/usr/bin/env python3
"""Stand-in for the administration server (BAS) that the client sends its commands to; not the
real server, which manages users on other machines and can't be had here.

It answers the three SOAP services that the client calls, over HTTPS on 127.0.0.1 only, with a
self-signed certificate for CN=localhost that openssl makes at start:
  /baaws/core/wsutil   encodeUsername: an encoded user name for the Basic credentials
  /baaws/admin/wsutil  getAdminWSUsage: usage text of the commands below
  /baaws/admin/ws      executeCmd: -add, -find and -delete -u <email> on users kept in memory

  python3 stubs/bas/bas_server.py --port 8443 --user admin --password secret
"""
import argparse
import base64
import os
import ssl
import subprocess
import sys
import tempfile
import threading
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/"
SERVICE_NS = "http://ws.baa.example.com/"  # the client's proxies use the same namespace

COMMANDS = {
    "add": ("-add -u <email>", "Add a user.", "Added"),
    "find": ("-find -u <email>", "Find a user.", "Found"),
    "delete": ("-delete -u <email>", "Delete a user.", "Deleted"),
}
HEADERS = "User,Result"


def local(tag):
    return tag.rsplit("}", 1)[-1]


def fields(element):
    """The text of each child element by its name; repeated names give lists."""
    values = {}
    for child in element:
        values.setdefault(local(child.tag), []).append(child.text or "")
    return values


def encode_username(username, domain, identifier):
    return base64.b64encode("\n".join([username, domain, identifier]).encode()).decode()


def usage(arg):
    if not arg:
        return "Commands:\n" + "\n".join("    %s  %s" % (tag, text) for tag, text, _ in COMMANDS.values())
    command = COMMANDS.get(arg.lstrip("-").lower())
    return "%s  %s" % command[:2] if command else ""


class Users:
    def __init__(self):
        self.emails = set()
        self.lock = threading.Lock()

    def execute(self, arguments):
        """Returns (success, resultData, message) for one command."""
        arguments = expand_input_file(arguments)
        names = [a.lstrip("-").lower() for a in arguments if a.startswith("-")]
        command = next((n for n in names if n in COMMANDS), None)
        user = value_of(arguments, "-u")
        if command is None:
            return False, user or "", "Unknown command: %s" % " ".join(arguments)
        if not user:
            return False, "", "The -u <email> parameter is required for -%s." % command
        with self.lock:
            known = user.lower() in self.emails
            if command == "add":
                if known:
                    return False, user, "User %s already exists." % user
                self.emails.add(user.lower())
            elif not known:
                return False, user, "User %s was not found." % user
            elif command == "delete":
                self.emails.discard(user.lower())
        return True, "%s,%s" % (user, COMMANDS[command][2]), None


def value_of(arguments, name):
    for i, argument in enumerate(arguments[:-1]):
        if argument.lower() == name:
            return arguments[i + 1]
    return None


def expand_input_file(arguments):
    """-input_file_header h1,h2 -input_file_data v1,v2 becomes -h1 v1 -h2 v2."""
    headings = value_of(arguments, "-input_file_header")
    data = value_of(arguments, "-input_file_data")
    if headings is None or data is None:
        return arguments
    rest, i = [], 0
    while i < len(arguments):
        if arguments[i].lower() in ("-input_file_header", "-input_file_data"):
            i += 2
        else:
            rest.append(arguments[i])
            i += 1
    for heading, value in zip(headings.split(","), data.split(",")):
        rest += ["-" + heading.strip().lstrip("-"), value.strip()]
    return rest


def envelope(body):
    return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>%s'
            "</soap:Body></soap:Envelope>" % (SOAP_NS, body)).encode("utf-8")


def element(name, content):
    return "<%s>%s</%s>" % (name, content, name)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        request = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        path = self.path.split("?", 1)[0]
        if path == "/baaws/admin/ws" and not self.authorized():
            return self.send(401, b"Unauthorized", "text/plain", {"WWW-Authenticate": 'Basic realm="BAS"'})
        try:
            body = next(iter(ET.fromstring(request).find("{%s}Body" % SOAP_NS)))
        except (ET.ParseError, TypeError, StopIteration):
            return self.send(400, b"Bad SOAP request", "text/plain")
        values = fields(body)
        first = lambda name: values.get(name, [""])[0]
        operation = (path, local(body.tag))
        if operation == ("/baaws/core/wsutil", "encodeUsername"):
            response = element("returnValue", encode_username(first("username"), first("domain"), first("identifier")))
        elif operation == ("/baaws/admin/wsutil", "getAdminWSUsage"):
            response = element("returnValue", escape(usage(first("arg"))))
        elif operation == ("/baaws/admin/ws", "executeCmd"):
            success, result, message = self.server.users.execute(values.get("arguments", []))
            status = element("code", "success" if success else "failure") + element("message", escape(message or ""))
            response = element("returnValue", element("executeCmdReturnStatus", status)
                               + element("headerData", HEADERS) + element("resultData", escape(result)))
        else:
            return self.send(404, b"Unknown service or operation", "text/plain")
        xml = '<%sResponse xmlns="%s">%s</%sResponse>' % (local(body.tag), SERVICE_NS, response, local(body.tag))
        self.send(200, envelope(xml), "text/xml; charset=utf-8")

    def authorized(self):
        header = self.headers.get("Authorization", "")
        if not header.startswith("Basic "):
            return False
        try:
            user, _, password = base64.b64decode(header[6:]).decode().partition(":")
            username = base64.b64decode(user).decode().split("\n")[0]
        except ValueError:
            return False
        return username == self.server.account[0] and password == self.server.account[1]

    def send(self, code, data, content_type, headers=None):
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        for name, value in (headers or {}).items():
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        sys.stderr.write("bas_server: %s\n" % (format % args))


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the administration server's SOAP services.")
    parser.add_argument("--port", type=int, default=8443)
    parser.add_argument("--user", default="admin")
    parser.add_argument("--password", default="secret")
    options = parser.parse_args()

    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    with tempfile.TemporaryDirectory(prefix="bas_server_") as folder:
        cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2", "-subj", "/CN=localhost",
                        "-addext", "subjectAltName=DNS:localhost", "-keyout", key, "-out", cert],
                       check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
        context.load_cert_chain(cert, key)

    server = ThreadingHTTPServer(("127.0.0.1", options.port), Handler)
    server.daemon_threads = True
    server.socket = context.wrap_socket(server.socket, server_side=True)
    server.users = Users()
    server.account = (options.user, options.password)
    print("Listening on https://localhost:%d" % server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
