/*
 * Collects and checks the values needed to reach a database: user, password, server and database
 * name. Each setter rejects null or empty input and doubles every single quote before storing, so
 * the getters return the escaped text. All setters except Servidor cap the length at 30.
 */
using System;

namespace Banco {
    public class Obj_Conectar {
        private String nombre_usuario;
        private String contrasena;
        private String server;
        private String baseDatos;

        public String Nombre_Usuario {
            get { return nombre_usuario; }
            set {
                if (value == null || value.Equals("")) throw new S_Excepcion("E", "El nombre de usuario no debe estar vacío");
                // The limit applies before escaping, so a 30-character name that contains quotes
                // is stored longer than 30; for example "a'b" becomes "a''b".
                if (value.Length > 30) throw new S_Excepcion("E", "El nombre de usuario no puede tener más de 30 caracteres");
                nombre_usuario = value.Replace("'", "''");
            }
        }

        public String Contrasena {
            get { return contrasena; }
            set {
                if (value == null || value.Equals("")) throw new S_Excepcion("E", "La contraseña no debe estar vacía");
                if (value.Length > 30) throw new S_Excepcion("E", "La contraseña no puede tener más de 30 caracteres");
                // Passwords are escaped the same way as user names, so a password like "o'k" is
                // kept as "o''k" and the getter does not return the typed text.
                contrasena = value.Replace("'", "''");
            }
        }

        public String Servidor {
            get { return server; }
            set {
                if (value == null || value.Equals("")) throw new S_Excepcion("E", "El nombre o dirección IP del servidor no debe estar vacío");
                // The instance name is always appended. With the Internet setting on, "srv"
                // becomes "srv\SQLEXPRESS,1433"; otherwise it becomes "srv\SQLEXPRESS". Servidor
                // has no length limit.
                if (Properties.Settings.Default.Internet) server = value.Replace("'", "''") + "\\SQLEXPRESS,1433";
                else server = value.Replace("'", "''") + "\\SQLEXPRESS";
            }
        }

        public String Base_Datos {
            get { return baseDatos; }
            set {
                if (value == null || value.Equals("")) throw new S_Excepcion("E", "El nombre de la base de datos no debe estar vacío");
                if (value.Length > 30) throw new S_Excepcion("E", "El nombre de la base de datos no puede tener más de 30 caracteres");
                baseDatos = value.Replace("'", "''");
            }
        }
    }
}
