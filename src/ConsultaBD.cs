using System;
using System.Data;
using System.Data.SqlClient;

namespace Util
{
    /// <summary>
    /// Searches a table or view of the database with its values bound as parameters.
    /// </summary>
    public static class ConsultaBD
    {
        /// <summary>
        /// Rows of tabla whose column columna contains valor (an empty column name searches every
        /// column) and whose column columnaAdicional contains valorAdicional (likewise), ordered by
        /// orden. An empty value drops its condition; columnas empty selects every column; exacto
        /// compares whole values instead of parts.
        /// </summary>
        public static DataTable BuscarCualquierColumna(string columna, string valor, string columnaAdicional, string valorAdicional,
            string columnas, string tabla, string orden, bool exacto, SqlConnection conexion)
        {
            SqlCommand command = new SqlCommand("select * from dbo." + tabla + " where 1=0", conexion);
            DataTable vacia = GetTabla(command);
            String sql = "select " + (columnas.Equals("") ? "*" : columnas) + " from dbo." + tabla + " where 1=1";
            sql += Condicion(command, vacia, columna, valor, "@valor", exacto) + Condicion(command, vacia, columnaAdicional, valorAdicional, "@adicional", exacto);
            command.CommandText = sql + " order by " + orden;
            return GetTabla(command);
        }

        private static string Condicion(SqlCommand command, DataTable vacia, string columna, string valor, string parametro, bool exacto)
        {
            if (valor == null || valor.Equals("")) return "";
            command.Parameters.AddWithValue(parametro, exacto ? valor : "%" + valor + "%");
            String condicion = "";
            foreach (DataColumn col in vacia.Columns)
            {
                if (!columna.Equals("") && !columna.Equals(col.ColumnName)) continue;
                condicion += (condicion.Equals("") ? "" : " or ") + "convert(varchar,[" + Banco.BD_Sql.EscaparColumna(col.ColumnName) + "]) " + (exacto ? "=" : "like") + " " + parametro;
            }
            return " and (" + (condicion.Equals("") ? "1=0" : condicion) + ")";
        }

        public static DataTable GetTabla(SqlCommand command)
        {
            DataTable tabla = new DataTable();
            new SqlDataAdapter(command).Fill(tabla);
            return tabla;
        }
    }
}
