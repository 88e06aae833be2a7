/*
 * Holds one bank record and validates each value in its setter, throwing S_Excepcion with a
 * Spanish message instead of storing a bad value. Getters return the stored fields unchanged.
 */
using System;

namespace Banco {
    public class Obj_Banco {
        private String cod_banco;
        private String nombre;
        private String web;
        private Boolean vigente;

        public String Cod_Banco {
            get { return cod_banco; }
            set {
                if (value.Equals("")) throw new S_Excepcion("E", "El código del banco no puede estar vacío");
                try {
                    // Int16.Parse rejects non-numeric text and anything above 32767, which lands
                    // in the general catch. The value is stored as reparsed, so "0042" is kept as
                    // "42".
                    Int16 num = Int16.Parse(value);
                    if (num < 0) throw new S_Excepcion("E", "El código del banco no debe ser menor que cero");
                    cod_banco = num.ToString();
                } catch (S_Excepcion) {
                    throw;
                } catch {
                    throw new S_Excepcion("E", "El código del banco debe ser numérico y menor que 32767");
                }
            }
        }
    
        public String Nombre {
            get { return nombre; }
            set {
                if (value.Equals("")) throw new S_Excepcion("E", "El nombre del banco no puede estar vacío");
                if (value.Length > 50) throw new S_Excepcion("E", "El nombre del banco no puede tener más de 50 carácteres");
                nombre = value;
            }
        }

        public String Web {
            get { return web; }
            set {
                // An empty address is stored as the four-letter text "null", not as a null
                // reference.
                if (value.Equals("")) web = "null";
                else {
                    if (value.Length > 50) throw new S_Excepcion("E", "La pagina web del banco no puede tener más de 50 carácteres");
                    web = value;
                }
            }
        }

        public Boolean Vigente {
            get { return vigente; }
            set { vigente = value; }
        }
    }
}
