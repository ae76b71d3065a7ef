# `make` builds the game and the Windows stand-in into build/; `make test` also builds and runs
# the tests under Xvfb, with a scratch HOME whose Desktop the tests fill.
BUILD = build
XUNIT = $(or $(NUGET_PACKAGES),$(HOME)/.nuget/packages)/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe

all:
	dotnet build src/ico_zonga.csproj -o $(BUILD)
	gcc -shared -fPIC -O2 -Wall -o $(BUILD)/libwin32.so stubs/win32/win32.c -lGL -lX11 -lgdiplus

test: all
	dotnet build tests/Tests.csproj -o $(BUILD)/tests
	cp $(BUILD)/libwin32.so $(BUILD)/tests/
	rm -rf $(BUILD)/home && mkdir -p $(BUILD)/home
	HOME=$(CURDIR)/$(BUILD)/home MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x1024x24" \
		mono $(XUNIT) $(BUILD)/tests/Tests.dll -parallel none -noshadow

.PHONY: all test
