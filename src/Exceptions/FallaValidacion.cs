using System;

namespace Soltavel.RestAPI.Exceptions
{
    /// <summary>
    /// Clase que representa una excepcion ocurrida cuando se recibe un cfdi no válido
    /// </summary>
    public class FallaValidacion : Exception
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
        /// Obtiene o establece la sugerencia de cómo corregir el error
        /// </summary>
        public string Sugerencia { get; private set; }

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public FallaValidacion() { }
        /// <summary>
        /// Constructor de la clase que toma como parámetro el mensaje del error
        /// </summary>
        /// <param name="mensaje">Mensaje del error</param>
        public FallaValidacion(string mensaje) : base(mensaje) { Mensaje = mensaje; }

        /// <summary>
        /// Constructor de la clase que toma como parámetro el mensaje del error y la sugerencia de como corregirlo
        /// </summary>
        /// <param name="mensaje">Mensaje del error</param>
        /// <param name="sugerencia">Sugerencia de cómo corregir el error</param>
        public FallaValidacion(string mensaje, string sugerencia) : base(mensaje) { Mensaje = mensaje; Sugerencia = sugerencia; }

        /// <summary>
        /// Constructor de la clase que toma como parámetro el código y mensaje del error
        /// </summary>
        /// <param name="mensaje">Mensaje del error</param>
        /// <param name="codigo">Código del error</param>
        public FallaValidacion(string mensaje, int codigo) : base(mensaje) { Mensaje = mensaje; Codigo = codigo; }

        /// <summary>
        /// Constructor de la clase que toma como parámetro el código, el mensaje y la sugerencia de cómo corregir el error
        /// </summary>
        /// <param name="mensaje">Mensaje del error</param>
        /// <param name="codigo">Código del error</param>
        /// <param name="sugerencia">Sugerencia de cómo corregir el error</param>
        public FallaValidacion(string mensaje, int codigo, string sugerencia) : base(mensaje) { Mensaje = mensaje; Codigo = codigo; Sugerencia = sugerencia; }
    }
}
