/*
 * Groups the Tipo enumeration, whose only value is Movimiento.
 */
namespace Banco
{
    public static class S_BusquedaEnum
    {
        public enum Tipo
        {
            Movimiento
        }
    }
}
