/*
 * Drives the program's start and the main window's login through reflection on private fields and
 * handlers, while Ayuda's watcher reacts to forms as they open and collects the texts of message
 * boxes. Logins and accounts carry Ayuda.Id, so each run creates its own roles and rows. The
 * private Conectar helper fills the window's text boxes and calls its Conectar handler directly.
 * Paneles reads the visibility of two panels, and Escribir submits a password on the change form's
 * own thread. The assembly attribute in Ayuda turns off parallel runs, which matters because every
 * test shares the static connection, the settings and the watcher's handlers.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Banco.Properties;
using Xunit;

namespace Banco.Tests
{
    /// <summary>The start, connecting, the forced password change, the access levels.</summary>
    public class InicioConexionTests
    {
        /// <summary>
        /// Main runs on its own STA thread, which WinForms requires; the AlAbrir handlers run on
        /// threads started by the watcher, so splash and principal are written there and read only
        /// after Join.
        /// </summary>
        [Fact]
        public void Inicio_MuestraElSplashAlMenos2500msYLuegoLaVentanaPrincipalQueLoCierra()
        {
            SplashForm splash = null;
            DateTime inicio = DateTime.Now, principal = DateTime.MinValue;
            // Starts as a non-null marker, so the final Assert.Null passes only if the handler
            // actually read Program's field and found it null.
            object splashAbierto = "sin ver";
            Ayuda.AlAbrir<SplashForm>(f => splash = f);
            // Takes the time the main window appears, waits one second, reads Program's static
            // splash field, then closes the window through BeginInvoke on its own thread so that
            // Main can return.
            Ayuda.AlAbrir<G_Principal>(f =>
            {
                principal = DateTime.Now;
                Thread.Sleep(1000);
                splashAbierto = typeof(Program).GetField("splash", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                f.BeginInvoke(new Action(f.Close));
            });
            Thread main = new Thread(() => typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            main.SetApartmentState(ApartmentState.STA);
            main.Start();
            // The 30-second limit makes the test fail instead of hanging if Main never returns,
            // for instance when the main window is never closed.
            Assert.True(main.Join(30000));
            Assert.NotNull(splash);
            Assert.NotNull(splash.BackgroundImage);
            // The gap is measured from before the thread starts, so it also includes Main's
            // start-up before the splash appears.
            Assert.True((principal - inicio).TotalMilliseconds >= 2500);
            Assert.Null(splashAbierto);
        }

        [Fact]
        public void VentanaPrincipal_ConectaConInternetRecordandoLosDatos_OfreceLasCuentasNuevasYDesconecta()
        {
            // Datos.Cuenta connects and, on its first call in a run, also creates the bank,
            // company and classification, so account "P" exists before the window loads its lists.
            string elegida = Datos.Cuenta("P").Nombre_Fantasia;
            S_ConexionBD.Desconectar(); // as at the program's start
            G_Principal ventana = new G_Principal();
            ventana.Show();
            Conectar(ventana, Ayuda.Usuario, Ayuda.Contrasena, true);
            Assert.Equal(Ayuda.Usuario, S_NivelAcceso.Nombre_Usuario);
            // With Internet checked, the expected data source carries a named instance and port
            // 1433, while the saved settings keep the plain name typed into txtServidor.
            Assert.Equal("localhost\\SQLEXPRESS,1433", new System.Data.SqlClient.SqlConnectionStringBuilder(S_ConexionBD.getConexion().ConnectionString).DataSource);
            Assert.Equal(new object[] { "localhost", Ayuda.BaseDatos, true }, new object[] { Settings.Default.server, Settings.Default.baseDatos, Settings.Default.Internet });
            // An account added in a maintainer is offered when it closes; the bank and account chosen stay.
            ComboBox banco = (ComboBox)Ayuda.Campo(ventana, "cmbBanco"), cuenta = (ComboBox)Ayuda.Campo(ventana, "cmbCuenta");
            banco.SelectedItem = Datos.Banco;
            cuenta.SelectedItem = elegida;
            // Account Q is created after the window has filled cmbCuenta, so it can appear there
            // only if the window reloads its lists when the G_Cuenta maintainer closes.
            string nueva = Datos.Cuenta("Q").Nombre_Fantasia;
            // The handler closes the maintainer as soon as the watcher sees it, posting Close to
            // the form's own thread.
            Ayuda.AlAbrir<G_Cuenta>(f => f.BeginInvoke(new Action(f.Close)));
            Ayuda.Llamar(ventana, "Abrir", new G_Cuenta());
            Assert.Contains(nueva, cuenta.Items.Cast<string>());
            Assert.Equal(new[] { Datos.Banco, elegida }, new[] { banco.Text, cuenta.Text });
            ((Button)Ayuda.Campo(ventana, "btnDesconectar")).PerformClick();
            Assert.Null(S_NivelAcceso.Nombre_Usuario);
            Assert.Null(S_ConexionBD.getConexion());
            ventana.Close();
            // Settings.Default is shared by every test in the process, so the Internet flag this
            // test turned on is cleared.
            Settings.Default.Internet = false;
        }

        [Fact]
        public void Conectar_ConContrasenaErrada_MuestraElMensajeDelProgramaYNoQuedaConectado()
        {
            // Mensajes swallows S_Excepcion, so the failed login shows up only through this text
            // and through the null user and connection checked below.
            Assert.Equal(new[] { "Error al conectar, verifique su nombre de usuario y contraseña" },
                Ayuda.Mensajes(() => Ayuda.Conectar(Ayuda.Usuario, "Errada.2026")));
            Assert.Null(S_NivelAcceso.Nombre_Usuario);
            Assert.Null(S_ConexionBD.getConexion());
        }

        [Fact]
        public void LoginMarcado_AbreElCambioDeContrasena_RechazaLaSimpleYConectaConLaNueva()
        {
            string login = "cambio" + Ayuda.Id;
            Ayuda.Conectar();
            Ayuda.Ejecutar("create role " + login + " login password 'Inicial.2026'");
            // Listing the new login in debe_cambiar_contrasena is what makes connecting with it
            // open G_CambiaPassword.
            Ayuda.Ejecutar("insert into dbo.debe_cambiar_contrasena values (@p0)", login);
            // First submits "corta1" and waits 1.5 s so that its rejection box is shown and
            // closed, then submits "Nueva.2026"; the two messages are therefore expected in that
            // order.
            Ayuda.AlAbrir<G_CambiaPassword>(f =>
            {
                Escribir(f, "corta1");
                Thread.Sleep(1500);
                Escribir(f, "Nueva.2026");
            });
            var mensajes = Ayuda.Mensajes(() => Ayuda.Conectar(login, "Inicial.2026"));
            Assert.StartsWith("La contraseña es muy simple", mensajes[0]);
            Assert.Equal("Contraseña cambiada, conéctese con la nueva contraseña", mensajes[1]);
            // Even after the change succeeds, the first login leaves no one connected; only the
            // second Conectar, with the new password, logs in.
            Assert.Null(S_NivelAcceso.Nombre_Usuario);
            Ayuda.Conectar(login, "Nueva.2026");
            Assert.Equal(login, S_NivelAcceso.Nombre_Usuario);
        }

        [Fact]
        public void NivelesDeAcceso_DecidenLoQueOfreceLaVentanaPrincipal_YSeRegistraLaVersion()
        {
            string jefe = "jefe" + Ayuda.Id, ajeno = "ajeno" + Ayuda.Id;
            Ayuda.Conectar();
            // Both roles can log in, but only jefe gets a row in dbo.usuario (jefe true,
            // administrador false), which is what decides the panels and the refusal below.
            Ayuda.Ejecutar("create role " + jefe + " login password 'Jefe.20260'; create role " + ajeno + " login password 'Ajeno.2026'");
            Ayuda.Ejecutar("insert into dbo.usuario (nombre_usuario, nombre_completo, administrador, jefe) values (@p0, 'Jefe', false, true)", jefe);
            G_Principal ventana = new G_Principal();
            ventana.Show();
            Conectar(ventana, Ayuda.Usuario, Ayuda.Contrasena, false);
            Assert.Equal(new[] { true, true }, Paneles(ventana));
            // Connecting writes the program's assembly version into the user's row, here read back
            // for tester.
            Assert.Equal(typeof(G_Principal).Assembly.GetName().Version.ToString(),
                new S_ConsultasGenericas().Consultas_1_Dimension("select version from usuario where nombre_usuario='tester'")[0]);
            ((Button)Ayuda.Campo(ventana, "btnDesconectar")).PerformClick();
            Conectar(ventana, jefe, "Jefe.20260", false);
            Assert.Equal(new[] { false, true }, Paneles(ventana));
            ((Button)Ayuda.Campo(ventana, "btnDesconectar")).PerformClick();
            // ajeno reaches the server, but having no usuario row it is refused with a message and
            // is not left connected.
            Assert.Equal(new[] { "El usuario " + ajeno + " no está registrado en el sistema" },
                Ayuda.Mensajes(() => Conectar(ventana, ajeno, "Ajeno.2026", false)));
            Assert.Null(S_NivelAcceso.Nombre_Usuario);
            ventana.Close();
        }

        /// <summary>
        /// Calls the private handler with a null sender; DoEvents then handles any messages the
        /// connection queued on the calling thread.
        /// </summary>
        private static void Conectar(G_Principal ventana, string usuario, string contrasena, bool internet)
        {
            ((TextBox)Ayuda.Campo(ventana, "txtServidor")).Text = "localhost";
            ((TextBox)Ayuda.Campo(ventana, "txtBaseDatos")).Text = Ayuda.BaseDatos;
            ((TextBox)Ayuda.Campo(ventana, "txtUsuario")).Text = usuario;
            ((TextBox)Ayuda.Campo(ventana, "txtContrasena")).Text = contrasena;
            ((CheckBox)Ayuda.Campo(ventana, "chkInternet")).Checked = internet;
            Ayuda.Llamar(ventana, "Conectar", null, EventArgs.Empty);
            Application.DoEvents();
        }

        /// <summary>
        /// Returns [pnlAdministrador, pnlRegistro] visibility; Visible reads false while the form
        /// is not shown, which is why the tests call Show first.
        /// </summary>
        private static bool[] Paneles(G_Principal ventana)
        {
            return new[] { ((Control)Ayuda.Campo(ventana, "pnlAdministrador")).Visible, ((Control)Ayuda.Campo(ventana, "pnlRegistro")).Visible };
        }

        /// <summary>
        /// Called from a handler thread, so the text boxes and the private Cambiar handler are
        /// reached through BeginInvoke, which returns without waiting; the callers' sleeps cover
        /// that delay.
        /// </summary>
        private static void Escribir(G_CambiaPassword f, string contrasena)
        {
            f.BeginInvoke(new Action(() =>
            {
                ((TextBox)Ayuda.Campo(f, "txtNueva")).Text = contrasena;
                ((TextBox)Ayuda.Campo(f, "txtRepetir")).Text = contrasena;
                Ayuda.Llamar(f, "Cambiar", null, EventArgs.Empty);
            }));
        }
    }
}
