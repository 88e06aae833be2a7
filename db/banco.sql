drop schema if exists dbo cascade;
create schema dbo;

-- Banco: database script (PostgreSQL 15). Run as postgres on database banco:
--   psql -v ON_ERROR_STOP=1 -d banco -f db/banco.sql
-- The SQL Server stand-in (stubs/SqlServer) sets search_path = dbo, public and DateStyle ISO, DMY,
-- and rewrites the program's T-SQL as described in its contract; the helpers below supply the rest.

-- T-SQL helpers --------------------------------------------------------------------------------

create function dbo.isnull(text, text) returns text language sql immutable
  as 'select coalesce($1, $2)';
create function dbo.isnull(text, integer) returns text language sql immutable
  as 'select coalesce($1, $2::text)';
create function dbo.getdate() returns timestamp language sql stable
  as 'select localtimestamp';
create function dbo.convert_varchar(anyelement) returns text language sql immutable
  as 'select $1::text';
-- a bit as SQL Server converts it: 1 or 0
create function dbo.convert_varchar(boolean) returns text language sql immutable
  as 'select $1::integer::text';
-- a date as the program shows it (13-12-2026 0:00:00), so that it can be searched as text
create function dbo.convert_varchar(timestamp) returns text language sql immutable
  as $$select to_char($1, 'DD-MM-YYYY FMHH24:MI:SS')$$;
-- style 105, the only one the program asks for: dd-mm-yyyy
create function dbo.convert_varchar(timestamp, integer) returns text language sql immutable
  as $$select to_char($1, 'DD-MM-YYYY')$$;

create operator dbo.+ (leftarg = text, rightarg = text, function = pg_catalog.textcat);

-- bit compared with 1/0
create function dbo.bit_igual(boolean, integer) returns boolean language sql immutable
  as 'select $1::integer = $2';
create operator dbo.= (leftarg = boolean, rightarg = integer, function = dbo.bit_igual);

-- a date column searched with like (ilike), as text
create function dbo.fecha_ilike(timestamp, text) returns boolean language sql immutable
  as 'select dbo.convert_varchar($1) ilike $2';
create operator dbo.~~* (leftarg = timestamp, rightarg = text, function = dbo.fecha_ilike);

