#!/usr/bin/env bash
# 复制站点，make run 启动，curl 模拟浏览器
cd "$(dirname "$0")/.."
tmp=$(mktemp -d); site=$tmp/site; jar=$tmp/jar; out=$tmp/out
cp -r src "$site"
free_port() { python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }
port=$(free_port); root=http://127.0.0.1:$port/; base=${root}User/Login.aspx
md5() { printf %s "$1" | md5sum | cut -c1-32; }
user() { echo "<User UserID=\"$1\" UserName=\"$2\" Email=\"$2@example.com\" UserPwd=\"$(md5 "$3")\" Status=\"$4\" />"; }
printf '<Users>\n%s\n%s\n%s\n%s\n</Users>' "$(user 1 alice pw-alice 0)" "$(user 2 bob pw-bob 1)" "$(user 3 carol pw-local 0)" "$(user 4 dave pw-dave 0)" > "$site/App_Data/Users.xml"
echo "<Users>$(user 7 carol pw-forum 0)</Users>" > "$site/App_Data/Forum.xml"
sed -i 's|<system.web>|<appSettings><add key="UCenterUsers" value="~/App_Data/Forum.xml" /></appSettings>&|' "$site/Web.config"
# Peek.ashx：答出验证码，记下整合接口收到的表单
echo '<%@ WebHandler Language="C#" Class="Peek" %>
public class Peek : System.Web.IHttpHandler, System.Web.SessionState.IRequiresSessionState {
    public void ProcessRequest(System.Web.HttpContext c) {
        if (c.Request.HttpMethod == "POST") System.IO.File.AppendAllText(c.Server.MapPath("~/received"), c.Request.Form + "\n");
        c.Response.Write(c.Session["ValidateCode"]); }
    public bool IsReusable { get { return false; } } }' > "$site/Common/Peek.ashx"
setting() { sed -i "s#<$2>[^<]*</$2>#<$2>$3</$2>#" "$site/Config/$1"; }
setsid make run SITE="$site" PORT=$port FCGI_PORT=$(free_port) > "$tmp/server.log" 2>&1 &
trap "kill -- -$!; rm -rf $tmp" EXIT
for i in $(seq 60); do [ "$(curl -s -o /dev/null -w '%{http_code}' "$base")" = 200 ] && break; sleep 1; done

pass=0; fail=0
result() { if [ "$2" = 0 ]; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }
has() { grep -q -- "$2" "$out"; result "$1" $?; }
lacks() { ! grep -q -- "$2" "$out"; result "$1" $?; }
get() { curl -s -i -c "$jar" -b "$jar" "$@" > "$out"; }
code() { curl -s -c "$jar" -b "$jar" -o "$tmp/png" "${root}Common/ValidateCode.ashx"; curl -s -b "$jar" "${root}Common/Peek.ashx"; }
# visit：新浏览器打开登录页；send：带页面状态回发
visit() { rm -f "$jar"; url=$base$1; get "$url"; cp "$out" "$tmp/page"; }
hidden() { sed -n "s/.*id=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$tmp/page"; }
send() { get --data-urlencode "__VIEWSTATE=$(hidden __VIEWSTATE)" --data-urlencode "__EVENTVALIDATION=$(hidden __EVENTVALIDATION)" "$@" "$url"; }
# signin 查询串 用户 密码 [验证码，ok 即图片上的字]
signin() { visit "$1"; local v=(); [ "$4" ] && c=$(code) && v=(-d "TxtValidateCode=${4/ok/${c,,}}"); send -d btnLogin=登录 -d "TxtUserName=$2" -d "TxtPassword=$3" "${v[@]}"; }
# post 查询串 用户 密码 有效期 [验证码] [字段]：从别处提交的登录表单
post() { rm -f "$jar"; [ "$5" ] && c=$(code); get -d postlogin=True -d "UserName=$2" -d "Password=$3" -d "DropExpiration=$4" -d "TxtValidateCode=${5/ok/$c}" "${@:6}" "$base$1"; }
cookie="Set-Cookie: .MONOAUTH="
signed_in() { has "$1: cookie" "$cookie"; has "$1: sent on" "Location: .*${2:-/User/Default.aspx}"; }
refused() { has "$1" "$2"; lacks "$1: no cookie" "$cookie"; }
form='name="TxtUserName"'

visit ""; has "form" "$form"; lacks "no check code while off" "ValidateCode.ashx"
visit "?RegID=1"; has "e-mail asked for" "a('TxtUserName', 'E-Mail')"
visit "?RegID=2"; has "ID asked for" "a('TxtUserName', '用户ID')"
setting Site.config EmailRegis false; setting Site.config UserIDlgn false
visit "?RegID=1"; has "e-mail login off" "系统未启用Email注册登录功能!"
visit "?RegID=2"; has "ID login off" "系统未启用ID注册登录功能!"
setting Site.config EmailRegis true; setting Site.config UserIDlgn true

