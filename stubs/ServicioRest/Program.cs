// Stand-in for the remote REST web service that RestApi (src/) calls; it is not that service.
// It serves the routes under /servicio on 127.0.0.1, and reads its cfdi from the *.xml files of a folder.
// Uso: dotnet run --project stubs/ServicioRest -- <puerto> <carpeta de cfdi>
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

Soltavel.ServicioRest.Servicio.Crear(int.Parse(args[0]), args[1]).Run();

namespace Soltavel.ServicioRest
{
    /// <summary>
    /// Servicio REST de prueba que emite tokens de acceso y sirve los cfdi de un rfc y la clave de su certificado
    /// </summary>
    public static class Servicio
    {
        /// <summary>
        /// Segundos de vigencia de un token
        /// </summary>
        public const int VIGENCIA = 3600;

        private record Cfdi(string Archivo, string Rfc, Guid UUID, string TipoDocumento, DateTime FechaTimbrado);

        /// <summary>
        /// Crea el servicio en 127.0.0.1 con el puerto dado y los cfdi de la carpeta dada
        /// </summary>
        public static WebApplication Crear(int puerto, string carpeta)
        {
            var tokens = new ConcurrentDictionary<string, (string Rfc, DateTime Expira)>();
            var claves = new ConcurrentDictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);

            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{puerto}");
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            var servicio = app.MapGroup("/servicio");

            servicio.MapPost("/Token", (HttpRequest request) =>
            {
                var form = request.HasFormContentType ? request.Form : null;
                string rfc = form?["rfc"], integrador = form?["integrador"];
                if (string.IsNullOrEmpty(rfc) || string.IsNullOrEmpty(integrador))
                    return Falla(400, "FallaValidacion", 101, "Faltan el rfc o el integrador", "Envíe el rfc y el integrador");
                if (form["grant_type"] != "authorization_token")
                    return Falla(400, "FallaValidacion", 102, "grant_type no admitido", "Use grant_type=authorization_token");
                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                DateTime ahora = DateTime.Now;
                tokens[token] = (rfc, ahora.AddSeconds(VIGENCIA));
                return Results.Json(new { access_token = token, token_type = "bearer", expires_in = VIGENCIA, service_datetime = ahora });
            });

            servicio.MapGet("/api/Documentos", (HttpRequest request) =>
                Autorizado(request, tokens, rfc => Results.Json(Leer(carpeta, rfc)
                    .Select(c => new { c.UUID, c.TipoDocumento, c.FechaTimbrado }))));

            servicio.MapGet("/api/Certificados/Clave", (HttpRequest request) =>
                Autorizado(request, tokens, rfc => Results.Json(new { rfc, clave = claves.GetOrAdd(rfc, _ => Guid.NewGuid()) })));

            servicio.MapGet("/api/Documentos/{hash}", (HttpRequest request, string hash) =>
                Autorizado(request, tokens, rfc =>
                {
                    Cfdi cfdi = Guid.TryParse(hash, out Guid uuid) ? Leer(carpeta, rfc).FirstOrDefault(c => c.UUID == uuid) : null;
                    return cfdi == null
                        ? Falla(404, "FallaValidacion", 301, "No existe el cfdi " + hash, "Use un UUID de la lista de documentos")
                        : Results.File(Path.GetFullPath(cfdi.Archivo), "application/xml; charset=utf-8");
                }));
            return app;
        }

        /// <summary>
        /// Responde con la acción dada para el rfc del token de la cabecera Authorization, o con FallaSesion si el token no es válido
        /// </summary>
        private static IResult Autorizado(HttpRequest request, ConcurrentDictionary<string, (string Rfc, DateTime Expira)> tokens, Func<string, IResult> accion)
        {
            string[] partes = request.Headers.Authorization.ToString().Split(' ', 2);
            if (partes.Length != 2 || !partes[0].Equals("bearer", StringComparison.OrdinalIgnoreCase))
                return Falla(401, "FallaSesion", 201, "Falta el token de acceso");
            if (!tokens.TryGetValue(partes[1], out var sesion) || sesion.Expira < DateTime.Now)
                return Falla(401, "FallaSesion", 202, "El token de acceso no es válido o ha expirado");
            try
            {
                return accion(sesion.Rfc);
            }
            catch (InvalidDataException e)
            {
                return Falla(500, "FallaAplicacion", 501, e.Message);
            }
        }

        /// <summary>
        /// Lee los cfdi de la carpeta cuyo emisor es el rfc dado
        /// </summary>
        private static List<Cfdi> Leer(string carpeta, string rfc)
        {
            var cfdis = new List<Cfdi>();
            foreach (string archivo in Directory.GetFiles(carpeta, "*.xml").OrderBy(a => a))
            {
                try
                {
                    XElement comprobante = XDocument.Load(archivo).Root;
                    XElement emisor = comprobante.Elements().First(e => e.Name.LocalName == "Emisor");
                    XElement timbre = comprobante.Descendants().First(e => e.Name.LocalName == "TimbreFiscalDigital");
                    cfdis.Add(new Cfdi(archivo, (string)emisor.Attribute("Rfc"), (Guid)timbre.Attribute("UUID"),
                        (string)comprobante.Attribute("TipoDeComprobante"), (DateTime)timbre.Attribute("FechaTimbrado")));
                }
                catch (Exception e)
                {
                    throw new InvalidDataException($"El archivo {Path.GetFileName(archivo)} no es un cfdi: {e.Message}");
                }
            }
            return cfdis.Where(c => string.Equals(c.Rfc, rfc, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static IResult Falla(int estado, string error, int codigo, string descripcion, string sugerencia = null) =>
            Results.Json(new { error, error_description = descripcion, error_code = codigo, error_suggestion = sugerencia }, statusCode: estado);
    }
}
