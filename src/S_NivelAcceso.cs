/*
 * Remembers the signed-in user name and answers role questions about it by querying the usuario
 * table on each call. Every check returns false when no name is set, when no row matches, or when
 * the query fails. S_ConexionBD.Desconectar clears the name. Each of the three bool fields only
 * holds the last answer of its check.
 */
using System;

namespace Banco
{
	public static class S_NivelAcceso
	{
		private static string nombre_usuario = null;
		private static bool administrador;
		private static bool usuario;
		private static bool jefe;

		public static bool Administrador()
		{
			administrador = false;
			try
			{
				if (nombre_usuario == null)
				{
					return false;
				}
				// Single quotes are doubled to keep the name inside the literal. When no row
				// matches, isnull yields 0, which equals neither string, so the result stays
				// false. An empty result list makes GetValue(0) throw, and the catch below handles
				// it.
				string respuesta = new S_ConsultasGenericas().Consultas_1_Dimension("select isnull((select case when administrador=1 then 'true' else 'false' end from usuario where nombre_usuario='" + nombre_usuario.Replace("'", "''") + "'),0)").ToArray().GetValue(0).ToString();
				if (respuesta.Equals("true"))
				{
					administrador = true;
				}
				else if (respuesta.Equals("false"))
				{
					administrador = false;
				}
			}
			catch
			{
				administrador = false;
			}
			return administrador;
		}
		public static bool Usuario()
		{
			usuario = false;
			try
			{
				if (nombre_usuario == null)
				{
					return false;
				}
				string respuesta = new S_ConsultasGenericas().Consultas_1_Dimension("select isnull((select case when nombre_usuario is not null then 'true' else 'false' end from usuario where nombre_usuario='" + nombre_usuario.Replace("'", "''") + "'),0)").ToArray().GetValue(0).ToString();
				if (respuesta.Equals("true"))
				{
					usuario = true;
				}
				else if (respuesta.Equals("false"))
				{
					usuario = false;
				}
			}
			catch
			{
				usuario = false;
			}
			return usuario;
		}
		public static bool Jefe()
		{
			jefe = false;
			try
			{
				if (nombre_usuario == null)
				{
					return false;
				}
				// An administrator is never reported as jefe, since administrador must be 0.
				string respuesta = new S_ConsultasGenericas().Consultas_1_Dimension("select isnull((select case when administrador=0 and jefe=1 then 'true' else 'false' end from usuario where nombre_usuario='" + nombre_usuario.Replace("'", "''") + "'),0)").ToArray().GetValue(0).ToString();
				if (respuesta.Equals("true"))
				{
					jefe = true;
				}
				else if (respuesta.Equals("false"))
				{
					jefe = false;
				}
			}
			catch
			{
				jefe = false;
			}
			return jefe;
		}
		public static string Nombre_Usuario
		{
			get
			{
				return nombre_usuario;
			}
			set
			{
				nombre_usuario = value;
			}
		}
	}
}
