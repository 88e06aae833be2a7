/*
 * Runs SQL text and returns the rows as a string list, a string matrix, a DataSet or a DataTable.
 * Each method uses the connection passed in, or the shared one from S_ConexionBD when none is
 * given. Errors are shown in a message box and swallowed, so callers get an empty list, a null
 * matrix or an empty DataSet instead of an exception. Every call overwrites the con field, so
 * calls on one instance share it.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Banco
{
	public class S_ConsultasGenericas
	{
		private SqlConnection con;
		public ArrayList Consultas_1_Dimension(string consulta)
		{
			return Consultas_1_Dimension(null, consulta);
		}

		public ArrayList Consultas_1_Dimension(SqlConnection conexion, string consulta)
		{
			var arr = new ArrayList();
			con = null;
			try
			{
				// getConexion returns the connection closed, so it is opened here. With no
				// connection string set, getConexion returns null, Open throws, and the result is
				// the generic box and an empty list.
				con = conexion ?? S_ConexionBD.getConexion();
				con.Open();
				var cmd = new SqlCommand(consulta, con);
				SqlDataReader dr = cmd.ExecuteReader();
				while (dr.Read())
				{
					// Only the first column of each row is kept, and a database null becomes an
					// empty string.
					arr.Add(dr[0].ToString());
				}
				con.Close();
			}
			catch (SqlException err)
			{
				if (err.Number == 208)
				{
					MessageBox.Show("Error con la base de datos\n¿Seguro que la base de datos que eligío es la correcta?", "Base de datos Incorrecta", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else if (err.Number == 10054)
				{
					MessageBox.Show("Se ha Perdido la conexion,por favor conéctese nuevamente", "Error con la conexion", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{
					MessageBox.Show("Error Número:" + err.Number + "\n" + err.Message, "Error de BD", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			catch (Exception)
			{
				MessageBox.Show("Error al obtener la información de la base de datos", "Error de BD", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			finally
			{
				// Closing here also covers the error paths, where the earlier Close was skipped.
				if (con != null)
				{
					con.Close();
				}
			}
			return arr;
		}

		public string[,] Consultas_2_Dimensiones_Array(string consulta)
		{
			string[,] buscar = null;
			try
			{
				// SqlDataAdapter.Fill opens a closed connection itself and closes it again, so no
				// Open is needed.
				con = S_ConexionBD.getConexion();
				var da = new SqlDataAdapter(consulta, con);
				var dt = new DataTable();
				da.Fill(dt);
				// Rows map to the first index and columns to the second. For example, 3 rows of 2
				// columns give buscar[3,2], with buscar[2,1] as the last cell.
				buscar = new string[dt.Rows.Count, dt.Columns.Count];
				int i, j = 0;
				foreach (DataRow row in dt.Rows)
				{
					i = 0;
					foreach (DataColumn col in dt.Columns)
					{
						buscar[j, i] = row[i].ToString();
						i++;
					}
					j++;
				}
			}
			catch (SqlException err)
			{
				if (err.Number == 10054)
				{
					MessageBox.Show("Se ha Perdido la conexion,por favor conéctese nuevamente", "Error con la conexion", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{
					MessageBox.Show("Error al obtener la información,\nNumero de error:" + err.Number + "\n" + err.Message, "Error:" + err.Number, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			catch (Exception)
			{
				MessageBox.Show("Error al obtener la información de la base de datos", "Error de BD", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			return buscar;
		}

		public DataTable Consultas_2_Dimensiones_DT(SqlConnection conexion, string consulta)
		{
			DataSet ds = Consultas_2_Dimensiones_DS(consulta, "tabla", conexion);
			// When the query fails, the DataSet comes back with no table, so an empty DataTable is
			// returned instead.
			return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
		}

		public DataSet Consultas_2_Dimensiones_DS(string consulta, string tabla, SqlConnection conexion = null)
		{
			var buscar = new DataSet();
			try
			{
				con = conexion ?? S_ConexionBD.getConexion();
				var da = new SqlDataAdapter(consulta, con);
				da.Fill(buscar, tabla);
			}
			catch (SqlException err)
			{
				if (err.Number == 10054)
				{
					MessageBox.Show("Se ha Perdido la conexion,por favor conéctese nuevamente", "Error con la conexion", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{
					MessageBox.Show("Error al obtener la información,\nNumero de error:" + err.Number + "\n" + err.Message, "Error:" + err.Number, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			catch (Exception err)
			{
				Console.WriteLine(err.Message);
				MessageBox.Show("Error al obtener la informacion de la base de datos", "Error de BD", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			return buscar;
		}
	}
}
