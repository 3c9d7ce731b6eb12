#!/usr/bin/python3
"""STAND-IN servers for SelraRex and ValteNor (Debian's python3 with python3-cryptography and
python3-openssl).

Deploy point (HTTP on 127.0.0.1:80, CA requests on 127.0.0.1:4444), and the cloud and enrolment
service (HTTPS on 127.0.0.1:443 for deploy-cloud.example and certs.example, TLS 1.2 and later).
Everything lives under $STANDIN_SERVERS (default /tmp/standin-servers):
  ca/                 the stand-in's CAs (server CA, deploy point CA, one CA a tenant)
  dp/<system>/        what each system posted to the deploy point (<page>.json)
  dp/files/...        files put with File_Put.aspx, under their Destination
  dp/news/            LatestNewsUTC.aspx answers the newest file's time here
  cloud/<TENANT>/     a known tenant (made by hand or by a test); "paid" in it marks the
                      subscription paid, otherwise it answers expired
  cloud/<TENANT>/<system>/  what that system posted for the tenant
"""
import datetime
import http.server
import io
import json
import os
import re
import socket
import socketserver
import sys
import threading
import urllib.parse
import uuid
import zipfile

from cryptography import x509
from cryptography.hazmat.primitives import hashes, serialization
from cryptography.hazmat.primitives.asymmetric import padding, rsa
from cryptography.hazmat.primitives.serialization import pkcs12
from cryptography.x509.oid import NameOID
from OpenSSL import SSL

DATA = os.environ.get("STANDIN_SERVERS", "/tmp/standin-servers")
CLOUD_NAMES = ["deploy-cloud.example", "certs.example"]
DP_CA = "SOLMEREN-Deploy-DP"
UNTRUSTED = b"403.16 - Client certificate Is untrusted Or invalid"
lock = threading.Lock()


def path(*parts):
    p = os.path.join(DATA, *parts)
    os.makedirs(os.path.dirname(p), exist_ok=True)
    return p


def safe(name):
    return re.sub(r"[^A-Za-z0-9._@-]", "_", name or "unknown")


# ---- certificates ----
def new_key():
    return rsa.generate_private_key(public_exponent=65537, key_size=2048)


def x500(text):
    """'CN=PC01,DC=corp,DC=example' as an x509.Name; the encoding starts at the last part, as on Windows."""
    oids = {"CN": NameOID.COMMON_NAME, "DC": NameOID.DOMAIN_COMPONENT, "OU": NameOID.ORGANIZATIONAL_UNIT_NAME,
            "O": NameOID.ORGANIZATION_NAME, "E": NameOID.EMAIL_ADDRESS}
    attrs = []
    for part in text.split(","):
        k, _, v = part.strip().partition("=")
        if k.strip().upper() in oids and v.strip():
            attrs.append(x509.NameAttribute(oids[k.strip().upper()], v.strip()))
    return x509.Name(attrs[::-1] or [x509.NameAttribute(NameOID.COMMON_NAME, text or "unknown")])


def build(subject, key, issuer_name, issuer_key, ca, days=365, names=None):
    now = datetime.datetime.utcnow()
    b = (x509.CertificateBuilder().subject_name(subject).issuer_name(issuer_name).public_key(key.public_key())
         .serial_number(x509.random_serial_number()).not_valid_before(now - datetime.timedelta(days=1))
         .not_valid_after(now + datetime.timedelta(days=days))
         .add_extension(x509.BasicConstraints(ca=ca, path_length=None), critical=True))
    if names:
        b = b.add_extension(x509.SubjectAlternativeName([x509.DNSName(n) for n in names]), critical=False)
    return b.sign(issuer_key, hashes.SHA256())


