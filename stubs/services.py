# Stand-ins for the outside services the back end calls (local only, 127.0.0.1):
#   WeChat sign-in  https://api.weixin.qq.com/sns/jscode2session -> http://127.0.0.1:8201/sns/jscode2session
#   SMS gateway                                                  -> http://127.0.0.1:8202/sms/send (+ GET /sms/sent?mobile=)
#   voice-broadcast relay (TCP, "$<json>$" frames)               -> 127.0.0.1:8111 (+ GET http://127.0.0.1:8202/audio/received)
# Python 3 standard library only.
import argparse, hashlib, json, os, re, socketserver, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

HOST = "127.0.0.1"
CODE_RE = re.compile(r"^[A-Za-z0-9_-]+$")
LOCK = threading.Lock()
ARGS = None


def record(name, obj):
    with LOCK, open(os.path.join(ARGS.record_dir, name), "a", encoding="utf-8") as f:
        f.write(json.dumps(obj, ensure_ascii=False) + "\n")


def read_records(name):
    path = os.path.join(ARGS.record_dir, name)
    if not os.path.exists(path):
        return []
    with LOCK, open(path, encoding="utf-8") as f:
        return [json.loads(line) for line in f if line.strip()]


class Handler(BaseHTTPRequestHandler):
    def log_message(self, fmt, *a):
        pass

    def reply(self, obj, status=200):
        body = json.dumps(obj, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def params(self):
        url = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        n = int(self.headers.get("Content-Length") or 0)
        if n and self.command == "POST":
            body = self.rfile.read(n).decode("utf-8", "replace")
            if "json" in (self.headers.get("Content-Type") or ""):
                q.update(json.loads(body or "{}"))
            else:
                q.update({k: v[0] for k, v in parse_qs(body, keep_blank_values=True).items()})
        return url.path, q

    def do_GET(self):
        self.route()

    def do_POST(self):
        self.route()

    def route(self):
        path, q = self.params()
        port = self.server.server_address[1]
        if port == 8201 and path == "/sns/jscode2session":
            return self.reply(jscode2session(q))
        if port == 8202 and path == "/sms/send" and self.command == "POST":
            mobile, content = (q.get("mobile") or "").strip(), q.get("content") or ""
            if not mobile or not content:
                return self.reply({"code": 1, "msg": "missing mobile or content"})
            record("sms.jsonl", {"mobile": mobile, "content": content, "time": time.strftime("%Y-%m-%d %H:%M:%S")})
            return self.reply({"code": 0, "msg": "ok"})
        if port == 8202 and path == "/sms/sent":
            return self.reply([m for m in read_records("sms.jsonl") if m.get("mobile") == q.get("mobile")])
        if port == 8202 and path == "/audio/received":
            return self.reply(read_records("audio.jsonl"))
        self.reply({"errcode": 404, "errmsg": "not found"}, 404)


def jscode2session(q):
    if q.get("appid") != ARGS.appid or q.get("secret") != ARGS.secret:
        return {"errcode": 40125, "errmsg": "invalid appsecret"}
    code = q.get("js_code") or ""
    if not CODE_RE.match(code):
        return {"errcode": 40029, "errmsg": "invalid code"}
    digest = hashlib.sha1((ARGS.appid + code).encode("utf-8")).hexdigest()
    session = hashlib.sha1(("session" + code).encode("utf-8")).hexdigest()[:24]
    return {"openid": "o" + digest[:27], "session_key": session, "expires_in": 7200}


class AudioRelay(socketserver.BaseRequestHandler):
    """Reads "$<json>$" frames; records each as it completes (the app may not close its socket promptly)."""
    def handle(self):
        self.request.settimeout(30)
        buf = b""
        while True:
            try:
                chunk = self.request.recv(4096)
            except OSError:
                chunk = b""
            if not chunk:
                break
            buf += chunk
            buf = self.take_frames(buf)

    @staticmethod
    def take_frames(buf):
        while True:
            start = buf.find(b"$")
            if start < 0:
                return b""
            end = buf.find(b"$", start + 1)
            while end >= 0:  # a '$' inside the json text does not end the frame
                try:
                    record("audio.jsonl", json.loads(buf[start + 1:end].decode("utf-8")))
                    break
                except ValueError:
                    end = buf.find(b"$", end + 1)
            if end < 0:
                return buf[start:]
            buf = buf[end + 1:]


class TCP(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    global ARGS
    p = argparse.ArgumentParser(description="local stand-ins for WeChat, SMS gateway and voice relay")
    p.add_argument("--appid", default="wx-local-appid")
    p.add_argument("--secret", default="wx-local-secret")
    p.add_argument("--record-dir", default=".")
    ARGS = p.parse_args()
    os.makedirs(ARGS.record_dir, exist_ok=True)
    servers = [ThreadingHTTPServer((HOST, 8201), Handler), ThreadingHTTPServer((HOST, 8202), Handler),
               TCP((HOST, 8111), AudioRelay)]
    for s in servers[1:]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    print("stub services on 127.0.0.1:8201 (WeChat), :8202 (SMS, records), :8111 (voice relay)", flush=True)
    servers[0].serve_forever()


if __name__ == "__main__":
    main()
