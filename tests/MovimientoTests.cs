/*
 * Tests that movements are stored, edited, voided, moved and searched through BD_Movimiento, and
 * that Obj_Movimiento validates its input. Each test creates its own documents with Datos on the
 * account in cuenta. It then reads them back through getDatos, getMovimientos and the audit log
 * from BD_Util.getRegistro.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace Banco.Tests
{
    /// <summary>Entering, editing, voiding, changing the key and searching movements.</summary>
    public class MovimientoTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so Datos.Cuenta("V") runs once
        /// per test method.
        /// </summary>
        private readonly Obj_Cuenta cuenta = Datos.Cuenta("V");

        /// <summary>
        /// getDatos takes the date as dd-MM-yyyy text; Fecha(-1) gives yesterday in that form, the
        /// date at which the test movements were created.
        /// </summary>
        private static string Fecha(int dias)
        {
            return DateTime.Today.AddDays(dias).ToString("dd-MM-yyyy");
        }

        [Fact]
        public void Movimiento_SeIngresaSeModificaYSeAnula_YSuNominativoQuedaEntreLosRecientes()
        {
            Obj_Movimiento m = Datos.Movimiento(cuenta, "E1", -1, 1500, true, factura: "55");
            // getDatos is read in row-major order, so the array lists the one row's fields in
            // column order; the credit flag true reads back as "Abono" and the void flag as
            // "False".
            Assert.Equal(new[] { "1500", "Pagado E1", "12345678-5", "Cheque", "Abono", Datos.Clasificacion, "", "", "False" },
                new BD_Movimiento().getDatos(cuenta.Numero_Cuenta, "E1", Fecha(-1)).Cast<string>());
            DataTable recientes = new BD_Movimiento().getNombresRutsNominativos();
            // Assert.Single also shows that the pair appears once in the recent nominative list,
            // not once for each movement.
            Assert.Single(recientes.Select("Nominativo = 'Pagado E1' and [Rut Nominativo] = '12345678-5'"));
            m.Monto = "2000";
            m.Abono = false;
            m.Observacion = "anulado";
            m.Nulo = true;
            m.Factura = ""; // the edit screen cannot load the invoice number: the stored one stays
            new BD_Movimiento().setMovimiento(m, cuenta, "modificar");
            // Indices 0, 4, 7 and 8 hold the amount, credit or debit, observation and void flag,
            // the fields this edit changed; Abono = false reads back as "Cargo".
            Assert.Equal(new[] { "2000", "Cargo", "anulado", "True" },
                new BD_Movimiento().getDatos(cuenta.Numero_Cuenta, "E1", Fecha(-1)).Cast<string>().Where((v, i) => i == 0 || i == 4 || i >= 7));
            DataRow cambio = new BD_Util().getRegistro("Cuenta: " + cuenta.Numero_Cuenta + ", Documento: E1,").Select("[Acción Realizada] = 'Modificar'").Single();
            // Both sides of the Modificar entry still carry the invoice 55, which shows that the
            // empty Factura set above did not overwrite it.
            Assert.All(new[] { cambio["Valor Original"], cambio["Valor Nuevo"] }, v => Assert.Contains("Factura: 55,", v.ToString()));
            // The third argument narrows the search to this account, so only E1 matches "1" in the
            // Nulo column.
            Assert.Equal(new object[] { "E1" }, new BD_Movimiento().getMovimientos("1", "Nulo", cuenta.Numero_Cuenta).Rows.Cast<DataRow>().Select(r => r["Número Documento"]));
        }

        [Fact]
        public void Movimiento_RepetidoONoExistente_DaElMensajeDelProgramaOElDelProcedimiento()
        {
            Obj_Movimiento m = Datos.Movimiento(cuenta, "E2", 0, 100, false);
            // E2 already exists because Datos.Movimiento stored it, so adding it again fails with
            // the program's own message.
            Assert.Equal("Movimiento ya existe!", Assert.Throws<Exception>(() => new BD_Movimiento().setMovimiento(m, cuenta, "agregar")).Message);
            m.NumeroDocumento = "NoExiste";
            // Modifying a document that was never stored fails with the message raised by the
            // database procedure.
            Assert.Contains("No existe el movimiento NoExiste", Assert.Throws<Exception>(() => new BD_Movimiento().setMovimiento(m, cuenta, "modificar")).Message);
        }

        [Fact]
        public void CambiarMovimiento_LoLlevaAOtraCuentaDocumentoYFecha_SalvoAUnaClaveExistenteOUnaCuentaQueNoExiste()
        {
            Obj_Cuenta destino = Datos.Cuenta("W");
            Obj_Movimiento m = Datos.Movimiento(cuenta, "C1", -2, 700, true);
            Datos.Movimiento(destino, "C3", -3, 10, true);
            Obj_Movimiento nuevo = new Obj_Movimiento();
            nuevo.NumeroDocumento = "C2";
            nuevo.FechaDocumento = DateTime.Today.AddDays(-3);
            // Moves C1 from cuenta to destino under the new key: document C2, dated three days
            // ago.
            new BD_Movimiento().cambiarMovimiento(cuenta, m, destino, nuevo);
            Assert.Empty(new BD_Movimiento().getDatos(cuenta.Numero_Cuenta, "C1", Fecha(-2)));
            Assert.Equal("700", new BD_Movimiento().getDatos(destino.Numero_Cuenta, "C2", Fecha(-3))[0, 0]);
            Obj_Movimiento existente = new Obj_Movimiento();
            existente.NumeroDocumento = "C3";
            existente.FechaDocumento = nuevo.FechaDocumento;
            // C3 already exists in destino at that date, so the move is rejected.
            Assert.Equal(new[] { "Ya existe un movimiento con esos valores." },
                Ayuda.Mensajes(() => new BD_Movimiento().cambiarMovimiento(destino, nuevo, destino, existente)));
            Obj_Cuenta inexistente = new Obj_Cuenta();
            inexistente.Numero_Cuenta = "No existe " + Ayuda.Id;
            // This account object was never stored, so the move breaks a reference and reports the
            // dependency error.
            Assert.Equal(new[] { "Error de dependencia, se esta haciendo referencia a un valor que no existe." },
                Ayuda.Mensajes(() => new BD_Movimiento().cambiarMovimiento(destino, nuevo, inexistente, nuevo)));
        }

        [Fact]
        public void BuscarMovimientos_EnUnaColumnaEnCualquieraYConFiltroAdicional()
        {
            Datos.Movimiento(cuenta, "B" + Ayuda.Id, -1, 333, true);
            Func<string, string, string, int> buscar = (valor, columna, adicional) => new BD_Movimiento().getMovimientos(valor, columna, adicional).Rows.Count;
            Assert.Equal(1, buscar("B" + Ayuda.Id, "Número Documento", ""));
            Assert.Equal(0, buscar("B" + Ayuda.Id, "Observación", ""));
            // An empty column searches every column without regard to case, so the lowercase text
            // still matches the nominative "Pagado B…".
            Assert.Equal(1, buscar("pagado b" + Ayuda.Id, "", ""));
            // The third argument filters further: 333 is the movement's amount and 334 matches
            // nothing.
            Assert.Equal(1, buscar("B" + Ayuda.Id, "", "333"));
            Assert.Equal(0, buscar("B" + Ayuda.Id, "", "334"));
        }

        [Fact]
        public void ObjMovimiento_RechazaLaEntradaErrada_YDejaComoNuloLoOpcionalVacio()
        {
            Obj_Movimiento m = new Obj_Movimiento();
            var casos = new Dictionary<string, Action> {
                { "El número de documento no puede estar vacío", () => m.NumeroDocumento = "" },
                { "El tipo de documento no puede estar vacío", () => m.TipoDocumento = "" },
                { "El Rut del nominativo es incorrecto", () => m.RutNominativo = "12345678-4" },
                { "El monto debe ser numérico", () => m.Monto = "mil" },
                { "El monto debe ser mayor que cero", () => m.Monto = "0" },
                { "La factura debe ser numérica", () => m.Factura = "F-1" },
                { "La cartola debe ser numérica", () => m.Cartola = "-2" },
            };
            foreach (var caso in casos)
                Assert.Equal(new[] { caso.Key }, Ayuda.Mensajes(caso.Value));
            // Dots are stripped and the check digit is upper-cased: "10.000.013-k" becomes
            // 10000013 and "K".
            m.RutNominativo = "10.000.013-k";
            Assert.Equal(new object[] { 10000013, "K" }, new[] { m.RutNominativo, m.DVNominativo });
            m.RutNominativo = "";
            m.Nominativo = "";
            // Empty optional values read as DBNull, as do Factura, Observacion and Cartola, which
            // were only given rejected values.
            Assert.Equal(new object[] { DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value },
                new[] { m.RutNominativo, m.DVNominativo, m.Nominativo, m.Factura, m.Observacion, m.Cartola });
        }
    }
}
