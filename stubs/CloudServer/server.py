#!/usr/bin/env python3
"""Stand-in for VORTEX's cloud account service and for Aliyun OSS: one program, on the host and port
of its settings (127.0.0.1).

Cloud account service (POST, JSON body; answer {"result": "success", "data": "<JSON>"} or
{"result": "error", "data": "{\"code\": ..., \"msg\": ...}"}, as CalvoRio.Saas.ApiRequest reads it):
  /user/login              company_no, account, password (DES-encrypted with the client's
                           CLOUD_PASSWORD_DES_KEY, settings' cloud_des_key): checked against the
                           accounts of the data file; answers the user and a fresh session id
  /aliyun/sts              session_id: STS keys for a signed-in session
  /device/ota/pctd/check   device_sw_version (distribution_channel, check_value are not looked at):
                           the newest release of the data file if newer than device_sw_version
                           (download_url points at /download/<file>), else an error answer
  GET /download/<file>     a file of the settings' download_folder
OSS object store (what stubs/AliyunOss's OssClient sends to): PUT/GET/HEAD /oss/<bucket>/<key>,
PUT /oss/<bucket>/<key>?acl; objects are kept as files in the settings' oss_folder.
Algorithm task service (AutoDrawCloud's cloud route, Core.Src.Saas.HttpApi; POST form fields, answer
{"code": 0, "data": {...}} or {"code": <error>, "msg": ...}; token = md5 of the other fields' values in key
order + the settings' console_access_key; a session not signed in answers code 12005, sign in again):
  /algo/task/submit        objName, sessionId: the uploaded zip (object objName of the settings' algo_bucket)
                           is unzipped and the floor_plan.exe stand-in (settings' floor_plan, run by mono) runs
                           on its points; answers the taskId
  /algo/task/query         taskId, sessionId: state Processing while it runs, then Fail, or Finished with
                           objName: Result/<taskId>.zip holding <taskId>.json, the walls' sides as
                           [{"start": {"x", "y"}, "end": {"x", "y"}}, ...] in mm

Usage: python3 server.py [settings.json]   (host, port and files from the settings; relative paths are
taken from this folder)
"""
import base64
import datetime
import hashlib
import json
import os
import secrets
import subprocess
import sys
import tempfile
import threading
import zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, quote, unquote, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
SETTINGS = json.load(open(sys.argv[1] if len(sys.argv) > 1 else os.path.join(HERE, 'settings.json')))


def setting_path(name):
    return os.path.join(HERE, SETTINGS[name])


DATA = json.load(open(setting_path('data'), encoding='utf-8'))
SESSIONS = {}  # session id -> account of the data file
ACLS = {}  # object path -> x-oss-object-acl


# --- DES (FIPS 46-3), CBC with IV = key and PKCS7, as .NET's DESCryptoServiceProvider in EncryptHelper.
# Python's stdlib has no DES, so the decryption of the password is written out here.
IP = [58, 50, 42, 34, 26, 18, 10, 2, 60, 52, 44, 36, 28, 20, 12, 4, 62, 54, 46, 38, 30, 22, 14, 6,
      64, 56, 48, 40, 32, 24, 16, 8, 57, 49, 41, 33, 25, 17, 9, 1, 59, 51, 43, 35, 27, 19, 11, 3,
      61, 53, 45, 37, 29, 21, 13, 5, 63, 55, 47, 39, 31, 23, 15, 7]
FP = [IP.index(i) + 1 for i in range(1, 65)]
E = [32, 1, 2, 3, 4, 5, 4, 5, 6, 7, 8, 9, 8, 9, 10, 11, 12, 13, 12, 13, 14, 15, 16, 17,
     16, 17, 18, 19, 20, 21, 20, 21, 22, 23, 24, 25, 24, 25, 26, 27, 28, 29, 28, 29, 30, 31, 32, 1]
P = [16, 7, 20, 21, 29, 12, 28, 17, 1, 15, 23, 26, 5, 18, 31, 10, 2, 8, 24, 14, 32, 27, 3, 9,
     19, 13, 30, 6, 22, 11, 4, 25]
PC1 = [57, 49, 41, 33, 25, 17, 9, 1, 58, 50, 42, 34, 26, 18, 10, 2, 59, 51, 43, 35, 27, 19, 11, 3,
       60, 52, 44, 36, 63, 55, 47, 39, 31, 23, 15, 7, 62, 54, 46, 38, 30, 22, 14, 6, 61, 53, 45, 37,
       29, 21, 13, 5, 28, 20, 12, 4]
