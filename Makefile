# make: builds the program, its stand-ins and its tests into bin/.
# make test: builds, then runs all the tests on a virtual screen of the device's size.
# make run: builds, then starts the simulator service stand-in and the program, which reaches the
#   service through it as its proxy; on a machine without a display, on a virtual screen.
RUNNER = $(or $(NUGET_PACKAGES),$(HOME)/.nuget/packages)/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
SCREEN = xvfb-run -a -s "-screen 0 240x320x24"
PORT = 8765

build:
	dotnet build tests -c Release

test: build
	cd bin && TZ=Asia/Tokyo DEVICE_REGISTRY=$$(mktemp) $(SCREEN) sh -c \
		'matchbox-window-manager & timeout 900 mono $(RUNNER) uchuhiko.Tests.dll -noappdomain -parallel none'

run: build
	cd bin && { mono SimulatorService.exe $(PORT) & } && trap "kill $$!" EXIT && \
	if [ -n "$$DISPLAY" ]; then http_proxy=http://127.0.0.1:$(PORT) mono uchuhiko.exe; \
	else http_proxy=http://127.0.0.1:$(PORT) $(SCREEN) sh -c 'matchbox-window-manager & mono uchuhiko.exe'; fi

.PHONY: build test run
