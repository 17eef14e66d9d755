#!/usr/bin/env bash
# Builds the solution, starts the stand-ins (moto for SQS/S3, stubs/ApiServer for the vendor's servers)
# and runs every test assembly under Mono in Xvfb. Prints the runner's totals.
set -u
cd "$(dirname "$0")/.."
dotnet build Sync.sln -nologo -v q -clp:ErrorsOnly || exit 1

export MONO_IOMAP=all STUB_DATA_DIR="$(mktemp -d)"
export AWS_ENDPOINT_URL=http://127.0.0.1:5000 AWS_ACCESS_KEY_ID=testing AWS_SECRET_ACCESS_KEY=testing AWS_DEFAULT_REGION=us-east-2
moto_server -H 127.0.0.1 -p 5000 > "$STUB_DATA_DIR/moto.log" 2>&1 & moto=$!
mono stubs/ApiServer/bin/Debug/net48/ApiServer.exe 5080 "$STUB_DATA_DIR" > "$STUB_DATA_DIR/api.log" 2>&1 & api=$!
trap 'kill $moto $api 2>/dev/null' EXIT
for i in $(seq 60); do curl -s -o /dev/null http://127.0.0.1:5000/ && curl -s -o /dev/null http://127.0.0.1:5080/ && break; sleep 0.5; done
python3 - <<'PY' || exit 1
import boto3
# the SDK signs for us-east-1 once AWS_ENDPOINT_URL is set, so moto keeps the product's queue there
for region in ["us-east-1", "us-east-2"]:
    boto3.client("sqs", region_name=region).create_queue(QueueName="DataUploadQueue.fifo", Attributes={"FifoQueue": "true"})
s3 = boto3.client("s3")
for b in ["sysariopatientdocument", "crmdatalogs", "crmdatabaa", "sysariointegratordata", "sysariointegratorqueryresult"]:
    try:
        s3.create_bucket(Bucket=b, CreateBucketConfiguration={"LocationConstraint": "us-east-2"})
    except s3.exceptions.BucketAlreadyOwnedByYou:
        pass
PY

xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
    $(dotnet sln Sync.sln list | sed -nE 's|^(tests/.*)/([^/]*)\.csproj$|\1/bin/Debug/net48/\2.dll|p') -parallel none -noshadow
