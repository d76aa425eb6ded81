// Stand-in for Cityworks: the REST API calls that CityWorksService makes (older and newer API) and the
// WOLink web service (LinkSR_WO). It keeps its data in Cityworks' own AZTECA tables on the stand-in
// MariaDB (azteca.sql), so that what it writes is what the service reads through SQL, and the reverse.
// Uploaded attachments are kept under the attachments folder, recorded as "D:/<request>/<file>".
// Usage: node cityworks.js <port> <attachments folder>   (database: 127.0.0.1:3307, user cwservice)
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');
const mysql = require('mysql2/promise');

const port = Number(process.argv[2] || 8181);
const filesRoot = process.argv[3] || '/tmp/cityworks-stub/attachments';
const db = mysql.createPool({ host: '127.0.0.1', port: 3307, user: 'cwservice', password: 'cwservice', dateStrings: true, decimalNumbers: true });
const tokens = new Map(); // token -> employee row

// Members without a value are left out, as the service's models hold no nulls for dates and numbers.
const ok = (value) => ({ Status: 0, Message: '', Value: JSON.parse(JSON.stringify(value, (k, v) => (v === null ? undefined : v))) });
const fail = (status, message) => ({ Status: status, Message: message, Value: null });
const ids = (list) => (list || []).map(Number);
const now = () => new Date();
const date = (s) => (s ? s.replace(' ', 'T') : null);
const inList = (n) => (n > 0 ? Array(n).fill('?').join(',') : 'NULL');
const q = async (sql, values) => (await db.query(sql, values))[0];

function serviceRequest(r) {
  return {
    RequestId: r.requestid, ProblemSid: r.problemsid, Status: r.status, DateTimeInit: date(r.datetimeinit),
    SRX: r.srx, SRY: r.sry, ProbLocation: r.problocation, ProbAddress: r.probaddress, Resolution: r.resolution,
    District: r.district, SubmitTo: r.submitto, WorkOrderId: r.workorderid || null,
  };
}

function workOrder(w) {
  return {
    WorkOrderId: w.workorderid, WorkOrderSId: w.workordersid, WOTemplateId: w.wotemplateid, Status: w.status,
    District: w.district, WOCategory: w.wocategory, ProjStartDate: date(w.projstartdate),
    ActualStartDate: date(w.actualstartdate), ActualFinishDate: date(w.actualfinishdate),
  };
}

async function requestsById(list) {
  if (list.length === 0) return [];
  const rows = await q(`SELECT r.*, (SELECT MIN(w.workorderid) FROM azteca.requestworkorder w WHERE w.requestid = r.requestid) AS workorderid
    FROM azteca.request r WHERE r.requestid IN (${inList(list.length)}) ORDER BY r.requestid`, list);
  return rows.map(serviceRequest);
}

// Columns that ServiceRequest/update and WorkOrder/update may set, by their API names.
const requestColumns = { ProbLocation: 'problocation', ProbAddress: 'probaddress', Resolution: 'resolution', District: 'district', Status: 'status' };
const workOrderColumns = { WOCategory: 'wocategory', ProjStartDate: 'projstartdate', ActualStartDate: 'actualstartdate', ActualFinishDate: 'actualfinishdate', Status: 'status', District: 'district' };

async function login(d, newer) {
  const rows = await q('SELECT * FROM azteca.employee WHERE loginname = ? AND password = ?', [d.LoginName, d.Password]);
  if (rows.length === 0) return fail(1, 'Invalid login name or password');
  const token = crypto.randomBytes(16).toString('hex');
  tokens.set(token, rows[0]);
  const hours = newer && d.Expires ? d.Expires / 3600000 : 24;
  const expires = new Date(Date.now() + hours * 3600000);
  return ok(newer ? { Token: token } : { Token: token, LoginName: rows[0].loginname, Created: now(), Expires: expires });
}

