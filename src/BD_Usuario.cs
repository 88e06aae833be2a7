using System;

namespace Banco
{
    public class BD_Usuario
    {
        /// <summary>
        /// Changes the SQL Server login password for the credentials in con_str through the static
        /// SqlConnection.ChangePassword; only nueva.Contrasena is read, and every failure is
        /// rethrown as an S_Excepcion with a user-facing message.
        /// </summary>
        public void setCambiaContrasena(string con_str, Obj_Usuario nueva)
        {
            try
            {
                System.Data.SqlClient.SqlConnection.ChangePassword(con_str, nueva.Contrasena);
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                System.Console.WriteLine(e.Message);
                // The two listed error numbers choose specific messages; any other SQL error
                // number gets the generic save message.
                if (e.Number == 15025)
                    throw new S_Excepcion("E", "Ese nombre de usuario ya existe");
                else if (e.Number == 15118)
                    throw new S_Excepcion("E", "La contraseña es muy simple\nÉsta debe tener:\n- 8 carácteres mínimo\n- No debe ser parecida al nombre de usuario\n- Debe contener números\n- Debe contener carácteres alfanuméricos\n- Debe contener un punto");
                else
                    throw new S_Excepcion("E", "No se puede guardar el nombre de usuario");
            }
            catch (Exception e)
            {
                // Catch clauses match in order, so this only receives failures that are not a
                // SqlException.
                System.Console.WriteLine(e.Message);
                throw new S_Excepcion("E", "No se puede actualizar/eliminar el nombre de usuario");
            }
        }


        /// <summary>
        /// Writes the running assembly's version into the usuario row named by
        /// S_NivelAcceso.Nombre_Usuario; every error is swallowed, so callers cannot tell whether
        /// the row changed.
        /// </summary>
        public void setVersion()
        {
            System.Data.SqlClient.SqlConnection con = null;
            try
            {
                con = S_ConexionBD.getConexion();
                con.Open();
                System.Data.SqlClient.SqlCommand sql = new System.Data.SqlClient.SqlCommand(" update usuario set version=@version where nombre_usuario=@nombre_usuario", con);
                sql.Parameters.AddWithValue("@version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                // A null name is sent as an empty string, so the update then matches only a row
                // whose nombre_usuario is empty.
                sql.Parameters.AddWithValue("@nombre_usuario", S_NivelAcceso.Nombre_Usuario ?? string.Empty);
                sql.ExecuteNonQuery();
            }
            catch {}
            finally
            {
                // The null check covers getConexion throwing before con is assigned.
                if (con != null) con.Close();
            }
        }
    }
}
