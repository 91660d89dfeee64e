"""Stand-in for WeChat's servers (api.weixin.qq.com, file.api.weixin.qq.com, api.mch.weixin.qq.com,
mp.weixin.qq.com, open.weixin.qq.com), for the tests and the example of this repository only.

WeChat can't be reached from here, so this server answers the paths that the Wechat and weixinopen
libraries call, on 127.0.0.1 (HTTPS on 443, HTTP on 80), with state in memory. It holds one official
account, one merchant and one third-party platform with one authorising account, taken from the
environment (stubs/env.sh gives the defaults). Tokens, tickets and codes that it issues are checked
on later calls; every reply is computed from the request and the stored state.

Paths outside WeChat's: POST /stub/paid (out_trade_no, transaction_id, total_fee, coupon_fee)
records a paid order, POST /stub/expire ends every token and ticket issued so far.
"""
import hashlib
import json
import os
import re
import secrets
import ssl
import struct
import sys
import threading
import time
import urllib.parse
import xml.etree.ElementTree as ET
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

ENV = os.environ.get
APPID, APPSECRET = ENV("WX_APPID"), ENV("WX_APPSECRET")
MCH_ID, MCH_KEY = ENV("WX_MCH_ID"), ENV("WX_MCH_KEY")
COMPONENT_APPID, COMPONENT_SECRET = ENV("WX_COMPONENT_APPID"), ENV("WX_COMPONENT_APPSECRET")
COMPONENT_TICKET, AUTHORIZER_APPID = ENV("WX_COMPONENT_VERIFY_TICKET"), ENV("WX_AUTHORIZER_APPID")
FOLLOWERS = int(ENV("WX_FOLLOWERS", "3"))
TTL = 7200

lock = threading.RLock()
tokens = {}      # token -> {kind, appid, expires, ...}; kinds: access, jsapi, component, web
codes = {}       # code -> {kind, appid, expires, used, ...}; kinds: oauth, web_refresh, pre_auth, auth_code
authorized = {}  # authorizer appid -> {refresh_token, options}
orders = {}      # out_trade_no -> {transaction_id, total_fee, refunds: [...]}
counter = [1000]


class WxError(Exception):
    def __init__(self, errcode, errmsg):
        super().__init__(errmsg)
        self.errcode, self.errmsg = errcode, errmsg


def next_id():
    with lock:
        counter[0] += 1
        return counter[0]


def new_token(length=64):
    return secrets.token_urlsafe(length)[:length]


class Account:
    """One official account's data, seeded with a few followers."""

    def __init__(self, appid):
        self.appid = appid
        self.users = {}
        self.groups = {0: "未分组", 1: "黑名单", 2: "星标组"}
        for i in range(1, FOLLOWERS + 1):
            openid = "o" + hashlib.md5(("%s-%d" % (appid, i)).encode()).hexdigest()[:27]
            self.users[openid] = {"subscribe": 1, "openid": openid, "nickname": "粉丝%d" % i, "sex": i % 3,
                                  "language": "zh_CN", "city": "广州", "province": "广东", "country": "中国",
                                  "headimgurl": "http://wx.qlogo.cn/mmopen/%s/0" % openid,
                                  "subscribe_time": int(time.time()) - 86400 * i, "groupid": 0}
        self.menu = None
        self.media = {}       # media_id -> {type, data, filename, created_at, permanent, title, introduction}
        self.news = {}        # media_id -> {articles, update_time, permanent}
        self.industry = None
        self.templates = {}
        self.mass = {}        # msg_id -> status
        self.qrcodes = {}
        self.short_urls = {}
        self.kf = {}          # kf_account -> {kf_nick, kf_id, kf_headimgurl, password}
        self.sessions = {}    # openid -> {kf_account, createtime}
        self.waiting = {}     # openid -> latest_time
        self.records = []     # customer-service records

    def user(self, openid):
        if openid not in self.users:
            raise WxError(40003, "invalid openid")
        return self.users[openid]


accounts = {}
apps = {APPID: APPSECRET}


def account(appid):
    with lock:
        if appid not in accounts:
            accounts[appid] = Account(appid)
        return accounts[appid]


def check_token(token, kind="access"):
    if not token:
        raise WxError(41001, "access_token missing")
    t = tokens.get(token)
    if t is None or t["kind"] != kind:
        raise WxError(40001, "invalid credential, access_token is invalid or not latest")
    if t["expires"] <= time.time():
        raise WxError(42001, "access_token expired")
    return t


def take_code(code, kind, **match):
    c = codes.get(code)
    if c is None or c["kind"] != kind or any(c.get(k) != v for k, v in match.items()):
        raise WxError(40029, "invalid code")
    if c["used"]:
        raise WxError(40163, "code been used")
    if c["expires"] <= time.time():
        raise WxError(42003, "code expired")
    c["used"] = True
    return c


def lenient_json(body):
    text = body.decode("utf-8").strip()
    if not text:
        return {}
    # The libraries build some bodies by hand with a comma before the closing brace.
    return json.loads(re.sub(r",\s*([}\]])", r"\1", text))


def ok(**extra):
    return dict({"errcode": 0, "errmsg": "ok"}, **extra)


# ---------------------------------------------------------------- png for showqrcode

