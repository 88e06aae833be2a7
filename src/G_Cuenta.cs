using System;
using System.Drawing;
using System.Windows.Forms;

namespace Banco
{
    /// <summary>
    /// Maintainer of the bank accounts: the list, and adding or changing one with its bank and
    /// company chosen by name.
    /// </summary>
    public class G_Cuenta : Form
    {
        private DataGridView dgvCuentas;
        private TextBox txtNumero, txtNombreFantasia;
        private ComboBox cmbBanco, cmbRazonSocial;
        private CheckBox chkVigente;

        public G_Cuenta()
        {
            InitializeComponent();
            cmbBanco.Items.AddRange(new BD_Banco().getListaNombresBancos().ToArray());
            cmbRazonSocial.Items.AddRange(new BD_RazonSocial().getListaRazonesSociales().ToArray());
            G_Principal.Mostrar(dgvCuentas, new BD_Cuenta().getCuentas());
        }

        private void InitializeComponent()
        {
            Text = "Cuentas";
            ClientSize = new Size(1000, 420);
            txtNumero = new TextBox { Width = 110 };
            txtNombreFantasia = new TextBox { Width = 140 };
            cmbBanco = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
            cmbRazonSocial = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
            chkVigente = new CheckBox { Text = "Vigente", Checked = true, AutoSize = true };
            G_Principal.Panel(this, 5, G_Principal.Etiqueta("Número"), txtNumero, G_Principal.Etiqueta("Banco"), cmbBanco,
                G_Principal.Etiqueta("Propietario"), cmbRazonSocial, G_Principal.Etiqueta("Nombre fantasía"), txtNombreFantasia, chkVigente,
                G_Principal.Boton("Guardar", Guardar));
            dgvCuentas = G_Principal.Grilla(this, 40, 375);
            dgvCuentas.SelectionChanged += (s, e) =>
            {
                if (dgvCuentas.CurrentRow == null) return;
                DataGridViewCellCollection celdas = dgvCuentas.CurrentRow.Cells;
                txtNumero.Text = celdas[0].Value.ToString();
                cmbBanco.SelectedItem = celdas[1].Value.ToString();
                cmbRazonSocial.SelectedItem = celdas[2].Value.ToString();
                txtNombreFantasia.Text = celdas[3].Value.ToString();
                chkVigente.Checked = celdas[4].Value is bool && (bool)celdas[4].Value;
            };
        }

        private void Guardar(object sender, EventArgs e)
        {
            try
            {
                Obj_Cuenta cuenta = new Obj_Cuenta();
                cuenta.Numero_Cuenta = txtNumero.Text;
                cuenta.Nombre_Fantasia = txtNombreFantasia.Text;
                cuenta.Vigente = chkVigente.Checked;
                Obj_Banco banco = new Obj_Banco();
                banco.Nombre = cmbBanco.Text;
                Obj_RazonSocial razon = new Obj_RazonSocial();
                razon.Nombre = cmbRazonSocial.Text;
                new BD_Cuenta().setCuenta(cuenta, banco, razon);
                G_Principal.Mostrar(dgvCuentas, new BD_Cuenta().getCuentas());
            }
            catch (S_Excepcion) { }
        }
    }
}
