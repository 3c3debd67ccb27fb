#!/usr/bin/env python3
"""Stand-in for Amazon SNS, the push service behind DalviLin's notification settings.

Starts moto_server (installed on the machine) on 127.0.0.1, creates the platform applications and
the push topics that the app subscribes its device endpoint to, prints "ready <url>" and runs until
it is stopped (Ctrl-C or SIGTERM), taking moto_server down with it.

usage: python3 stubs/sns/sns_stand_in.py [PORT]        (default 5055)
"""
import os, signal, socket, subprocess, sys, time

import boto3

port = int(sys.argv[1]) if len(sys.argv) > 1 else 5055
url = f"http://127.0.0.1:{port}"
server = subprocess.Popen(["moto_server", "-H", "127.0.0.1", "-p", str(port)],
                          stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)


def stop(*_):
    # The main thread's server.wait() returns once moto_server has ended, and the script with it.
    server.terminate()


signal.signal(signal.SIGTERM, stop)
signal.signal(signal.SIGINT, stop)

for _ in range(200):
    try:
        socket.create_connection(("127.0.0.1", port), timeout=0.2).close()
        break
    except OSError:
        if server.poll() is not None:
            sys.exit(f"moto_server did not start on port {port}")
        time.sleep(0.1)

sns = boto3.client("sns", endpoint_url=url, region_name="us-east-1",
                   aws_access_key_id=os.environ.get("AWS_ACCESS_KEY_ID", "testing"),
                   aws_secret_access_key=os.environ.get("AWS_SECRET_ACCESS_KEY", "testing"))
# The apps' push services: GCM (Firebase) for Android, APNS for iOS; the credentials are placeholders.
sns.create_platform_application(Name="DalviLin", Platform="GCM", Attributes={"PlatformCredential": "stand-in"})
sns.create_platform_application(Name="DalviLin", Platform="APNS",
                                Attributes={"PlatformCredential": "stand-in", "PlatformPrincipal": "stand-in"})
for topic in ("all", "sirens", "banners", "highlighted"):
    sns.create_topic(Name=topic)

print(f"ready {url}", flush=True)
server.wait()
