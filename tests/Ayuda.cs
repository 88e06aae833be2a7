using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Banco.Tests
{
    /// <summary>
    /// What the tests share: the login of the tests through the SQL Server stand-in (see the
    /// README), and a watcher that closes the message boxes a test provokes, keeping their texts,
    /// and hands any other form that opens to the test that waits for it.
    /// </summary>
    public static class Ayuda
    {
        public const string Servidor = "localhost", BaseDatos = "banco_pruebas", Usuario = "tester", Contrasena = "Clave.2026";
        // Keys of this run, so that a run never meets the rows of an earlier one.
        public static readonly string Id = (DateTime.Now.Ticks / 10000 % 30000).ToString();
        private static readonly List<string> mensajes = new List<string>();
        private static readonly Dictionary<Type, Action<Form>> alAbrir = new Dictionary<Type, Action<Form>>();
        private static readonly HashSet<Form> vistos = new HashSet<Form>();

        static Ayuda()
        {
            new Thread(Vigilar) { IsBackground = true }.Start();
        }

        public static void Conectar(string usuario = Usuario, string contrasena = Contrasena)
        {
            // The program runs in es-CL (Program.Main): dates travel as dd-mm-yyyy text.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-CL", false);
            S_ConexionBD.Desconectar();
            Obj_Conectar con = new Obj_Conectar();
            con.Servidor = Servidor;
            con.Base_Datos = BaseDatos;
            con.Nombre_Usuario = usuario;
            con.Contrasena = contrasena;
            new BD_Conectar().Conectar(con);
        }

        /// <summary>Runs SQL of the test's own setup, with @p0, @p1... bound to valores.</summary>
        public static void Ejecutar(string sql, params object[] valores)
        {
            SqlConnection con = S_ConexionBD.getConexion();
            con.Open();
            try
            {
                SqlCommand cmd = new SqlCommand(sql, con);
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                cmd.ExecuteNonQuery();
            }
            finally { con.Close(); }
        }

        /// <summary>Runs accion and returns the texts of the message boxes it showed.</summary>
        public static List<string> Mensajes(Action accion)
        {
            lock (mensajes) mensajes.Clear();
            try { accion(); } catch (S_Excepcion) { }
            Thread.Sleep(200);
            lock (mensajes) return mensajes.ToList();
        }

        /// <summary>accion runs on its own thread for each form of type T that opens.</summary>
        public static void AlAbrir<T>(Action<T> accion) where T : Form
        {
            lock (alAbrir) alAbrir[typeof(T)] = f => accion((T)f);
        }

        public static object Campo(object objeto, string nombre)
        {
            return objeto.GetType().GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(objeto);
        }

        public static object Llamar(object objeto, string metodo, params object[] argumentos)
        {
            return objeto.GetType().GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(objeto, argumentos);
        }

        private static void Vigilar()
        {
            while (true)
            {
                Thread.Sleep(50);
                Form[] forms;
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); } catch { continue; }
                foreach (Form f in forms)
                {
                    if (!f.IsHandleCreated || !vistos.Add(f)) continue;
                    Action<Form> accion;
                    if (f.GetType().Name.Equals("MessageBoxForm"))
                    {
                        lock (mensajes) mensajes.Add((string)Campo(f, "msgbox_text"));
                        f.BeginInvoke(new Action(f.Close));
                    }
                    else
                        lock (alAbrir)
                            if (alAbrir.TryGetValue(f.GetType(), out accion)) new Thread(() => accion(f)).Start();
                }
            }
        }
    }
}

namespace Banco.Tests
{
    /// <summary>
    /// The rows the tests work on, made once a run through the maintainers' own calls: a
    /// bank, a company, an account for each group of tests and a classification.
    /// </summary>
    public static class Datos
    {
        public static readonly string Banco = "Banco " + Ayuda.Id, RazonSocial = "Empresa " + Ayuda.Id, Clasificacion = "Clase " + Ayuda.Id;
        private static readonly Dictionary<string, Obj_Cuenta> cuentas = new Dictionary<string, Obj_Cuenta>();

        public static Obj_Cuenta Cuenta(string letra)
        {
            Ayuda.Conectar();
            if (cuentas.ContainsKey(letra)) return cuentas[letra];
            if (cuentas.Count == 0)
            {
                Obj_Banco banco = new Obj_Banco();
                banco.Cod_Banco = Ayuda.Id;
                banco.Nombre = Banco;
                banco.Web = "";
                banco.Vigente = true;
                new BD_Banco().setBanco(banco);
                Obj_RazonSocial razon = new Obj_RazonSocial();
                razon.Cod_Razon = Ayuda.Id;
                razon.Rut_RazonSocial = "76543210";
                razon.DV_RazonSocial = "3";
                razon.Nombre = RazonSocial;
                razon.Direccion = "";
                razon.Vigente = true;
                new BD_RazonSocial().setRazonSocial(razon);
                Obj_Movimiento clase = new Obj_Movimiento();
                clase.Clasificacion = Clasificacion;
                new BD_Movimiento().setClasificacion(clase, "agregar");
            }
            Obj_Cuenta cuenta = new Obj_Cuenta();
            cuenta.Numero_Cuenta = letra + "-" + Ayuda.Id;
            cuenta.Nombre_Fantasia = "Cuenta " + letra + " " + Ayuda.Id;
            cuenta.Vigente = true;
            Obj_Banco b = new Obj_Banco();
            b.Nombre = Banco;
            Obj_RazonSocial r = new Obj_RazonSocial();
            r.Nombre = RazonSocial;
            new BD_Cuenta().setCuenta(cuenta, b, r);
            return cuentas[letra] = cuenta;
        }

        /// <summary>Enters a movement as the movement screen does, with option "agregar".</summary>
        public static Obj_Movimiento Movimiento(Obj_Cuenta cuenta, string documento, int dias, int monto, bool abono, string cartola = "", bool nulo = false, string factura = "")
        {
            Obj_Movimiento m = new Obj_Movimiento();
            m.NumeroDocumento = documento;
            m.FechaDocumento = DateTime.Today.AddDays(dias);
            m.Clasificacion = Clasificacion;
            m.TipoDocumento = "Cheque";
            m.Nominativo = "Pagado " + documento;
            m.RutNominativo = "12345678-5";
            m.Monto = monto.ToString();
            m.Abono = abono;
            m.Factura = factura;
            m.Observacion = "";
            m.Cartola = cartola;
            m.Nulo = nulo;
            new BD_Movimiento().setMovimiento(m, cuenta, "agregar");
            return m;
        }
    }
}
