/*
 * Data access for a bank-account ledger. Each class builds SQL text or stored-procedure calls for
 * one area: region and commune lookups, banks, accounts, account owners, movements and their
 * statements, and an activity log. It hands them to S_ConsultasGenericas or ConsultaBD, which
 * return ArrayList, DataTable, DataSet or string-array results. Connections come from the shared
 * S_ConexionBD, and BD_Conectar.Conectar passes the login data to it and records the user name in
 * S_NivelAcceso. Text pasted into query strings has its quotes doubled, mostly through BD_Sql,
 * while writes use command parameters and close their connection in finally. Failed writes surface
 * as S_Excepcion with a user-facing message, except setMovimiento, which throws a plain Exception
 * wrapping the cause.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using Util;
using System.Data.Sql;
namespace Banco
{
    /*
     * ESTE NAMESPACE SIEMPRE SE USA PARA LA CAPA DE DATOS
     * AQUI SE ENVIAN Y SE RECIBEN DATOS DESDE Y HACIA LA BASE DE DATOS.
     */
    public class BD_Util
    {
      
        /// <summary>
        /// Lists the column names of the named table from information_schema, one string per
        /// column, in whatever order the server returns them.
        /// </summary>
        public ArrayList getNombreColumnas(String nombreTabla)
        {
            // The table name is quoted with BD_Sql.Escapar, so a name containing a quote still
            // closes the string literal correctly.
            return new S_ConsultasGenericas().Consultas_1_Dimension(S_ConexionBD.getConexion()," SELECT column_name FROM information_schema.columns WHERE table_name = '"+BD_Sql.Escapar(nombreTabla)+"'");
        }

        public ArrayList getCodigosRegiones()
        {
            // Returns every region code in ascending order, as a flat list for a selector.
            return new S_ConsultasGenericas().Consultas_1_Dimension(S_ConexionBD.getConexion(),"select cod_region from region order by cod_region");
        }

        public ArrayList getNombreComunas(String cod_region)
        {
            // An empty code means no region filter, so all communes come back sorted by name. A
            // null code throws here, because Equals is called on it.
            if (cod_region.Equals(""))
                return new S_ConsultasGenericas().Consultas_1_Dimension(S_ConexionBD.getConexion(),"select comuna from comuna order by comuna");
            else
                return new S_ConsultasGenericas().Consultas_1_Dimension(S_ConexionBD.getConexion(), "select comuna from comuna where cod_region='" + BD_Sql.Escapar(cod_region) + "' order by comuna");
        }

        public string getNombreFiltro(String nombre)
        {
            // Turns a display label from getListaNombresFiltros into the aliased column used in
            // buscarTerritorio. For example, "Comuna" gives "c.comuna". The match is exact and
            // case-sensitive, and any other text gives an empty string.
            if (nombre.Equals("Código de Región"))
                return "r.cod_region";
            else if (nombre.Equals("Región"))
                return "r.region";
            else if (nombre.Equals("Código de Comuna"))
                return "c.cod_comuna";
            else if (nombre.Equals("Comuna"))
                return "c.comuna";
            else
                return "";
        }

        public ArrayList getListaNombresFiltros()
        {
            // The labels here must match the strings tested in getNombreFiltro one for one, or a
            // chosen filter maps to an empty column name.
            ArrayList temp = new ArrayList();
            temp.Add("Código de Región");
            temp.Add("Región");
            temp.Add("Código de Comuna");
            temp.Add("Comuna");
            return temp;
        }

        /// <summary>
        /// Builds a region–commune search with up to three optional "like" filters. Each filter
        /// pair is a display label and a search text.
        /// </summary>
        public DataTable buscarTerritorio(String filtro1, String filtro_valor1, String filtro2, String filtro_valor2, String filtro3, String filtro_valor3)
        {
            //REEMPLAZAR LAS COMILLAS (') POR DOS COMILLAS SIMPLES ('')
            //INGRESAR A LA BD
            filtro1 = filtro1.Replace("'", "''");
            // Quotes are doubled in labels and values alike before anything is concatenated. The
            // labels are only compared in getNombreFiltro, and none of its labels holds a quote.
            filtro2 = filtro2.Replace("'", "''");
            filtro3 = filtro3.Replace("'", "''");
            filtro_valor1 = filtro_valor1.Replace("'", "''");
            filtro_valor2 = filtro_valor2.Replace("'", "''");
            filtro_valor3 = filtro_valor3.Replace("'", "''");
            // The base query joins region and commune on cod_region, so a commune with no matching
            // region never appears.
            String sql = " select r.cod_region as 'Código Región', r.region as 'Región', c.cod_comuna as 'Código Comuna', c.comuna as 'Comuna' " +
            "from region r, comuna c where r.cod_region=c.cod_region ";
            // A filter is used only when its value is non-empty. For example, label "Comuna" and
            // value "San" become " and c.comuna like '%San%' ". An empty value drops the filter
            // whatever its label.
            if (!filtro_valor1.Equals(""))
                filtro1 = " and " + getNombreFiltro(filtro1) + " like '%" + filtro_valor1 + "%' ";
            else
                filtro1 = "";
            if (!filtro_valor2.Equals(""))
                filtro2 = " and " + getNombreFiltro(filtro2) + " like '%" + filtro_valor2 + "%' ";
            else
                filtro2 = "";
            if (!filtro_valor3.Equals(""))
                filtro3 = " and " + getNombreFiltro(filtro3) + " like '%" + filtro_valor3 + "%' ";
            else
                filtro3 = "";
            // Filters are appended after the join condition, so each must start with " and ".
            // Results are sorted by region code, then commune name.
            sql += filtro1 + filtro2 + filtro3+" order by r.cod_region,c.comuna";
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DT(S_ConexionBD.getConexion(),sql);
        }

        /// <summary>
        /// Searches the dbo.getRegistro log with up to three column filters and an optional date
        /// range. Here the filter names are real column names of the view, not display labels.
        /// </summary>
        public DataTable getRegistro(String filtro1, String filtro_valor1, String filtro2,
            String filtro_valor2, String filtro3, String filtro_valor3, String rango_fecha, String fecha_desde,
            String fecha_hasta)
        {
            String filtro = "";
            // The column name goes inside square brackets with any closing bracket doubled, and
            // the value has its quotes doubled. For example, column "Acción Realizada" with value
            // "x" adds " and [Acción Realizada] like '%x%' ".
            if (!filtro_valor1.Equals(""))
                filtro += " and ["+ BD_Sql.EscaparColumna(filtro1) +"] like '%" + BD_Sql.Escapar(filtro_valor1) + "%' ";
            if (!filtro_valor2.Equals(""))
                filtro += " and [" + BD_Sql.EscaparColumna(filtro2) + "] like '%" + BD_Sql.Escapar(filtro_valor2) + "%' ";
            if (!filtro_valor3.Equals(""))
                filtro += " and [" + BD_Sql.EscaparColumna(filtro3) + "] like '%" + BD_Sql.Escapar(filtro_valor3) + "%' ";
            // The date range applies only when rango_fecha names a column. The upper bound gets "
            // 23:59:59" appended so that the whole last day is included. Both dates are passed as
            // text and left for the server to parse.
            if (!rango_fecha.Equals(""))
                filtro += " and [" + BD_Sql.EscaparColumna(rango_fecha) + "] between '" + BD_Sql.Escapar(fecha_desde) + "' and '" + BD_Sql.Escapar(fecha_hasta) + " 23:59:59'";
            // The always-true comparison on [Nombre Usuario] gives the where clause a first
            // condition, so each optional filter can start with " and ". Newest entries come
            // first.
            String sql = "select  [Nombre Usuario], [Nombre Completo], [Fecha Registro], [Sección Afectada], [Acción Realizada], " +
                            "[Valor Original], [Valor Nuevo] from dbo.getRegistro where [Nombre Usuario]=[Nombre Usuario]" + filtro+" order by [Fecha Registro] desc";
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DT(S_ConexionBD.getConexion(), sql);
        }

        /// <summary>
        /// Free-text search across every column of the log view. An empty value returns the whole
        /// log, newest first.
        /// </summary>
        public DataTable getRegistro(String filtro_valor)
        {
            if (!filtro_valor.Equals(""))
            {
                String valor = BD_Sql.Escapar(filtro_valor);
                // The date is turned into text with style 105 (day-month-year with dashes), so a
                // typed date fragment such as "03-" can match. Each column is tried with "or", and
                // the group is wrapped in parentheses.
                filtro_valor = " where ( [Nombre Usuario] like '%" + valor + "%' or [Nombre Completo] like '%" + valor + "%' or " +
                    "convert(varchar,[Fecha Registro],105) like '%" + valor + "%' or [Sección Afectada] like '%" + valor + "%' or [Acción Realizada] like '%" +
                    valor + "%' or [Valor Original] like '%" + valor + "%' or [Valor Nuevo] like '%" + valor + "%' )";
            }
            // filtro_valor now holds either the built where clause or the original empty string,
            // so the same concatenation serves both cases.
            String sql = "select  [Nombre Usuario], [Nombre Completo], [Fecha Registro], [Sección Afectada], [Acción Realizada], " +
                            "[Valor Original], [Valor Nuevo] from dbo.getRegistro "+filtro_valor+" order by [Fecha Registro] desc";
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DT(S_ConexionBD.getConexion(), sql);
        }
    }

    /// <summary>
    /// Bank lookups and saves against the banco table.
    /// </summary>
    public class BD_Banco
    {
       
       public ArrayList getListaNombresBancos()
       {
            // Only banks flagged vigente=1 are listed, sorted by name.
            return new S_ConsultasGenericas().Consultas_1_Dimension("select nombre from banco where vigente=1 order by nombre");
       }
       //******************* SET ************************
       public void setBanco(Obj_Banco b)//procedimiento almacenado con distintas acciones para el guardado
       {
           //CONECTAR CON LA BASE. EJECUCION DE PROCEDIMIENTO ALMACENADO.
           SqlConnection myConnection = null;
           try
           {
               // Opening happens inside try, so a failed open also ends in the S_Excepcion below
               // and the finally close.
               myConnection = S_ConexionBD.getConexion();
               myConnection.Open();
               // All four fields go to the stored procedure dbo.setBanco as parameters.
               // BD_Sql.Valor sends an empty string where a property is null.
               SqlCommand myCommand = new SqlCommand("exec dbo.setBanco @cod_banco,@nombre,@web,@vigente", myConnection);
               myCommand.Parameters.AddWithValue("@cod_banco", BD_Sql.Valor(b.Cod_Banco));
               myCommand.Parameters.AddWithValue("@nombre", BD_Sql.Valor(b.Nombre));
               myCommand.Parameters.AddWithValue("@web", BD_Sql.Valor(b.Web));
               myCommand.Parameters.AddWithValue("@vigente", BD_Sql.Valor(b.Vigente));
               myCommand.ExecuteNonQuery();
           }
           catch (Exception ex)
           {
               // The real message is only written to the console. The caller sees just the generic
               // S_Excepcion text.
               System.Console.Write(ex.Message);
               throw new S_Excepcion("E", "No se puede guardar el banco.");
           }
           finally
           {
               // myConnection is null only when getConexion itself failed, so there is nothing to
               // close then.
               if(myConnection!=null)
                   myConnection.Close();
           }
       }
       //******************* GET ************************
       public DataSet getBancos()//consulta a la base que muestra toda la tabla BANCO en el mantenedor
       {
           // Returns the whole banco table, inactive rows included, with display column headers
           // for the maintenance grid.
           return new S_ConsultasGenericas().Consultas_2_Dimensiones_DS("select cod_banco as 'Código Banco', nombre as Banco, web as 'Sitio Web',Vigente from banco", "banco");
       }

    }
    
    /// <summary>
    /// Sets up the shared connection at login.
    /// </summary>
    public class BD_Conectar
    {
        public void Conectar(Obj_Conectar con)
        {
            try
            {
                // The login data goes to S_ConexionBD before getConexion is asked for a
                // connection.
                S_ConexionBD.setConnectionStringBuilder(con);
                if (S_ConexionBD.getConexion() != null)
                {
                    // The user name is stored for the rest of the program only when a connection
                    // object comes back.
                    S_NivelAcceso.Nombre_Usuario = con.Nombre_Usuario;
                }
            }
            catch
            {
                // Any failure first resets the shared connection state, then throws an S_Excepcion
                // with no message of its own.
                S_ConexionBD.Desconectar();
                throw new S_Excepcion();
            }
        }
        
    }

    public class BD_Cuenta
    {
        /// <summary>
        /// Lists the display names of active accounts belonging to the bank with the given name.
        /// </summary>
        public ArrayList getListaCuentas(String nombre_banco)
        {
            // The bank is found by name in a subquery compared with "=". If two banks share that
            // name, the server rejects the query because the subquery returns more than one value.
            return new S_ConsultasGenericas().Consultas_1_Dimension("select nombre_fantasia from cuenta where cod_banco=(select cod_banco from banco where nombre='"+BD_Sql.Escapar(nombre_banco)+"') and vigente=1");
        }
        // ***************** SET ****************
        public void setCuenta(Obj_Cuenta c, Obj_Banco b, Obj_RazonSocial r)
        {
            SqlConnection myConnection = null;
            try
            {
                // The bank and owner are sent to dbo.setCuenta by name (b.Nombre, r.Nombre), not
                // by code, so only those properties of b and r are read.
                myConnection = S_ConexionBD.getConexion();
                myConnection.Open();
                SqlCommand myCommand = new SqlCommand("exec dbo.setCuenta @numero_cuenta,@banco,@razon_social,@nombre_fantasia,@vigente", myConnection);
                myCommand.Parameters.AddWithValue("@numero_cuenta", BD_Sql.Valor(c.Numero_Cuenta));
                myCommand.Parameters.AddWithValue("@banco", BD_Sql.Valor(b.Nombre));
                myCommand.Parameters.AddWithValue("@razon_social", BD_Sql.Valor(r.Nombre));
                myCommand.Parameters.AddWithValue("@nombre_fantasia", BD_Sql.Valor(c.Nombre_Fantasia));
                myCommand.Parameters.AddWithValue("@vigente", BD_Sql.Valor(c.Vigente));
                myCommand.ExecuteNonQuery();
            }
            catch
            {
                
                // Every failure, including a failed open, becomes the same generic message, and
                // the cause is not kept.
                throw new S_Excepcion("E","No se puede guardar la cuenta bancaria.");
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }
        // ***************** GET ****************
        public DataSet getCuentas()
        {
            // Accounts are joined to bank and owner with inner-join conditions, so an account
            // missing either match does not appear.
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DS("select c.numero_cuenta as 'Número Cuenta',b.nombre as Banco, r.nombre as Propietario, c.nombre_fantasia as 'Nombre Fantasía', c.Vigente from cuenta c, banco b, razon_social r where c.cod_banco=b.cod_banco and c.cod_razon=r.cod_razon", "cuenta,banco,razon_social");
        }

       
    }

    public class BD_Movimiento
    {
        //*************** GET ************

        public ArrayList getListaClasificacion()
        {
            // Returns every classification name, sorted, for selectors.
            return new S_ConsultasGenericas().Consultas_1_Dimension("select clasificacion from clasificacion order by clasificacion");
        }

        public void setMovimiento(Obj_Movimiento m, Obj_Cuenta c, String opcion)
        {
            SqlConnection myConnection = null;
            SqlTransaction myTrans = null;
            try
            {
                myConnection = S_ConexionBD.getConexion();
                myConnection.Open();
                // The transaction starts only after a successful open. If the open fails, myTrans
                // stays null for the catch blocks below.
                myTrans = myConnection.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = myConnection;
                cmd.Transaction = myTrans;
                // Unlike the other writes, this one uses CommandType.StoredProcedure with typed
                // parameters, so values go in as their own types rather than through BD_Sql.Valor.
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "dbo.setMovimiento";
                //parámetros
                cmd.Parameters.Add("@NOMBRE_FANTASIA", SqlDbType.VarChar).Value = c.Nombre_Fantasia;
                cmd.Parameters.Add("@NUMERO_DOCUMENTO", SqlDbType.VarChar).Value = m.NumeroDocumento;
                cmd.Parameters.Add("@FECHA_DOCUMENTO", SqlDbType.DateTime).Value = m.FechaDocumento;
                cmd.Parameters.Add("@CLASIFICACION", SqlDbType.VarChar).Value = m.Clasificacion;
                cmd.Parameters.Add("@TIPO_DOCUMENTO", SqlDbType.VarChar).Value = m.TipoDocumento;
                cmd.Parameters.Add("@NOMINATIVO", SqlDbType.VarChar).Value = m.Nominativo;
                cmd.Parameters.Add("@RUT_NOMINATIVO", SqlDbType.Int).Value = m.RutNominativo;
                cmd.Parameters.Add("@DV_NOMINATIVO", SqlDbType.VarChar).Value = m.DVNominativo;
                cmd.Parameters.Add("@MONTO", SqlDbType.Int).Value = m.Monto;
                // The single @ABONOCARGO bit records the direction of the amount. Elsewhere 1 is
                // read as Abono (credit) and 0 as Cargo (debit).
                cmd.Parameters.Add("@ABONOCARGO", SqlDbType.Bit).Value = m.Abono;
                cmd.Parameters.Add("@FACTURA", SqlDbType.Int).Value = m.Factura;
                cmd.Parameters.Add("@OBSERVACION", SqlDbType.VarChar).Value = m.Observacion;
                cmd.Parameters.Add("@CARTOLA", SqlDbType.VarChar).Value = m.Cartola;
                cmd.Parameters.Add("@NULO", SqlDbType.Bit).Value = m.Nulo;
                cmd.Parameters.Add("@opcion", SqlDbType.VarChar).Value = opcion;
                cmd.ExecuteNonQuery();
                // The commit is reached only when ExecuteNonQuery succeeds. Any exception leaves
                // the transaction for the catch to roll back.
                myTrans.Commit();
            }
            catch (SqlException ex)
            {
                // Rollback is wrapped in its own try because it can fail, for example when myTrans
                // is still null. Its error is dropped so that the original cause is reported.
                try
                {
                    myTrans.Rollback();
                }
                catch
                { }
                System.Console.WriteLine(ex.Message);
                // SQL Server number 2627 is a duplicate key, reported as an existing movement.
                // 50000 is the number of a message raised from T-SQL without its own number, so
                // its text is passed on as is.
                if (ex.Number == 2627)
                    throw new Exception("Movimiento ya existe!", ex);
                else if (ex.Number == 50000)
                    throw new Exception(ex.Message, ex);
                // Callers get a plain Exception, not S_Excepcion, with the SqlException as
                // InnerException.
                throw new Exception("Error al guardar el movimiento", ex);
            }
            catch (Exception e)
            {
                try
                {
                    myTrans.Rollback();
                }
                catch
                { }
                System.Console.WriteLine(e.Message);
                // Errors that are not SqlException, such as a failed open, are also rolled back
                // where possible and wrapped with the generic save message.
                throw new Exception("Error al guardar el movimiento", e);
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }

        public DataTable getMovimientos(string filtroValor, string columna, string filtroAdicional)
        {
            // Delegates the search over the getMovimientos view to
            // ConsultaBD.BuscarCualquierColumna, giving the connection from S_ConexionBD.
            return ConsultaBD.BuscarCualquierColumna(columna, filtroValor, string.Empty, filtroAdicional, string.Empty, "getMovimientos", "[Número Cuenta]", false, S_ConexionBD.getConexion());
        }

        /// <summary>
        /// Feeds payee suggestions: the name and RUT pairs from the 50 most recent movements by
        /// document date.
        /// </summary>
        internal DataTable getNombresRutsNominativos()
        {
            SqlCommand command = new SqlCommand();
            // The leading semicolon ends any earlier statement, as T-SQL requires before a common
            // table expression. Grouping collapses repeated pairs, so a payee seen three times
            // among the 50 rows appears once. The result has at most 50 rows and no guaranteed
            // order.
            command.CommandText = ";with t as(select top 50 Nominativo,[Rut Nominativo] from getmovimientos order by[Fecha Documento] desc) select* from t group by Nominativo,[Rut Nominativo]";
            command.Connection = S_ConexionBD.getConexion();
            return ConsultaBD.GetTabla(command);
        }

        public DataSet getClasificaciones()
        {
            // Returns the classification list as a DataSet with a display header for the
            // maintenance grid.
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DS("select clasificacion as 'Clasificación' from clasificacion order by clasificacion", "clasificacion");
        }

        public void setClasificacion(Obj_Movimiento m, String opcion)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = S_ConexionBD.getConexion();
                myConnection.Open();
                // opcion is passed to dbo.setClasificacion, which chooses the action.
                SqlCommand myCommand = new SqlCommand("exec dbo.setClasificacion @clasificacion,@opcion", myConnection);
                myCommand.Parameters.AddWithValue("@clasificacion", BD_Sql.Valor(m.Clasificacion));
                myCommand.Parameters.AddWithValue("@opcion", BD_Sql.Valor(opcion));
                myCommand.ExecuteNonQuery();
            }
            catch
            {

                // opcion is also spliced into the error text, so it reads as the verb of the
                // sentence.
                throw new S_Excepcion("E", "No se puede " + opcion + " la clasificación.");
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }

        /// <summary>
        /// Reads one movement, identified by account, document number and document date together.
        /// It returns a 2-D string array with nine columns in a fixed order.
        /// </summary>
        public String[,] getDatos(String numero_cuenta, String numero_documento, String fecha_documento)
        {
            // Columns by position: amount, payee, RUT as "rut-dv", document type, "Abono" or
            // "Cargo", classification, statement, note, and the annulled flag. isnull turns
            // missing values into empty strings. For example, rut 1234 and dv '5' give "1234-5",
            // and a missing RUT gives "".
            String sql = " select monto, isnull(nominativo,''), isnull(convert(varchar,rut_nominativo)+'-'+dv_nominativo,''), " +
                " tipo_documento, case when abonocargo=1 then 'Abono' else 'Cargo' end,isnull(clasificacion,''), "+
                " isnull(convert(varchar,cartola),''), isnull(observacion,''),nulo from movimiento where numero_cuenta='" + BD_Sql.Escapar(numero_cuenta)
                + "' and numero_documento='" + BD_Sql.Escapar(numero_documento) + "' and fecha_documento='" + BD_Sql.Escapar(fecha_documento) + "'";
            // Callers index this array by position, so the column order in the select above must
            // stay as it is.
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_Array(sql);
        }


        /// <summary>
        /// Replaces the key of one movement with another through dbo.cambiarMovimiento. Each
        /// movement is identified by account number, document number and document date.
        /// </summary>
        public void cambiarMovimiento(Obj_Cuenta c1, Obj_Movimiento m1, Obj_Cuenta c2, Obj_Movimiento m2)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = S_ConexionBD.getConexion();
                myConnection.Open();
                SqlCommand myCommand = new SqlCommand("exec dbo.cambiarMovimiento @cuenta1,@documento1,@fecha1,@cuenta2,@documento2,@fecha2", myConnection);
                myCommand.Parameters.AddWithValue("@cuenta1", BD_Sql.Valor(c1.Numero_Cuenta));
                myCommand.Parameters.AddWithValue("@documento1", BD_Sql.Valor(m1.NumeroDocumento));
                myCommand.Parameters.AddWithValue("@fecha1", BD_Sql.Valor(m1.FechaDocumento));
                myCommand.Parameters.AddWithValue("@cuenta2", BD_Sql.Valor(c2.Numero_Cuenta));
                myCommand.Parameters.AddWithValue("@documento2", BD_Sql.Valor(m2.NumeroDocumento));
                myCommand.Parameters.AddWithValue("@fecha2", BD_Sql.Valor(m2.FechaDocumento));
                myCommand.ExecuteNonQuery();
            }
            catch (SqlException es)
            {
                System.Console.Write(es.Message);
                // Number 2627 is a duplicate key, meaning the target key is already used. Number
                // 547 is a constraint conflict, such as an account that does not exist.
                if (es.Number == 2627)
                    throw new S_Excepcion("E", "Ya existe un movimiento con esos valores.");
                else if (es.Number == 547)
                    throw new S_Excepcion("E", "Error de dependencia, se esta haciendo referencia a un valor que no existe.");
                throw new S_Excepcion("E", "No se puede cambiar el movimiento");
            }
            catch
            {

                // Errors that are not SqlException, such as a failed open, get the generic
                // message.
                throw new S_Excepcion("E", "No se puede cambiar el movimiento");
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }

        /// <summary>
        /// Lists movements of one account that are not annulled and not yet assigned to a statement
        /// (cartola is null), newest document date first.
        /// </summary>
        public DataSet getMovimientosSinCartola(string nombre_cuenta, String numero_documento)
        {
            String filtro = "";
            // A null document number skips the filter. An empty string still adds like '%%', which
            // matches every non-null number.
            if (numero_documento != null)
                filtro = " and m.numero_documento like '%" + BD_Sql.Escapar(numero_documento) + "%'";
            // The amount is split by direction. abonocargo 0 puts it under Cargo with 0 under
            // Abono, and 1 does the reverse. For example, 500 with abonocargo 0 shows Cargo 500,
            // Abono 0.
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DS("select  m.numero_cuenta as 'Número Cuenta', m.numero_documento as 'Número Documento', m.fecha_documento as 'Fecha Documento', " +
           "case when m.abonocargo=0 then m.monto else 0 end as 'Cargo', case when m.abonocargo=1 then m.monto else 0 end as 'Abono', " +
        "m.nominativo as 'Nominativo', convert(varchar,m.rut_nominativo) + '-' + m.dv_nominativo as 'Rut Nominativo', r.nombre as 'Razón Social', b.nombre as 'Banco' " +
        "from movimiento m, cuenta c, razon_social r, banco b where m.numero_cuenta=c.numero_cuenta and c.cod_banco=b.cod_banco and c.cod_razon=r.cod_razon " +
        "and m.nulo=0 and m.cartola is null and c.nombre_fantasia='"+BD_Sql.Escapar(nombre_cuenta)+"'"+filtro+" order by m.fecha_documento desc, m.numero_documento", "movimiento,cuenta,razon_social,banco");
        }

        //BOTONES DE SALDO
        public DataSet getDetalleSaldoChequera(string nombre_cuenta)
        {
            // The Detalle/Saldo pairs below share one rule: a null account name leaves out the
            // account filter, so all accounts are covered.
            String filtro = "";
            if (nombre_cuenta != null)
                filtro = " and c.nombre_fantasia='" + BD_Sql.Escapar(nombre_cuenta) + "'";
            // Detail for the checkbook balance: every non-annulled movement, whatever its date or
            // statement. The owner join is added here because getDetalleSaldo leaves it out.
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DS(getDetalleSaldo() + " and c.cod_razon=r.cod_razon and m.nulo=0"+filtro+" order by m.fecha_documento desc", "movimiento,cuenta,razon_social,banco");
        }

        public String getSaldoChequera(string nombre_cuenta)
        {
            String filtro = "";
            if (nombre_cuenta != null)
                filtro = " and c.nombre_fantasia='" + BD_Sql.Escapar(nombre_cuenta) + "'";
            // The balance is the sum of credits minus the sum of debits. For example, credits of
            // 1000 and 200 and a debit of 300 give 900. The first value of the one-column result
            // is returned as text.
            return new S_ConsultasGenericas().Consultas_1_Dimension("select  sum((case when m.abonocargo=1 then m.monto else 0 end) - "+
    "(case when m.abonocargo=0 then m.monto else 0 end)) as Saldo from movimiento m, cuenta c, razon_social r, banco b "+
    "where m.numero_cuenta=c.numero_cuenta and c.cod_banco=b.cod_banco and c.cod_razon=r.cod_razon and m.nulo=0" + filtro).ToArray().GetValue(0).ToString();
        }

        public DataSet getDetalleSaldoDisponible(string nombre_cuenta)
        {
            String filtro = "";
            if (nombre_cuenta != null)
                filtro = " and c.nombre_fantasia='" + BD_Sql.Escapar(nombre_cuenta) + "'";
            // The available balance counts only movements dated today or earlier. Postdated checks
            // are left out until their date arrives.
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DS(getDetalleSaldo() + " and c.cod_razon=r.cod_razon and fecha_documento <= getdate() and m.nulo=0"+filtro+" order by m.fecha_documento desc", "movimiento,cuenta,razon_social,banco");
        }

        public String getSaldoDisponible(string nombre_cuenta)
        {
            String filtro = "";
            if (nombre_cuenta != null)
                filtro = " and c.nombre_fantasia='" + BD_Sql.Escapar(nombre_cuenta) + "'";
            // For rows with a document date, the checkbook balance equals this available balance
            // plus getSaldoChequesFecha, since "<= getdate()" and "> getdate()" split every date
            // between them.
            return new S_ConsultasGenericas().Consultas_1_Dimension("select  sum((case when m.abonocargo=1 then m.monto else 0 end) - " +
    "(case when m.abonocargo=0 then m.monto else 0 end)) as Saldo from movimiento m, cuenta c, razon_social r, banco b " +
    "where m.numero_cuenta=c.numero_cuenta and c.cod_banco=b.cod_banco and c.cod_razon=r.cod_razon and fecha_documento <= getdate() and m.nulo=0" + filtro).ToArray().GetValue(0).ToString();
        }

        public DataSet getDetalleSaldoBanco(string nombre_cuenta)
        {
            String filtro = "";
            if (nombre_cuenta != null)
                filtro = " and c.nombre_fantasia='" + BD_Sql.Escapar(nombre_cuenta) + "'";
            // The bank balance adds "cartola is not null" to the available filter, so only
            // movements already matched to a bank statement count.
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DS(getDetalleSaldo() + " and c.cod_razon=r.cod_razon and fecha_documento <= getdate() and m.cartola is not null and m.nulo=0" + filtro + " order by m.fecha_documento desc", "movimiento,cuenta,razon_social,banco");
        }

        public String getSaldoBanco(string nombre_cuenta)
        {
            String filtro = "";
            if (nombre_cuenta != null)
                filtro = " and c.nombre_fantasia='" + BD_Sql.Escapar(nombre_cuenta) + "'";
            // Same sum as getSaldoDisponible, restricted to movements that have a statement.
            return new S_ConsultasGenericas().Consultas_1_Dimension("select  sum((case when m.abonocargo=1 then m.monto else 0 end) - " +
    "(case when m.abonocargo=0 then m.monto else 0 end)) as Saldo from movimiento m, cuenta c, razon_social r, banco b " +
    "where m.numero_cuenta=c.numero_cuenta and c.cod_banco=b.cod_banco and c.cod_razon=r.cod_razon "+
        "and fecha_documento <= getdate() and m.cartola is not null and m.nulo=0" + filtro).ToArray().GetValue(0).ToString();
        }

        /// <summary>
        /// Detail for one statement of one account. Here the account name is required, since it is
        /// always compared.
        /// </summary>
        public DataSet getDetalleSaldoCartola(string nombre_cuenta, String cartola)
        {
            String filtro = "";
            // An empty statement value means any statement. Anything else matches that one
            // statement exactly.
            if(!cartola.Equals(""))
                filtro=" and m.cartola ='"+BD_Sql.Escapar(cartola)+"'";
            else
                filtro = " and m.cartola is not null ";
            // A null account name turns into an empty string during concatenation, so the
            // comparison becomes nombre_fantasia='' rather than being dropped.
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DS(getDetalleSaldo() + " and c.cod_razon=r.cod_razon and c.nombre_fantasia='"+BD_Sql.Escapar(nombre_cuenta)+"'" + filtro + " and m.nulo=0 order by m.fecha_documento desc", "movimiento,cuenta,razon_social,banco");
        }

        public String getSaldoCartola(string nombre_cuenta, String cartola)
        {
            String filtro = "";
            if (!cartola.Equals(""))
                filtro = " and m.cartola ='" + BD_Sql.Escapar(cartola) + "'";
            else
                filtro = " and m.cartola is not null ";
            // Sums credits minus debits under the same statement rule as getDetalleSaldoCartola.
            return new S_ConsultasGenericas().Consultas_1_Dimension("select  sum((case when m.abonocargo=1 then m.monto else 0 end) - " +
    "(case when m.abonocargo=0 then m.monto else 0 end)) as Saldo from movimiento m, cuenta c, razon_social r, banco b " +
    "where m.numero_cuenta=c.numero_cuenta and c.cod_banco=b.cod_banco and c.cod_razon=r.cod_razon " +
        "and c.nombre_fantasia='" + BD_Sql.Escapar(nombre_cuenta) + "'" + filtro + " and m.nulo=0 ").ToArray().GetValue(0).ToString();
        }

        /// <summary>
        /// Shared start of the detail queries. It joins movement to account and account to bank
        /// only, and ends inside the where clause.
        /// </summary>
        private string getDetalleSaldo()
        {
            // Callers must append " and c.cod_razon=r.cod_razon" themselves. Otherwise
            // razon_social is joined to every row, and rows repeat once per owner.
            return "select  m.Cartola, m.numero_documento as 'Número Documento', m.fecha_documento as 'Fecha Documento', "+
        "case when m.abonocargo=0 then m.monto else 0 end as 'Cargo', case when m.abonocargo=1 then m.monto else 0 end as 'Abono', "+
        "m.nominativo as 'Nominativo', convert(varchar,m.rut_nominativo) + '-' + m.dv_nominativo as 'Rut Nominativo', " +
        "m.clasificacion as 'Clasificación', m.observacion as 'Observación', r.nombre as 'Razón Social', b.nombre as 'Banco', " +
        "m.numero_cuenta as 'Número Cuenta' from movimiento m, cuenta c, razon_social r, banco b "+
        "where m.numero_cuenta=c.numero_cuenta and c.cod_banco=b.cod_banco";
 
        }

        //*********** CARTOLA
        public ArrayList getCartolas(string nombre_cuenta)
        {
            // Grouping on cartola gives each statement of the account once, newest value first.
            // Annulled movements and ones with no statement are left out.
            return new S_ConsultasGenericas().Consultas_1_Dimension("select cartola from movimiento m, cuenta c where m.numero_cuenta=c.numero_cuenta "+
                "and c.nombre_fantasia='"+BD_Sql.Escapar(nombre_cuenta)+"' and cartola is not null and nulo=0 group by cartola order by cartola desc");
        }

        /// <summary>
        /// Assigns statements to several movements in one round trip. dt must have the columns
        /// DGVNumeroCuenta, DGVNumeroDocumento, DGVFechaDocumento and DGVCartola.
        /// </summary>
        public void setCartola(DataTable dt)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = S_ConexionBD.getConexion();
                myConnection.Open();
                SqlCommand myCommand = new SqlCommand();
                myCommand.Connection = myConnection;
                // One exec per row, each with its own numbered parameters. For example, two rows
                // give " exec dbo.setCartola @cuenta0,@documento0,@fecha0,@cartola0; exec
                // dbo.setCartola @cuenta1,...;".
                String exec = "";
                int i = 0;
                foreach (DataRow row in dt.Rows)
                {
                    exec += " exec dbo.setCartola @cuenta" + i + ",@documento" + i + ",@fecha" + i + ",@cartola" + i + ";";
                    // Every value is sent as text via ToString, including the date, and the server
                    // converts it.
                    myCommand.Parameters.AddWithValue("@cuenta" + i, row["DGVNumeroCuenta"].ToString());
                    myCommand.Parameters.AddWithValue("@documento" + i, row["DGVNumeroDocumento"].ToString());
                    myCommand.Parameters.AddWithValue("@fecha" + i, row["DGVFechaDocumento"].ToString());
                    myCommand.Parameters.AddWithValue("@cartola" + i, row["DGVCartola"].ToString());
                    i++;
                }
                myCommand.CommandText = exec;
                // With no rows the command text stays empty, ExecuteNonQuery throws, and the
                // caller gets the S_Excepcion below. A missing column in dt ends the same way.
                myCommand.ExecuteNonQuery();
            }
            catch
            {
                throw new S_Excepcion("E", "No se puede guardar la cartola");
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }

        //*****************NUEVO BOTON
        public DataSet getTop20Movimientos(string nombre_cuenta)
        {
            String filtro = "";
            if (nombre_cuenta != null)
                filtro = " and c.nombre_fantasia='" + BD_Sql.Escapar(nombre_cuenta) + "'";
            // The 20 most recently entered movements, ordered by fecha_ingreso rather than
            // document date. They include the owner join directly instead of using
            // getDetalleSaldo.
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DS("select top 20  m.Cartola, m.numero_documento as 'Número Documento', m.fecha_documento as 'Fecha Documento', "+
        "case when m.abonocargo=0 then m.monto else 0 end as 'Cargo', case when m.abonocargo=1 then m.monto else 0 end as 'Abono', "+
        "m.nominativo as 'Nominativo', convert(varchar,m.rut_nominativo) + '-' + m.dv_nominativo as 'Rut Nominativo', "+
        "m.clasificacion as 'Clasificación', m.observacion as 'Observación', r.nombre as 'Razón Social', b.nombre as 'Banco', "+
        "m.numero_cuenta as 'Número Cuenta' from movimiento m, cuenta c, razon_social r, banco b "+
        "where m.numero_cuenta=c.numero_cuenta and c.cod_banco=b.cod_banco and c.cod_razon=r.cod_razon and m.nulo=0"+filtro+" order by m.fecha_ingreso desc", "movimiento,cuenta,razon_social,banco");
        }

        public DataSet getDetalleChequesFecha(string nombre_cuenta)
        {
            String filtro = "";
            if (nombre_cuenta != null)
                filtro = " and c.nombre_fantasia='" + BD_Sql.Escapar(nombre_cuenta) + "'";
            // Postdated movements only, with a document date after the current server time.
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DS(getDetalleSaldo() + 
                " and c.cod_razon=r.cod_razon" + filtro + " and m.nulo=0 and m.fecha_documento > getdate() order by m.fecha_documento desc", "movimiento,cuenta,razon_social,banco");
        }

        public String getSaldoChequesFecha(string nombre_cuenta)
        {
            String filtro = "";
            if (nombre_cuenta != null)
                filtro = " and c.nombre_fantasia='" + BD_Sql.Escapar(nombre_cuenta) + "'";
            // The balance of the postdated movements, by the same credits-minus-debits sum.
            return new S_ConsultasGenericas().Consultas_1_Dimension("select  sum((case when m.abonocargo=1 then m.monto else 0 end) - " +
    "(case when m.abonocargo=0 then m.monto else 0 end)) as Saldo from movimiento m, cuenta c, razon_social r, banco b " +
    "where m.numero_cuenta=c.numero_cuenta and c.cod_banco=b.cod_banco and c.cod_razon=r.cod_razon " +filtro+" and m.fecha_documento > getdate() and m.nulo=0 ").ToArray().GetValue(0).ToString();
        }

        /// <summary>
        /// Values a chosen set of movements: the credits-minus-debits total of the rows in
        /// mov_cartolas. Columns 0, 1 and 2 are read by position as account, document number and
        /// document date.
        /// </summary>
        public String getValorizacionCartola(DataTable mov_cartolas)
        {
            // Stays empty unless the query succeeds, so any failure returns "" instead of
            // throwing.
            String valorizacion = "";
            try
            {
                String filas = "";
                // Each row becomes one condition on its account, document and date together, so
                // that only the rows given are valued. For example, two rows give
                // " or (...) or (...)", before the leading " or " is cut off below.
                foreach (DataRow row in mov_cartolas.Rows)
                {
                    filas += " or (m.numero_cuenta='" + BD_Sql.Escapar(row[0].ToString()) + "' and m.numero_documento='" +
                        BD_Sql.Escapar(row[1].ToString()) + "' and m.fecha_documento='" + BD_Sql.Escapar(row[2].ToString()) + "')";
                }
                // With no rows the string is empty and Substring(4) throws. The catch then
                // swallows it, and the method returns an empty string.
                filas = filas.Substring(4);
                // The finished query is written to the console before it runs.
                System.Console.WriteLine("select  sum((case when m.abonocargo=1 then m.monto else 0 end) - " +
    "(case when m.abonocargo=0 then m.monto else 0 end)) as Saldo from movimiento m, cuenta c, razon_social r, banco b " +
    "where m.numero_cuenta=c.numero_cuenta and c.cod_banco=b.cod_banco and c.cod_razon=r.cod_razon " + "and m.nulo=0" +
     " and (" + filas + ")");
                // The per-row conditions are wrapped in parentheses so that their "or" does not
                // loosen the join and the annulled filter.
                valorizacion = new S_ConsultasGenericas().Consultas_1_Dimension("select  sum((case when m.abonocargo=1 then m.monto else 0 end) - " +
    "(case when m.abonocargo=0 then m.monto else 0 end)) as Saldo from movimiento m, cuenta c, razon_social r, banco b " +
    "where m.numero_cuenta=c.numero_cuenta and c.cod_banco=b.cod_banco and c.cod_razon=r.cod_razon " +"and m.nulo=0"+
     " and (" + filas + ")").ToArray().GetValue(0).ToString();
            }
            catch
            {}
            return valorizacion;
        }
    }

    public class BD_RazonSocial
    {
        public DataSet getRazonesSociales()
        {
            // Owners with RUT shown as "rut-dv" and display headers, inactive ones included.
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DS("select cod_razon as 'Código Razón Social',convert(varchar,rut) + '-' + dv as Rut,Nombre,direccion as 'Dirección',Vigente from razon_social", "razon_social");
        }

        //******************* SET ************************
        public void setRazonSocial(Obj_RazonSocial r)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = S_ConexionBD.getConexion();
                myConnection.Open();
                // All six fields go to dbo.setRazonSocial, with empty strings in place of nulls
                // through BD_Sql.Valor.
                SqlCommand myCommand = new SqlCommand("exec dbo.setRazonSocial @cod_razon,@rut,@dv,@nombre,@direccion,@vigente", myConnection);
                myCommand.Parameters.AddWithValue("@cod_razon", BD_Sql.Valor(r.Cod_Razon));
                myCommand.Parameters.AddWithValue("@rut", BD_Sql.Valor(r.Rut_RazonSocial));
                myCommand.Parameters.AddWithValue("@dv", BD_Sql.Valor(r.DV_RazonSocial));
                myCommand.Parameters.AddWithValue("@nombre", BD_Sql.Valor(r.Nombre));
                myCommand.Parameters.AddWithValue("@direccion", BD_Sql.Valor(r.Direccion));
                myCommand.Parameters.AddWithValue("@vigente", BD_Sql.Valor(r.Vigente));
                myCommand.ExecuteNonQuery();
            }
            catch
            {
                // Any failure, including a failed open, is reported with this one message.
                throw new S_Excepcion("E", "No se puede guardar la razón social.");
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }

        public ArrayList getListaRazonesSociales()
        {
            // Names of active owners only, sorted, for selectors.
            return new S_ConsultasGenericas().Consultas_1_Dimension("select nombre from razon_social where vigente=1 order by nombre");
        }
    }

    /// <summary>
    /// Search over the registro table driven by display labels, kept apart from the similar search
    /// in BD_Util.
    /// </summary>
    public class BD_Registro
    {

        public String getNombreFiltro(String nombre)
        {
            // Maps each label in getListaNombresFiltros to its registro column. For example,
            // "Valor Original" gives "r.valor_antiguo". Any other text gives an empty string.
            if (nombre.Equals("Usuario"))
                return "r.usuario";
            else if (nombre.Equals("Nombre Completo"))
                return "r.nombre_completo";
            else if (nombre.Equals("Fecha"))
                return "r.fecha";
            else if (nombre.Equals("Sección Afectada"))
                return "r.seccion";
            else if (nombre.Equals("Acción Realizada"))
                return "r.accion";
            else if (nombre.Equals("Valor Original"))
                return "r.valor_antiguo";
            else if (nombre.Equals("Valor Nuevo"))
                return "r.valor_nuevo";
            else
                return "";
        }

        public ArrayList getListaNombresFiltros()
        {
            // The order here is the order shown in the filter selectors, and each label must match
            // one in getNombreFiltro.
            ArrayList temp = new ArrayList();
            temp.Add("Usuario");
            temp.Add("Nombre Completo");
            temp.Add("Fecha");
            temp.Add("Sección Afectada");
            temp.Add("Acción Realizada");
            temp.Add("Valor Original");
            temp.Add("Valor Nuevo");
            return temp;
        }

        /// <summary>
        /// Same shape as BD_Util.buscarTerritorio, but on registro and returning a DataSet.
        /// </summary>
        public DataSet buscarRegistros(String filtro1, String filtro_valor1, String filtro2, String filtro_valor2, String filtro3, String filtro_valor3)
        {
            //REEMPLAZAR LAS COMILLAS (') POR DOS COMILLAS SIMPLES ('')
            //INGRESAR A LA BD
            filtro1 = filtro1.Replace("'", "''");
            // Quotes are doubled on every input before building the string, as the comment above
            // says.
            filtro2 = filtro2.Replace("'", "''");
            filtro3 = filtro3.Replace("'", "''");
            filtro_valor1 = filtro_valor1.Replace("'", "''");
            filtro_valor2 = filtro_valor2.Replace("'", "''");
            filtro_valor3 = filtro_valor3.Replace("'", "''");
            // "where 1=1" keeps the clause valid when all three filters are empty.
            String sql = " select r.usuario as 'Usuario', r.nombre_completo as 'Nombre Completo', r.fecha as 'Fecha', r.seccion as 'Sección Afectada', r.accion as 'Acción Realizada', r.valor_antiguo as 'Valor Original', r.valor_nuevo as 'Valor Nuevo'  from registro r where 1=1 ";
            
            // The where clause is always open, so each filter is added with " and ", whichever of
            // them are left empty.
            if (!filtro_valor1.Equals(""))
                filtro1 = " and " + getNombreFiltro(filtro1) + " like '%" + filtro_valor1 + "%' ";
            else
                filtro1 = "";
            if (!filtro_valor2.Equals(""))
                filtro2 = " and " + getNombreFiltro(filtro2) + " like '%" + filtro_valor2 + "%' ";
            else
                filtro2 = "";
            if (!filtro_valor3.Equals(""))
                filtro3 = " and " + getNombreFiltro(filtro3) + " like '%" + filtro_valor3 + "%' ";
            else
                filtro3 = "";
            // The newest log entries come first.
            sql += filtro1 + filtro2 + filtro3 + " order by r.fecha desc";
            return new S_ConsultasGenericas().Consultas_2_Dimensiones_DS(sql, "registro");
        }
    }

    /// <summary>
    /// Helpers for putting values into SQL text and command parameters.
    /// </summary>
    internal static class BD_Sql
    {
        //DUPLICA LAS COMILLAS SIMPLES DE UN VALOR DE TEXTO
        public static string Escapar(string valor)
        {
            // Doubles each quote so that a value stays inside its '...' literal. For example, it's
            // becomes it''s. Null stays null.
            return valor == null ? null : valor.Replace("'", "''");
        }

        //DUPLICA LOS CORCHETES DE CIERRE DE UN NOMBRE DE COLUMNA
        public static string EscaparColumna(string columna)
        {
            // Doubles each ] so that a name stays inside its [...] brackets. For example, a]b
            // becomes a]]b. Null stays null.
            return columna == null ? null : columna.Replace("]", "]]");
        }

        //VALOR DE PARAMETRO, TEXTO VACIO EN LUGAR DE NULL
        public static object Valor(object valor)
        {
            // Returns an empty string for null and any other value unchanged, so a null property
            // reaches the procedure as "" rather than as a missing parameter value.
            return valor ?? "";
        }
    }
}
