# Builds the solution and the coredll stand-in, runs the tests, and starts the programs here
# (Mono, Xvfb, MONO_IOMAP=all for the datalogger's backslash paths).
CORE = stubs/coredll/libcoredll.so
LINES = stubs/ttylines/libttylines.so
RUN = MONO_IOMAP=all LD_LIBRARY_PATH=$(CURDIR)/stubs/coredll LD_PRELOAD=$(CURDIR)/$(LINES)

.PHONY: build test run-updater run-g5 run-rvt2 run-sdi run-ubicom run-flashrun

build: $(CORE) $(LINES)
	dotnet build FirmwareUpdater.slnx

$(CORE): stubs/coredll/coredll.c
	gcc -shared -fPIC -O2 -Wall -o $@ $< -lX11 -lXtst -lpthread

$(LINES): stubs/ttylines/ttylines.c
	gcc -shared -fPIC -O2 -Wall -o $@ $< -ldl

test: build
	$(RUN) xvfb-run -a dotnet test tests/Tests.csproj --no-build

run-updater: build
	scripts/run-updater.sh

run-g5 run-rvt2 run-sdi run-ubicom: run-%: build
	scripts/run-updater.sh $*

run-flashrun: build
	scripts/run-flashrun.sh
