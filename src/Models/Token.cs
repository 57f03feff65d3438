using System;

namespace Soltavel.RestAPI.Models
{
    /// <summary>
    /// Clase que espone propiedades del token del servicio REST
    /// </summary>
    public class Token
    {
        /// <summary>
        /// Obtiene o establece la palbra que representa el token de acceso
        /// </summary>
        public string access_token { get; set; }

        /// <summary>
        /// Obtiene o establece el tipo de token
        /// </summary>
        public string token_type { get; set; }

        /// <summary>
        /// Obtiene o establece el tiempo de expiración del token
        /// </summary>
        public int expires_in { get; set; }

        /// <summary>
        /// Obtiene o establece la fecha y hora del servidor al momento de generar el token
        /// </summary>
        public DateTime service_datetime { get; set; }
    }
}
