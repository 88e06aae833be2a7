/*
 * Tests the audit log searches of BD_Util and BD_Registro, and the region and commune lookups. The
 * constructor stores account "R" before each test, so the log always holds entries for the
 * searches to find.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Banco.Tests
{
    /// <summary>The audit log of the other tests' changes, and the territory.</summary>
    public class RegistroTerritorioTests
    {
        public RegistroTerritorioTests()
        {
            Datos.Cuenta("R");
        }

        [Fact]
        public void Registro_BuscaPorTextoLosCambiosConElLoginQueLosHizo()
        {
            // Exactly one Agregar entry for Razón Social matches the account's text, and it
            // carries the test user's login and full name.
            DataRow fila = new BD_Util().getRegistro(Datos.RazonSocial).Select("[Sección Afectada] = 'Razón Social' and [Acción Realizada] = 'Agregar'").Single();
            Assert.Equal(new object[] { Ayuda.Usuario, "Usuario de Prueba" }, new[] { fila["Nombre Usuario"], fila["Nombre Completo"] });
            Assert.Empty(new BD_Util().getRegistro("nada así " + Ayuda.Id).Rows);
            // Text that is a date matches Fecha Registro; Rows[0] relies on today's entries from
            // the constructor.
            Assert.Contains(DateTime.Today.ToString("dd-MM-yyyy"), new BD_Util().getRegistro(DateTime.Today.ToString("dd-MM-yyyy")).Rows[0]["Fecha Registro"].ToString());
        }

        [Fact]
        public void Registro_BuscaPorHastaTresColumnasYRangoDeFechas()
        {
            Assert.Contains("Acción Realizada", new BD_Util().getNombreColumnas("getRegistro").ToArray());
            string hoy = DateTime.Today.ToString("dd-MM-yyyy");
            // Three column and value pairs, then the date column with its from and to dates; the
            // lowercase "cuenta" still matches the section.
            Func<string, string, string, int> buscar = (valor, rango, desde) => new BD_Util().getRegistro("Sección Afectada", "cuenta",
                "Valor Nuevo", valor, "Nombre Usuario", Ayuda.Usuario, rango, desde, hoy).Rows.Count;
            Assert.Equal(1, buscar("Cuenta R " + Ayuda.Id, "Fecha Registro", hoy));
            // A range from tomorrow to today is empty, and an empty date column drops the date
            // filter.
            Assert.Equal(0, buscar("Cuenta R " + Ayuda.Id, "Fecha Registro", DateTime.Today.AddDays(1).ToString("dd-MM-yyyy")));
            Assert.Equal(1, buscar("Cuenta R " + Ayuda.Id, "", ""));
            Assert.Equal(0, buscar("Cuenta Z " + Ayuda.Id, "", ""));
        }

        [Fact]
        public void BuscarRegistros_SigueBuscandoPorFiltros()
        {
            DataTable filas = new BD_Registro().buscarRegistros("Usuario", Ayuda.Usuario, "Valor Nuevo", "Cuenta R " + Ayuda.Id, "Sección Afectada", "Cuenta").Tables[0];
            Assert.Equal(1, filas.Rows.Count);
            // The first filter left empty, the others still filter.
            filas = new BD_Registro().buscarRegistros("Usuario", "", "Valor Nuevo", "Cuenta R " + Ayuda.Id, "Sección Afectada", "Cuenta").Tables[0];
            Assert.Equal(1, filas.Rows.Count);
        }

        [Fact]
        public void Territorio_BuscaPorFiltros_YDaLasComunasDeUnaRegionODeTodas()
        {
            BD_Util bd = new BD_Util();
            // With all filter values empty, every row comes back.
            Assert.Equal(16, bd.buscarTerritorio("Región", "", "Comuna", "", "Código de Comuna", "").Rows.Count);
            // Matching ignores case: "metropolitana" and "SANTIAGO" find the single Santiago row.
            DataRow fila = bd.buscarTerritorio("Código de Región", "13", "Región", "metropolitana", "Comuna", "SANTIAGO").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "13", "13101", "Santiago" }, new[] { fila["Código Región"], fila["Código Comuna"], fila["Comuna"] });
            Assert.Equal(Enumerable.Range(1, 16).Select(i => i.ToString("00")), bd.getCodigosRegiones().Cast<string>());
            Assert.Equal(new[] { "Santiago" }, bd.getNombreComunas("13").ToArray());
            // An empty region code lists the communes of every region.
            Assert.Equal(16, bd.getNombreComunas("").Count);
        }
    }
}
