/*
 * Keeps one shared SQL Server connection for the program. setConnectionStringBuilder must run
 * first, because until then getConexion returns null. getConexion creates the connection once and
 * tests the credentials by opening and closing it. After that it returns the same closed instance,
 * so callers open it themselves. Desconectar clears the string and the connection, and forgets the
 * user in S_NivelAcceso.
 */
using System.Data.SqlClient;
using Banco.Properties;

namespace Banco
{
	public static class S_ConexionBD
	{
		public static void setConnectionStringBuilder(Obj_Conectar c)
		{
			var sqlSb = new SqlConnectionStringBuilder
			{
				DataSource = c.Servidor,
				InitialCatalog = c.Base_Datos,
				UserID = c.Nombre_Usuario,
				Password = c.Contrasena
			};
			StringConexion = sqlSb.ConnectionString;
		}
		public static SqlConnection getConexion()
		{
			if (StringConexion != null)
			{
				if (ConexionSQL == null)
				{
					try
					{
						ConexionSQL = new SqlConnection(StringConexion);
						ConexionSQL.Open();
						ConexionSQL.Close();
					}
					catch (SqlException e)
					{
						// Only this error number opens G_CambiaPassword. ConexionSQL stays
						// assigned, so later calls return it without testing again.
						if (e.Number == 18488)
						{
							new G_CambiaPassword(StringConexion).ShowDialog();
						}
						else
						{
							ConexionSQL = null;
							StringConexion = null;
							throw new S_Excepcion("E", "Error al conectar, verifique su nombre de usuario y contraseña");
						}
					}
					catch
					{
						ConexionSQL = null;
						StringConexion = null;
						throw new S_Excepcion("E", "Error al conectar, verifique su nombre de usuario y contraseña");
					}
				}
			}
			return ConexionSQL;
		}
		public static void Desconectar()
		{
			try
			{
				StringConexion = null;
				if (ConexionSQL != null)
				{
					ConexionSQL.Dispose();
				}
				ConexionSQL = null;
				S_NivelAcceso.Nombre_Usuario = null;
			}
			catch
			{
				new S_Excepcion("E", "Error al desconectar del servidor");
			}
		}
		private static string StringConexion = null;
		private static SqlConnection ConexionSQL = null;
	}
}
