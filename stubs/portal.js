// Stand-in for the patrol portal's web API (setting JalrarelURL): the calls that CityWorksService makes.
// Its state is a JSON file that it reads on each request and writes back after each change, so that a
// run can be seeded with input and its results read back (README.md documents the shape). It refuses a
// request whose Authorization header is not the configured one, and serves the seeded image files.
// Usage: node portal.js <port> <state file> <authorization> <image folder>
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');

const port = Number(process.argv[2] || 8182);
const stateFile = process.argv[3];
const authorization = encodeURIComponent(process.argv[4] || '');
const imageFolder = process.argv[5] || path.join(__dirname, 'images');

const lists = ['requests', 'deficiencies', 'comments', 'images', 'attachments', 'woRequests', 'workOrders', 'closeRequests', 'failures'];
function load() {
  const state = fs.existsSync(stateFile) ? JSON.parse(fs.readFileSync(stateFile, 'utf8') || '{}') : {};
  for (const name of lists) state[name] = state[name] || (name === 'failures' ? {} : []);
  return state;
}
const save = (state) => fs.writeFileSync(stateFile, JSON.stringify(state, null, 2));
const done = (message) => ({ ServiceRequests: null, Status: 0, Message: message || 'Success' });
const nothing = (list) => (list.length ? list : null);
const find = (state, id) => state.requests.find((r) => r.RequestId === Number(id));

// Each call: (state, body, query, host) -> reply; a reply of a POST is written back with the state.
const calls = {
  'GET api/SRList': (s) => s.requests.filter((r) => !r.Closed).map((r) => ({
    RequestId: r.RequestId, Active: true, Comment: r.Comment || null, SRX: r.SRX || 0, SRY: r.SRY || 0,
    ProbLocation: r.ProbLocation || null, AttachIds: s.attachments.filter((a) => a.RequestId === r.RequestId).map((a) => a.Id),
  })),
  'POST api/SRCreate': (s, list) => {
    for (const sr of list) {
      const held = find(s, sr.RequestId);
      if (held) Object.assign(held, sr);
      else s.requests.push(Object.assign({ Closed: false }, sr));
      const def = s.deficiencies.find((d) => String(d.DefId) === String(sr.OtherSystemId));
      if (def) def.RequestId = sr.RequestId;
    }
    return Object.assign(done(), { ServiceRequests: list });
  },
  // Closing ends on the portal: requests closed by SRCloseReq are no longer held, and are handed back.
  'GET api/SRClose': (s) => {
    const closed = s.requests.filter((r) => r.Closed);
    s.requests = s.requests.filter((r) => !r.Closed);
    return Object.assign(done(), { ServiceRequests: closed });
  },
  'POST api/SRCloseReq': (s, ids) => {
    for (const id of ids) {
      const held = find(s, id);
      if (held) held.Closed = true;
    }
    s.closeRequests = s.closeRequests.filter((c) => !ids.includes(c.RequestId));
    return done();
  },
  'GET api/SRCloseReq': (s) => nothing(s.closeRequests.map((c) => ({ RequestId: c.RequestId, WorkOrderId: c.WorkOrderId }))),
  'GET api/SRNew': (s) => s.deficiencies.find((d) => !d.RequestId) || null,
  'POST api/SRComment': (s, list) => {
    for (const c of list) {
      const held = find(s, c.RequestId);
      if (held) held.Comment = c.Comments;
    }
    return done();
  },
  'GET api/SRComment': (s) => nothing(s.comments),
  'POST api/SRResetComment': (s, ids) => {
    s.comments = s.comments.filter((c) => !ids.includes(c.RequestId));
    return done();
  },
  'POST api/SRLocation': (s, list) => {
    for (const l of list) {
      const held = find(s, l.RequestId);
      if (held) Object.assign(held, { SRX: l.SRX, SRY: l.SRY, ProbLocation: l.ProbLocation });
    }
    return done();
  },
  // The location edits made on the portal that differ from what Cityworks last sent; each is handed
  // out once, and the request then shows it.
  'POST api/SRChange': (s, list) => list.map((l) => find(s, l.RequestId)).filter((r) => r && r.Edit &&
      (r.Edit.X !== r.SRX || r.Edit.Y !== r.SRY || r.Edit.ProbLocation !== r.ProbLocation))
    .map((r) => {
      const edit = r.Edit;
      delete r.Edit;
      Object.assign(r, { SRX: edit.X, SRY: edit.Y, ProbLocation: edit.ProbLocation });
      return { RequestId: r.RequestId, X: edit.X, Y: edit.Y, ProbLocation: edit.ProbLocation };
    }),
  'GET api/SRImage': (s, body, query, host) => nothing(s.images.filter((i) => !i.Done).map((i) => ({
    Id: i.Id, RequestId: i.RequestId, URL: `http://${host}/images/${encodeURIComponent(i.File)}`, Lat: i.Lat, Lon: i.Lon,
  }))),
  'POST api/SRImage': (s, list) => {
    for (const i of s.images) if (list.RequestIds.map(Number).includes(i.Id)) i.Done = true;
    return done();
  },
  'POST api/SRNewAttach': (s, list) => {
    for (const a of list) if (!s.attachments.some((x) => x.Id === a.Id)) s.attachments.push(a);
    return done();
  },
  'GET api/WORequest': (s) => nothing(s.woRequests),
  'POST api/WONew': (s, list) => {
    const same = (a, b) => a.District === b.District && a.WOType === b.WOType && a.ProjStartDate.slice(0, 10) === b.ProjStartDate.slice(0, 10);
    s.workOrders.push(...list);
    s.woRequests = s.woRequests.filter((w) => !list.some((r) => same(r, w)));
    return done();
  },
};

function reply(res, status, type, body) {
  res.writeHead(status, { 'Content-Type': type });
  res.end(body);
}

http.createServer((req, res) => {
  const url = new URL(req.url, 'http://localhost');
  if (req.method === 'GET' && url.pathname.startsWith('/images/')) {
    const file = path.join(imageFolder, path.basename(decodeURIComponent(url.pathname)));
    return fs.existsSync(file) ? reply(res, 200, 'image/jpeg', fs.readFileSync(file)) : reply(res, 404, 'text/plain', 'not found');
  }
  if (req.headers.authorization !== authorization) return reply(res, 401, 'text/plain', 'unauthorized');
  const chunks = [];
  req.on('data', (c) => chunks.push(c));
  req.on('end', () => {
    const name = `${req.method.toUpperCase()} ${url.pathname.replace(/^\/+/, '')}`;
    const call = Object.keys(calls).find((k) => k.toLowerCase() === name.toLowerCase());
    if (!call) return reply(res, 404, 'text/plain', 'no such call');
    const state = load();
    let body;
    try {
      const failure = state.failures[call.split(' ')[1]];
      if (failure) body = { ServiceRequests: null, Status: 1, Message: failure };
      else {
        body = calls[call](state, chunks.length ? JSON.parse(Buffer.concat(chunks).toString()) : null, url.searchParams, req.headers.host);
        if (call.startsWith('POST') || call === 'GET api/SRClose') save(state);
      }
    } catch (e) {
      body = { ServiceRequests: null, Status: 1, Message: e.message };
    }
    reply(res, 200, 'application/json', JSON.stringify(body));
  });
}).listen(port, '127.0.0.1', () => console.log(`portal stand-in on 127.0.0.1:${port}`));
