using System;

namespace Soltavel.RestAPI.Exceptions
{
    /// <summary>
    /// Clase que representa una excepción ocurrida cuando se presenta un fallo con la sesión del web service REST
    /// </summary>
    public class FallaSesion : Exception
    {
        /// <summary>
        /// Obtiene o establece el código de error
        /// </summary>
        public int Codigo { get; private set; }

        /// <summary>
        /// Obtiene o establece el mensaje del error
        /// </summary>
        public string Mensaje { get; private set; }

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public FallaSesion() { }

        /// <summary>
        /// Constructor de la clase que toma como parámetro el mensaje del error
        /// </summary>
        /// <param name="mensaje">Mensaje del error</param>
        public FallaSesion(string mensaje) : base(mensaje) { Mensaje = mensaje; }
        /// <summary>
        /// Constructor de la clase que toma como parámetro el código y mensaje del error
        /// </summary>
        /// <param name="mensaje">Mensaje del error</param>
        /// <param name="codigo">Código del error</param>
        public FallaSesion(string mensaje, int codigo) : base(mensaje) { Codigo = codigo; Mensaje = mensaje; }
    }
}
