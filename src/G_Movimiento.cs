using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Banco
{
    /// <summary>
    /// Entering a movement of one account, or editing (and voiding) one loaded with Cargar.
    /// </summary>
    public class G_Movimiento : Form
    {
        private readonly Obj_Cuenta cuenta;
        private string opcion = "agregar";
        private DataTable nominativos;
        private TextBox txtDocumento, txtRut, txtMonto, txtFactura, txtObservacion, txtCartola;
        private DateTimePicker dtpFecha;
        private ComboBox cmbClasificacion, cmbTipo, cmbNominativo, cmbAbonoCargo;
        private CheckBox chkNulo;

        public G_Movimiento(Obj_Cuenta cuenta)
        {
            this.cuenta = cuenta;
            InitializeComponent();
            cmbClasificacion.Items.AddRange(new BD_Movimiento().getListaClasificacion().ToArray());
            try
            {
                nominativos = new BD_Movimiento().getNombresRutsNominativos();
                foreach (DataRow row in nominativos.Rows)
                    if (row[0] != DBNull.Value) cmbNominativo.Items.Add(row[0].ToString());
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        private void InitializeComponent()
        {
            Text = "Movimiento - " + cuenta.Nombre_Fantasia;
            ClientSize = new Size(680, 150);
            txtDocumento = new TextBox { Width = 100 };
            dtpFecha = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
            cmbTipo = new ComboBox { Width = 110 };
            cmbTipo.Items.AddRange(new object[] { "Cheque", "Depósito", "Transferencia" });
            cmbClasificacion = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 130 };
            cmbNominativo = new ComboBox { Width = 200 };
            cmbNominativo.SelectedIndexChanged += (s, e) =>
            {
                foreach (DataRow row in nominativos.Rows)
                    if (row[0].ToString().Equals(cmbNominativo.Text)) txtRut.Text = row[1].ToString();
            };
            txtRut = new TextBox { Width = 100 };
            txtMonto = new TextBox { Width = 100 };
            cmbAbonoCargo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
            cmbAbonoCargo.Items.AddRange(new object[] { "Cargo", "Abono" });
            cmbAbonoCargo.SelectedIndex = 0;
            txtFactura = new TextBox { Width = 80 };
            txtCartola = new TextBox { Width = 60 };
            txtObservacion = new TextBox { Width = 300 };
            chkNulo = new CheckBox { Text = "Nulo", AutoSize = true };
            G_Principal.Panel(this, 5, G_Principal.Etiqueta("Documento"), txtDocumento, G_Principal.Etiqueta("Fecha"), dtpFecha,
                G_Principal.Etiqueta("Tipo"), cmbTipo);
            G_Principal.Panel(this, 40, G_Principal.Etiqueta("Nominativo"), cmbNominativo, G_Principal.Etiqueta("Rut"), txtRut,
                G_Principal.Etiqueta("Clasificación"), cmbClasificacion);
            G_Principal.Panel(this, 75, G_Principal.Etiqueta("Monto"), txtMonto, cmbAbonoCargo, G_Principal.Etiqueta("Factura"), txtFactura,
                G_Principal.Etiqueta("Cartola"), txtCartola, chkNulo);
            G_Principal.Panel(this, 110, G_Principal.Etiqueta("Observación"), txtObservacion, G_Principal.Boton("Guardar", Guardar));
        }

        /// <summary>
        /// Loads the movement of this account with that document and date; saving then changes it.
        /// </summary>
        public void Cargar(string numero_documento, DateTime fecha_documento)
        {
            String[,] datos = new BD_Movimiento().getDatos(cuenta.Numero_Cuenta, numero_documento, fecha_documento.ToString("dd-MM-yyyy HH:mm:ss"));
            if (datos == null || datos.GetLength(0) == 0) return;
            txtDocumento.Text = numero_documento;
            dtpFecha.Value = fecha_documento;
            txtDocumento.Enabled = dtpFecha.Enabled = false;
            txtMonto.Text = datos[0, 0];
            cmbNominativo.Text = datos[0, 1];
            txtRut.Text = datos[0, 2];
            cmbTipo.Text = datos[0, 3];
            cmbAbonoCargo.SelectedItem = datos[0, 4];
            cmbClasificacion.SelectedItem = datos[0, 5];
            txtCartola.Text = datos[0, 6];
            txtObservacion.Text = datos[0, 7];
            chkNulo.Checked = Boolean.Parse(datos[0, 8]);
            opcion = "modificar";
        }

        private void Guardar(object sender, EventArgs e)
        {
            try
            {
                Obj_Movimiento m = new Obj_Movimiento();
                m.NumeroDocumento = txtDocumento.Text;
                m.FechaDocumento = dtpFecha.Value;
                m.TipoDocumento = cmbTipo.Text;
                m.Clasificacion = cmbClasificacion.Text;
                m.Nominativo = cmbNominativo.Text;
                m.RutNominativo = txtRut.Text;
                m.Monto = txtMonto.Text;
                m.Abono = cmbAbonoCargo.Text.Equals("Abono");
                m.Factura = txtFactura.Text;
                m.Cartola = txtCartola.Text;
                m.Observacion = txtObservacion.Text;
                m.Nulo = chkNulo.Checked;
                new BD_Movimiento().setMovimiento(m, cuenta, opcion);
                Close();
            }
            catch (S_Excepcion) { }
            catch (Exception ex) { new S_Excepcion("E", ex.Message); }
        }
    }
}
