# Stand-in for the cloud pronunciation-scoring service that ShengxiNonStreamingSpeechToTextService
# posts a recording to; the service can't be had here and nothing is scored. It listens where
# "scoreUrl" of config.json points and reads the multipart post: word_name, myWavfile holding a
# RIFF/WAVE file, and the Bearer token. It answers {"score": "<n>"} with the score it is started
# with; a post without a WAV file gets 400, one without a Bearer token 401.
#
#     python3 stubs/ScoringService/scoring_server.py SCORE [CONFIG]
import email.parser
import email.policy
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

score = sys.argv[1]
config = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(__file__), "../../Assets/StreamingAssets/Configs/config.json")
url = urlsplit(json.load(open(config, encoding="utf-8"))["scoreUrl"])


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # answers Expect: 100-continue

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        form = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
            b"Content-Type: " + self.headers.get("Content-Type", "").encode() + b"\r\n\r\n" + body)
        parts = {p.get_param("name", header="content-disposition"): p.get_payload(decode=True)
                 for p in form.iter_parts()} if form.is_multipart() else {}
        wav = parts.get("myWavfile") or b""
        if self.path != url.path:
            status, answer = 404, {"error": "no such path"}
        elif not self.headers.get("Authorization", "").startswith("Bearer "):
            status, answer = 401, {"error": "no Bearer token"}
        elif not parts.get("word_name") or wav[:4] != b"RIFF" or wav[8:12] != b"WAVE":
            status, answer = 400, {"error": "word_name and a WAV file in myWavfile are needed"}
        else:
            status, answer = 200, {"score": score}
        data = json.dumps(answer).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


print("scoring stand-in on %s, score %s" % (url.geturl(), score), flush=True)
ThreadingHTTPServer((url.hostname, url.port or 80), Handler).serve_forever()
