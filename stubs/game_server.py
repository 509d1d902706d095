#!/usr/bin/env python3
"""Stand-in for the game's server (not the real one): sign-up, sign-in, password reset, new songs,
news and score ranking, kept in memory and worked out from what each request sends. Verification
codes are printed here in place of the mail.

Usage: python3 stubs/game_server.py PORT SONGS_DIR   (listens on 127.0.0.1; the game reaches it
through GAME_SERVER=http://127.0.0.1:PORT). SONGS_DIR holds <id>.chart, <id>.wav and <id>.png for
each song and, if there is news, news.json: a list of {"date", "title", "text"}, the date written
as yyyy/MM/dd HH:mm:ss.
"""
import datetime
import json
import os
import random
import secrets
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

PORT, SONGS = int(sys.argv[1]), sys.argv[2]
BASE = "http://127.0.0.1:%d" % PORT
DATE = "%Y/%m/%d %H:%M:%S"
accounts = {}  # player_name -> password
codes = {}  # player_name -> verification code, for sign-up and for a forgotten password
tokens = {}  # token -> player_name
best = {}  # (song_id, difficulty) -> {player_name: best score}


def send_code(name, why):
    codes[name] = "%06d" % random.randrange(10 ** 6)
    print("verification code for %s (%s): %s" % (name, why, codes[name]), flush=True)
    return "ok"


def new_token(name):
    token = secrets.token_hex(16)
    tokens[token] = name
    return token


def code_matches(f):
    return f.get("verification_code") and codes.get(f.get("player_name")) == f["verification_code"]


def sign_up(f):
    if f["player_name"] in accounts:
        return "the player name %s is already taken" % f["player_name"]
    return send_code(f["player_name"], "sign-up to " + f["email"])


def verify(f):
    if not code_matches(f):
        return "verification failed"
    del codes[f["player_name"]]
    accounts[f["player_name"]] = f["password"]
    return new_token(f["player_name"])


def login(f):
    if f.get("player_name") in accounts and accounts[f["player_name"]] == f.get("password"):
        return new_token(f["player_name"])
    return "failed"


def reset(f):
    action = f.get("action")
    if action == "forget_password" and f.get("player_name") in accounts:
        return send_code(f["player_name"], "forgotten password")
    if action == "verify" and code_matches(f):
        del codes[f["player_name"]]
        return new_token(f["player_name"])
    if action == "verify":
        return "verification failed"
    if action == "reset_password" and f.get("token") in tokens and f.get("password"):
        accounts[tokens[f["token"]]] = f["password"]
        return "ok"
    return "invalid request"


def since(f):
    return datetime.datetime.strptime(f["last_check_date"], DATE)


def new_songs(f):
    songs = []
    for file in sorted(os.listdir(SONGS)):
        path = os.path.join(SONGS, file)
        if file.endswith(".chart") and datetime.datetime.fromtimestamp(int(os.path.getmtime(path))) > since(f):
            song_id = file[:-len(".chart")]
            with open(path, encoding="utf-8") as chart:
                title = next((l[6:].strip() for l in chart if l.startswith("TITLE:")), song_id)
            songs.append({"title": title, "id": song_id, "chart": "%s/songs/%s.chart" % (BASE, song_id),
                          "wav": "%s/songs/%s.wav" % (BASE, song_id), "image": "%s/songs/%s.png" % (BASE, song_id)})
    return json.dumps(songs)


def news(f):
    path = os.path.join(SONGS, "news.json")
    items = json.load(open(path, encoding="utf-8")) if os.path.exists(path) else []
    return json.dumps([n for n in items if datetime.datetime.strptime(n["date"], DATE) > since(f)])


def record(f):
    name = tokens.get(f.get("token"))
    if name is None:
        return "invalid request"
    scores = best.setdefault((f["song_id"], f["difficulty"]), {})
    scores[name] = max(scores.get(name, -1), int(f["score"]))
    ranking = [{"rank": 1 + sum(s > score for s in scores.values()), "player_name": n, "score": score}
               for n, score in sorted(scores.items(), key=lambda p: -p[1])]
    return json.dumps({"total": len(ranking), "my_record": next(r for r in ranking if r["player_name"] == name),
                       "ranking_data": ranking[:10]})


PAGES = {"/sign-up/sign-up.php": sign_up, "/sign-up/verify.php": verify, "/login/login.php": login,
         "/sign-up/reset.php": reset, "/search-new-songs/search-new-songs.php": new_songs,
         "/news/news.php": news, "/record/record.php": record}


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, kind="text/plain; charset=utf-8"):
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        length = int(self.headers.get("Content-Length", 0))
        f = {k: v[0] for k, v in parse_qs(self.rfile.read(length).decode("utf-8"), keep_blank_values=True).items()}
        page = PAGES.get(self.path)
        if page is None:
            return self.answer(404, b"not found")
        try:
            text = page(f)
        except (KeyError, ValueError):
            text = "invalid request"
        self.answer(200, text.encode("utf-8"))

    def do_GET(self):
        path = os.path.join(SONGS, os.path.basename(self.path))
        if not self.path.startswith("/songs/") or not os.path.isfile(path):
            return self.answer(404, b"not found")
        with open(path, "rb") as file:
            self.answer(200, file.read(), "application/octet-stream")

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    print("game server stand-in listening on %s, songs from %s" % (BASE, SONGS), flush=True)
    server.serve_forever()
