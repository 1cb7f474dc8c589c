#!/usr/bin/env python3
"""Stand-ins for the launcher's servers: S3 (moto's server, seeded with one bucket for each folder
under stubs/s3/, readable without keys, as the code's QA keys are empty) and the game server's
status endpoint.

Usage: serve.py [S3_PORT] [STATUS_PORT] [--offline]
A port of 0 takes any free port. Once both serve, one line gives their addresses; the launcher
reaches them through AWS_ENDPOINT_URL_S3 and CYRIBEX_STATUS_URL. With --offline the status
endpoint answers "false", so the launcher shows "Server Offline".
"""
import json
import logging
import os
import sys
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

import boto3
from moto.server import ThreadedMotoServer

Arguments = [a for a in sys.argv[1:] if a != "--offline"]
Online = "false" if "--offline" in sys.argv else "true"
Started = time.time()
logging.getLogger("werkzeug").setLevel(logging.ERROR)


class StatusHandler(BaseHTTPRequestHandler):
    def do_GET(self):
        Body = json.dumps({"online": Online, "uptime_in_seconds": int(time.time() - Started)}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(Body)))
        self.end_headers()
        self.wfile.write(Body)

    def log_message(self, *args):
        pass


S3Server = ThreadedMotoServer("127.0.0.1", int(Arguments[0]) if Arguments else 5000, verbose=False)
S3Server.start()
S3Url = "http://127.0.0.1:%d" % S3Server.get_host_and_port()[1]

S3 = boto3.client("s3", endpoint_url=S3Url, region_name="us-east-1", aws_access_key_id="stub", aws_secret_access_key="stub")
BucketsRoot = os.path.join(os.path.dirname(os.path.abspath(__file__)), "s3")
for Bucket in sorted(os.listdir(BucketsRoot)):
    S3.create_bucket(Bucket=Bucket, ACL="public-read")
    for Folder, _, Names in os.walk(os.path.join(BucketsRoot, Bucket)):
        for Name in Names:
            Path = os.path.join(Folder, Name)
            Key = os.path.relpath(Path, os.path.join(BucketsRoot, Bucket)).replace(os.sep, "/")
            with open(Path, "rb") as File:
                S3.put_object(Bucket=Bucket, Key=Key, Body=File.read(), ACL="public-read")

Status = ThreadingHTTPServer(("127.0.0.1", int(Arguments[1]) if len(Arguments) > 1 else 5001), StatusHandler)
threading.Thread(target=Status.serve_forever, daemon=True).start()

print("s3 %s status http://127.0.0.1:%d" % (S3Url, Status.server_address[1]), flush=True)
threading.Event().wait()
