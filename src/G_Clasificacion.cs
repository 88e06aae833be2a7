using System;
using System.Drawing;
using System.Windows.Forms;

namespace Banco
{
    /// <summary>
    /// Maintainer of the movements' classifications: the list, adding and deleting one.
    /// </summary>
    public class G_Clasificacion : Form
    {
        private DataGridView dgvClasificaciones;
        private TextBox txtClasificacion;

        public G_Clasificacion()
        {
            InitializeComponent();
            G_Principal.Mostrar(dgvClasificaciones, new BD_Movimiento().getClasificaciones());
        }

        private void InitializeComponent()
        {
            Text = "Clasificaciones";
            ClientSize = new Size(500, 400);
            txtClasificacion = new TextBox { Width = 200 };
            G_Principal.Panel(this, 5, G_Principal.Etiqueta("Clasificación"), txtClasificacion,
                G_Principal.Boton("Agregar", (s, e) => Guardar("agregar")), G_Principal.Boton("Eliminar", (s, e) => Guardar("eliminar")));
            dgvClasificaciones = G_Principal.Grilla(this, 40, 355);
            dgvClasificaciones.SelectionChanged += (s, e) =>
            {
                if (dgvClasificaciones.CurrentRow != null) txtClasificacion.Text = dgvClasificaciones.CurrentRow.Cells[0].Value.ToString();
            };
        }

        // The option is a verb: the procedure's error reads "No se puede <opción> la clasificación."
        private void Guardar(string opcion)
        {
            try
            {
                Obj_Movimiento movimiento = new Obj_Movimiento();
                movimiento.Clasificacion = txtClasificacion.Text;
                new BD_Movimiento().setClasificacion(movimiento, opcion);
                G_Principal.Mostrar(dgvClasificaciones, new BD_Movimiento().getClasificaciones());
            }
            catch (S_Excepcion) { }
        }
    }
}
