/*
 * Tests the balances that BD_Movimiento works out per account and over all accounts, the last 20
 * movements, and reconciliation with a cartola through the G_Cartola screen. Saldos builds one
 * fixture account the first time it is called and caches its name in a static field, so the
 * balance tests share the same movements whatever order they run in. The cartola test fills its
 * own account, marks rows in the screen's grid, and checks the stored totals after Guardar.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Banco.Tests
{
    /// <summary>
    /// The balances of an account, and of all, with their detail and the last 20
    /// movements; the reconciliation of movements with a cartola.
    /// </summary>
    public class SaldosCartolaTests
    {
        /// <summary>
        /// Holds the fixture account's Nombre_Fantasia; it is null until Saldos first builds it,
        /// and static so that it outlives each test instance.
        /// </summary>
        private static string saldos;

        // A credit of 1000 and a debit of 300 already due, a post-dated credit of 500, a reconciled
        // credit of 200 and a voided credit of 10000.
        private static string Saldos()
        {
            // Later calls skip the inserts, call Ayuda.Conectar and return the cached name.
            if (saldos != null) { Ayuda.Conectar(); return saldos; }
            Obj_Cuenta cuenta = Datos.Cuenta("S");
            Datos.Movimiento(cuenta, "S1", -5, 1000, true);
            Datos.Movimiento(cuenta, "S2", -4, 300, false);
            Datos.Movimiento(cuenta, "S3", 10, 500, true);
            // The sixth argument, "1", is the cartola that makes S4 reconciled.
            Datos.Movimiento(cuenta, "S4", -3, 200, true, "1");
            Datos.Movimiento(cuenta, "S5", -2, 10000, true, "", true);
            return saldos = cuenta.Nombre_Fantasia;
        }

        private static int Filas(DataSet ds)
        {
            return ds.Tables[0].Rows.Count;
        }

        [Fact]
        public void SaldoChequera_CuentaTodoLoNoAnulado()
        {
            // 1000 − 300 + 500 + 200 = 1400; the voided S5 is left out of both the total and the
            // four detail rows.
            Assert.Equal("1400", new BD_Movimiento().getSaldoChequera(Saldos()));
            Assert.Equal(4, Filas(new BD_Movimiento().getDetalleSaldoChequera(saldos)));
        }

        [Fact]
        public void SaldoDisponible_DejaFueraLoPosfechado()
        {
            // The post-dated S3 is dropped: 1400 − 500 = 900.
            Assert.Equal("900", new BD_Movimiento().getSaldoDisponible(Saldos()));
            Assert.Equal(3, Filas(new BD_Movimiento().getDetalleSaldoDisponible(saldos)));
        }

        [Fact]
        public void SaldoBanco_SoloLoVencidoConCartola()
        {
            // S1 and S2 are due but have no cartola, so only S4's 200 counts.
            Assert.Equal("200", new BD_Movimiento().getSaldoBanco(Saldos()));
            Assert.Equal("S4", new BD_Movimiento().getDetalleSaldoBanco(saldos).Tables[0].Rows.Cast<DataRow>().Single()["Número Documento"]);
        }

        [Fact]
        public void ChequesAFecha_SoloLoPosfechado()
        {
            Assert.Equal("500", new BD_Movimiento().getSaldoChequesFecha(Saldos()));
            Assert.Equal("S3", new BD_Movimiento().getDetalleChequesFecha(saldos).Tables[0].Rows.Cast<DataRow>().Single()["Número Documento"]);
        }

        [Fact]
        public void Saldos_DeTodasLasCuentas_SonLaSumaDeLasCuentas()
        {
            Saldos();
            long suma = new BD_Cuenta().getCuentas().Tables[0].Rows.Cast<DataRow>()
                .Select(r => new BD_Movimiento().getSaldoChequera(r["Nombre Fantasía"].ToString())).Sum(s => s.Equals("") ? 0 : long.Parse(s));
            Assert.Equal(suma.ToString(), new BD_Movimiento().getSaldoChequera(null));
        }

        [Fact]
        public void Ultimos20_LosUltimosIngresadosPrimeroSinLosAnulados()
        {
            Func<string, object[]> ultimos = c => new BD_Movimiento().getTop20Movimientos(c).Tables[0].Rows.Cast<DataRow>().Select(r => r["Número Documento"]).ToArray();
            // Newest entered comes first, not newest dated: S3 is dated in the future yet follows
            // S4, and the voided S5 is absent.
            Assert.Equal(new[] { "S4", "S3", "S2", "S1" }, ultimos(Saldos()));
            Obj_Cuenta muchas = Datos.Cuenta("U");
            // 21 movements, U0 to U20; only the 20 newest come back, so U0 drops off.
            for (int i = 0; i <= 20; i++) Datos.Movimiento(muchas, "U" + i, -1, 1, true);
            object[] recientes = Enumerable.Range(1, 20).Reverse().Select(i => "U" + i).ToArray();
            Assert.Equal(recientes, ultimos(muchas.Nombre_Fantasia));
            Assert.Equal(recientes, ultimos(null));
        }

        [Fact]
        public void Cartola_SeValorizaSeGuardaYMuestraSuTotalYDetalle()
        {
            Obj_Cuenta cuenta = Datos.Cuenta("K");
            Datos.Movimiento(cuenta, "K1", -3, 1000, true);
            Datos.Movimiento(cuenta, "K2", -2, 400, false);
            Datos.Movimiento(cuenta, "K3", -1, 50, true);
            // 70 more that cancel out, so that the cartola goes in a batch of more than 4000 characters
            for (int i = 0; i < 70; i++) Datos.Movimiento(cuenta, "KL" + i, -4, 1, i % 2 == 0);
            Assert.Single(new BD_Movimiento().getMovimientosSinCartola(cuenta.Nombre_Fantasia, "K2").Tables[0].Rows);
            G_Cartola pantalla = new G_Cartola(cuenta.Nombre_Fantasia);
            // Show creates the form's controls so that the grid can be filled.
            pantalla.Show();
            DataGridView pendientes = (DataGridView)Ayuda.Campo(pantalla, "dgvPendientes");
            foreach (DataGridViewRow row in pendientes.Rows)
                if (!row.Cells["DGVNumeroDocumento"].Value.Equals("K3")) row.Cells["DGVCartola"].Value = "7";
            Assert.Equal("600", new BD_Movimiento().getValorizacionCartola((DataTable)Ayuda.Llamar(pantalla, "Marcados")));
            Ayuda.Llamar(pantalla, "Guardar", null, EventArgs.Empty);
            // Saving leaves only K3, the unmarked row, pending.
            Assert.Equal(1, pendientes.Rows.Count);
            pantalla.Close();
            Assert.Equal(new[] { "7" }, new BD_Movimiento().getCartolas(cuenta.Nombre_Fantasia).ToArray());
            Assert.Equal("600", new BD_Movimiento().getSaldoCartola(cuenta.Nombre_Fantasia, "7"));
            // An empty cartola number gives the same 600, since 7 is the account's only cartola.
            Assert.Equal("600", new BD_Movimiento().getSaldoCartola(cuenta.Nombre_Fantasia, ""));
            // 72 = K1, K2 and the 70 filler movements.
            Assert.Equal(72, Filas(new BD_Movimiento().getDetalleSaldoCartola(cuenta.Nombre_Fantasia, "7")));
        }
    }
}
