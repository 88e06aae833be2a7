using System;
using System.Drawing;
using System.Windows.Forms;

namespace Banco
{
    /// <summary>
    /// Opened when the login must change its password (error 18488). Whatever happens, the login
    /// is disconnected on closing, so the user connects again with the new password.
    /// </summary>
    public class G_CambiaPassword : Form
    {
        private readonly string con_str;
        private TextBox txtNueva, txtRepetir;

        public G_CambiaPassword(string con_str)
        {
            this.con_str = con_str;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Text = "Cambiar contraseña";
            ClientSize = new Size(330, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            txtNueva = new TextBox { Location = new Point(150, 15), Width = 160, UseSystemPasswordChar = true };
            txtRepetir = new TextBox { Location = new Point(150, 45), Width = 160, UseSystemPasswordChar = true };
            Button btnCambiar = new Button { Text = "Cambiar", Location = new Point(150, 85), Width = 100 };
            btnCambiar.Click += Cambiar;
            AcceptButton = btnCambiar;
            Controls.AddRange(new Control[] {
                new Label { Text = "Nueva contraseña", Location = new Point(10, 18), AutoSize = true }, txtNueva,
                new Label { Text = "Repita la contraseña", Location = new Point(10, 48), AutoSize = true }, txtRepetir, btnCambiar });
            FormClosed += (s, e) => S_ConexionBD.Desconectar();
        }

        private void Cambiar(object sender, EventArgs e)
        {
            try
            {
                if (!txtNueva.Text.Equals(txtRepetir.Text))
                    throw new S_Excepcion("E", "Las contraseñas no coinciden");
                Obj_Usuario nueva = new Obj_Usuario();
                nueva.Contrasena = txtNueva.Text;
                new BD_Usuario().setCambiaContrasena(con_str, nueva);
                new S_Excepcion("I", "Contraseña cambiada, conéctese con la nueva contraseña");
                Close();
            }
            catch (S_Excepcion) { }
        }
    }
}
