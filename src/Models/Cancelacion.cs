/*
 * Pairs a document UUID with a status string.
 */
using System;

namespace Soltavel.RestAPI.Models
{
    public class Cancelacion
    {
        public Guid UUID { get; set; }
        public string Estatus { get; set; }
    }
}
