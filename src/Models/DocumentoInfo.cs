using System;

namespace Soltavel.RestAPI.Models
{
    /// <summary>
    /// Clase que representa los datos de un cfdi
    /// </summary>
    public class DocumentoInfo
    {
        /// <summary>
        /// Obtiene o establece un Guid que representa el UUID del cfdi
        /// </summary>
        public Guid UUID { get; set; }

        /// <summary>
        /// Obtiene o establece el tipo de comprobante
        /// </summary>
        public string TipoDocumento { get; set; }

        /// <summary>
        /// Obtiene ou establece la fecha de timbrado del comprobante
        /// </summary>
        public DateTime FechaTimbrado { get; set; }
    }
}