PC2 = [14, 17, 11, 24, 1, 5, 3, 28, 15, 6, 21, 10, 23, 19, 12, 4, 26, 8, 16, 7, 27, 20, 13, 2,
       41, 52, 31, 37, 47, 55, 30, 40, 51, 45, 33, 48, 44, 49, 39, 56, 34, 53, 46, 42, 50, 36, 29, 32]
SHIFTS = [1, 1, 2, 2, 2, 2, 2, 2, 1, 2, 2, 2, 2, 2, 2, 1]
SBOX = [[int(v) for v in s.split()] for s in (
    '14 4 13 1 2 15 11 8 3 10 6 12 5 9 0 7 0 15 7 4 14 2 13 1 10 6 12 11 9 5 3 8 '
    '4 1 14 8 13 6 2 11 15 12 9 7 3 10 5 0 15 12 8 2 4 9 1 7 5 11 3 14 10 0 6 13',
    '15 1 8 14 6 11 3 4 9 7 2 13 12 0 5 10 3 13 4 7 15 2 8 14 12 0 1 10 6 9 11 5 '
    '0 14 7 11 10 4 13 1 5 8 12 6 9 3 2 15 13 8 10 1 3 15 4 2 11 6 7 12 0 5 14 9',
    '10 0 9 14 6 3 15 5 1 13 12 7 11 4 2 8 13 7 0 9 3 4 6 10 2 8 5 14 12 11 15 1 '
    '13 6 4 9 8 15 3 0 11 1 2 12 5 10 14 7 1 10 13 0 6 9 8 7 4 15 14 3 11 5 2 12',
    '7 13 14 3 0 6 9 10 1 2 8 5 11 12 4 15 13 8 11 5 6 15 0 3 4 7 2 12 1 10 14 9 '
    '10 6 9 0 12 11 7 13 15 1 3 14 5 2 8 4 3 15 0 6 10 1 13 8 9 4 5 11 12 7 2 14',
    '2 12 4 1 7 10 11 6 8 5 3 15 13 0 14 9 14 11 2 12 4 7 13 1 5 0 15 10 3 9 8 6 '
    '4 2 1 11 10 13 7 8 15 9 12 5 6 3 0 14 11 8 12 7 1 14 2 13 6 15 0 9 10 4 5 3',
    '12 1 10 15 9 2 6 8 0 13 3 4 14 7 5 11 10 15 4 2 7 12 9 5 6 1 13 14 0 11 3 8 '
    '9 14 15 5 2 8 12 3 7 0 4 10 1 13 11 6 4 3 2 12 9 5 15 10 11 14 1 7 6 0 8 13',
    '4 11 2 14 15 0 8 13 3 12 9 7 5 10 6 1 13 0 11 7 4 9 1 10 14 3 5 12 2 15 8 6 '
    '1 4 11 13 12 3 7 14 10 15 6 8 0 5 9 2 6 11 13 8 1 4 10 7 9 5 0 15 14 2 3 12',
    '13 2 8 4 6 15 11 1 10 9 3 14 5 0 12 7 1 15 13 8 10 3 7 4 12 5 6 11 0 14 9 2 '
    '7 11 4 1 9 12 14 2 0 6 10 13 15 3 5 8 2 1 14 7 4 10 8 13 15 12 9 0 3 5 6 11')]


def bits(data):
    return [(byte >> (7 - i)) & 1 for byte in data for i in range(8)]


def permute(block, table):
    return [block[i - 1] for i in table]


def subkeys(key):
    cd = permute(bits(key), PC1)
    c, d, keys = cd[:28], cd[28:], []
    for shift in SHIFTS:
        c, d = c[shift:] + c[:shift], d[shift:] + d[:shift]
        keys.append(permute(c + d, PC2))
    return keys


def des_block(block, keys):
    b = permute(bits(block), IP)
    left, right = b[:32], b[32:]
    for k in keys:
        x = [e ^ ki for e, ki in zip(permute(right, E), k)]
        f = []
        for s in range(8):
            six = x[s * 6:s * 6 + 6]
            v = SBOX[s][(six[0] * 2 + six[5]) * 16 + six[1] * 8 + six[2] * 4 + six[3] * 2 + six[4]]
            f += [(v >> (3 - i)) & 1 for i in range(4)]
        left, right = right, [l ^ p for l, p in zip(left, permute(f, P))]
    out = permute(right + left, FP)
    return bytes(int(''.join(map(str, out[i:i + 8])), 2) for i in range(0, 64, 8))


