# Builds the stand-in for the Windows calls (stubs/), then runs the tests or the example under Mono.
export LD_LIBRARY_PATH := $(CURDIR)/stubs
STUBS = stubs/libuser32.so stubs/libkernel32.so
INTERVAL ?= 5000

stubs/lib%.so: stubs/win32.c
	cc -shared -fPIC -o $@ $< -lX11 -lXss

test: $(STUBS)
	xvfb-run -a dotnet test tests

example: $(STUBS)
	dotnet build -nologo -v q example
	mono example/bin/Debug/net48/Example.exe $(INTERVAL)

.PHONY: test example
