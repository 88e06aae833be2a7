/*
 * Shows every company in a grid and edits one through the boxes above it. Selecting a row copies
 * its cells into the boxes, and the RUT cell is split at its hyphen into number and check digit
 * (with no hyphen, the check digit box is left empty). Guardar then builds an Obj_RazonSocial from
 * the boxes, calls Validar_Rut, saves it and reloads the grid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Banco
{
    /// <summary>
    /// Maintainer of the companies (razón social): the list, and adding or changing one with its
    /// RUT checked before it is saved.
    /// </summary>
    public class G_RazonSocial : Form
    {
        private DataGridView dgvRazones;
        private TextBox txtCodigo, txtRut, txtDV, txtNombre, txtDireccion;
        private CheckBox chkVigente;

        public G_RazonSocial()
        {
            InitializeComponent();
            G_Principal.Mostrar(dgvRazones, new BD_RazonSocial().getRazonesSociales());
        }

        private void InitializeComponent()
        {
            Text = "Razones Sociales";
            ClientSize = new Size(920, 420);
            txtCodigo = new TextBox { Width = 50 };
            txtRut = new TextBox { Width = 80 };
            txtDV = new TextBox { Width = 20, MaxLength = 1 };
            txtNombre = new TextBox { Width = 180 };
            txtDireccion = new TextBox { Width = 180 };
            chkVigente = new CheckBox { Text = "Vigente", Checked = true, AutoSize = true };
            G_Principal.Panel(this, 5, G_Principal.Etiqueta("Código"), txtCodigo, G_Principal.Etiqueta("Rut"), txtRut, G_Principal.Etiqueta("-"), txtDV,
                G_Principal.Etiqueta("Nombre"), txtNombre, G_Principal.Etiqueta("Dirección"), txtDireccion, chkVigente, G_Principal.Boton("Guardar", Guardar));
            dgvRazones = G_Principal.Grilla(this, 40, 375);
            dgvRazones.SelectionChanged += (s, e) =>
            {
                if (dgvRazones.CurrentRow == null) return;
                DataGridViewCellCollection celdas = dgvRazones.CurrentRow.Cells;
                string[] rut = celdas[1].Value.ToString().Split('-');
                txtCodigo.Text = celdas[0].Value.ToString();
                txtRut.Text = rut[0];
                txtDV.Text = rut.Length > 1 ? rut[1] : "";
                txtNombre.Text = celdas[2].Value.ToString();
                txtDireccion.Text = celdas[3].Value.ToString();
                chkVigente.Checked = celdas[4].Value is bool && (bool)celdas[4].Value;
            };
        }

        private void Guardar(object sender, EventArgs e)
        {
            // An S_Excepcion raised anywhere in this block ends Guardar without saving or
            // reloading, and nothing further is shown here.
            try
            {
                Obj_RazonSocial razon = new Obj_RazonSocial();
                razon.Cod_Razon = txtCodigo.Text;
                razon.Rut_RazonSocial = txtRut.Text;
                razon.DV_RazonSocial = txtDV.Text;
                razon.Validar_Rut();
                razon.Nombre = txtNombre.Text;
                razon.Direccion = txtDireccion.Text;
                razon.Vigente = chkVigente.Checked;
                new BD_RazonSocial().setRazonSocial(razon);
                G_Principal.Mostrar(dgvRazones, new BD_RazonSocial().getRazonesSociales());
            }
            catch (S_Excepcion) { }
        }
    }
}
