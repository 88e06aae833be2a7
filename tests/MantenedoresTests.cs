/*
 * Checks the data calls for banks, companies, accounts and classifications against the rows Datos
 * creates, and checks that each entity's setters reject bad input with their own message. Results
 * are read back as DataSets and filtered by the display column names those calls return. The
 * constructor makes sure account "M" exists before every test, which also creates the shared bank,
 * company and classification the first time it runs. Rejections are observed through
 * Ayuda.Mensajes, which swallows S_Excepcion and returns the texts of the boxes shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace Banco.Tests
{
    /// <summary>Banks, companies, accounts and classifications, and the entities' rules.</summary>
    public class MantenedoresTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before each one; Datos caches
        /// accounts by letter, so later calls only reconnect.
        /// </summary>
        public MantenedoresTests()
        {
            Datos.Cuenta("M");
        }

        /// <summary>
        /// The column names carry spaces and accents, hence the brackets in the filters; any count
        /// other than one match gives null, so the caller's indexing then fails.
        /// </summary>
        private static DataRow Fila(DataSet ds, string filtro)
        {
            DataRow[] filas = ds.Tables[0].Select(filtro);
            return filas.Length == 1 ? filas[0] : null;
        }

        [Fact]
        public void Banco_SeAgregaSinWebYSeCambia()
        {
            DataRow fila = Fila(new BD_Banco().getBancos(), "[Código Banco] = " + Ayuda.Id);
            // Datos saved an empty Web, yet the row holds DBNull, so an empty website is stored as
            // null.
            Assert.Equal(new object[] { Datos.Banco, DBNull.Value, true }, new[] { fila["Banco"], fila["Sitio Web"], fila["Vigente"] });
            Obj_Banco banco = new Obj_Banco();
            // A leading zero gives the same numeric code (e.g. "012345" and "12345"), so the
            // lookup by Id below finds this bank's new website.
            banco.Cod_Banco = "0" + Ayuda.Id;
            banco.Nombre = Datos.Banco;
            banco.Web = "www.banco.cl";
            banco.Vigente = true;
            new BD_Banco().setBanco(banco);
            Assert.Equal("www.banco.cl", Fila(new BD_Banco().getBancos(), "[Código Banco] = " + Ayuda.Id)["Sitio Web"]);
            Assert.Contains(Datos.Banco, new BD_Banco().getListaNombresBancos().ToArray());
        }

        [Fact]
        public void RazonSocial_SeAgregaConSuRutYSeCambia()
        {
            // The Rut column joins the number and the verifier digit with a hyphen.
            Assert.Equal("76543210-3", Fila(new BD_RazonSocial().getRazonesSociales(), "[Código Razón Social] = " + Ayuda.Id)["Rut"]);
            Obj_RazonSocial razon = new Obj_RazonSocial();
            razon.Cod_Razon = Ayuda.Id;
            razon.Rut_RazonSocial = "10000013";
            // The verifier is entered as lower-case "k"; Validar_Rut accepts it, and the row below
            // reads it back upper case.
            razon.DV_RazonSocial = "k";
            razon.Validar_Rut();
            razon.Nombre = Datos.RazonSocial;
            razon.Direccion = "Calle 1";
            razon.Vigente = true;
            new BD_RazonSocial().setRazonSocial(razon);
            DataRow fila = Fila(new BD_RazonSocial().getRazonesSociales(), "[Código Razón Social] = " + Ayuda.Id);
            Assert.Equal(new object[] { "10000013-K", "Calle 1" }, new[] { fila["Rut"], fila["Dirección"] });
            Assert.Contains(Datos.RazonSocial, new BD_RazonSocial().getListaRazonesSociales().ToArray());
        }

        [Fact]
        public void Cuenta_SeGuardaConBancoYRazonSocialPorNombre_YSoloLasVigentesSeListan()
        {
            DataRow fila = Fila(new BD_Cuenta().getCuentas(), "[Número Cuenta] = 'M-" + Ayuda.Id + "'");
            Assert.Equal(new object[] { Datos.Banco, Datos.RazonSocial, "Cuenta M " + Ayuda.Id }, new[] { fila["Banco"], fila["Propietario"], fila["Nombre Fantasía"] });
            Assert.Contains("Cuenta M " + Ayuda.Id, new BD_Cuenta().getListaCuentas(Datos.Banco).ToArray());
            Obj_Cuenta cuenta = new Obj_Cuenta();
            cuenta.Numero_Cuenta = "M-" + Ayuda.Id;
            cuenta.Nombre_Fantasia = "Cuenta M " + Ayuda.Id;
            // Saving the same number with Vigente false is expected to change the row, dropping
            // the account from getListaCuentas.
            cuenta.Vigente = false;
            Obj_Banco banco = new Obj_Banco();
            banco.Nombre = Datos.Banco;
            Obj_RazonSocial razon = new Obj_RazonSocial();
            razon.Nombre = Datos.RazonSocial;
            new BD_Cuenta().setCuenta(cuenta, banco, razon);
            Assert.DoesNotContain("Cuenta M " + Ayuda.Id, new BD_Cuenta().getListaCuentas(Datos.Banco).ToArray());
            // An unknown bank name makes setCuenta show its refusal instead of saving.
            banco.Nombre = "No existe " + Ayuda.Id;
            Assert.Equal(new[] { "No se puede guardar la cuenta bancaria." }, Ayuda.Mensajes(() => new BD_Cuenta().setCuenta(cuenta, banco, razon)));
        }

        [Fact]
        public void Clasificacion_SeAgregaYSeElimina_YNoSeEliminaLaQueNoExiste()
        {
            Obj_Movimiento m = new Obj_Movimiento();
            m.Clasificacion = "Borrar " + Ayuda.Id;
            new BD_Movimiento().setClasificacion(m, "agregar");
            Assert.NotNull(Fila(new BD_Movimiento().getClasificaciones(), "[Clasificación] = 'Borrar " + Ayuda.Id + "'"));
            Assert.Contains("Borrar " + Ayuda.Id, new BD_Movimiento().getListaClasificacion().ToArray());
            new BD_Movimiento().setClasificacion(m, "eliminar");
            Assert.DoesNotContain("Borrar " + Ayuda.Id, new BD_Movimiento().getListaClasificacion().ToArray());
            // Deleting the same classification a second time finds nothing to delete and shows the
            // refusal.
            Assert.Equal(new[] { "No se puede eliminar la clasificación." }, Ayuda.Mensajes(() => new BD_Movimiento().setClasificacion(m, "eliminar")));
        }

        [Fact]
        public void Entidades_RechazanLaEntradaErradaConSuMensaje()
        {
            // Datos saved this same number with verifier 3, so verifier 4 must fail Validar_Rut.
            Obj_RazonSocial rutErrado = new Obj_RazonSocial();
            rutErrado.Rut_RazonSocial = "76543210";
            rutErrado.DV_RazonSocial = "4";
            // Each key is the only message expected from its action; as dictionary keys, no
            // message can be listed twice.
            var casos = new Dictionary<string, Action> {
                { "El código del banco no puede estar vacío", () => new Obj_Banco().Cod_Banco = "" },
                { "El código del banco no debe ser menor que cero", () => new Obj_Banco().Cod_Banco = "-1" },
                { "El código del banco debe ser numérico y menor que 32767", () => new Obj_Banco().Cod_Banco = "40000" },
                { "El nombre del banco no puede tener más de 50 carácteres", () => new Obj_Banco().Nombre = new string('a', 51) },
                { "La pagina web del banco no puede tener más de 50 carácteres", () => new Obj_Banco().Web = new string('a', 51) },
                { "El código de la razón social debe ser numérico y menor que 32767", () => new Obj_RazonSocial().Cod_Razon = "x" },
                { "El rut no puede tener más de 9 dígitos", () => new Obj_RazonSocial().Rut_RazonSocial = "1234567890" },
                { "El rut debe ser numérico", () => new Obj_RazonSocial().Rut_RazonSocial = "12a" },
                { "El dígito verificador no puede tener más de 1 carácter", () => new Obj_RazonSocial().DV_RazonSocial = "10" },
                { "El Rut del nominativo es incorrecto", rutErrado.Validar_Rut },
                { "El nombre de la razón social no puede estar vacío", () => new Obj_RazonSocial().Nombre = "" },
                { "El número de cuenta no puede tener más de 100 carácteres", () => new Obj_Cuenta().Numero_Cuenta = new string('1', 101) },
                { "El nombre de fantasía no puede estar vacío.", () => new Obj_Cuenta().Nombre_Fantasia = "" },
                { "La clasificación no puede estar vacía", () => new Obj_Movimiento().Clasificacion = "" },
            };
            // Each case runs in its own Mensajes call, so a case that shows no box, or more than
            // one, fails on its own.
            foreach (var caso in casos)
                Assert.Equal(new[] { caso.Key }, Ayuda.Mensajes(caso.Value));
        }
    }
}
