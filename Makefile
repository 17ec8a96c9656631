# Builds the stand-in for Windows' DLLs (stubs/win32), both parts, the example and the tests.
STUBS = stubs/win32
RUNNER = $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe

build: $(STUBS)/libadvapi32.so $(STUBS)/libkernel32.so
	dotnet build 001_Resources/Example
	dotnet build tests

$(STUBS)/lib%.so: $(STUBS)/%.c
	gcc -shared -fPIC -Wall -o $@ $<

test: build
	LD_LIBRARY_PATH=$(CURDIR)/$(STUBS) mono $(RUNNER) tests/bin/Debug/net48/Tests.dll -noshadow
