# A plain stand-in for the game-server control panel's api.ashx, so uget can be tried on this machine.
# It is not the panel: it checks u, p and i and answers with what it was sent.
# Start: python3 stubs/panel.py PORT USERNAME PASSWORD ID (listens on 127.0.0.1:PORT)
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs

port, user = int(sys.argv[1]), sys.argv[2:5]


class Panel(BaseHTTPRequestHandler):
    def do_POST(self):
        if not self.path.split("?")[0].endswith("api.ashx"):
            return self.send_error(404)
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()
        form = {k: v[0] for k, v in parse_qs(body, keep_blank_values=True).items()}
        if [form.get(k) for k in ("u", "p", "i")] != user:
            reply = "ERROR:  wrong username, password or id"
        elif not form.get("c"):
            reply = "ERROR:  no command"
        else:
            reply = "OK:  " + " ".join(k + "=" + form[k] for k in ("c", "o1", "o2", "o3") if k in form)
        data = reply.encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


HTTPServer(("127.0.0.1", port), Panel).serve_forever()
