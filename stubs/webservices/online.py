"""Stand-in for the maker's online services, served by server.py on this machine.

It does the work of the real ones, kept in memory (or in the JSON file given with --data):

* /login: the sign-in service, an OpenID Connect provider (discovery document, key set, sign-in
  page with user name and password, authorization code with PKCE, implicit token, refresh and
  password grants).
  Its tokens are JSON web tokens signed RS256 with a key made at each start; the access token
  carries the account in its "usr" claim.
* /api/<Call>: the online service's web API that RDMOWebApiClient calls through CloudWebClient:
  a POST of the call's arguments as JSON, with the account's access token; the answer is the
  call's result entity (Result 1 = Success, 3 = AccessDenied). Accounts, their vaults, the entries
  of a vault (saved, listed, deleted, with their to-do items), the vault's settings, log lines,
  attachments, the user settings, the online drive's files. As a licence server it refuses:
  no account has a licence to give and every serial sent to be applied is refused.
* /drive/<file>?sig=...: the files of the online drive, at the signed address that
  GetDriveConnectionsFileUrl gives (GET with If-Modified-Since, PUT).
* /hub/api/hub/...: a hub (vaults and entries) opened with its master key by a signed-in account.
* /duo/auth/v2/...: Duo's authentication API for the Duo factor of a data source (DuoUrl):
  preauth and auth (passcode) of one integration (DUO), each call signed with its secret key.
* /solrotiark/PasswordVault/...: a SolroTiark vault server (SolroTiarkManager): sign-in of
  vault-admin / vault-password (api/auth/<mode>/logon, or webservices/auth/logon before v10) for a
  session token, the safes, their accounts and an account's password.

The accounts are given with --account user:password (repeatable); by default one account,
demo@example.test with the password demo-password, which has one vault. The online backup
subscription of each account made at start ended 30 days before.
"""
import base64
import hashlib
import hmac
import html
import json
import os
import secrets
import threading
import time
import urllib.parse
import uuid
from email.utils import formatdate, parsedate_to_datetime

LOCK = threading.RLock()
STATE = {"accounts": {}, "hub": {}}
DATA_FILE = None
CODES = {}          # authorization code -> {user, client_id, redirect_uri, challenge, nonce}
SESSIONS = {}       # session cookie -> user
REFRESH = {}        # refresh token -> (user, client_id)
SECRET = secrets.token_bytes(32)
KEY = None
KID = "stand-in-1"
HUB_MASTER_KEY = "hub-master-key"

RESULT_UNKNOWN, RESULT_SUCCESS, RESULT_ACCESS_DENIED = 0, 1, 3
LOGIN_SUCCESS, LOGIN_ERROR, LOGIN_BAD_DS = 1, 2, 4
APPLY_REFUSED = 3


# ---------------------------------------------------------------- RSA (RS256) in plain Python

def _is_probable_prime(n, rounds=40):
    if n < 2:
        return False
    for p in (2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37):
        if n % p == 0:
            return n == p
    d, r = n - 1, 0
    while d % 2 == 0:
        d //= 2
        r += 1
    for _ in range(rounds):
        a = secrets.randbelow(n - 3) + 2
        x = pow(a, d, n)
        if x in (1, n - 1):
            continue
        for _ in range(r - 1):
            x = pow(x, 2, n)
            if x == n - 1:
                break
        else:
            return False
    return True


def _prime(bits):
    while True:
        candidate = secrets.randbits(bits) | (1 << (bits - 1)) | (1 << (bits - 2)) | 1
        if _is_probable_prime(candidate):
            return candidate