def ca(name):
    """The CA called CN=<name>, made at first use and kept in ca/."""
    with lock:
        kp, cp = path("ca", name + ".key"), path("ca", name + ".pem")
        if not os.path.exists(cp):
            key = new_key()
            subject = x509.Name([x509.NameAttribute(NameOID.COMMON_NAME, name)])
            cert = build(subject, key, subject, key, True, 3650)
            open(kp, "wb").write(key.private_bytes(serialization.Encoding.PEM, serialization.PrivateFormat.PKCS8,
                                                   serialization.NoEncryption()))
            open(cp, "wb").write(cert.public_bytes(serialization.Encoding.PEM))
        return (serialization.load_pem_private_key(open(kp, "rb").read(), None),
                x509.load_pem_x509_certificate(open(cp, "rb").read()))


def issue_pfx(ca_name, subject_text, password, extra=()):
    ca_key, ca_cert = ca(ca_name)
    key = new_key()
    cert = build(x500(subject_text), key, ca_cert.subject, ca_key, False)
    # 3DES and SHA-1, which Mono's PKCS#12 reader takes.
    encryption = (serialization.PrivateFormat.PKCS12.encryption_builder().kdf_rounds(2048)
                  .key_cert_algorithm(pkcs12.PBES.PBESv1SHA1And3KeyTripleDESCBC).hmac_hash(hashes.SHA1())
                  .build(password.encode()))
    return pkcs12.serialize_key_and_certificates(None, key, cert, [ca_cert, *extra], encryption)


def issued_by(cert, ca_name):
    """True when cert carries a valid signature of the CA called ca_name."""
    if cert is None or not os.path.exists(os.path.join(DATA, "ca", ca_name + ".pem")):
        return False
    ca_cert = ca(ca_name)[1]
    if cert.issuer != ca_cert.subject:
        return False
    try:
        ca_cert.public_key().verify(cert.signature, cert.tbs_certificate_bytes, padding.PKCS1v15(),
                                    cert.signature_hash_algorithm)
        return True
    except Exception:
        return False


def cert_tenant(cert):
    """The tenant whose CA issued cert, or None."""
    if cert is None:
        return None
    cn = cert.issuer.get_attributes_for_oid(NameOID.COMMON_NAME)
    name = cn[0].value if cn else ""
    if name.startswith("SOLMEREN-Deploy-") and issued_by(cert, name):
        return name[len("SOLMEREN-Deploy-"):]
    return None


def known_tenant(tenant):
    return bool(tenant) and os.path.isdir(os.path.join(DATA, "cloud", tenant.upper()))


# ---- request bodies ----
def form(body):
    return {k: v[0] for k, v in urllib.parse.parse_qs(body.decode("utf-8", "replace"), keep_blank_values=True).items()}


def multipart(body, content_type):
    """The raw parts of a multipart body: [(headers text, content bytes)]."""
    m = re.search(r"boundary=([^;]+)", content_type or "")
    if not m:
        return []
    parts = []
    for chunk in body.split(b"--" + m.group(1).strip().encode()):
        chunk = chunk.strip(b"\r\n") if not chunk.startswith(b"\r\n--") else b""
        if not chunk or chunk == b"--":
            continue
        head, sep, content = chunk.partition(b"\r\n\r\n")
        parts.append((head.decode("utf-8", "replace"), content) if sep else ("", chunk))
    return parts


def store(folder, page, fields):
    with open(path(*folder, page + ".json"), "w") as f:
        json.dump(fields, f, indent=1)


# ---- pages ----
def answer(status, text, reason=None, ctype="text/plain"):
    return status, reason, text if isinstance(text, bytes) else text.encode(), ctype


