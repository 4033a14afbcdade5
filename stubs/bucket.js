// Stand-in for the cloud storage bucket that the tool reads its firmware from: s3rver on 127.0.0.1,
// with the bucket "jaldalix" seeded from the files under bucket/ (each file's path is its key).
// Usage: node bucket.js COMMAND [ARGS...]
// Runs COMMAND with AWS_ENDPOINT_URL_S3 pointing at the bucket, and stops the bucket when it exits.
'use strict';
const fs = require('fs');
const os = require('os');
const path = require('path');
const http = require('http');
const { spawn } = require('child_process');
const S3rver = require('s3rver');

const seed_dir = path.join(__dirname, 'bucket');

function keys(dir) {
  return fs.readdirSync(dir, { withFileTypes: true }).flatMap(entry =>
    entry.isDirectory()
      ? keys(path.join(dir, entry.name)).map(key => entry.name + '/' + key)
      : [entry.name]);
}

function put(port, key) {
  const body = fs.readFileSync(path.join(seed_dir, key));
  return new Promise((resolve, reject) => {
    const request = http.request({ host: '127.0.0.1', port, method: 'PUT', path: '/jaldalix/' + key,
      headers: { 'Content-Length': body.length } }, response => {
      response.resume();
      response.statusCode === 200 ? resolve() : reject(new Error(`PUT ${key}: ${response.statusCode}`));
    });
    request.on('error', reject);
    request.end(body);
  });
}

async function main() {
  const directory = fs.mkdtempSync(path.join(os.tmpdir(), 'bucket-'));
  const server = new S3rver({ address: '127.0.0.1', port: 0, silent: true, directory,
    configureBuckets: [{ name: 'jaldalix' }] });
  const { port } = await server.run();
  for (const key of keys(seed_dir))
    await put(port, key);

  const env = { ...process.env, AWS_ENDPOINT_URL_S3: `http://127.0.0.1:${port}` };
  const child = spawn(process.argv[2], process.argv.slice(3), { stdio: 'inherit', env });
  child.on('exit', code => {
    server.close(() => {
      fs.rmSync(directory, { recursive: true, force: true });
      process.exit(code === null ? 1 : code);
    });
  });
}

main().catch(error => {
  console.error(error);
  process.exit(1);
});
