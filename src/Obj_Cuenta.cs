/*
 * Holds one account record: an account number, a display name and an active flag. The setters
 * reject empty or overlong text with S_Excepcion.
 */
using System;

namespace Banco {
    public class Obj_Cuenta {
        private String numero_cuenta;
        private String nombre_fantasia;
        private Boolean vigente;

        public String Numero_Cuenta {
            get { return numero_cuenta; }
            set {
                if (value.Equals("")) throw new S_Excepcion("E", "El número de cuenta no puede estar vacío");
                // The account number is free text up to 100 characters. Unlike the bank code it is
                // not parsed, so letters and dashes are kept as given.
                if (value.Length > 100) throw new S_Excepcion("E", "El número de cuenta no puede tener más de 100 carácteres");
                numero_cuenta = value;
            }
        }

        public String Nombre_Fantasia {
            get { return nombre_fantasia; }
            set {
                if (value.Equals("")) throw new S_Excepcion("E", "El nombre de fantasía no puede estar vacío.");
                if (value.Length > 50) throw new S_Excepcion("E", "El nombre de fantasia no puede tener más de 50 carácteres");
                nombre_fantasia = value;
            }
        }

        public Boolean Vigente {
            get { return vigente; }
            set { vigente = value; }
        }
    }
}