def deploy_point(page, headers, body):
    page = page.lower()
    if page == "/enroll/certreq.aspx":
        f = form(body)
        return answer(200, issue_pfx(DP_CA, f.get("X500Name", ""), f.get("PassWord", "")), "OK", "application/x-pkcs12")
    if page == "/careq.aspx":
        return answer(200, ca(DP_CA)[1].public_bytes(serialization.Encoding.DER), "OK", "application/pkix-cert")
    if page.startswith("/inv_") and page.endswith(".aspx"):
        f = form(body)
        store(["dp", safe(f.get("SystemName"))], page[1:-5], f)
        return answer(200, "Stored " + page[1:])
    if page == "/file_put.aspx":
        for head, content in multipart(body, headers.get("Content-Type")):
            if "filename=" in head:
                with zipfile.ZipFile(io.BytesIO(content)) as z:
                    names = z.namelist()
                    meta = next(n for n in names if n.replace("\\", "/").split("/")[-1].lower() == "meta.xml")
                    xml = z.read(meta).decode("utf-16" if z.read(meta)[:2] in (b"\xff\xfe", b"\xfe\xff") else "utf-8-sig")
                    dest = re.search(r"<Destination>(.*?)</Destination>", xml, re.S).group(1)
                    for n in names:
                        if n != meta and not n.endswith("/"):
                            base = n.replace("\\", "/").split("/")[-1]
                            with open(path("dp", "files", *dest.replace("\\", "/").strip("/").split("/"), base), "wb") as out:
                                out.write(z.read(n))
                return answer(200, "Stored " + dest)
        return answer(400, "No payload", "Bad Request")
    if page == "/file_get.aspx":
        wanted = form(body).get("Path", "")
        local = os.path.join(DATA, "dp", "files", *wanted.replace("\\", "/").strip("/").split("/"))
        if not os.path.isfile(local):
            return answer(404, "Not found", "Not Found")
        out = io.BytesIO()
        with zipfile.ZipFile(out, "w") as z:
            z.write(local, os.path.basename(local))
        return answer(200, out.getvalue(), "OK", "application/zip")
    if page == "/latestnewsutc.aspx":
        news = os.path.join(DATA, "dp", "news")
        times = [os.path.getmtime(os.path.join(news, n)) for n in os.listdir(news)] if os.path.isdir(news) else []
        if not times:
            return answer(200, "")
        return answer(200, datetime.datetime.utcfromtimestamp(max(times)).strftime("%Y-%m-%d %H:%M:%S"))
    return answer(404, "Not found", "Not Found")


def cloud(host, page, headers, body, peer):
    page = page.lower()
    if host == "certs.example" and page == "/enroll/certreq.aspx":
        f = form(body)
        tenant = f.get("Tenant_ID", "").upper()
        if not known_tenant(tenant):
            return answer(403, "Unknown tenant", "Forbidden")
        store(["cloud", tenant, safe(f.get("SystemName"))], "user_certreq", f)
        root = ca("SOLMEREN-Standin-Root")[1]
        return answer(200, issue_pfx("SOLMEREN-Deploy-" + tenant, "CN=" + f.get("Tenant_User_Email", f.get("UserName", "")),
                                     f.get("PassWord", ""), [root]), "OK", "application/x-pkcs12")
    if page == "/enroll/certreq.aspx":
        f = form(body)
        tenant = f.get("Tenant_ID", "").upper()
        if not known_tenant(tenant):
            return answer(403, "Unknown tenant", "Forbidden")
        return answer(200, issue_pfx("SOLMEREN-Deploy-" + tenant, f.get("X500Name", ""), f.get("PassWord", "")),
                      "OK", "application/x-pkcs12")
    tenant = cert_tenant(peer)
    if not page.startswith("/dp/") or tenant is None or not known_tenant(tenant):
        return answer(403, UNTRUSTED, "Forbidden")
    if page == "/dp/cloudping.aspx":
        paid = os.path.exists(os.path.join(DATA, "cloud", tenant, "paid"))
        return answer(200, "Cloud Subscription OK" if paid else "Cloud Subscription Expired")
    if page == "/dp/inv_wu_log.aspx":
        system = safe(headers.get("SystemName"))
        for head, content in multipart(body, headers.get("Content-Type")):
            if "filename=" in head:
                stamp = safe(headers.get("Create_Time")) + "-" + uuid.uuid4().hex[:8]
                with open(path("cloud", tenant, system, "wu_logs", stamp + ".log"), "wb") as out:
                    out.write(content)
        return answer(200, "Stored log")
    if page.startswith("/dp/inv_") and page.endswith(".aspx"):
        f = form(body)
        store(["cloud", tenant, safe(f.get("SystemName"))], page[4:-5], f)
        return answer(200, "Stored " + page[4:])
    return answer(404, "Not found", "Not Found")


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    peer = None

    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (self.server.server_address[1], fmt % args))

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        page = urllib.parse.unquote(urllib.parse.urlparse(self.path).path).replace("\\", "/")
        page = re.sub("/+", "/", page)
        try:
            if self.server.server_address[1] == 443:
                host = (self.headers.get("Host") or "").split(":")[0].lower()
                status, reason, data, ctype = cloud(host, page, self.headers, body, self.peer)
            else:
                status, reason, data, ctype = deploy_point(page, self.headers, body)
        except Exception as e:  # a stand-in's own fault answers 500 with its message
            status, reason, data, ctype = answer(500, repr(e), "Internal Server Error")
        self.send_response(status, reason)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(data)
        self.close_connection = True

    do_GET = do_POST


