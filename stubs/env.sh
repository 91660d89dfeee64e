# Ids and secrets of the WeChat stand-in's official account, merchant and third-party platform, with
# defaults. start.sh, test.sh and example.sh source this file; the server, the tests and the example
# read the same variables.
stubs_dir=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export WX_APPID="${WX_APPID:-wx5f1c2d3e4a6b7c80}"
export WX_APPSECRET="${WX_APPSECRET:-3b9e7c1d5f2a4e6b8c0d1e2f3a4b5c6d}"
export WX_MCH_ID="${WX_MCH_ID:-1230000109}"
export WX_MCH_KEY="${WX_MCH_KEY:-192006250b4c09247ec02edce69f6a2d}"
export WX_MCH_CERT="${WX_MCH_CERT:-$stubs_dir/run/merchant.p12}"
export WX_MCH_CERT_PASSWORD="${WX_MCH_CERT_PASSWORD:-$WX_MCH_ID}"
export WX_COMPONENT_APPID="${WX_COMPONENT_APPID:-wx9a8b7c6d5e4f3a21}"
export WX_COMPONENT_APPSECRET="${WX_COMPONENT_APPSECRET:-0f1e2d3c4b5a69788796a5b4c3d2e1f0}"
export WX_COMPONENT_VERIFY_TICKET="${WX_COMPONENT_VERIFY_TICKET:-ticket@@@stub-verify-ticket}"
export WX_AUTHORIZER_APPID="${WX_AUTHORIZER_APPID:-wx1122334455667788}"
