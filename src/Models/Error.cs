namespace Soltavel.RestAPI.Models
{
    /// <summary>
    /// Clase que representa una excepción ocurrida en el web service
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Obtiene o establece el tipo del error
        /// </summary>
        public string error { get; set; }

        /// <summary>
        /// Obtiene o establece el mensaje del error
        /// </summary>
        public string error_description { get; set; }

        /// <summary>
        /// Obtiene o establece el código del error
        /// </summary>
        public int error_code { get; set; }

        /// <summary>
        /// Obtiene o establece la sugerencia para solucionar el error
        /// </summary>
        public string error_suggestion { get; set; }
    }
}