-- Logins marked to change their password (SQL Server's MUST_CHANGE) ------------------------------

create table dbo.debe_cambiar_contrasena (login name primary key);

create function dbo.cambiar_contrasena(nueva text) returns void
language plpgsql security definer set search_path = pg_catalog as $$
begin
  execute format('alter role %I password %L', session_user, nueva);
  delete from dbo.debe_cambiar_contrasena where login = session_user;
end $$;

-- Tables ---------------------------------------------------------------------------------------

create table dbo.region (
  cod_region varchar(2) primary key,
  region     varchar(100) not null);

create table dbo.comuna (
  cod_comuna varchar(5) primary key,
  comuna     varchar(100) not null,
  cod_region varchar(2) not null references dbo.region);

create table dbo.banco (
  cod_banco integer primary key,
  nombre    varchar(50) not null unique,
  web       varchar(50),
  vigente   boolean not null default true);

create table dbo.razon_social (
  cod_razon integer primary key,
  rut       integer not null,
  dv        varchar(1) not null,
  nombre    varchar(100) not null unique,
  direccion varchar(100),
  vigente   boolean not null default true);

create table dbo.cuenta (
  numero_cuenta   varchar(100) primary key,
  cod_banco       integer not null references dbo.banco,
  cod_razon       integer not null references dbo.razon_social,
  nombre_fantasia varchar(50) not null unique,
  vigente         boolean not null default true);

create table dbo.clasificacion (
  clasificacion varchar primary key);

create table dbo.movimiento (
  numero_cuenta    varchar(100) not null references dbo.cuenta,
  numero_documento varchar not null,
  fecha_documento  timestamp not null,
  clasificacion    varchar references dbo.clasificacion,
  tipo_documento   varchar not null,
  nominativo       varchar,
  rut_nominativo   integer,
  dv_nominativo    varchar(1),
  monto            integer not null,
  abonocargo       boolean not null,          -- true = abono, false = cargo
  factura          integer,
  observacion      varchar,
  cartola          integer,
  nulo             boolean not null default false,
  fecha_ingreso    timestamp not null default localtimestamp,
  primary key (numero_cuenta, numero_documento, fecha_documento));

create table dbo.usuario (
  nombre_usuario  varchar(30) primary key,
  nombre_completo varchar(30),
  telefono        varchar(20),
  monto           integer,
  administrador   boolean not null default false,
  jefe            boolean not null default false,
  version         varchar);

create table dbo.registro (
  usuario         text not null,
  nombre_completo text,
  fecha           timestamp not null default localtimestamp,
  seccion         text not null,
  accion          text not null,
  valor_antiguo   text,
  valor_nuevo     text);

-- Views ----------------------------------------------------------------------------------------

create view dbo.getregistro as
select usuario         as "Nombre Usuario",
       nombre_completo as "Nombre Completo",
       fecha           as "Fecha Registro",
       seccion         as "Sección Afectada",
       accion          as "Acción Realizada",
       valor_antiguo   as "Valor Original",
       valor_nuevo     as "Valor Nuevo"
from dbo.registro;

-- nominativo stays unquoted: getNombresRutsNominativos names it without brackets
create view dbo.getmovimientos as
select m.numero_cuenta    as "Número Cuenta",
       c.nombre_fantasia  as "Nombre Fantasía",
       m.numero_documento as "Número Documento",
       m.fecha_documento  as "Fecha Documento",
       m.tipo_documento   as "Tipo Documento",
       case when m.abonocargo then 0 else m.monto end as "Cargo",
       case when m.abonocargo then m.monto else 0 end as "Abono",
       m.nominativo,
       m.rut_nominativo::text || '-' || m.dv_nominativo as "Rut Nominativo",
       m.clasificacion    as "Clasificación",
       m.observacion      as "Observación",
       m.cartola          as "Cartola",
       m.nulo             as "Nulo",
       r.nombre           as "Razón Social",
       b.nombre           as "Banco"
from dbo.movimiento m
join dbo.cuenta c on c.numero_cuenta = m.numero_cuenta
join dbo.razon_social r on r.cod_razon = c.cod_razon
join dbo.banco b on b.cod_banco = c.cod_banco;

-- Audit log helpers ----------------------------------------------------------------------------

create function dbo.registrar(seccion text, accion text, antiguo text, nuevo text) returns void
language sql as $$
  insert into dbo.registro (usuario, nombre_completo, seccion, accion, valor_antiguo, valor_nuevo)
  select session_user, (select u.nombre_completo from dbo.usuario u
                        where u.nombre_usuario = session_user::text),
         seccion, accion, antiguo, nuevo $$;

create function dbo.si_no(boolean) returns text language sql immutable
  as $$select case when $1 then 'Sí' else 'No' end$$;

-- readable text of a row; null for the empty row of a new key
create function dbo.texto(b dbo.banco) returns text language sql stable as $$
  select format('Código: %s, Nombre: %s, Web: %s, Vigente: %s',
                b.cod_banco, b.nombre, b.web, dbo.si_no(b.vigente))
  where b.cod_banco is not null $$;

create function dbo.texto(r dbo.razon_social) returns text language sql stable as $$
  select format('Código: %s, Rut: %s-%s, Nombre: %s, Dirección: %s, Vigente: %s',
                r.cod_razon, r.rut, r.dv, r.nombre, r.direccion, dbo.si_no(r.vigente))
  where r.cod_razon is not null $$;

create function dbo.texto(c dbo.cuenta) returns text language sql stable as $$
  select format('Número: %s, Banco: %s, Razón Social: %s, Nombre Fantasía: %s, Vigente: %s',
                c.numero_cuenta, (select b.nombre from dbo.banco b where b.cod_banco = c.cod_banco),
                (select r.nombre from dbo.razon_social r where r.cod_razon = c.cod_razon),
                c.nombre_fantasia, dbo.si_no(c.vigente))
  where c.numero_cuenta is not null $$;

create function dbo.texto(m dbo.movimiento) returns text language sql stable as $$
  select format('Cuenta: %s, Documento: %s, Fecha: %s, Tipo: %s, %s: %s, Clasificación: %s, '
                'Nominativo: %s, Rut: %s, Factura: %s, Observación: %s, Cartola: %s, Nulo: %s',
                m.numero_cuenta, m.numero_documento, to_char(m.fecha_documento, 'DD-MM-YYYY'),
                m.tipo_documento, case when m.abonocargo then 'Abono' else 'Cargo' end, m.monto,
                m.clasificacion, m.nominativo, m.rut_nominativo || '-' || m.dv_nominativo,
                m.factura, m.observacion, m.cartola, dbo.si_no(m.nulo))
  where m.numero_cuenta is not null $$;

-- Procedures (called positionally; text arguments arrive untyped, '' = no value) ------------------

create procedure dbo.setbanco(cod_banco varchar, nombre varchar, web varchar, vigente boolean)
language plpgsql as $$
#variable_conflict use_variable
declare
  v_old dbo.banco;
  v_new dbo.banco;
begin
  v_new := row(cod_banco::integer, nombre, nullif(nullif(web, ''), 'null'), vigente);
  select * into v_old from dbo.banco b where b.cod_banco = v_new.cod_banco;
  if v_old.cod_banco is null then
    insert into dbo.banco select v_new.*;
  else
    update dbo.banco b set nombre = v_new.nombre, web = v_new.web, vigente = v_new.vigente
    where b.cod_banco = v_new.cod_banco;
  end if;
  perform dbo.registrar('Banco', case when v_old.cod_banco is null then 'Agregar' else 'Modificar' end,
                        dbo.texto(v_old), dbo.texto(v_new));
end $$;

create procedure dbo.setrazonsocial(cod_razon varchar, rut varchar, dv varchar, nombre varchar,
                                    direccion varchar, vigente boolean)
language plpgsql as $$
#variable_conflict use_variable
declare
  v_old dbo.razon_social;
  v_new dbo.razon_social;
begin
  v_new := row(cod_razon::integer, rut::integer, dv, nombre,
               nullif(nullif(direccion, ''), 'null'), vigente);
  select * into v_old from dbo.razon_social r where r.cod_razon = v_new.cod_razon;
  if v_old.cod_razon is null then
    insert into dbo.razon_social select v_new.*;
  else
    update dbo.razon_social r set rut = v_new.rut, dv = v_new.dv, nombre = v_new.nombre,
           direccion = v_new.direccion, vigente = v_new.vigente
    where r.cod_razon = v_new.cod_razon;
  end if;
  perform dbo.registrar('Razón Social', case when v_old.cod_razon is null then 'Agregar' else 'Modificar' end,
                        dbo.texto(v_old), dbo.texto(v_new));
end $$;

create procedure dbo.setcuenta(numero_cuenta varchar, banco varchar, razon_social varchar,
                               nombre_fantasia varchar, vigente boolean)
language plpgsql as $$
#variable_conflict use_variable
declare
  v_old dbo.cuenta;
  v_new dbo.cuenta;
begin
  v_new := row(numero_cuenta, null, null, nombre_fantasia, vigente);
  select b.cod_banco into v_new.cod_banco from dbo.banco b where b.nombre = banco;
  if v_new.cod_banco is null then
    raise exception 'No existe el banco "%"', banco;
  end if;
  select r.cod_razon into v_new.cod_razon from dbo.razon_social r where r.nombre = razon_social;
  if v_new.cod_razon is null then
    raise exception 'No existe la razón social "%"', razon_social;
  end if;
  select * into v_old from dbo.cuenta c where c.numero_cuenta = v_new.numero_cuenta;
  if v_old.numero_cuenta is null then
    insert into dbo.cuenta select v_new.*;
  else
    update dbo.cuenta c set cod_banco = v_new.cod_banco, cod_razon = v_new.cod_razon,
           nombre_fantasia = v_new.nombre_fantasia, vigente = v_new.vigente
    where c.numero_cuenta = v_new.numero_cuenta;
  end if;
  perform dbo.registrar('Cuenta', case when v_old.numero_cuenta is null then 'Agregar' else 'Modificar' end,
                        dbo.texto(v_old), dbo.texto(v_new));
end $$;

create procedure dbo.setclasificacion(clasificacion varchar, opcion varchar)
language plpgsql as $$
#variable_conflict use_variable
begin
  if lower(opcion) = 'agregar' then
    insert into dbo.clasificacion values (clasificacion);
    perform dbo.registrar('Clasificación', 'Agregar', null, clasificacion);
  elsif lower(opcion) = 'eliminar' then
    delete from dbo.clasificacion c where c.clasificacion = clasificacion;
    if not found then
      raise exception 'No existe la clasificación "%"', clasificacion;
    end if;
    perform dbo.registrar('Clasificación', 'Eliminar', clasificacion, null);
  else
    raise exception 'Opción no válida: "%"', opcion;
  end if;
end $$;

create procedure dbo.setmovimiento(nombre_fantasia varchar, numero_documento varchar,
  fecha_documento timestamp, clasificacion varchar, tipo_documento varchar, nominativo varchar,
  rut_nominativo integer, dv_nominativo varchar, monto integer, abonocargo boolean,
  factura integer, observacion varchar, cartola varchar, nulo boolean, opcion varchar)
language plpgsql as $$
#variable_conflict use_variable
declare
  v_cuenta varchar;
  v_old dbo.movimiento;
  v_new dbo.movimiento;
begin
  select c.numero_cuenta into v_cuenta from dbo.cuenta c where c.nombre_fantasia = nombre_fantasia;
  if v_cuenta is null then
    raise exception 'No existe la cuenta "%"', nombre_fantasia;
  end if;
  if lower(opcion) = 'agregar' then
    insert into dbo.movimiento (numero_cuenta, numero_documento, fecha_documento, clasificacion,
      tipo_documento, nominativo, rut_nominativo, dv_nominativo, monto, abonocargo, factura,
      observacion, cartola, nulo)
    values (v_cuenta, nullif(numero_documento, ''), fecha_documento, nullif(clasificacion, ''),
      nullif(tipo_documento, ''), nullif(nominativo, ''), rut_nominativo,
      nullif(dv_nominativo, ''), monto, abonocargo, factura, nullif(observacion, ''),
      nullif(cartola, '')::integer, nulo)
    returning * into v_new;
    perform dbo.registrar('Movimiento', 'Agregar', null, dbo.texto(v_new));
  elsif lower(opcion) = 'modificar' then -- an edit that gives no factura keeps the stored one
    select * into v_old from dbo.movimiento m
    where m.numero_cuenta = v_cuenta and m.numero_documento = numero_documento
      and m.fecha_documento = fecha_documento;
    if v_old.numero_cuenta is null then
      raise exception 'No existe el movimiento % del % en la cuenta "%"',
        numero_documento, to_char(fecha_documento, 'DD-MM-YYYY'), nombre_fantasia;
    end if;
    update dbo.movimiento m set clasificacion = nullif(clasificacion, ''),
      tipo_documento = nullif(tipo_documento, ''), nominativo = nullif(nominativo, ''),
      rut_nominativo = rut_nominativo, dv_nominativo = nullif(dv_nominativo, ''),
      monto = monto, abonocargo = abonocargo, factura = coalesce(factura, m.factura),
      observacion = nullif(observacion, ''), cartola = nullif(cartola, '')::integer, nulo = nulo
    where m.numero_cuenta = v_cuenta and m.numero_documento = numero_documento
      and m.fecha_documento = fecha_documento
    returning * into v_new;
    perform dbo.registrar('Movimiento', 'Modificar', dbo.texto(v_old), dbo.texto(v_new));
  else
    raise exception 'Opción no válida: "%"', opcion;
  end if;
end $$;

create procedure dbo.cambiarmovimiento(cuenta1 varchar, documento1 varchar, fecha1 timestamp,
                                       cuenta2 varchar, documento2 varchar, fecha2 timestamp)
language plpgsql as $$
declare
  v_old dbo.movimiento;
  v_new dbo.movimiento;
begin
  update dbo.movimiento m set numero_cuenta = cuenta2, numero_documento = documento2,
         fecha_documento = fecha2
  where m.numero_cuenta = cuenta1 and m.numero_documento = documento1 and m.fecha_documento = fecha1
  returning * into v_new;
  if v_new.numero_cuenta is null then
    raise exception 'No existe el movimiento % del % en la cuenta %',
      documento1, to_char(fecha1, 'DD-MM-YYYY'), cuenta1;
  end if;
  v_old := v_new;
  v_old.numero_cuenta := cuenta1;
  v_old.numero_documento := documento1;
  v_old.fecha_documento := fecha1;
  perform dbo.registrar('Movimiento', 'Cambiar', dbo.texto(v_old), dbo.texto(v_new));
end $$;

-- fecha comes as the program prints a date (13-12-2026 0:00:00), read day first (DateStyle DMY)
create procedure dbo.setcartola(cuenta varchar, documento varchar, fecha varchar, cartola varchar)
language plpgsql as $$
#variable_conflict use_variable
declare
  v_old dbo.movimiento;
  v_new dbo.movimiento;
begin
  select * into v_old from dbo.movimiento m
  where m.numero_cuenta = cuenta and m.numero_documento = documento
    and m.fecha_documento = fecha::timestamp;
  if v_old.numero_cuenta is null then
    raise exception 'No existe el movimiento % del % en la cuenta %', documento, fecha, cuenta;
  end if;
  update dbo.movimiento m set cartola = nullif(cartola, '')::integer
  where m.numero_cuenta = cuenta and m.numero_documento = documento
    and m.fecha_documento = fecha::timestamp
  returning * into v_new;
  perform dbo.registrar('Cartola', 'Modificar',
    format('Cuenta: %s, Documento: %s, Fecha: %s, Cartola: %s', v_old.numero_cuenta,
           v_old.numero_documento, to_char(v_old.fecha_documento, 'DD-MM-YYYY'), v_old.cartola),
    format('Cuenta: %s, Documento: %s, Fecha: %s, Cartola: %s', v_new.numero_cuenta,
           v_new.numero_documento, to_char(v_new.fecha_documento, 'DD-MM-YYYY'), v_new.cartola));
end $$;

-- Grants: every login may use the data layer ---------------------------------------------------

grant usage on schema dbo to public;
grant select, insert, update, delete on all tables in schema dbo to public;
revoke insert, update, delete on dbo.debe_cambiar_contrasena from public;
grant execute on all routines in schema dbo to public;

-- Reference data: Chile's regions, each with its capital ---------------------------------------

insert into dbo.region (cod_region, region) values
  ('01', 'Tarapacá'),
  ('02', 'Antofagasta'),
  ('03', 'Atacama'),
  ('04', 'Coquimbo'),
  ('05', 'Valparaíso'),
  ('06', 'Libertador General Bernardo O''Higgins'),
  ('07', 'Maule'),
  ('08', 'Biobío'),
  ('09', 'La Araucanía'),
  ('10', 'Los Lagos'),
  ('11', 'Aysén del General Carlos Ibáñez del Campo'),
  ('12', 'Magallanes y de la Antártica Chilena'),
  ('13', 'Metropolitana de Santiago'),
  ('14', 'Los Ríos'),
  ('15', 'Arica y Parinacota'),
  ('16', 'Ñuble');

insert into dbo.comuna (cod_comuna, comuna, cod_region) values
  ('01101', 'Iquique', '01'),
  ('02101', 'Antofagasta', '02'),
  ('03101', 'Copiapó', '03'),
  ('04101', 'La Serena', '04'),
  ('05101', 'Valparaíso', '05'),
  ('06101', 'Rancagua', '06'),
  ('07101', 'Talca', '07'),
  ('08101', 'Concepción', '08'),
  ('09101', 'Temuco', '09'),
  ('10101', 'Puerto Montt', '10'),
  ('11101', 'Coyhaique', '11'),
  ('12101', 'Punta Arenas', '12'),
  ('13101', 'Santiago', '13'),
  ('14101', 'Valdivia', '14'),
  ('15101', 'Arica', '15'),
  ('16101', 'Chillán', '16');