const api = {
  async 'ams/employee/all'() {
    const rows = await q('SELECT employeesid, loginname FROM azteca.employee ORDER BY employeesid');
    return ok(rows.map((e) => ({ EmployeeId: e.loginname, EmployeeSid: e.employeesid })));
  },
  async 'ams/servicerequest/search'(d) {
    const status = d.Status || [], problems = ids(d.ProblemSid);
    let sql = 'SELECT requestid FROM azteca.request WHERE 1 = 1';
    const values = [];
    if (status.length) { sql += ` AND status IN (${inList(status.length)})`; values.push(...status); }
    if (problems.length) { sql += ` AND problemsid IN (${inList(problems.length)})`; values.push(...problems); }
    if (d.DateTimeInitBegin) { sql += ' AND datetimeinit >= ?'; values.push(new Date(d.DateTimeInitBegin)); }
    if (d.DateTimeInitEnd) { sql += ' AND datetimeinit <= ?'; values.push(new Date(d.DateTimeInitEnd)); }
    sql += ' ORDER BY requestid LIMIT ?';
    values.push(d.MaxResults || 1000);
    return ok((await q(sql, values)).map((r) => String(r.requestid)));
  },
  async 'ams/servicerequest/byids'(d) {
    return ok(await requestsById(ids(d.RequestIds)));
  },
  async 'ams/servicerequest/create'(d) {
    const res = await q(`INSERT INTO azteca.request (problemsid, status, datetimeinit, srx, sry, problocation, district, submitto)
      VALUES (?, 'OPEN', ?, ?, ?, ?, ?, ?)`, [d.ProblemSid, now(), d.X, d.Y, d.Location, d.District, d.SubmitTo]);
    return ok((await requestsById([res.insertId]))[0]);
  },
  async 'ams/servicerequest/update'(d) {
    const names = Object.keys(d).filter((k) => k !== 'RequestId');
    if (names.some((k) => !requestColumns[k])) return fail(1, 'Unknown field');
    for (const k of names) await q(`UPDATE azteca.request SET ${requestColumns[k]} = ? WHERE requestid = ?`, [d[k], d.RequestId]);
    const sr = (await requestsById([Number(d.RequestId)]))[0];
    return sr ? ok(sr) : fail(1, 'No such request');
  },
  async 'ams/servicerequest/move'(d) {
    const res = await q('UPDATE azteca.request SET srx = ?, sry = ? WHERE requestid = ?', [d.X, d.Y, d.RequestId]);
    return res.affectedRows ? ok((await requestsById([Number(d.RequestId)]))[0]) : fail(1, 'No such request');
  },
  async 'ams/servicerequest/close'(d) {
    const list = ids(Array.isArray(d) ? d : d.RequestIds);
    if (list.length) await q(`UPDATE azteca.request SET status = 'CLOSED', datetimeclosed = ? WHERE requestid IN (${inList(list.length)})`, [now(), ...list]);
    return ok(await requestsById(list));
  },
  async 'ams/servicerequest/addcomments'(d) {
    await q(`INSERT INTO azteca.requestcomment (requestid, seqid, comments)
      SELECT ?, COALESCE(MAX(seqid), 0) + 1, ? FROM azteca.requestcomment WHERE requestid = ?`, [d.RequestId, d.Comments, d.RequestId]);
    return ok(true);
  },
  async 'ams/comment/add'(d, user) {
    const res = await q('INSERT INTO azteca.servicerequestcomment (requestid, comments, authorsid, datecreated) VALUES (?, ?, ?, ?)',
      [d.ActivitySid, d.Comments, user.employeesid, now()]);
    return ok({ CommentId: res.insertId, ActivitySid: d.ActivitySid, ActivityType: d.ActivityType, Comments: d.Comments });
  },
  async 'ams/workorder/search'(d) {
    const templates = d.WOTemplateIds || d.WOTemplateId || [], status = d.Status || [];
    let sql = 'SELECT workorderid FROM azteca.workorder WHERE 1 = 1';
    const values = [];
    if (templates.length) { sql += ` AND wotemplateid IN (${inList(templates.length)})`; values.push(...templates); }
    if (status.length) { sql += ` AND status IN (${inList(status.length)})`; values.push(...status); }
    return ok((await q(sql + ' ORDER BY workordersid', values)).map((w) => w.workorderid));
  },
  async 'ams/workorder/byids'(d) {
    const list = d.WorkOrderIds || [];
    if (list.length === 0) return ok([]);
    return ok((await q(`SELECT * FROM azteca.workorder WHERE workorderid IN (${inList(list.length)}) ORDER BY workordersid`, list)).map(workOrder));
  },
  async 'ams/workorder/create'(d) {
    const res = await q('INSERT INTO azteca.workorder (wotemplateid, entitytype, district) VALUES (?, ?, ?)', [d.WOTemplateId, d.EntityType, d.District]);
    await q('UPDATE azteca.workorder SET workorderid = CAST(workordersid AS CHAR) WHERE workordersid = ?', [res.insertId]);
    return ok((await q('SELECT * FROM azteca.workorder WHERE workordersid = ?', [res.insertId])).map(workOrder));
  },
  async 'ams/workorder/update'(d) {
    const names = Object.keys(d).filter((k) => k !== 'WorkOrderId' && k !== 'WorkOrderSId');
    if (names.some((k) => !workOrderColumns[k])) return fail(1, 'Unknown field');
    for (const k of names) await q(`UPDATE azteca.workorder SET ${workOrderColumns[k]} = ? WHERE workorderid = ?`, [d[k], d.WorkOrderId]);
    const rows = await q('SELECT * FROM azteca.workorder WHERE workorderid = ?', [d.WorkOrderId]);
    return rows.length ? ok(workOrder(rows[0])) : fail(1, 'No such work order');
  },
  async 'ams/attachments/requestattachments'(d) {
    const list = ids(d.RequestIds);
    if (list.length === 0) return ok([]);
    const rows = await q(`SELECT * FROM azteca.requestattachment WHERE requestid IN (${inList(list.length)}) ORDER BY id`, list);
    return ok(rows.map((a) => ({
      Id: a.id, RequestId: a.requestid, AttachedBy: a.attachedby, AttachedBySid: a.attachedbysid, Attachment: a.attachment,
      AttachmentType: a.attachmenttype, Comments: a.comments, DateTimeAttached: date(a.datetimeattached),
    })));
  },
  async 'general/activitylink/byactivitysids'(d) {
    const list = ids(d.ActivitySids);
    if (list.length === 0) return ok([]);
    const rows = await q(`SELECT * FROM azteca.activitylink WHERE sourcetype = ? AND sourcesid IN (${inList(list.length)})`, [d.ActivityType, ...list]);
    return ok(rows.map((l) => ({ ActivityLinkId: l.activitylinkid, SourceSid: Number(l.sourcesid), SourceType: l.sourcetype, DestSid: Number(l.destsid), DestType: l.desttype, LinkType: l.linktype })));
  },
  async 'general/activitylink/add'(d) {
    const res = await q('INSERT INTO azteca.activitylink (sourcesid, sourcetype, destsid, desttype, linktype) VALUES (?, ?, ?, ?, ?)',
      [d.SourceSid, d.SourceType, d.DestSid, d.DestType, d.LinkType]);
    return ok(Object.assign({}, d, { ActivityLinkId: res.insertId }));
  },
};

