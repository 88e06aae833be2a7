/*
 * Holds one application user with a login, display name, password, authorized amount, phone and
 * two role flags. Each setter validates its text and throws S_Excepcion on bad input. Quotes are
 * handled two ways: the login and full name drop every single quote, while the password doubles
 * them.
 */
using System;
using System.Linq;

namespace Banco {
    public class Obj_Usuario {
        private String nombre_usuario;
        private String contrasena;
        private String monto;
        private String nombre_completo;
        private String telefono;
        private Boolean administrador;
        private Boolean jefe;

        public String Nombre_usuario {
            get { return nombre_usuario; }
            set {
                if ( value == null || value.Equals("")) throw new S_Excepcion("E", "El nombre de usuario no debe estar vacío");
                if (value.Length > 30) throw new S_Excepcion("E", "El nombre de usuario no debe tener más de 30 caracteres");
                // Spaces are refused but quotes are silently removed. Both checks, like the length
                // limit, run before removal, so "o'neil" is stored as "oneil".
                if (value.Contains(" ")) throw new S_Excepcion("E", "El nombre de usuario no debe contener espacios");
                nombre_usuario = value.Replace("'", "");
            }
        }
        public String Nombre_Completo {
            get { return nombre_completo; }
            set {
                if (value == null || value.Equals("")) throw new S_Excepcion("E", "El nombre completo no debe estar vacío");
                if (value.Length > 30) throw new S_Excepcion("E", "El nombre completo no debe tener más de 30 caracteres");
                nombre_completo = value.Replace("'", "");
            }
        }

        public String Contrasena {
            get { return contrasena; }
            set {
                if (value == null || value.Equals("")) throw new S_Excepcion("E", "La contraseña no debe estar vacía");
                if (value.Length > 30) throw new S_Excepcion("E", "La contraseña no debe tener más de 30 caracteres");
                contrasena = value.Replace("'", "''");
            }
        }

        public Boolean Administrador {
            get { return administrador; }
            set { administrador = value; }
        }

        public Boolean Jefe {
            get { return jefe; }
            set { jefe = value; }
        }

        public String Monto_Autorizado {
            get { return monto; }
            set {
                // This setter and Telefono have no null check, so a null value fails at Equals.
                if (value.Equals("")) throw new S_Excepcion("E", "El monto autorizado no puede estar vacio");
                try {
                    // Int32.Parse accepts values up to 2147483647. Larger numbers fail parsing and
                    // get the "debe ser numérico" message, and "0500" is stored as "500".
                    Int32 num = Int32.Parse(value);
                    if (num < 0) throw new S_Excepcion("E", "El monto autorizado no puede ser menor que cero");
                    monto = num.ToString();
                } catch (S_Excepcion) {
                    throw;
                } catch {
                    throw new S_Excepcion("E", "El monto autorizado debe ser numérico");
                }
            }
        }

        public String Telefono {
            get { return telefono; }
            set {
                // The phone is stored as typed, with no numeric check, so spaces and symbols are
                // kept up to 20 characters.
                if (value.Equals("")) throw new S_Excepcion("E", "El teléfono del usuario no puede estar vacío");
                if (value.Length > 20) throw new S_Excepcion("E", "El teléfono del usuario no puede tener más de 20 carácteres");
                telefono = value;
            }
        }
    }
}
