# Banco: build, test and start on Linux with Mono, PostgreSQL and the SQL Server stand-in of
# stubs/SqlServer. The packages come from .ci/run (see the README).
SHELL = /bin/bash
export MONO_IOMAP = all
PSQL = runuser -u postgres -- psql -q -v ON_ERROR_STOP=1
X = $(if $(DISPLAY),,xvfb-run -a -s "-screen 0 1280x1024x24")

.PHONY: build test run servicios

build:
	dotnet build src/Banco.csproj

# PostgreSQL and the stand-in; the stand-in stays up in the background (log in /tmp/sqlserver.log).
servicios:
	pg_ctlcluster 15 main start 2>/dev/null || pg_ctlcluster 15 main status >/dev/null
	dotnet build -v q stubs/SqlServer
	(exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null || (dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll > /tmp/sqlserver.log 2>&1 &)
	until (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; do sleep 0.5; done

# A database made anew from db/banco.sql, with the login tester (administrator) of the README.
base-%:
	$(PSQL) -c "drop database if exists $*" -c "create database $*"
	$(PSQL) -d $* -f db/banco.sql
	$(PSQL) -d $* -c "do \$$\$$ begin if not exists (select from pg_roles where rolname = 'tester') then create role tester login createrole password 'Clave.2026'; end if; end \$$\$$" \
		-c "insert into dbo.usuario values ('tester', 'Usuario de Prueba', '', 0, true, false)" \
		-c "grant insert on dbo.debe_cambiar_contrasena to tester"

test: servicios base-banco_pruebas
	$(X) dotnet test tests/Banco.Tests.csproj

run: build servicios
	$(PSQL) -lqt | cut -d'|' -f1 | grep -qw banco || $(MAKE) base-banco
	$(X) mono src/bin/Debug/net48/Banco.exe