// A multipart/form-data body: its fields by name and its first file.
function multipart(body, contentType) {
  const boundary = Buffer.from('--' + /boundary=(.+)$/.exec(contentType)[1]);
  const fields = {};
  let file = null;
  let start = body.indexOf(boundary) + boundary.length + 2;
  for (let end; (end = body.indexOf(boundary, start)) > 0; start = end + boundary.length + 2) {
    const part = body.subarray(start, end - 2);
    const split = part.indexOf('\r\n\r\n');
    const head = part.subarray(0, split).toString();
    const content = part.subarray(split + 4);
    const name = /name="([^"]*)"/.exec(head)[1];
    const fileName = /filename="([^"]*)"/.exec(head);
    if (fileName) file = file || { name: path.basename(fileName[1]), content };
    else fields[name] = content.toString();
  }
  return { fields, file };
}

async function addAttachment(d, file, user) {
  if (!file) return fail(1, 'No file');
  const requestId = Number(d.RequestId);
  if ((await requestsById([requestId])).length === 0) return fail(1, 'No such request');
  // A client on Windows names the file by its path: the name is what follows its last separator.
  const name = path.win32.basename(d.Filename || d.Attachment || file.name);
  const folder = path.join(filesRoot, String(requestId));
  fs.mkdirSync(folder, { recursive: true });
  fs.writeFileSync(path.join(folder, name), file.content);
  const attachment = `D:/${requestId}/${name}`;
  const res = await q(`INSERT INTO azteca.requestattachment (requestid, attachedby, attachedbysid, attachment, attachmenttype, comments, datetimeattached)
    VALUES (?, ?, ?, ?, ?, ?, ?)`, [requestId, user.loginname, user.employeesid, attachment, d.AttachmentType || 0, d.Comments, now()]);
  return ok({ Id: res.insertId, RequestId: requestId, AttachedBy: user.loginname, Attachment: attachment, Comments: d.Comments, DateTimeAttached: now() });
}

async function linkSrWo(query) {
  const requestId = Number(query.get('RequestID')), workOrderId = query.get('WorkorderID');
  if ((await requestsById([requestId])).length === 0) return 'false';
  await q('INSERT IGNORE INTO azteca.requestworkorder (requestid, workorderid) VALUES (?, ?)', [requestId, workOrderId]);
  return 'true';
}

async function handle(req, body) {
  const url = new URL(req.url, 'http://localhost');
  const route = url.pathname.toLowerCase();
  if (route.endsWith('/linksr_wo')) return { text: await linkSrWo(url.searchParams) };
  let fields = Object.fromEntries(url.searchParams), file = null;
  if ((req.headers['content-type'] || '').startsWith('multipart/form-data')) ({ fields, file } = multipart(body, req.headers['content-type']));
  const data = fields.data ? JSON.parse(fields.data) : {};
  if (route.endsWith('/general/authentication/authenticate')) return login(data, true);
  if (route.endsWith('/authentication/authenticate')) return login(data, false);
  const user = tokens.get(fields.token);
  if (!user) return fail(2, 'Invalid or expired token');
  if (route.endsWith('/ams/attachments/addrequestattachment')) return addAttachment(data, file, user);
  const name = Object.keys(api).find((k) => route.endsWith('/' + k));
  return name ? api[name](data, user) : fail(1, 'Unknown call ' + url.pathname);
}

http.createServer((req, res) => {
  const chunks = [];
  req.on('data', (c) => chunks.push(c));
  req.on('end', async () => {
    let reply;
    try {
      reply = await handle(req, Buffer.concat(chunks));
    } catch (e) {
      reply = fail(1, e.message);
    }
    if (reply.text !== undefined) {
      res.writeHead(200, { 'Content-Type': 'text/plain' });
      res.end(reply.text);
    } else {
      res.writeHead(200, { 'Content-Type': 'application/json' });
      res.end(JSON.stringify(reply));
    }
  });
}).listen(port, '127.0.0.1', () => console.log(`cityworks stand-in on 127.0.0.1:${port}`));
