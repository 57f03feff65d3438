using System;

namespace Soltavel.RestAPI.Exceptions
{
    /// <summary>
    /// Clase que representa una excepción ocurrida al presentarse una falla inesperada en la aplicación
    /// </summary>
    public class FallaAplicacion : Exception
    {
        /// <summary>
        /// Obtiene o establece el código de la excepción
        /// </summary>
        public int Codigo { get; private set; }

        /// <summary>
        /// Obtiene o establece el mensaje de la excepción
        /// </summary>
        public string Mensaje { get; private set; }

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public FallaAplicacion() { }

        /// <summary>
        /// Constructor de la clase que toma como parámetro el mensaje del error
        /// </summary>
        /// <param name="mensaje">Mensaje de la excepción</param>
        public FallaAplicacion(string mensaje) : base(mensaje) { Mensaje = mensaje; }

        /// <summary>
        /// Constructor de la clase que toma como parámetro el mensaje y código del error
        /// </summary>
        /// <param name="codigo">Código de la excepción</param>
        /// <param name="mensaje">Mensaje de la excepción</param>
        public FallaAplicacion(string mensaje, int codigo) : base(mensaje) { Codigo = codigo; Mensaje = mensaje; }
    }
}