def make_key(bits=2048):
    e = 65537
    while True:
        p, q = _prime(bits // 2), _prime(bits // 2)
        phi = (p - 1) * (q - 1)
        if p != q and phi % e != 0:
            n = p * q
            return {"n": n, "e": e, "d": pow(e, -1, phi), "size": (n.bit_length() + 7) // 8}


SHA256_PREFIX = bytes.fromhex("3031300d060960864801650304020105000420")


def _b64url(data):
    return base64.urlsafe_b64encode(data).rstrip(b"=").decode("ascii")


def _b64url_decode(text):
    return base64.urlsafe_b64decode(text + "=" * (-len(text) % 4))


def _int_bytes(value, size=None):
    size = size or (value.bit_length() + 7) // 8
    return value.to_bytes(size, "big")


def sign_jwt(claims):
    header = {"alg": "RS256", "typ": "JWT", "kid": KID}
    signing_input = _b64url(json.dumps(header).encode()) + "." + _b64url(json.dumps(claims).encode())
    digest = SHA256_PREFIX + hashlib.sha256(signing_input.encode("ascii")).digest()
    padded = b"\x00\x01" + b"\xff" * (KEY["size"] - len(digest) - 3) + b"\x00" + digest
    signature = pow(int.from_bytes(padded, "big"), KEY["d"], KEY["n"])
    return signing_input + "." + _b64url(_int_bytes(signature, KEY["size"]))


def verify_jwt(token):
    """The claims of a token this service signed and that has not expired; None otherwise."""
    try:
        head, body, signature = token.split(".")
        value = pow(int.from_bytes(_b64url_decode(signature), "big"), KEY["e"], KEY["n"])
        digest = SHA256_PREFIX + hashlib.sha256((head + "." + body).encode("ascii")).digest()
        expected = b"\x00\x01" + b"\xff" * (KEY["size"] - len(digest) - 3) + b"\x00" + digest
        if _int_bytes(value, KEY["size"]) != expected:
            return None
        claims = json.loads(_b64url_decode(body))
        if claims.get("exp", 0) < time.time():
            return None
        return claims
    except (ValueError, KeyError, json.JSONDecodeError):
        return None


def jwks():
    return {"keys": [{"kty": "RSA", "use": "sig", "alg": "RS256", "kid": KID,
                      "n": _b64url(_int_bytes(KEY["n"])), "e": _b64url(_int_bytes(KEY["e"]))}]}


# ---------------------------------------------------------------- state

def new_vault(name, description=""):
    return {"id": str(uuid.uuid4()), "name": name, "description": description, "subscription": 2,
            "connections": {}, "todos": {}, "settings": None, "logs": [], "attachments": {},
            "documents": {}, "version": 1}


def add_account(user, password):
    STATE["accounts"][user] = {"password": password, "vaults": {}, "drive": {}, "settings": None,
                               "registration": None,
                               "backup_expires": time.strftime("%Y-%m-%dT00:00:00", time.gmtime(time.time() - 30 * 86400))}
    vault = new_vault("Vault of " + user.split("@")[0])
    # The account's own vault keeps its ID when the stand-in restarts, as a service's vaults do.
    vault["id"] = str(uuid.uuid5(uuid.NAMESPACE_URL, "vault:" + user))
    STATE["accounts"][user]["vaults"][vault["id"]] = vault


def init(accounts, data_file=None):
    global KEY, DATA_FILE
    KEY = make_key()
    DATA_FILE = data_file
    if data_file and os.path.exists(data_file):
        with open(data_file, encoding="utf-8") as f:
            STATE.update(json.load(f))
    for user, password in accounts:
        if user not in STATE["accounts"]:
            add_account(user, password)
    if not STATE["hub"]:
        vault_id = str(uuid.uuid4())
        STATE["hub"] = {"name": "Stand-in hub", "vaults": {vault_id: {
            "ID": vault_id, "Name": "Hub vault", "Description": "", "entries": {}}}}
        for name, user, password in (("Mail server", "mail-admin", "hub-secret-1"),
                                     ("File server", "files-admin", "hub-secret-2")):
            entry_id = str(uuid.uuid4())
            STATE["hub"]["vaults"][vault_id]["entries"][entry_id] = {
                "ID": entry_id, "Name": name, "EntryDefinitionKey": "!Credentials", "VaultID": vault_id,
                "Credential": {"Username": user, "Password": password, "Domain": None}, "Tags": []}


def save_state():
    if DATA_FILE:
        with open(DATA_FILE, "w", encoding="utf-8") as f:
            json.dump(STATE, f)


# ---------------------------------------------------------------- HTTP helpers

def reply(handler, status, body, content_type="application/json", headers=None):
    if isinstance(body, (dict, list)) or body is None:
        data = json.dumps(body).encode("utf-8")
    elif isinstance(body, str):
        data = body.encode("utf-8")
    else:
        data = body
    handler.send_response(status)
    handler.send_header("Content-Type", content_type + ("; charset=utf-8" if "json" in content_type or "html" in content_type else ""))
    handler.send_header("Content-Length", str(len(data)))
    for k, v in (headers or {}).items():
        handler.send_header(k, v)
    handler.end_headers()
    if handler.command != "HEAD":
        handler.wfile.write(data)


def read_body(handler):
    length = int(handler.headers.get("Content-Length") or 0)
    return handler.rfile.read(length) if length else b""


def base_url(handler):
    return "http://" + (handler.headers.get("Host") or "127.0.0.1:8780")


def bearer_user(handler):
    auth = handler.headers.get("Authorization") or ""
    if not auth.startswith("Bearer "):
        return None
    claims = verify_jwt(auth[7:].strip())
    if not claims or claims.get("token_use") != "access":
        return None
    user = claims.get("usr")
    return user if user in STATE["accounts"] else None


# ---------------------------------------------------------------- sign-in service (/login)

def tokens_for(handler, user, client_id, nonce=None):
    now = int(time.time())
    issuer = base_url(handler) + "/login"
    access = sign_jwt({"iss": issuer, "sub": user, "usr": user, "aud": "online-service",
                       "client_id": client_id, "token_use": "access", "iat": now, "exp": now + 3600})
    identity = {"iss": issuer, "sub": user, "aud": client_id, "iat": now, "exp": now + 3600,
                "username": user, "email": user, "picture": issuer + "/picture/" + urllib.parse.quote(user)}
    if nonce:
        identity["nonce"] = nonce
    refresh = secrets.token_urlsafe(32)
    REFRESH[refresh] = (user, client_id)
    return {"access_token": access, "id_token": sign_jwt(identity), "refresh_token": refresh,
            "token_type": "Bearer", "expires_in": 3600}


def login_page(params, error=""):
    hidden = "".join(f'<input type="hidden" name="{html.escape(k)}" value="{html.escape(v)}">'
                     for k, v in params.items() if k not in ("username", "password"))
    hint = html.escape(params.get("login_hint", params.get("username", "")))
    message = f'<p style="color:#b00">{html.escape(error)}</p>' if error else ""
    return ("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Sign in</title></head>"
            "<body style=\"font-family:sans-serif;margin:2em\"><h2>Sign in to your account</h2>"
            "<p>Stand-in sign-in service of this machine (stubs/webservices).</p>" + message +
            "<form method=\"post\" action=\"authorize\">" + hidden +
            f"<p><label>User name<br><input name=\"username\" id=\"username\" value=\"{hint}\"></label></p>"
            "<p><label>Password<br><input type=\"password\" name=\"password\" id=\"password\"></label></p>"
            "<p><button type=\"submit\" id=\"signin\">Sign in</button></p></form></body></html>")


def redirect_with_code(handler, params, user):
    code = secrets.token_urlsafe(24)
    CODES[code] = {"user": user, "client_id": params.get("client_id"), "redirect_uri": params.get("redirect_uri"),
                   "challenge": params.get("code_challenge"), "nonce": params.get("nonce")}
    query = {"code": code, "state": params.get("state", "")}
    target = params.get("redirect_uri", "") + ("&" if "?" in params.get("redirect_uri", "") else "?") + urllib.parse.urlencode(query)
    if params.get("response_type") == "token":  # implicit grant: the token in the fragment
        access = tokens_for(handler, user, params.get("client_id"))["access_token"]
        target = params.get("redirect_uri", "") + "#" + urllib.parse.urlencode(
            {"access_token": access, "token_type": "bearer", "state": params.get("state", "")})
    session = secrets.token_urlsafe(24)
    SESSIONS[session] = user
    handler.send_response(302)
    handler.send_header("Location", target)
    handler.send_header("Set-Cookie", f"standin_session={session}; Path=/login; HttpOnly")
    handler.send_header("Content-Length", "0")
    handler.end_headers()


def handle_login(handler, path, query):
    issuer = base_url(handler) + "/login"
    if path == "/login/.well-known/openid-configuration":
        return reply(handler, 200, {
            "issuer": issuer, "authorization_endpoint": issuer + "/connect/authorize",
            "token_endpoint": issuer + "/connect/token", "jwks_uri": issuer + "/.well-known/jwks",
            "userinfo_endpoint": issuer + "/connect/userinfo", "end_session_endpoint": issuer + "/connect/endsession",
            "response_types_supported": ["code"], "subject_types_supported": ["public"],
            "id_token_signing_alg_values_supported": ["RS256"], "code_challenge_methods_supported": ["S256"],
            "grant_types_supported": ["authorization_code", "refresh_token", "password"],
            "scopes_supported": ["openid", "profile", "email", "hub", "offline_access"]})
    if path == "/login/.well-known/jwks":
        return reply(handler, 200, jwks())
    if path == "/login/connect/authorize":
        if handler.command == "GET":
            params = {k: v[0] for k, v in query.items()}
            cookie = (handler.headers.get("Cookie") or "")
            session = next((c.split("=", 1)[1] for c in cookie.split("; ") if c.startswith("standin_session=")), None)
            if session in SESSIONS and params.get("prompt") != "login":
                return redirect_with_code(handler, params, SESSIONS[session])
            return reply(handler, 200, login_page(params), "text/html")
        params = {k: v[0] for k, v in urllib.parse.parse_qs(read_body(handler).decode("utf-8"), keep_blank_values=True).items()}
        user, password = params.get("username", ""), params.get("password", "")
        with LOCK:
            account = STATE["accounts"].get(user)
        if not account or account["password"] != password:
            return reply(handler, 200, login_page(params, "Invalid user name or password."), "text/html")
        return redirect_with_code(handler, params, user)
    if path == "/login/connect/token":
        form = {k: v[0] for k, v in urllib.parse.parse_qs(read_body(handler).decode("utf-8")).items()}
        grant = form.get("grant_type")
        client_id = form.get("client_id", "")
        if grant == "authorization_code":
            code = CODES.pop(form.get("code", ""), None)
            verifier = form.get("code_verifier", "")
            challenge = _b64url(hashlib.sha256(verifier.encode("ascii")).digest())
            if not code or code["client_id"] != client_id or code["redirect_uri"] != form.get("redirect_uri") \
                    or (code["challenge"] and code["challenge"] != challenge):
                return reply(handler, 400, {"error": "invalid_grant"})
            return reply(handler, 200, tokens_for(handler, code["user"], client_id, code["nonce"]))
        if grant == "refresh_token":
            entry = REFRESH.pop(form.get("refresh_token", ""), None)
            if not entry or entry[1] != client_id:
                return reply(handler, 400, {"error": "invalid_grant"})
            return reply(handler, 200, tokens_for(handler, entry[0], client_id))
        if grant == "password":
            with LOCK:
                account = STATE["accounts"].get(form.get("username", ""))
            if not account or account["password"] != form.get("password"):
                return reply(handler, 400, {"error": "invalid_grant", "error_description": "Invalid user name or password."})
            return reply(handler, 200, tokens_for(handler, form["username"], client_id))
        return reply(handler, 400, {"error": "unsupported_grant_type"})
    if path.startswith("/login/picture/"):
        return reply(handler, 200, "", "image/png")
    if path == "/login/op/success":
        return reply(handler, 200, "<html><body>Signed in.</body></html>", "text/html")
    return reply(handler, 404, {"message": "Not served by the stand-in sign-in service"})


# ---------------------------------------------------------------- online service (/api)

def ok(data=None, message=None):
    return {"Result": RESULT_SUCCESS, "Data": data, "Message": message, "ErrorMessage": None}


def denied(message):
    return {"Result": RESULT_ACCESS_DENIED, "Data": None, "Message": message, "ErrorMessage": None}


def current_vault(session):
    account = STATE["accounts"][session["user"]]
    vault_id = session.get("vault")
    return account["vaults"].get(vault_id) if vault_id else None


API_SESSIONS = {}   # user -> {"user", "vault"}


def vault_info(vault):
    return {"DataSourceID": vault["id"], "DataSourceName": vault["name"],
            "DataSourceDescription": vault["description"], "DataSourceSubscriptionType": vault["subscription"]}


def sign_drive(user, file_name, expires):
    message = f"{user}\n{file_name}\n{expires}".encode("utf-8")
    return hmac.new(SECRET, message, hashlib.sha256).hexdigest()


def api_call(handler, name, args, user):
    account = STATE["accounts"][user]
    session = API_SESSIONS.setdefault(user, {"user": user, "vault": None})
    vault = current_vault(session)

    def need_vault():
        if vault is None:
            raise PermissionError("No vault is open: sign in to a vault first.")
        return vault

    def bump(v):
        v["version"] += 1

    if name in ("Login", "ChangeDataSource"):
        vault_id = args.get("dataSourceID")
        if vault_id and vault_id not in account["vaults"]:
            return {"Result": RESULT_SUCCESS, "Data": {"Result": LOGIN_BAD_DS, "Email": user, "UserName": user}}
        session["vault"] = vault_id
        v = account["vaults"].get(vault_id) if vault_id else None
        return ok({"Result": LOGIN_SUCCESS, "Email": user, "UserName": user, "IsAdministrator": True,
                   "UserID": str(uuid.uuid5(uuid.NAMESPACE_URL, user)),
                   "DataSourceID": v["id"] if v else None, "DataSourceName": v["name"] if v else None,
                   "SubscriptionType": v["subscription"] if v else 0, "Messages": []})
    if name == "Logout":
        API_SESSIONS.pop(user, None)
        return ok()
    if name == "KeepAlive":
        return ok()
    if name == "GetDataSources":
        return ok([vault_info(v) for v in account["vaults"].values()])
    if name == "GetAccountInfo":
        return ok({"Email": user, "UserName": user, "FirstName": user.split("@")[0], "LastName": "", "CompanyName": "",
                   "BackupExpirationDate": account.get("backup_expires")})
    if name == "GetDataSourceInfo":
        v = need_vault()
        return ok({"ID": v["id"], "Name": v["name"], "Description": v["description"], "Owner": user,
                   "SubscriptionType": v["subscription"], "ConnectionCount": len(v["connections"])})
    if name == "GetDataSourceDetailInfo":
        v = need_vault()
        return ok({"DataSourceID": v["id"], "DataSourceName": v["name"], "SubscriptionType": v["subscription"],
                   "ConnectionCount": len(v["connections"]), "UserCount": 1, "MaximumUserCount": 5})
    if name == "IsMaximumUserReached":
        return ok(False)
    if name in ("GetConnectionsEx",):
        v = need_vault()
        return ok({"Connections": list(v["connections"].values()), "Version": _version(v)})
    if name == "GetDataSourceSettingsAndConnectionsEx":
        v = need_vault()
        return ok({"Settings": v["settings"], "Connections": {"Connections": list(v["connections"].values()), "Version": _version(v)}})
    if name in ("GetMaxSessionVersion",):
        return ok(_version(need_vault()))
    if name == "GetConnectionCacheIDAndVersion":
        v = need_vault()
        return ok({"CacheID": v["id"], "Version": _version(v)})
    if name == "SaveConnection":
        v = need_vault()
        connection = args.get("connection") or {}
        v["connections"][connection["ID"]] = connection
        bump(v)
        return ok()
    if name in ("SaveConnections", "ChangeSecurityProvider"):
        v = need_vault()
        for connection in args.get("connectionInfos") or []:
            v["connections"][connection["ID"]] = connection
        if name == "ChangeSecurityProvider" and args.get("dataSourceSettings"):
            v["settings"] = args["dataSourceSettings"].get("Data")
        bump(v)
        return ok()
    if name == "DeleteConnection":
        v = need_vault()
        connection_id = (args.get("connectionID") or "").lower()
        match = next((k for k in v["connections"] if k.lower() == connection_id), None)
        if match is None:
            return {"Result": RESULT_UNKNOWN, "Data": None, "Message": "No such entry.", "ErrorMessage": None}
        del v["connections"][match]
        v["todos"].pop(match, None)
        bump(v)
        return ok()
    if name == "SaveDataSourceSettings":
        v = need_vault()
        v["settings"] = (args.get("dataSourceSettings") or {}).get("Data")
        bump(v)
        return ok()
    if name == "SaveTodo":
        v = need_vault()
        todo = args.get("todo") or {}
        todo.setdefault("ID", str(uuid.uuid4()))
        v["todos"].setdefault(todo.get("ConnectionID", ""), []).append(todo)
        return ok(todo)
    if name == "GetTodos":
        v = need_vault()
        return ok(v["todos"].get(args.get("connectionID") or "", []))
    if name in ("AddLogEntry", "UpdateLogEntry3"):
        v = need_vault()
        entry = args.get("logEntry") or {}
        v["logs"] = [e for e in v["logs"] if e.get("ID") != entry.get("ID")] + [entry]
        return ok()
    if name == "UpdateLogEntry4":
        v = need_vault()
        for e in v["logs"]:
            if e.get("ID") == args.get("logEntryId"):
                e["EndDateTime"] = args.get("endDateTime")
                e["Message"] = args.get("closePrompt") or e.get("Message")
        return ok()
    if name == "GetLogEntries":
        v = need_vault()
        flt = args.get("logFilter") or {}
        entries = [e for e in v["logs"] if not flt.get("ConnectionID") or e.get("ConnectionID") == flt["ConnectionID"]]
        size, index = flt.get("PageSize") or 100, flt.get("PageIndex") or 0
        return ok({"Entries": entries[index * size:(index + 1) * size], "TotalCount": len(entries)})
    if name in ("GetAttachments", "GetPrivateAttachments"):
        v = need_vault()
        return ok([a for a in v["attachments"].values() if str(a.get("ConnectionID", "")).lower() == (args.get("connectionID") or "").lower()])
    if name == "SaveAttachment":
        v = need_vault()
        attachment = args.get("attachment") or {}
        v["attachments"][attachment["ID"]] = attachment
        return ok()
    if name == "DeleteAttachment":
        v = need_vault()
        attachment = args.get("attachment") or {}
        v["attachments"].pop(attachment.get("ID"), None)
        v["documents"].pop(attachment.get("ID"), None)
        return {"Result": RESULT_SUCCESS}
    if name == "SaveAttachmentDocument":
        v = need_vault()
        v["documents"][args.get("attachmentID")] = args.get("data")
        return ok()
    if name == "GetAttachmentDocument":
        return ok(need_vault()["documents"].get(args.get("attachmentID")))
    if name == "SaveUserSettings":
        account["settings"] = args.get("xml")
        return ok()
    if name in ("GetDriveConnectionsFileUrl",):
        file_name = args.get("fileName") or "connections.dod"
        expires = int(time.time()) + 3600
        query = urllib.parse.urlencode({"user": user, "expires": expires, "sig": sign_drive(user, file_name, expires)})
        return ok(base_url(handler) + "/drive/" + urllib.parse.quote(file_name) + "?" + query)
    if name == "GetDriveDataSources":
        return ok([{"FileName": n, "Size": len(base64.b64decode(f["data"])),
                    "ModifiedDate": time.strftime("%Y-%m-%dT%H:%M:%SZ", time.gmtime(f["modified"]))}
                   for n, f in account["drive"].items()])
    if name == "GetHubs":
        return ok([{"Name": STATE["hub"]["name"], "Url": base_url(handler) + "/hub"}])
    if name == "GetUserLicenses":
        return ok([], "This licence server hands out no licence.")
    if name == "ApplyLicense":
        return ok(APPLY_REFUSED, "This licence server refuses every serial.")
    if name == "SaveUserLicense":
        return denied("This licence server keeps no licence.")
    if name == "SendRegistration":
        account["registration"] = {"name": args.get("name"), "product": args.get("productName"), "date": int(time.time())}
        return ok()
    if name in ("GetGroupNames", "GetUserNames", "GetMachineNames", "GetBackupDataSources"):
        v = vault or {"connections": {}, "logs": []}
        if name == "GetGroupNames":
            return ok(sorted({c.get("GroupName") or "" for c in v["connections"].values()} - {""}))
        if name == "GetUserNames":
            return ok([user])
        if name == "GetMachineNames":
            return ok(sorted({e.get("MachineName") for e in v["logs"] if e.get("MachineName")}))
        return ok([])
    if name in ("GetOpenedConnections", "GetOpenedConnectionInfo", "GetHistory", "GetHistoryDeleted",
                "GetCustomInstallers", "GetCustomInstallerTemplates", "GetBackupHistory", "GetGroupInfos",
                "GetGroupInfosByUserInfoId", "GetUserGroupInfos", "GetUsers"):
        return ok([])
    return None


def _version(vault):
    return base64.b64encode(vault["version"].to_bytes(8, "big")).decode("ascii")


def handle_api(handler, path):
    name = path[len("/api/"):].strip("/")
    args = {}
    body = read_body(handler)
    if body:
        try:
            args = json.loads(body.decode("utf-8")) or {}
        except json.JSONDecodeError:
            return reply(handler, 400, {"message": "The body is not JSON."})
    if name in ("SendErrorMessage", "SendSupportMessageWithAttachement"):
        return reply(handler, 200, ok(None, "Received by the stand-in."))
    with LOCK:
        user = bearer_user(handler)
        if user is None:
            return reply(handler, 401, {"message": "The access token is missing, invalid or expired."})
        try:
            result = api_call(handler, name, args, user)
        except PermissionError as error:
            return reply(handler, 200, denied(str(error)))
        if result is None:
            return reply(handler, 501, {"message": f"{name} is not offered by the stand-in."})
        save_state()
    return reply(handler, 200, result)


# ---------------------------------------------------------------- online drive (/drive)

def handle_drive(handler, path, query):
    file_name = urllib.parse.unquote(path[len("/drive/"):])
    user = query.get("user", [""])[0]
    expires = int(query.get("expires", ["0"])[0] or 0)
    sig = query.get("sig", [""])[0]
    if expires < time.time() or not hmac.compare_digest(sig, sign_drive(user, file_name, expires)):
        return reply(handler, 403, {"message": "The address is not signed or has expired."})
    with LOCK:
        account = STATE["accounts"].get(user)
        if account is None:
            return reply(handler, 403, {"message": "No such account."})
        if handler.command == "PUT":
            data = read_body(handler)
            account["drive"][file_name] = {"data": base64.b64encode(data).decode("ascii"), "modified": int(time.time())}
            save_state()
            return reply(handler, 201, b"", "application/octet-stream")
        entry = account["drive"].get(file_name)
    if entry is None:
        return reply(handler, 404, {"message": "No such file."})
    modified = entry["modified"]
    since = handler.headers.get("If-Modified-Since")
    if since:
        try:
            if int(parsedate_to_datetime(since).timestamp()) >= modified:
                handler.send_response(304)
                handler.send_header("Last-Modified", formatdate(modified, usegmt=True))
                handler.send_header("Content-Length", "0")
                handler.end_headers()
                return None
        except (TypeError, ValueError):
            pass
    return reply(handler, 200, base64.b64decode(entry["data"]), "application/octet-stream",
                 {"Last-Modified": formatdate(modified, usegmt=True)})


# ---------------------------------------------------------------- hub (/hub)

def handle_hub(handler, path):
    route = path[len("/hub/api/hub/"):].strip("/") if path.startswith("/hub/api/hub/") else None
    if route is None:
        return reply(handler, 404, {"message": "Not served by the stand-in hub"})
    with LOCK:
        if bearer_user(handler) is None:
            return reply(handler, 401, {"message": "The access token is missing, invalid or expired."})
        if (handler.headers.get("X-Hub-Master-Key") or "") != HUB_MASTER_KEY:
            return reply(handler, 403, {"message": "The master key is not the hub's."})
        hub = STATE["hub"]
        parts = route.split("/")
        body = read_body(handler)
        if parts == ["connect"]:
            return reply(handler, 200, {"name": hub["name"]})
        if parts == ["vaults"]:
            return reply(handler, 200, [{k: v for k, v in vault.items() if k != "entries"} for vault in hub["vaults"].values()])
        vault = hub["vaults"].get(parts[1]) if len(parts) >= 2 and parts[0] == "vaults" else None
        if vault is None:
            return reply(handler, 404, {"message": "No such vault."})
        if len(parts) == 2:
            return reply(handler, 200, {k: v for k, v in vault.items() if k != "entries"})
        if len(parts) == 3 and parts[2] == "entries":
            if handler.command == "POST":
                entry = json.loads(body.decode("utf-8"))
                entry["ID"] = entry.get("ID") or str(uuid.uuid4())
                vault["entries"][entry["ID"]] = entry
                save_state()
                return reply(handler, 200, entry)
            return reply(handler, 200, list(vault["entries"].values()))
        if len(parts) == 4 and parts[2] == "entries" and parts[3] in vault["entries"]:
            return reply(handler, 200, vault["entries"][parts[3]])
        return reply(handler, 404, {"message": "No such entry."})


# ---------------------------------------------------------------- SolroTiark vault (/solrotiark)

VAULT_USERS = {"vault-admin": "vault-password"}
VAULT_ACCOUNTS = [
    {"id": "11_1", "name": "Web server admin", "safeName": "Servers", "userName": "webadmin", "address": "web01.example.test", "password": "web-secret"},
    {"id": "11_2", "name": "Mail server admin", "safeName": "Servers", "userName": "mailadmin", "address": "mail.example.test", "password": "mail-secret"},
    {"id": "12_1", "name": "Reporting database", "safeName": "Databases", "userName": "report", "address": "db.example.test", "password": "db-secret"},
]
VAULT_TOKENS = set()


def handle_vault(handler, path, query):
    parts = path.strip("/").split("/")[1:]
    if not parts or parts[0] != "PasswordVault":
        return reply(handler, 404, {"message": "No such virtual directory."})
    route = "/".join(parts[1:]).lower()
    if route.endswith("/logon"):
        body = json.loads(read_body(handler) or b"{}")
        if VAULT_USERS.get(body.get("username")) != body.get("password"):
            return reply(handler, 401, {"message": "The user name or the password is wrong."})
        token = secrets.token_hex(16)
        VAULT_TOKENS.add(token)
        return reply(handler, 200, json.dumps(token))
    token = handler.headers.get("Authorization") or ""
    if token not in VAULT_TOKENS:
        return reply(handler, 401, {"message": "Sign in first."})
    if route.endswith("/logoff"):
        VAULT_TOKENS.discard(token)
        return reply(handler, 200, None)
    accounts = {a["id"]: {k: v for k, v in a.items() if k != "password"} for a in VAULT_ACCOUNTS}
    if route == "api/safes":
        return reply(handler, 200, sorted({a["safeName"] for a in VAULT_ACCOUNTS}))
    if route == "api/accounts":
        safe, search = query.get("safe", [""])[0], query.get("search", [""])[0].lower()
        return reply(handler, 200, [a for a in accounts.values() if a["safeName"] == safe
                                    and (search in a["name"].lower() or search in a["userName"].lower())])
    parts = route.split("/")
    if len(parts) in (3, 4) and parts[:2] == ["api", "accounts"] and parts[2] in accounts:
        if len(parts) == 3:
            return reply(handler, 200, accounts[parts[2]])
        if parts[3] == "password":
            return reply(handler, 200, json.dumps(next(a["password"] for a in VAULT_ACCOUNTS if a["id"] == parts[2])))
    return reply(handler, 404, {"message": "No such account."})


DUO = {"ikey": "DIWJ8X6AEYOR5OMC6TQ1", "skey": "duo-secret-key", "host": "api-standin.duosecurity.test",
       "users": {"demo@example.test": "123456"}}


def handle_duo(handler, path):
    params = dict(urllib.parse.parse_qsl(read_body(handler).decode("utf-8"), keep_blank_values=True))
    query = "&".join(urllib.parse.quote(k, safe="~") + "=" + urllib.parse.quote(v, safe="~") for k, v in sorted(params.items()))
    canon = "\n".join([handler.headers.get("X-Duo-Date", ""), handler.command, DUO["host"], path[4:], query])
    ikey, _, sig = base64.b64decode(handler.headers.get("Authorization", "")[6:]).decode("utf-8", "replace").partition(":")
    if ikey != DUO["ikey"]:
        return reply(handler, 401, {"stat": "FAIL", "code": 40101, "message": "Invalid integration key"})
    if not hmac.compare_digest(sig, hmac.new(DUO["skey"].encode(), canon.encode(), hashlib.sha1).hexdigest()):
        return reply(handler, 401, {"stat": "FAIL", "code": 40103, "message": "Invalid signature"})
    passcode = DUO["users"].get(params.get("username"))
    if passcode is None:
        return reply(handler, 200, {"stat": "OK", "response": {"result": "enroll", "status_msg": "Enroll an authentication device to proceed"}})
    if path == "/duo/auth/v2/preauth":
        return reply(handler, 200, {"stat": "OK", "response": {"result": "auth", "status_msg": "Account is active"}})
    if path == "/duo/auth/v2/auth":
        ok = params.get("factor") == "passcode" and params.get("passcode") == passcode
        return reply(handler, 200, {"stat": "OK", "response": {"result": "allow" if ok else "deny", "status_msg": "Success. Logging you in..." if ok else "Incorrect passcode. Please try again."}})
    return reply(handler, 404, {"stat": "FAIL", "code": 40401, "message": "Resource not found"})


PREFIXES = ("/login/", "/api/", "/drive/", "/hub/", "/solrotiark/", "/duo/")


def handle(handler):
    """Answers the request when its path is one of these services; False when it is not."""
    parsed = urllib.parse.urlsplit(handler.path)
    path, query = parsed.path, urllib.parse.parse_qs(parsed.query)
    if not path.startswith(PREFIXES):
        return False
    if path.startswith("/login/"):
        handle_login(handler, path, query)
    elif path.startswith("/api/"):
        handle_api(handler, path)
    elif path.startswith("/drive/"):
        handle_drive(handler, path, query)
    elif path.startswith("/duo/"):
        handle_duo(handler, path)
    elif path.startswith("/solrotiark/"):
        handle_vault(handler, path, query)
    else:
        handle_hub(handler, path)
    return True