signin "" alice pw-alice; signed_in "name"
get "$base"; has "signed in: sent on" "Location: .*/User/Default.aspx"
sed -Ei 's/(MONOAUTH\t.{9})A/\1B/;t;s/(MONOAUTH\t.{9})./\1A/' "$jar"
get "$base"; has "edited cookie refused" "$form"
signin "" dave pw-dave; sed -i '/dave/d' "$site/App_Data/Users.xml"
get "$base"; has "removed user's cookie refused" "$form"
signin "?returnUrl=%2FUser%2FHome.aspx" alice pw-alice; signed_in "returnUrl" "/User/Home.aspx"
signin "?returnUrl=http%3A%2F%2Fexample.com%2F" alice pw-alice; signed_in "other site's returnUrl"
signin "?RegID=1" alice@example.com pw-alice; signed_in "e-mail"
signin "?RegID=2" 1 pw-alice; signed_in "ID"
signin "?RegID=2" alice pw-alice; refused "ID not a number" "您的帐号或密码错误！"
signin "" alice wrong; refused "wrong password" "您的帐号或密码错误！"
signin "" bob pw-bob; refused "locked" "未通过验证或被锁定"

post "?RegID=0" alice pw-alice Year; has "posted: a year" "MONOAUTH=.*expires=.*$(date -u -d '+1 year' +%Y)"
post "?RegID=1" alice@example.com pw-alice None; has "posted e-mail" "$cookie"; lacks "None: no expiry" "MONOAUTH=.*expires"
post "?RegID=2" 1 pw-alice Day "" -d ajaxlogin=1; has "posted ajax" "location.href = 'user/Default.aspx';"
post "?RegID=2" alice pw-alice Day; refused "posted ID not a number" "用户名或密码错误！"
post "?RegID=0" alice wrong Day; refused "posted wrong password" "用户名或密码错误！"
post "?RegID=0" bob pw-bob Day; refused "posted locked" "未通过验证或被锁定"

setting Site.config EnableCheckCodeOfLogin true
visit ""; has "check code image" 'src="/Common/ValidateCode.ashx"'
signin "" alice pw-alice ok; signed_in "check code"; grep -q PNG "$tmp/png"; result "check code PNG" $?
signin "" alice pw-alice 0000; refused "wrong code" "验证码不正确"
post "?RegID=0" alice pw-alice Day ok; has "posted check code" "$cookie"
post "?RegID=0" alice pw-alice Day 0000; refused "posted wrong code" "验证码不正确"
post "?RegID=0" alice pw-alice Day; refused "posted, no code drawn" "验证码无效"
setting Site.config EnableCheckCodeOfLogin false

[ ! -e "$site/received" ]; result "API off sends nothing" $?
setting pdo.config Discuz True
signin "" carol pw-forum; signed_in "forum password"
signin "" alice pw-alice; signed_in "not in the forum"
setting pdo.config Discuz False
signin "" carol pw-forum; signed_in "forum password kept"
setting pdo.config ApiEnable True; setting pdo.config SysKey key; setting pdo.config Urls "http://127.0.0.1:1/|${root}Common/Peek.ashx"
signin "" alice pw-alice; signed_in "unreachable receiver"
out=$site/received; has "API receives" "^action=login&username=alice&password=pw-alice&savecookie=1&syskey=$(md5 alicekey)$"

q="response_type=code&client_id="; cb="redirect_uri=http%3a%2f%2f127.0.0.1%3a8080%2fuser%2fAppBack.aspx%3ftype%3d"
for p in "appSina api.weibo.com/oauth2/authorize?client_id=SinaKey&${cb}Sina&response_type=code" "appQQ graph.qq.com/oauth2.0/authorize?${q}QQAppID&${cb}QQ" \
    "appBaidu openapi.baidu.com/oauth/2.0/authorize?${q}BaiduKey&${cb}Baidu" "appKaiXin api.kaixin001.com/oauth2/authorize?${q}KaixinKey&${cb}Kaixin&scope=basic" \
    "appRenRen graph.renren.com/oauth/authorize?${q}RenrenKey&${cb}Renren" "appNetease api.t.163.com/oauth2/authorize?${q}NeteaseKey&${cb}Netease&scope=basic"; do
    visit ""; send -d "__EVENTTARGET=${p%% *}"; has "${p%% *}" "Location: https*://${p#* }"$'\r'
done
sed -i '/Sina/!s/bool="1"/bool="0"/' "$site/config/Suppliers.xml"
visit ""; lacks "QQ off" 'qqLoginBtn\|id="appQQ"'; lacks "four off: no title" 'id="AppTitle"'

echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
