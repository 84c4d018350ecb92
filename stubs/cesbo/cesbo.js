// Stand-in for the CESBO streamer's event socket (the streamer is a host program, not rebuilt here).
// It serves ws://127.0.0.1:PORT/control/event/, prints each message a client sends, one line each
// ("received <message>"), and sends each client the events of EVENTS_FILE (one JSON object a line),
// in order, INTERVAL_MS apart.
// Usage: node cesbo.js PORT EVENTS_FILE [INTERVAL_MS]
const fs = require('fs');
const http = require('http');
const { WebSocketServer } = require('ws');

const [port, eventsFile, interval = '500'] = process.argv.slice(2);
const events = fs.readFileSync(eventsFile, 'utf8').split('\n').filter(line => line.trim() !== '');

const server = new WebSocketServer({ noServer: true });
const web = http.createServer((req, res) => res.writeHead(404).end());
web.on('upgrade', (req, socket, head) => {
  if (req.url !== '/control/event/') return socket.destroy();
  // HostMonitor's client sends the Upgrade header twice, which the streamer accepts.
  req.headers.upgrade = 'websocket';
  server.handleUpgrade(req, socket, head, ws => server.emit('connection', ws));
});
web.listen(Number(port), '127.0.0.1', () => console.log('listening ' + port));
server.on('connection', socket => {
  console.log('connected');
  socket.on('message', data => console.log('received ' + data));
  let next = 0;
  const timer = setInterval(() => {
    if (next < events.length) socket.send(events[next++]);
    else clearInterval(timer);
  }, Number(interval));
  socket.on('close', () => clearInterval(timer));
});