class TlsIO(io.RawIOBase):
    def __init__(self, conn):
        self.conn = conn

    def readable(self):
        return True

    def writable(self):
        return True

    def readinto(self, b):
        try:
            data = self.conn.recv(len(b))
        except (SSL.ZeroReturnError, SSL.SysCallError):
            return 0
        b[:len(data)] = data
        return len(data)

    def write(self, b):
        self.conn.sendall(bytes(b))
        return len(b)


class TlsHandler(Handler):
    def setup(self):
        self.connection = self.request
        self.request.set_accept_state()
        self.request.do_handshake()
        cert = self.request.get_peer_certificate()
        self.peer = cert.to_cryptography() if cert else None
        self.rfile = io.BufferedReader(TlsIO(self.request))
        self.wfile = TlsIO(self.request)

    def finish(self):
        try:
            self.request.shutdown()
        except SSL.Error:
            pass


class Server(socketserver.ThreadingMixIn, http.server.HTTPServer):
    daemon_threads = True
    allow_reuse_address = True


class TlsServer(Server):
    def __init__(self, address, handler):
        super().__init__(address, handler)
        key, cert = server_cert()
        ctx = SSL.Context(SSL.TLS_METHOD)
        ctx.set_min_proto_version(SSL.TLS1_2_VERSION)
        ctx.set_cipher_list(b"DEFAULT:@SECLEVEL=0")
        ctx.use_privatekey_file(key)
        ctx.use_certificate_chain_file(cert)
        # Client certificates are asked for and checked per page (403.16), not refused here.
        ctx.set_verify(SSL.VERIFY_PEER, lambda *a: True)
        ctx.set_session_id(b"standin")
        self.ctx = ctx

    def get_request(self):
        sock, addr = self.socket.accept()
        return SSL.Connection(self.ctx, sock), addr

    def shutdown_request(self, request):
        try:
            request.sock_shutdown(socket.SHUT_RDWR)
        except OSError:
            pass
        request.close()


def server_cert():
    """The HTTPS certificate for the cloud names, from the stand-in root CA (ca/SOLMEREN-Standin-Root.pem)."""
    kp, cp = path("ca", "server.key"), path("ca", "server.pem")
    if not os.path.exists(cp):
        root_key, root = ca("SOLMEREN-Standin-Root")
        key = new_key()
        cert = build(x509.Name([x509.NameAttribute(NameOID.COMMON_NAME, CLOUD_NAMES[0])]), key, root.subject,
                     root_key, False, 825, CLOUD_NAMES)
        open(kp, "wb").write(key.private_bytes(serialization.Encoding.PEM, serialization.PrivateFormat.PKCS8,
                                               serialization.NoEncryption()))
        open(cp, "wb").write(cert.public_bytes(serialization.Encoding.PEM) + root.public_bytes(serialization.Encoding.PEM))
    return kp, cp


def main():
    # Port 80 opens last: once it answers, the others and the CA files are ready.
    for s in [TlsServer(("127.0.0.1", 443), TlsHandler), Server(("127.0.0.1", 4444), Handler)]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    last = Server(("127.0.0.1", 80), Handler)
    print("stand-in servers ready, data in " + DATA, flush=True)
    last.serve_forever()


if __name__ == "__main__":
    main()
