using System;
using System.Drawing;
using System.Windows.Forms;

namespace Banco
{
    /// <summary>
    /// Searches movements: a value in one chosen column of getMovimientos, or in any column, and
    /// an additional value anywhere in the row. A found movement opens in its screen.
    /// </summary>
    public class G_Busqueda : Form
    {
        private const string CUALQUIERA = "Cualquier columna";
        private readonly S_BusquedaEnum.Tipo tipo;
        private ComboBox cmbColumna;
        private TextBox txtValor, txtAdicional;
        private DataGridView dgvResultado;

        public G_Busqueda(S_BusquedaEnum.Tipo tipo)
        {
            this.tipo = tipo;
            InitializeComponent();
            cmbColumna.Items.Add(CUALQUIERA);
            cmbColumna.Items.AddRange(new BD_Util().getNombreColumnas("getMovimientos").ToArray());
            cmbColumna.SelectedIndex = 0;
        }

        private void InitializeComponent()
        {
            Text = "Búsqueda de " + tipo;
            ClientSize = new Size(900, 450);
            cmbColumna = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
            txtValor = new TextBox { Width = 150 };
            txtAdicional = new TextBox { Width = 150 };
            G_Principal.Panel(this, 5, cmbColumna, txtValor, G_Principal.Etiqueta("Filtro adicional"), txtAdicional,
                G_Principal.Boton("Buscar", (s, e) => Buscar()), G_Principal.Boton("Abrir", (s, e) => Abrir(false)),
                G_Principal.Boton("Cambiar", (s, e) => Abrir(true)));
            dgvResultado = G_Principal.Grilla(this, 40, 405);
            dgvResultado.CellDoubleClick += (s, e) => Abrir(false);
        }

        private void Buscar()
        {
            string columna = cmbColumna.SelectedIndex > 0 ? cmbColumna.Text : "";
            try
            {
                dgvResultado.DataSource = new BD_Movimiento().getMovimientos(txtValor.Text, columna, txtAdicional.Text);
            }
            catch (Exception ex) { new S_Excepcion("E", "No se pueden buscar los movimientos\n" + ex.Message); }
        }

        private void Abrir(bool cambiar)
        {
            if (dgvResultado.CurrentRow == null) return;
            DataGridViewCellCollection celdas = dgvResultado.CurrentRow.Cells;
            string documento = celdas["Número Documento"].Value.ToString();
            DateTime fecha = (DateTime)celdas["Fecha Documento"].Value;
            Form form;
            if (cambiar)
                form = new G_CambiarMovimiento(celdas["Número Cuenta"].Value.ToString(), documento, fecha);
            else
            {
                Obj_Cuenta cuenta = new Obj_Cuenta();
                cuenta.Numero_Cuenta = celdas["Número Cuenta"].Value.ToString();
                cuenta.Nombre_Fantasia = celdas["Nombre Fantasía"].Value.ToString();
                G_Movimiento movimiento = new G_Movimiento(cuenta);
                movimiento.Cargar(documento, fecha);
                form = movimiento;
            }
            form.ShowDialog(this);
            form.Dispose();
            Buscar();
        }
    }
}
