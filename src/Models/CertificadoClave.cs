using System;

namespace Soltavel.RestAPI.Models
{
    /// <summary>
    /// Clase que expone los datos relacionados a la clave de activación del certificado de sello digital del cliente
    /// </summary>
    public class CertificadoClave
    {
        /// <summary>
        /// Obtiene o estabkece el Rfc del certificado de sello digital
        /// </summary>
        public string rfc { get; set; }

        /// <summary>
        /// Obtiene o establece un Guid que representa la clave de activación del certificado de sello digital
        /// </summary>
        public Guid clave { get; set; }
    }
}
