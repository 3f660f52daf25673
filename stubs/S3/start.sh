#!/bin/bash
# Stand-in for Amazon S3: s3rver (npm, 3.7.1) on 127.0.0.1:$1 in the foreground, with the bucket
# and the key pair that DataAccess.InitializationAccess names (strBucketName, AWS_ACCESS_KEY,
# AWS_SECRET_KEY) registered in s3rver's account model. Objects are kept in $S3_DIR.
# The SDK sends object bodies aws-chunked (signed chunks), which s3rver would store as they come:
# they are decoded to their data before s3rver stores them.
cd "$(dirname "$0")"
export S3_PORT=${1:-4569} S3_DIR=${S3_DIR:-/tmp/eltato-run/s3}
mkdir -p "$S3_DIR"
exec node -e '
const S3rver = require("s3rver");
const Store = require("s3rver/lib/stores/filesystem");
const { Transform } = require("stream");
require("s3rver/lib/models/account").DUMMY_ACCOUNT.createKeyPair("AWS_ACCESS_KEY_PLACEHOLDER", "AWS_SECRET_KEY_PLACEHOLDER");

// "<hex size>;chunk-signature=...\r\n<data>\r\n" ... "0;chunk-signature=...\r\n\r\n" -> the data.
function decode(content) {
  if (!content || !content.headers || !/^STREAMING-/.test(content.headers["x-amz-content-sha256"] || "")) return content;
  const parts = [];
  return content.pipe(new Transform({
    transform(chunk, encoding, callback) { parts.push(chunk); callback(); },
    flush(callback) {
      const body = Buffer.concat(parts);
      for (let p = 0, eol, size; (eol = body.indexOf("\r\n", p)) > 0 && (size = parseInt(body.toString("latin1", p, eol), 16)) > 0; p = eol + 4 + size)
        this.push(body.subarray(eol + 2, eol + 2 + size));
      callback();
    }
  }));
}
const putObject = Store.prototype.putObject, putPart = Store.prototype.putPart;
Store.prototype.putObject = function (object) { object.content = decode(object.content); return putObject.call(this, object); };
Store.prototype.putPart = function (bucket, uploadId, partNumber, content) { return putPart.call(this, bucket, uploadId, partNumber, decode(content)); };

new S3rver({ address: "127.0.0.1", port: +process.env.S3_PORT, directory: process.env.S3_DIR, silent: true,
  configureBuckets: [{ name: "FreetierS3Bucket" }] }).run().then(() => console.log("s3rver on " + process.env.S3_PORT));
'
