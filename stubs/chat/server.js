// Stand-in for the game's chat server (Socket.IO), handing on to the socket.io package: a plain server on 127.0.0.1
// that answers from data folders. It is not the chat server rebuilt: no state, no logic. For "publish" and "event" it
// first sends "publishme" with the message back, as the server confirms it, with the fields of the "publishme" answer
// laid over it; then, for any event E ("connected", "publish", "event", "refind"), it sends "publish" with the E answer.
// The E answer is <data>/chat/E/<field>=<value>.json for the first field of the message (in its order) that has one,
// else <data>/chat/E.json, where there is one. Several data folders separated by ':' serve as one, a file of the first
// before the same file of the next. Each event taken is written to standard error. Usage: node server.js DATA PORT;
// it says "listening" once it is, and ends when its standard input closes.
const fs = require('fs');
const http = require('http');
const path = require('path');
const { Server } = require('socket.io');

const dirs = process.argv[2].split(':');

function read(file) {
	for (const dir of dirs) {
		const at = path.join(dir, 'chat', file);
		if (fs.existsSync(at)) return JSON.parse(fs.readFileSync(at, 'utf8'));
	}
	return null;
}

function answer(ev, message) {
	for (const [field, value] of Object.entries(message || {})) {
		const name = field + '=' + value;
		const reply = typeof value === 'string' && !/[\/\\\0]/.test(name) && read(path.join(ev, name + '.json'));
		if (reply) return reply;
	}
	return read(ev + '.json');
}

const server = http.createServer();
new Server(server).on('connection', socket => socket.onAny((ev, message) => {
	console.error('[chat] ' + ev + ' ' + JSON.stringify(message === undefined ? null : message));
	if (ev === 'publish' || ev === 'event') socket.emit('publishme', Object.assign({}, message, answer('publishme', message)));
	const reply = answer(ev, message);
	if (reply) socket.emit('publish', reply);
}));
server.listen(+process.argv[3], '127.0.0.1', () => console.log('listening'));
process.stdin.on('end', () => process.exit(0)).resume();