def png(seed):
    """A 25x25 module black-and-white code image, 4 pixels a module, drawn from the ticket's hash."""
    bits = "".join(format(b, "08b") for b in hashlib.sha512(seed.encode()).digest() * 2)
    size, scale = 25, 4
    rows = []
    for y in range(size * scale):
        row = bytearray([0])
        for x in range(size * scale):
            row.append(0 if bits[(y // scale) * size + x // scale] == "1" else 255)
        rows.append(bytes(row))

    def chunk(tag, data):
        return struct.pack(">I", len(data)) + tag + data + struct.pack(">I", zlib.crc32(tag + data) & 0xffffffff)

    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", size * scale, size * scale, 8, 0, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(b"".join(rows))) + chunk(b"IEND", b""))


# ---------------------------------------------------------------- official account: tokens and OAuth

def check_app(appid, secret, known=apps):
    if appid not in known:
        raise WxError(40013, "invalid appid")
    if secret != known[appid]:
        raise WxError(40125, "invalid appsecret")


def cgi_token(r):
    appid = r.q("appid")
    check_app(appid, r.q("secret"))
    token = new_token()
    tokens[token] = {"kind": "access", "appid": appid, "expires": time.time() + TTL}
    return {"access_token": token, "expires_in": TTL}


def getticket(r):
    t = check_token(r.q("access_token"))
    ticket = new_token(86)
    tokens[ticket] = {"kind": "jsapi", "appid": t["appid"], "expires": time.time() + TTL}
    return ok(ticket=ticket, expires_in=TTL)


def authorize(r):
    appid, redirect = r.q("appid"), r.q("redirect_uri")
    component = r.q("component_appid")
    if (appid not in apps and appid not in authorized) or not redirect or (component and component != COMPONENT_APPID):
        return 400, "text/plain", "参数错误".encode()
    acc = account(appid)
    # Each visit is a new WeChat user; snsapi_userinfo lets the page read the user's profile.
    openid = "o" + new_token(27)
    acc.users[openid] = {"subscribe": 0, "openid": openid, "nickname": "访客%d" % next_id(), "sex": 1,
                         "language": "zh_CN", "city": "深圳", "province": "广东", "country": "中国",
                         "headimgurl": "http://wx.qlogo.cn/mmopen/%s/0" % openid, "visitor": True}
    code = new_token(32)
    codes[code] = {"kind": "oauth", "appid": appid, "openid": openid, "scope": r.q("scope"),
                   "component_appid": component, "used": False, "expires": time.time() + 300}
    sep = "&" if "?" in redirect else "?"
    return 302, redirect + sep + urllib.parse.urlencode({"code": code, "state": r.q("state")})


def web_token(appid, openid, scope):
    token, refresh = new_token(), new_token()
    tokens[token] = {"kind": "web", "appid": appid, "openid": openid, "scope": scope, "expires": time.time() + TTL}
    codes[refresh] = {"kind": "web_refresh", "appid": appid, "openid": openid, "scope": scope, "used": False,
                      "expires": time.time() + 30 * 86400}
    return {"access_token": token, "expires_in": TTL, "refresh_token": refresh, "openid": openid, "scope": scope}


def sns_access_token(r):
    appid = r.q("appid")
    check_app(appid, r.q("secret"))
    c = take_code(r.q("code"), "oauth", appid=appid, component_appid=None)
    return web_token(appid, c["openid"], c["scope"])


def sns_userinfo(r):
    t = check_token(r.q("access_token"), "web")
    if r.q("openid") != t["openid"]:
        raise WxError(40003, "invalid openid")
    if "snsapi_userinfo" not in (t["scope"] or ""):
        raise WxError(48001, "api unauthorized")
    u = account(t["appid"]).user(t["openid"])
    return {k: u[k] for k in ("openid", "nickname", "sex", "province", "city", "country", "headimgurl")} | {
        "privilege": [], "unionid": "u" + hashlib.md5(u["openid"].encode()).hexdigest()[:27]}


# ---------------------------------------------------------------- official account APIs

def custom_send(acc, r):
    body = r.json()
    acc.user(body.get("touser"))
    msgtype = body.get("msgtype")
    if msgtype not in body:
        raise WxError(40008, "invalid message type")
    session = acc.sessions.get(body["touser"], {})
    acc.records.append({"worker": session.get("kf_account", ""), "openid": body["touser"], "opercode": 2002,
                        "time": int(time.time()), "text": json.dumps(body[msgtype], ensure_ascii=False)})
    return ok()


def menu_create(acc, r):
    buttons = r.json().get("button")
    if not isinstance(buttons, list) or not 1 <= len(buttons) <= 3:
        raise WxError(40016, "invalid button size")
    for b in buttons:
        if not b.get("name") or ("sub_button" not in b and b.get("type") not in ("click", "view")):
            raise WxError(40016, "invalid button")
    acc.menu = {"button": buttons}
    return ok()


def menu_get(acc, r):
    if acc.menu is None:
        raise WxError(46003, "menu no exist")
    return {"menu": acc.menu}


def menu_delete(acc, r):
    acc.menu = None
    return ok()


def group_id(acc, value):
    gid = int(value)
    if gid not in acc.groups:
        raise WxError(40050, "invalid group id")
    return gid


def groups_create(acc, r):
    name = r.json().get("group", {}).get("name")
    if not name:
        raise WxError(40117, "invalid group name")
    gid = max(99, max(acc.groups)) + 1
    acc.groups[gid] = name
    return {"group": {"id": gid, "name": name}}


def groups_get(acc, r):
    followers = [u for u in acc.users.values() if u["subscribe"]]
    return {"groups": [{"id": gid, "name": name, "count": sum(1 for u in followers if u["groupid"] == gid)}
                       for gid, name in sorted(acc.groups.items())]}


def groups_getid(acc, r):
    return {"groupid": acc.user(r.json().get("openid"))["groupid"]}


def groups_update(acc, r):
    group = r.json().get("group", {})
    acc.groups[group_id(acc, group.get("id"))] = group.get("name")
    return ok()


def groups_members_update(acc, r):
    body = r.json()
    acc.user(body.get("openid"))["groupid"] = group_id(acc, body.get("to_groupid"))
    return ok()


def store_file(acc, r, media_type, permanent):
    if media_type not in ("image", "voice", "video", "thumb"):
        raise WxError(40004, "invalid media type")
    part = r.files().get("media")
    if part is None or not part[1]:
        raise WxError(41005, "media data missing")
    media_id = new_token(40)
    description = json.loads(r.files().get("description", (None, b"{}"))[1] or b"{}")
    acc.media[media_id] = {"type": media_type, "filename": part[0], "data": part[1], "created_at": int(time.time()),
                           "permanent": permanent, "title": description.get("title", ""),
                           "introduction": description.get("introduction", "")}
    return media_id


def media_upload(acc, r):
    media_type = r.q("type")
    media_id = store_file(acc, r, media_type, False)
    return {"type": media_type, "media_id": media_id, "created_at": acc.media[media_id]["created_at"]}


def media_get(acc, r):
    m = acc.media.get(r.q("media_id"))
    if m is None or m["permanent"]:
        raise WxError(40007, "invalid media_id")
    return 200, "application/octet-stream", m["data"], {"Content-disposition": 'attachment; filename="%s"' % m["filename"]}


def articles_of(body):
    articles = body.get("articles")
    if not articles:
        raise WxError(44003, "empty news data")
    return articles if isinstance(articles, list) else [articles]


def media_uploadnews(acc, r):
    media_id = new_token(40)
    acc.news[media_id] = {"articles": articles_of(r.json()), "update_time": int(time.time()), "permanent": False}
    return {"type": "news", "media_id": media_id, "created_at": acc.news[media_id]["update_time"]}


def media_uploadvideo(acc, r):
    media_id = store_file(acc, r, "video", False)
    return {"type": "video", "media_id": media_id, "created_at": acc.media[media_id]["created_at"]}


def material_add_news(acc, r):
    media_id = new_token(40)
    acc.news[media_id] = {"articles": articles_of(r.json()), "update_time": int(time.time()), "permanent": True}
    return {"media_id": media_id}


def permanent_news(acc, media_id):
    n = acc.news.get(media_id)
    if n is None or not n["permanent"]:
        raise WxError(40007, "invalid media_id")
    return n


def material_update_news(acc, r):
    body = r.json()
    news = permanent_news(acc, body.get("media_id"))
    index = int(body.get("index") or 0)
    if not 0 <= index < len(news["articles"]):
        raise WxError(40007, "invalid index")
    news["articles"][index] = articles_of(body)[0]
    news["update_time"] = int(time.time())
    return ok()


def material_add_material(acc, r):
    # A video comes with a description field; the libraries leave the type out of its URL.
    media_type = r.q("type") or ("video" if "description" in r.files() else None)
    media_id = store_file(acc, r, media_type, True)
    reply = {"media_id": media_id}
    if media_type == "image":
        reply["url"] = "http://mmbiz.qpic.cn/mmbiz/%s/0" % media_id
    return reply


def material_get(acc, r):
    media_id = r.json().get("media_id")
    if media_id in acc.news and acc.news[media_id]["permanent"]:
        return {"news_item": acc.news[media_id]["articles"]}
    m = acc.media.get(media_id)
    if m is None or not m["permanent"]:
        raise WxError(40007, "invalid media_id")
    if m["type"] == "video":
        return {"title": m["title"], "description": m["introduction"],
                "down_url": "http://mp.weixin.qq.com/stub/video/%s" % media_id}
    return 200, "application/octet-stream", m["data"]


def material_del(acc, r):
    media_id = r.json().get("media_id")
    if media_id in acc.news and acc.news[media_id]["permanent"]:
        del acc.news[media_id]
    elif media_id in acc.media and acc.media[media_id]["permanent"]:
        del acc.media[media_id]
    else:
        raise WxError(40007, "invalid media_id")
    return ok()


def material_count(acc, r):
    counts = {t: sum(1 for m in acc.media.values() if m["permanent"] and m["type"] == t) for t in ("voice", "video", "image")}
    return {"voice_count": counts["voice"], "video_count": counts["video"], "image_count": counts["image"],
            "news_count": sum(1 for n in acc.news.values() if n["permanent"])}


def material_batchget(acc, r):
    body = r.json()
    kind, offset, count = body.get("type"), int(body.get("offset") or 0), int(body.get("count") or 0)
    if not 1 <= count <= 20:
        raise WxError(40005, "invalid count")
    if kind == "news":
        items = [{"media_id": k, "content": {"news_item": n["articles"]}, "update_time": n["update_time"]}
                 for k, n in acc.news.items() if n["permanent"]]
    elif kind in ("image", "video", "voice"):
        items = [{"media_id": k, "name": m["filename"], "update_time": m["created_at"]}
                 for k, m in acc.media.items() if m["permanent"] and m["type"] == kind]
    else:
        raise WxError(40004, "invalid media type")
    page = items[offset:offset + count]
    return {"total_count": len(items), "item_count": len(page), "item": page}


def user_info(acc, r):
    u = acc.user(r.q("openid"))
    if not u["subscribe"]:
        return {"subscribe": 0, "openid": u["openid"]}
    return {k: v for k, v in u.items() if k != "visitor"}


def user_get(acc, r):
    followers = [u["openid"] for u in acc.users.values() if u["subscribe"]]
    start = followers.index(r.q("next_openid")) + 1 if r.q("next_openid") in followers else 0
    page = followers[start:start + 10000]
    reply = {"total": len(followers), "count": len(page), "next_openid": page[-1] if page else ""}
    if page:  # a page with no one on it comes without data
        reply["data"] = {"openid": page}
    return reply


def set_industry(acc, r):
    body = r.json()
    ids = [int(body.get("industry_id1") or 0), int(body.get("industry_id2") or 0)]
    if not all(1 <= i <= 41 for i in ids):
        raise WxError(40102, "invalid industry id")
    acc.industry = ids
    return ok()


def add_template(acc, r):
    short = r.json().get("template_id_short", "")
    if not re.match(r"^(TM|OPENTM)\w+$", short):
        raise WxError(40037, "invalid template_id")
    template_id = new_token(43)
    acc.templates[template_id] = short
    return ok(template_id=template_id)


def template_send(acc, r):
    body = r.json()
    acc.user(body.get("touser"))
    if body.get("template_id") not in acc.templates:
        raise WxError(40037, "invalid template_id")
    return ok(msgid=next_id())


def mass_message(acc, body):
    msgtype = body.get("msgtype")
    if msgtype not in body:
        raise WxError(40008, "invalid message type")
    if msgtype in ("mpnews", "mpvideo") and body[msgtype].get("media_id") not in set(acc.news) | set(acc.media):
        raise WxError(40007, "invalid media_id")


def mass_sendall(acc, r):
    body = r.json()
    mass_message(acc, body)
    f = body.get("filter", {})
    if not f.get("is_to_all"):
        group_id(acc, f.get("group_id"))
    msg_id = next_id()
    acc.mass[msg_id] = "SEND_SUCCESS"
    return {"errcode": 0, "errmsg": "send job submission success", "msg_id": msg_id, "msg_data_id": msg_id}


def mass_send(acc, r):
    body = r.json()
    mass_message(acc, body)
    if not body.get("touser"):
        raise WxError(40130, "invalid openid list size")
    for openid in body["touser"]:
        acc.user(openid)
    msg_id = next_id()
    acc.mass[msg_id] = "SEND_SUCCESS"
    return {"errcode": 0, "errmsg": "send job submission success", "msg_id": msg_id}


def mass_preview(acc, r):
    body = r.json()
    mass_message(acc, body)
    acc.user(body.get("touser"))
    return {"errcode": 0, "errmsg": "preview success", "msg_id": next_id()}


def mass_msg_id(acc, r):
    msg_id = int(r.json().get("msg_id") or 0)
    if msg_id not in acc.mass:
        raise WxError(40033, "invalid msg_id")
    return msg_id


def mass_delete(acc, r):
    acc.mass[mass_msg_id(acc, r)] = "DELETE"
    return ok()


def mass_get(acc, r):
    msg_id = mass_msg_id(acc, r)
    return {"msg_id": msg_id, "msg_status": acc.mass[msg_id]}


def qrcode_create(acc, r):
    body = r.json()
    action, scene = body.get("action_name"), body.get("action_info", {}).get("scene", {})
    if action not in ("QR_SCENE", "QR_LIMIT_SCENE", "QR_LIMIT_STR_SCENE") or not (scene.get("scene_id") or scene.get("scene_str")):
        raise WxError(40053, "invalid action info")
    ticket = "gQ" + new_token(54)
    reply = {"ticket": ticket, "url": "http://weixin.qq.com/q/" + hashlib.md5(ticket.encode()).hexdigest()[:22]}
    if action == "QR_SCENE":
        reply["expire_seconds"] = int(body.get("expire_seconds") or 30)
    acc.qrcodes[ticket] = {"scene": scene, "url": reply["url"]}
    return reply


def showqrcode(r):
    if not any(r.q("ticket") in a.qrcodes for a in list(accounts.values())):
        return 404, "text/plain", b"ticket not found"
    return 200, "image/png", png(r.q("ticket"))


def shorturl(acc, r):
    body = r.json()
    long_url = body.get("long_url", "")
    if body.get("action") != "long2short" or not re.match(r"^(https?://|weixin://wxpay)", long_url):
        raise WxError(40033, "invalid long_url")
    short = "http://w.url.cn/s/" + hashlib.md5(long_url.encode()).hexdigest()[:7]
    acc.short_urls[short] = long_url
    return ok(short_url=short)


def kf_of(acc, kf_account):
    if kf_account not in acc.kf:
        raise WxError(65401, "invalid kf_account")
    return acc.kf[kf_account]


def kf_list(acc, r):
    return {"kf_list": [{"kf_account": k, "kf_nick": v["kf_nick"], "kf_id": v["kf_id"],
                         "kf_headimgurl": v["kf_headimgurl"]} for k, v in acc.kf.items()]}


def kf_online_list(acc, r):
    # An agent that was added is taken to be online on the web client.
    return {"kf_online_list": [{"kf_account": k, "status": 1, "kf_id": v["kf_id"], "auto_accept": 0,
                                "accepted_case": sum(1 for s in acc.sessions.values() if s["kf_account"] == k)}
                               for k, v in acc.kf.items()]}


def kf_add(acc, r):
    body = r.json()
    kf_account = body.get("kf_account", "")
    if not re.match(r"^\w{1,10}@\w+$", kf_account):
        raise WxError(65403, "invalid kf_account")
    if kf_account in acc.kf:
        raise WxError(65406, "kf_account exsited")
    acc.kf[kf_account] = {"kf_nick": body.get("nickname", ""), "kf_id": str(next_id()), "kf_headimgurl": "",
                          "password": body.get("password", "")}
    return ok()


def kf_update(acc, r):
    body = r.json()
    kf = kf_of(acc, body.get("kf_account"))
    kf["kf_nick"], kf["password"] = body.get("nickname", ""), body.get("password", "")
    return ok()


def kf_uploadheadimg(acc, r):
    kf = kf_of(acc, r.q("kf_account"))
    if r.files().get("media") is None:
        raise WxError(41005, "media data missing")
    kf["kf_headimgurl"] = "http://mmbiz.qpic.cn/mmbiz/%s/300" % hashlib.md5(r.files()["media"][1]).hexdigest()
    return ok()


def kf_del(acc, r):
    kf_account = r.q("kf_account")
    kf_of(acc, kf_account)
    del acc.kf[kf_account]
    # The customers this agent was serving wait for another one.
    for openid in [o for o, s in acc.sessions.items() if s["kf_account"] == kf_account]:
        del acc.sessions[openid]
        acc.waiting[openid] = int(time.time())
    return ok()


def session_create(acc, r):
    body = r.json()
    kf_of(acc, body.get("kf_account"))
    openid = body.get("openid")
    acc.user(openid)
    acc.sessions[openid] = {"kf_account": body["kf_account"], "createtime": int(time.time())}
    acc.waiting.pop(openid, None)
    if body.get("text"):
        acc.records.append({"worker": body["kf_account"], "openid": openid, "opercode": 1000,
                            "time": int(time.time()), "text": body["text"]})
    return ok()


def session_close(acc, r):
    body = r.json()
    s = acc.sessions.get(body.get("openid"))
    if s is None or s["kf_account"] != body.get("kf_account"):
        raise WxError(65413, "no session of this customer")
    del acc.sessions[body["openid"]]
    return ok()


def session_get(acc, r):
    openid = r.q("openid")
    acc.user(openid)
    s = acc.sessions.get(openid, {"kf_account": "", "createtime": 0})
    return ok(createtime=s["createtime"], kf_account=s["kf_account"])


def session_list(acc, r):
    kf_account = r.q("kf_account")
    return {"sessionlist": [{"createtime": s["createtime"], "openid": o} for o, s in acc.sessions.items()
                            if not kf_account or s["kf_account"] == kf_account]}


def session_waitcase(acc, r):
    return {"count": len(acc.waiting), "waitcaselist": [{"latest_time": t, "openid": o} for o, t in acc.waiting.items()]}


def msgrecord(acc, r):
    body = r.json()
    start, end = int(body.get("starttime", 0)), int(body.get("endtime", 0))
    index, size = int(body.get("pageindex", 1)), int(body.get("pagesize", 10))
    if end < start or end - start > 86400 or not 1 <= size <= 1000 or index < 1:
        raise WxError(65416, "invalid parameter")
    found = [x for x in acc.records if start <= x["time"] <= end]
    return {"recordlist": found[(index - 1) * size:index * size]}


# ---------------------------------------------------------------- third-party platform

def component_token(r):
    body = r.json()
    check_app(body.get("component_appid"), body.get("component_appsecret"), {COMPONENT_APPID: COMPONENT_SECRET})
    if body.get("component_verify_ticket") != COMPONENT_TICKET:
        raise WxError(61006, "component ticket is invalid")
    token = new_token()
    tokens[token] = {"kind": "component", "appid": COMPONENT_APPID, "expires": time.time() + TTL}
    return {"component_access_token": token, "expires_in": TTL}


def component_call(r):
    check_token(r.q("component_access_token"), "component")
    body = r.json()
    if body.get("component_appid") != COMPONENT_APPID:
        raise WxError(40013, "invalid appid")
    return body


def authorizer(body):
    appid = body.get("authorizer_appid")
    if appid not in authorized:
        raise WxError(61003, "component is not authorized by this account")
    return authorized[appid]


def preauthcode(r):
    component_call(r)
    code = "preauthcode@@@" + new_token(40)
    codes[code] = {"kind": "pre_auth", "appid": COMPONENT_APPID, "used": False, "expires": time.time() + 600}
    return {"pre_auth_code": code, "expires_in": 600}


def componentloginpage(r):
    redirect = r.q("redirect_uri")
    try:
        if r.q("component_appid") != COMPONENT_APPID or not redirect:
            raise WxError(40013, "invalid appid")
        take_code(r.q("pre_auth_code"), "pre_auth")
    except WxError as e:
        return 400, "text/plain", e.errmsg.encode()
    # The administrator of the authorising account scans and agrees.
    auth_code = "queryauthcode@@@" + new_token(40)
    codes[auth_code] = {"kind": "auth_code", "appid": AUTHORIZER_APPID, "used": False, "expires": time.time() + 3600}
    sep = "&" if "?" in redirect else "?"
    return 302, redirect + sep + urllib.parse.urlencode({"auth_code": auth_code, "expires_in": 3600})


FUNC_INFO = [{"funcscope_category": {"id": i}} for i in (1, 2, 3, 4, 6, 7, 11)]


def authorizer_tokens(appid):
    a = authorized.setdefault(appid, {"options": {"location_report": "0", "voice_recognize": "0", "customer_service": "0"}})
    a["refresh_token"] = "refreshtoken@@@" + new_token(40)
    token = new_token()
    tokens[token] = {"kind": "access", "appid": appid, "expires": time.time() + TTL}
    account(appid)
    return {"authorizer_access_token": token, "expires_in": TTL, "authorizer_refresh_token": a["refresh_token"]}


def query_auth(r):
    body = component_call(r)
    c = take_code(body.get("authorization_code"), "auth_code")
    info = dict({"authorizer_appid": c["appid"], "func_info": FUNC_INFO}, **authorizer_tokens(c["appid"]))
    return {"authorization_info": info}


def authorizer_token(r):
    body = component_call(r)
    a = authorizer(body)
    if body.get("authorizer_refresh_token") != a["refresh_token"]:
        raise WxError(61023, "refresh_token is invalid")
    return authorizer_tokens(body["authorizer_appid"])


def authorizer_info(r):
    body = component_call(r)
    authorizer(body)
    appid = body["authorizer_appid"]
    return {"authorizer_info": {"nick_name": "授权公众号", "head_img": "http://wx.qlogo.cn/mmopen/%s/0" % appid,
                                "service_type_info": {"id": 2}, "verify_type_info": {"id": 0},
                                "user_name": "gh_" + hashlib.md5(appid.encode()).hexdigest()[:12],
                                "alias": "stub_" + appid[-6:], "qrcode_url": "http://mmbiz.qpic.cn/mmbiz/%s/0" % appid},
            "authorization_info": {"authorizer_appid": appid, "func_info": FUNC_INFO}}


def option_name(a, body):
    name = body.get("option_name")
    if name not in a["options"]:
        raise WxError(61011, "invalid option name")
    return name


def get_option(r):
    body = component_call(r)
    a = authorizer(body)
    name = option_name(a, body)
    return {"authorizer_appid": body["authorizer_appid"], "option_name": name, "option_value": a["options"][name]}


def set_option(r):
    body = component_call(r)
    a = authorizer(body)
    name = option_name(a, body)
    allowed = ("0", "1", "2") if name == "location_report" else ("0", "1")
    if str(body.get("option_value")) not in allowed:
        raise WxError(61012, "invalid option value")
    a["options"][name] = str(body["option_value"])
    return ok()


def component_sns_token(r):
    appid = r.q("appid")
    if r.q("component_appid") != COMPONENT_APPID or appid not in authorized:
        raise WxError(61003, "component is not authorized by this account")
    check_token(r.q("component_access_token"), "component")
    if r.path.endswith("refresh_token"):
        c = codes.get(r.q("refresh_token"))
        if c is None or c["kind"] != "web_refresh" or c["appid"] != appid:
            raise WxError(40030, "invalid refresh_token")
        if c["expires"] <= time.time():
            raise WxError(42002, "refresh_token expired")
        reply = web_token(appid, c["openid"], c["scope"])
        del codes[reply["refresh_token"]]
        reply["refresh_token"] = r.q("refresh_token")
        return reply
    c = take_code(r.q("code"), "oauth", appid=appid, component_appid=COMPONENT_APPID)
    return web_token(appid, c["openid"], c["scope"])


# ---------------------------------------------------------------- WeChat Pay

def pay_sign(fields):
    text = "&".join("%s=%s" % (k, fields[k]) for k in sorted(fields) if k != "sign" and fields[k] != "")
    return hashlib.md5((text + "&key=" + MCH_KEY).encode()).hexdigest().upper()


def pay_reply(fields):
    fields = {k: str(v) for k, v in fields.items() if v is not None}
    fields["sign"] = pay_sign(fields)
    body = "".join("<%s><![CDATA[%s]]></%s>" % (k, v, k) for k, v in fields.items())
    return 200, "text/xml", ("<xml>%s</xml>" % body).encode()


def pay_request(r, need_cert):
    """Reads the posted XML; gives (fields, None), or (None, failure reply)."""
    try:
        fields = {e.tag: (e.text or "") for e in ET.fromstring(r.body)}
    except ET.ParseError:
        return None, pay_reply({"return_code": "FAIL", "return_msg": "XML格式错误"})
    if need_cert and not r.cert:
        return None, pay_reply({"return_code": "FAIL", "return_msg": "证书错误"})
    if fields.get("mch_id") != MCH_ID:
        return None, pay_reply({"return_code": "FAIL", "return_msg": "商户号不存在"})
    if fields.get("sign", "").upper() != pay_sign(fields):
        return None, pay_reply({"return_code": "FAIL", "return_msg": "签名错误"})
    return fields, None


def business(fields, extra, error=None):
    """A reply that passed the communication checks; error is (err_code, err_code_des)."""
    reply = {"return_code": "SUCCESS", "return_msg": "OK", "result_code": "FAIL" if error else "SUCCESS"}
    if error:
        reply["err_code"], reply["err_code_des"] = error
    else:
        reply.update(extra)
    for k in ("appid", "mch_id"):
        if fields.get(k):
            reply[k] = fields[k]
    reply["nonce_str"] = new_token(32)
    return pay_reply(reply)


def sendredpack(r):
    f, failure = pay_request(r, True)
    if failure:
        return failure
    amount, num = f.get("total_amount", ""), f.get("total_num", "")
    base = {"return_code": "SUCCESS", "return_msg": "OK", "mch_billno": f.get("mch_billno"), "mch_id": MCH_ID,
            "wxappid": f.get("wxappid"), "re_openid": f.get("re_openid"), "total_amount": amount}
    if f.get("wxappid") not in apps and f.get("wxappid") not in authorized:
        error = ("PARAM_ERROR", "wxappid错误")
    elif f.get("re_openid") not in account(f["wxappid"]).users:
        error = ("OPENID_ERROR", "openid和appid不匹配")
    elif not amount.isdigit() or not num.isdigit() or not 100 <= int(amount) <= 20000 or int(num) < 1:
        error = ("PARAM_ERROR", "金额或人数错误")
    else:
        error = None
    if error:
        return pay_reply(dict(base, result_code="FAIL", err_code=error[0], err_code_des=error[1]))
    return pay_reply(dict(base, return_msg="发放成功", result_code="SUCCESS", err_code="SUCCESS", err_code_des="发放成功"))


def find_order(f):
    for no, o in orders.items():
        if no == f.get("out_trade_no") or (f.get("transaction_id") and o["transaction_id"] == f["transaction_id"]):
            return no, o
    return None, None


def refund(r):
    f, failure = pay_request(r, True)
    if failure:
        return failure
    no, order = find_order(f)
    if order is None:
        return business(f, None, ("ORDERNOTEXIST", "订单不存在"))
    done = [x for x in order["refunds"] if x["out_refund_no"] == f.get("out_refund_no")]
    if done:
        x = done[0]
    else:
        fee = f.get("refund_fee", "")
        refunded = sum(int(x["refund_fee"]) for x in order["refunds"])
        if f.get("total_fee") != order["total_fee"] or not fee.isdigit() or not f.get("out_refund_no"):
            return business(f, None, ("PARAM_ERROR", "参数错误"))
        if int(fee) < 1 or refunded + int(fee) > int(order["total_fee"]):
            return business(f, None, ("NOTENOUGH", "余额不足"))
        x = {"out_refund_no": f["out_refund_no"], "refund_id": str(next_id()) + new_token(12), "refund_fee": fee,
             "coupon_refund_fee": int(fee) * order["coupon_fee"] // int(order["total_fee"])}
        order["refunds"].append(x)
    return business(f, {"transaction_id": order["transaction_id"], "out_trade_no": no, "out_refund_no": x["out_refund_no"],
                        "refund_id": x["refund_id"], "refund_channel": "ORIGINAL", "refund_fee": x["refund_fee"],
                        "total_fee": order["total_fee"], "cash_fee": order["total_fee"], "cash_refund_fee": x["refund_fee"]})


def refundquery(r):
    f, failure = pay_request(r, False)
    if failure:
        return failure
    by_refund = f.get("refund_id") or f.get("out_refund_no")
    for no, order in orders.items():
        refunds = [x for x in order["refunds"] if (f.get("refund_id") == x["refund_id"] or f.get("out_refund_no") == x["out_refund_no"]
                                                   if by_refund else no == f.get("out_trade_no") or order["transaction_id"] == f.get("transaction_id"))]
        if refunds:
            break
    else:
        return business(f, None, ("REFUNDNOTEXIST", "退款订单查询失败"))
    extra = {"transaction_id": order["transaction_id"], "out_trade_no": no, "total_fee": order["total_fee"],
             "cash_fee": order["total_fee"], "refund_fee": sum(int(x["refund_fee"]) for x in refunds),
             "refund_count": len(refunds)}
    for i, x in enumerate(refunds):
        extra.update({"out_refund_no_%d" % i: x["out_refund_no"], "refund_id_%d" % i: x["refund_id"],
                      "refund_channel_%d" % i: "ORIGINAL", "refund_fee_%d" % i: x["refund_fee"],
                      "refund_status_%d" % i: "SUCCESS"})
        if x["coupon_refund_fee"]:
            extra.update({"coupon_refund_fee_%d" % i: x["coupon_refund_fee"], "coupon_refund_count_%d" % i: 1,
                          "coupon_refund_batch_id_%d_0" % i: "batch" + no, "coupon_refund_id_%d_0" % i: "coupon" + no,
                          "coupon_refund_fee_%d_0" % i: x["coupon_refund_fee"]})
    return business(f, extra)


# ---------------------------------------------------------------- stub-only paths

def stub_paid(r):
    form = r.form()
    if not form.get("out_trade_no") or not form.get("transaction_id") or not form.get("total_fee", "").isdigit():
        return 400, "text/plain", b"out_trade_no, transaction_id and total_fee are required"
    orders[form["out_trade_no"]] = {"transaction_id": form["transaction_id"], "total_fee": form["total_fee"], "refunds": [],
                                  "coupon_fee": int(form.get("coupon_fee") or 0)}
    return {"out_trade_no": form["out_trade_no"], "transaction_id": form["transaction_id"]}


def stub_expire(r):
    now = time.time()
    for t in tokens.values():
        t["expires"] = min(t["expires"], now)
    return {"expired": len(tokens)}


ACCOUNT_PATHS = {
    "/cgi-bin/message/custom/send": custom_send,
    "/cgi-bin/menu/create": menu_create, "/cgi-bin/menu/get": menu_get, "/cgi-bin/menu/delete": menu_delete,
    "/cgi-bin/groups/create": groups_create, "/cgi-bin/groups/get": groups_get, "/cgi-bin/groups/getid": groups_getid,
    "/cgi-bin/groups/update": groups_update, "/cgi-bin/groups/members/update": groups_members_update,
    "/cgi-bin/media/upload": media_upload, "/cgi-bin/media/get": media_get,
    "/cgi-bin/media/uploadnews": media_uploadnews, "/cgi-bin/media/uploadvideo": media_uploadvideo,
    "/cgi-bin/material/add_news": material_add_news, "/cgi-bin/material/update_news": material_update_news,
    "/cgi-bin/material/add_material": material_add_material, "/cgi-bin/material/get_material": material_get,
    "/cgi-bin/material/del_material": material_del, "/cgi-bin/material/get_materialcount": material_count,
    "/cgi-bin/material/batchget_material": material_batchget,
    "/cgi-bin/user/info": user_info, "/cgi-bin/user/get": user_get,
    "/cgi-bin/template/api_set_industry": set_industry, "/cgi-bin/template/api_add_template": add_template,
    "/cgi-bin/message/template/send": template_send,
    "/cgi-bin/message/mass/sendall": mass_sendall, "/cgi-bin/message/mass/send": mass_send,
    "/cgi-bin/message/mass/preview": mass_preview, "/cgi-bin/message/mass/delete": mass_delete,
    "/cgi-bin/message/mass/get": mass_get,
    "/cgi-bin/qrcode/create": qrcode_create, "/cgi-bin/shorturl": shorturl,
    "/cgi-bin/customservice/getkflist": kf_list, "/cgi-bin/customservice/getonlinekflist": kf_online_list,
    "/customservice/kfaccount/add": kf_add, "/customservice/kfaccount/update": kf_update,
    "/customservice/kfaccount/uploadheadimg": kf_uploadheadimg, "/customservice/kfaccount/del": kf_del,
    "/customservice/kfsession/create": session_create, "/customservice/kfsession/close": session_close,
    "/customservice/kfsession/getsession": session_get, "/customservice/kfsession/getsessionlist": session_list,
    "/customservice/kfsession/getwaitcase": session_waitcase, "/customservice/msgrecord/getrecord": msgrecord,
}

PATHS = {
    "/cgi-bin/token": cgi_token, "/cgi-bin/ticket/getticket": getticket,
    "/connect/oauth2/authorize": authorize, "/sns/oauth2/access_token": sns_access_token,
    "/sns/userinfo": sns_userinfo,
    "/cgi-bin/showqrcode": showqrcode, "/cgi-bin/componentloginpage": componentloginpage,
    "/cgi-bin/component/api_component_token": component_token,
    "/cgi-bin/component/api_create_preauthcode": preauthcode, "/cgi-bin/component/api_query_auth": query_auth,
    "/cgi-bin/component/api_authorizer_token": authorizer_token,
    "/cgi-bin/component/api_get_authorizer_info": authorizer_info,
    "/cgi-bin/component/api_get_authorizer_option": get_option,
    "/cgi-bin/component/api_set_authorizer_option": set_option,
    "/sns/oauth2/component/access_token": component_sns_token, "/sns/oauth2/component/refresh_token": component_sns_token,
    "/mmpaymkttransfers/sendredpack": sendredpack, "/pay/refundquery": refundquery, "/secapi/pay/refund": refund,
    "/stub/paid": stub_paid, "/stub/expire": stub_expire,
}


class Request:
    def __init__(self, handler, body):
        url = urllib.parse.urlsplit(handler.path)
        self.path, self.body = url.path, body
        self.query = {k: v[0] for k, v in urllib.parse.parse_qs(url.query, keep_blank_values=True).items()}
        self.headers = handler.headers
        self.cert = bool(getattr(handler.connection, "getpeercert", lambda: None)())
        self._files = None

    def q(self, name):
        return self.query.get(name)

    def json(self):
        try:
            return lenient_json(self.body)
        except ValueError:
            raise WxError(47001, "data format error")

    def form(self):
        return {k: v[0] for k, v in urllib.parse.parse_qs(self.body.decode("utf-8")).items()}

    def files(self):
        """Multipart parts as name -> (filename, bytes); the file part is also found under "media"."""
        if self._files is None:
            self._files = {}
            boundary = re.search(r'boundary="?([^";]+)', self.headers.get("Content-Type", ""))
            for chunk in self.body.split(b"--" + boundary.group(1).encode())[1:-1] if boundary else []:
                head, _, data = chunk.partition(b"\r\n\r\n")
                head = head.decode("utf-8", "replace")
                name, filename = re.search(r'[; ]name="([^"]*)"', head), re.search(r'filename="([^"]*)"', head)
                part = (filename.group(1) if filename else None, data[:-2] if data.endswith(b"\r\n") else data)
                self._files[name.group(1) if name else ""] = part
                if filename:
                    self._files.setdefault("media", part)
        return self._files


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        self.serve()

    do_POST = do_GET

    def serve(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        r = Request(self, body)
        try:
            with lock:
                if r.path in ACCOUNT_PATHS:
                    result = ACCOUNT_PATHS[r.path](account(check_token(r.q("access_token"))["appid"]), r)
                elif r.path in PATHS:
                    result = PATHS[r.path](r)
                else:
                    result = 404, "text/plain", b"not found"
        except WxError as e:
            result = {"errcode": e.errcode, "errmsg": e.errmsg}
        except (ValueError, TypeError, KeyError, AttributeError) as e:
            result = {"errcode": 40035, "errmsg": "invalid args: %s" % e}
        if isinstance(result, dict):
            result = 200, "application/json; charset=utf-8", json.dumps(result, ensure_ascii=False).encode()
        status, rest = result[0], result[1:]
        self.send_response(status)
        if status == 302:
            self.send_header("Location", rest[0])
            rest = ("text/plain", b"")
        self.send_header("Content-Type", rest[0])
        for k, v in (rest[2] if len(rest) > 2 else {}).items():
            self.send_header(k, v)
        self.send_header("Content-Length", str(len(rest[1])))
        self.end_headers()
        self.wfile.write(rest[1])

    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (self.headers.get("Host", "-") if hasattr(self, "headers") else "-", fmt % args))


def main():
    run = os.path.join(os.path.dirname(os.path.abspath(__file__)), "run")
    https = ThreadingHTTPServer(("127.0.0.1", 443), Handler)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(os.path.join(run, "server.pem"), os.path.join(run, "server.key"))
    # The merchant's client certificate is asked for but not required, so that only the pay paths
    # that need it turn a request without one away.
    ctx.verify_mode = ssl.CERT_OPTIONAL
    ctx.load_verify_locations(os.path.join(run, "merchant.pem"))
    https.socket = ctx.wrap_socket(https.socket, server_side=True)
    http = ThreadingHTTPServer(("127.0.0.1", 80), Handler)
    threading.Thread(target=http.serve_forever, daemon=True).start()
    https.serve_forever()


if __name__ == "__main__":
    main()