def des_decrypt(text, key):
    """Base64 of DES-CBC(IV = key, PKCS7) -> str; ValueError when it is not such a text."""
    key = key.encode('ascii')
    data, keys, prev, plain = base64.b64decode(text), subkeys(key)[::-1], key, b''
    if not data or len(data) % 8:
        raise ValueError('not DES blocks')
    for i in range(0, len(data), 8):
        block = data[i:i + 8]
        plain += bytes(a ^ b for a, b in zip(des_block(block, keys), prev))
        prev = block
    pad = plain[-1]
    if not 1 <= pad <= 8 or plain[-pad:] != bytes([pad]) * pad:
        raise ValueError('bad padding')
    return plain[:-pad].decode('utf-8')


# --- cloud account service
class ApiError(Exception):
    def __init__(self, code, msg):
        super().__init__(msg)
        self.code, self.msg = code, msg


def login(body, host):
    try:
        password = des_decrypt(body.get('password') or '', SETTINGS['cloud_des_key'])
    except ValueError:
        password = None
    for account in DATA['accounts']:
        if account['company_no'] == body.get('company_no') and account['account'] == body.get('account'):
            if account['password'] != password:
                raise ApiError('401', 'wrong password')
            session_id = secrets.token_hex(16)
            SESSIONS[session_id] = account
            return {'companyNo': account['company_no'], 'account': account['account'], 'sessionId': session_id}
    raise ApiError('404', 'no such company number and account')


def sts(body, host):
    if body.get('session_id') not in SESSIONS:
        raise ApiError('401', 'not signed in')
    expiration = datetime.datetime.now(datetime.timezone.utc) + datetime.timedelta(hours=1)
    return {'accessKeyId': 'STS.' + secrets.token_hex(8), 'accessKeySecret': secrets.token_hex(16),
            'securityToken': secrets.token_hex(32), 'expiration': expiration.strftime('%Y-%m-%dT%H:%M:%SZ')}


def version_key(version):
    version = version[len('VORTEX_'):] if version.startswith('VORTEX_') else version
    return tuple(int(n) for n in version.lstrip('Vv').split('.'))


def ota_check(body, host):
    current = version_key(body.get('device_sw_version') or '0.0.0')
    newer = [r for r in DATA['releases'] if version_key(r['sw_version_no']) > current]
    if not newer:
        raise ApiError('404', 'no newer version')
    release = max(newer, key=lambda r: version_key(r['sw_version_no']))
    return {'sw_version_no': release['sw_version_no'], 'release_notes': release['release_notes'],
            'download_url': 'http://%s/download/%s' % (host, quote(release['file']))}


API = {'/user/login': login, '/aliyun/sts': sts, '/device/ota/pctd/check': ota_check}


# --- algorithm task service
TASKS = {}  # task id -> {'state': 'Processing' | 'Finished' | 'Fail', 'objName': result object}


def checked(form):
    token = form.pop('token', '')
    expected = ''.join(v for _, v in sorted(form.items())) + SETTINGS['console_access_key']
    if token != hashlib.md5(expected.encode('utf-8')).hexdigest():
        raise ApiError(401, 'bad token')
    if form.get('sessionId') not in SESSIONS:
        raise ApiError(12005, 'not signed in')
    return form


