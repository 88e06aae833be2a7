using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Banco
{
    /// <summary>
    /// Reconciles the movements of one account with its bank statements (cartolas): the pending
    /// movements get the number of their cartola, are valued and saved; the account's cartolas show
    /// their total and detail.
    /// </summary>
    public class G_Cartola : Form
    {
        private const string TODAS = "(Todas)";
        private readonly string nombre_cuenta;
        private TextBox txtDocumento;
        private DataGridView dgvPendientes, dgvDetalle;
        private Label lblValorizacion, lblTotal;
        private ComboBox cmbCartola;

        public G_Cartola(string nombre_cuenta)
        {
            this.nombre_cuenta = nombre_cuenta;
            InitializeComponent();
            Cargar();
        }

        private void InitializeComponent()
        {
            Text = "Cartola - " + nombre_cuenta;
            ClientSize = new Size(900, 560);
            txtDocumento = new TextBox { Width = 100 };
            lblValorizacion = G_Principal.Etiqueta("");
            G_Principal.Panel(this, 5, G_Principal.Etiqueta("Documento"), txtDocumento, G_Principal.Boton("Buscar", (s, e) => Cargar()),
                G_Principal.Boton("Valorizar", (s, e) => lblValorizacion.Text = new BD_Movimiento().getValorizacionCartola(Marcados())),
                lblValorizacion, G_Principal.Boton("Guardar", Guardar));
            dgvPendientes = G_Principal.Grilla(this, 40, 250);
            dgvPendientes.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            dgvPendientes.ReadOnly = false;
            dgvPendientes.AutoGenerateColumns = false;
            // The names of these columns are the ones setCartola reads.
            foreach (string[] columna in new string[][] { new[] { "DGVNumeroCuenta", "Número Cuenta" }, new[] { "DGVNumeroDocumento", "Número Documento" },
                new[] { "DGVFechaDocumento", "Fecha Documento" }, new[] { "DGVCargo", "Cargo" }, new[] { "DGVAbono", "Abono" },
                new[] { "DGVNominativo", "Nominativo" }, new[] { "DGVCartola", "Cartola" } })
                dgvPendientes.Columns.Add(new DataGridViewTextBoxColumn { Name = columna[0], HeaderText = columna[1], DataPropertyName = columna[1],
                    ReadOnly = !columna[0].Equals("DGVCartola") });
            cmbCartola = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
            cmbCartola.SelectedIndexChanged += (s, e) => MostrarCartola();
            lblTotal = G_Principal.Etiqueta("");
            G_Principal.Panel(this, 295, G_Principal.Etiqueta("Cartola"), cmbCartola, G_Principal.Etiqueta("Total"), lblTotal);
            dgvDetalle = G_Principal.Grilla(this, 330, 225);
        }

        private void Cargar()
        {
            DataSet ds = new BD_Movimiento().getMovimientosSinCartola(nombre_cuenta, txtDocumento.Text.Equals("") ? null : txtDocumento.Text);
            if (ds.Tables.Count > 0) ds.Tables[0].Columns.Add("Cartola");
            G_Principal.Mostrar(dgvPendientes, ds);
            cmbCartola.Items.Clear();
            cmbCartola.Items.Add(TODAS);
            cmbCartola.Items.AddRange(new BD_Movimiento().getCartolas(nombre_cuenta).ToArray());
            cmbCartola.SelectedIndex = 0;
        }

        // The rows that were given a cartola, in the columns (and order) that getValorizacionCartola
        // and setCartola read.
        private DataTable Marcados()
        {
            dgvPendientes.EndEdit();
            DataTable marcados = new DataTable();
            foreach (string columna in new[] { "DGVNumeroCuenta", "DGVNumeroDocumento", "DGVFechaDocumento", "DGVCartola" })
                marcados.Columns.Add(columna);
            foreach (DataGridViewRow row in dgvPendientes.Rows)
                if (row.Cells["DGVCartola"].Value != null && !row.Cells["DGVCartola"].Value.ToString().Trim().Equals(""))
                    marcados.Rows.Add(row.Cells["DGVNumeroCuenta"].Value, row.Cells["DGVNumeroDocumento"].Value,
                        row.Cells["DGVFechaDocumento"].Value, row.Cells["DGVCartola"].Value.ToString().Trim());
            return marcados;
        }

        private void Guardar(object sender, EventArgs e)
        {
            try
            {
                new BD_Movimiento().setCartola(Marcados());
                lblValorizacion.Text = "";
                Cargar();
            }
            catch (S_Excepcion) { }
        }

        // An empty cartola means every cartola of the account.
        private void MostrarCartola()
        {
            string cartola = cmbCartola.SelectedIndex > 0 ? cmbCartola.Text : "";
            lblTotal.Text = new BD_Movimiento().getSaldoCartola(nombre_cuenta, cartola);
            G_Principal.Mostrar(dgvDetalle, new BD_Movimiento().getDetalleSaldoCartola(nombre_cuenta, cartola));
        }
    }
}
