SITE ?= src
PORT ?= 8080
FCGI_PORT ?= 9000
STUBS = $(SITE)/bin/Stubs.dll

all: $(STUBS)

$(STUBS): $(wildcard stubs/*.cs)
	mkdir -p $(SITE)/bin
	mcs -target:library -r:System.Web.dll -r:System.Configuration.dll -out:$@ $^

# nginx 在 127.0.0.1:$(PORT) 上转给 fastcgi-mono-server4
run: all
	@conf=$$(mktemp -d); \
	sed -e 's|@PORT@|$(PORT)|; s|@FCGI_PORT@|$(FCGI_PORT)|; s|@ROOT@|$(abspath $(SITE))|' nginx.conf > $$conf/nginx.conf; \
	trap 'kill $$mono $$nginx 2>/dev/null; rm -rf $$conf' EXIT INT TERM; \
	fastcgi-mono-server4 /applications=/:$(abspath $(SITE)) /socket=tcp:127.0.0.1:$(FCGI_PORT) & mono=$$!; \
	nginx -p $$conf -c $$conf/nginx.conf & nginx=$$!; wait

test: all
	bash tests/login_test.sh

.PHONY: all run test
