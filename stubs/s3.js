// Starts s3rver (the @20minutes fork of s3rver from npm, which also decodes the aws-chunked uploads
// that the AWS SDK sends over http) as the S3-compatible store. The package ships no command of its own.
// Usage: node s3.js <port> <data folder> <service endpoint> <bucket>
'use strict';
const S3rver = require('@20minutes/s3rver');

const [port, directory, serviceEndpoint, bucket] = process.argv.slice(2);
// Signatures are checked for form only: this s3rver signs a bucket addressed by host name over the
// rewritten path, and so would refuse every such request.
new S3rver({ address: '127.0.0.1', port: Number(port), directory, serviceEndpoint, allowMismatchedSignatures: true, configureBuckets: [{ name: bucket, configs: [] }] })
  .run()
  .then(() => console.log(`s3rver on 127.0.0.1:${port}, bucket ${bucket}`));