def run_task(task_id, zip_path):
    """Unzips the upload, runs floor_plan.exe on its points (identity matrix) and stores the walls' sides."""
    task, folder = TASKS[task_id], tempfile.mkdtemp(prefix='task_')
    try:
        with zipfile.ZipFile(zip_path) as z:
            cloud = os.path.join(folder, z.namelist()[0])
            z.extractall(folder)
        with open(os.path.join(folder, 'mat.txt'), 'w') as f:
            f.write('1 0 0\n0 1 0\n0 0 1\n')
        run = subprocess.run(['mono', setting_path('floor_plan'), cloud, os.path.join(folder, 'mat.txt')], capture_output=True)
        if run.returncode != 0:
            raise ValueError(run.stderr.decode(errors='replace'))
        walls = json.load(open(os.path.join(folder, 'result', 'floor_plan.json')))['walls']
        xs, ys = [p[0] for w in walls for p in w], [p[1] for w in walls for p in w]
        ratio = 1 if ((max(xs) - min(xs)) ** 2 + (max(ys) - min(ys)) ** 2) ** 0.5 > 1000 else 1000  # to mm, as the plug-in
        sides = [{'start': {'x': a[0] * ratio, 'y': a[1] * ratio}, 'end': {'x': b[0] * ratio, 'y': b[1] * ratio}}
                 for w in walls for a, b in zip(w, w[1:])]
        obj_name = 'Result/%s.zip' % task_id
        result = os.path.join(setting_path('oss_folder'), SETTINGS['algo_bucket'], obj_name)
        os.makedirs(os.path.dirname(result), exist_ok=True)
        with zipfile.ZipFile(result, 'w') as z:
            z.writestr(task_id + '.json', json.dumps(sides))
        task.update(state='Finished', objName=obj_name)
    except (OSError, ValueError, KeyError, IndexError, zipfile.BadZipFile) as e:
        print('task %s failed: %s' % (task_id, e), flush=True)
        task['state'] = 'Fail'


def submit(form):
    form = checked(form)
    zip_path = os.path.join(setting_path('oss_folder'), SETTINGS['algo_bucket'], form.get('objName', ''))
    if not os.path.isfile(zip_path):
        raise ApiError(404, 'no such object')
    task_id = secrets.token_hex(8)
    TASKS[task_id] = {'state': 'Processing', 'objName': ''}
    threading.Thread(target=run_task, args=(task_id, zip_path), daemon=True).start()
    return {'taskId': task_id}


def query(form):
    task = TASKS.get(checked(form).get('taskId'))
    if task is None:
        raise ApiError(404, 'no such task')
    return dict(task)


ALGO_API = {'/algo/task/submit': submit, '/algo/task/query': query}


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def answer(self, status, body=b'', content_type='application/octet-stream', send_body=True):
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        if send_body:
            self.wfile.write(body)

    def read_body(self):
        return self.rfile.read(int(self.headers.get('Content-Length') or 0))

    def object_path(self):
        """/oss/<bucket>/<key> -> file of the store, or None for another path."""
        path = unquote(urlsplit(self.path).path)
        return os.path.join(setting_path('oss_folder'), path[len('/oss/'):]) if path.startswith('/oss/') else None

    def do_POST(self):
        algo = ALGO_API.get(urlsplit(self.path).path)
        if algo is not None:
            try:
                res = {'code': 0, 'data': algo(dict(parse_qsl(self.read_body().decode('utf-8'))))}
            except ApiError as e:
                res = {'code': e.code, 'msg': e.msg}
            return self.answer(200, json.dumps(res).encode('utf-8'), 'application/json;charset=utf-8')
        api = API.get(urlsplit(self.path).path)
        if api is None:
            return self.answer(404)
        body = json.loads(self.read_body() or b'{}')
        try:
            res = {'result': 'success', 'data': json.dumps(api(body, self.headers['Host']))}
        except ApiError as e:
            res = {'result': 'error', 'data': json.dumps({'code': e.code, 'msg': e.msg})}
        self.answer(200, json.dumps(res).encode('utf-8'), 'application/json;charset=utf-8')

    def do_PUT(self):
        file_path, data = self.object_path(), self.read_body()
        if file_path is None:
            return self.answer(404)
        if urlsplit(self.path).query == 'acl':
            if not os.path.isfile(file_path):
                return self.answer(404)
            ACLS[file_path] = self.headers.get('x-oss-object-acl')
            return self.answer(200)
        os.makedirs(os.path.dirname(file_path), exist_ok=True)
        with open(file_path, 'wb') as f:
            f.write(data)
        self.answer(200)

    def do_GET(self, send_body=True):
        path = urlsplit(self.path).path
        if path.startswith('/download/'):
            file_path = os.path.join(setting_path('download_folder'), unquote(path[len('/download/'):]))
        else:
            file_path = self.object_path()
        if file_path is None or not os.path.isfile(file_path):
            return self.answer(404, send_body=send_body)
        with open(file_path, 'rb') as f:
            self.answer(200, f.read(), send_body=send_body)

    def do_HEAD(self):
        self.do_GET(send_body=False)


if __name__ == '__main__':
    server = ThreadingHTTPServer((SETTINGS['host'], SETTINGS['port']), Handler)
    print('CloudServer on http://%s:%d' % server.server_address, flush=True)
    server.serve_forever()
