using System;
using System.Drawing;
using System.Windows.Forms;

namespace Banco
{
    /// <summary>
    /// Maintainer of the banks: the list, and adding or changing one (a new code adds it).
    /// </summary>
    public class G_Banco : Form
    {
        private DataGridView dgvBancos;
        private TextBox txtCodigo, txtNombre, txtWeb;
        private CheckBox chkVigente;

        public G_Banco()
        {
            InitializeComponent();
            Cargar();
        }

        private void InitializeComponent()
        {
            Text = "Bancos";
            ClientSize = new Size(780, 420);
            txtCodigo = new TextBox { Width = 60 };
            txtNombre = new TextBox { Width = 180 };
            txtWeb = new TextBox { Width = 180 };
            chkVigente = new CheckBox { Text = "Vigente", Checked = true, AutoSize = true };
            G_Principal.Panel(this, 5, G_Principal.Etiqueta("Código"), txtCodigo, G_Principal.Etiqueta("Nombre"), txtNombre,
                G_Principal.Etiqueta("Sitio web"), txtWeb, chkVigente, G_Principal.Boton("Guardar", Guardar));
            dgvBancos = G_Principal.Grilla(this, 40, 375);
            dgvBancos.SelectionChanged += (s, e) =>
            {
                if (dgvBancos.CurrentRow == null) return;
                DataGridViewCellCollection celdas = dgvBancos.CurrentRow.Cells;
                txtCodigo.Text = celdas[0].Value.ToString();
                txtNombre.Text = celdas[1].Value.ToString();
                txtWeb.Text = celdas[2].Value.ToString();
                chkVigente.Checked = celdas[3].Value is bool && (bool)celdas[3].Value;
            };
        }

        private void Cargar()
        {
            G_Principal.Mostrar(dgvBancos, new BD_Banco().getBancos());
        }

        private void Guardar(object sender, EventArgs e)
        {
            try
            {
                Obj_Banco banco = new Obj_Banco();
                banco.Cod_Banco = txtCodigo.Text;
                banco.Nombre = txtNombre.Text;
                banco.Web = txtWeb.Text;
                banco.Vigente = chkVigente.Checked;
                new BD_Banco().setBanco(banco);
                Cargar();
            }
            catch (S_Excepcion) { }
        }
    }
}
