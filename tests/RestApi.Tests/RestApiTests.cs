/*
 * Exercises RestApi against a Servicio started on a free loopback port for each test, with three
 * cfdi XML files in a fresh temporary folder: two issued by RFC and one by another rfc. xUnit
 * creates the class once per test. The constructor writes the files, starts the service and points
 * the client at its /servicio base, and Dispose stops the service and deletes the folder. The
 * tests check the token, the per-rfc listing, the stable certificate key and the raw XML download.
 * They also check that every kind of failure reaches the caller as one of the three exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Soltavel.RestAPI.Exceptions;
using Soltavel.RestAPI.Models;
using Soltavel.ServicioRest;
using Xunit;

namespace Soltavel.RestAPI.Tests
{
    /// <summary>
    /// Pruebas de RestApi contra el servicio de prueba de stubs/ServicioRest, con cfdi escritos en una carpeta temporal
    /// </summary>
    public class RestApiTests : IDisposable
    {
        private const string RFC = "AAA010101AAA";
        /// <summary>
        /// Each test instance gets its own new folder, so files one test adds, such as roto.xml,
        /// never reach the others.
        /// </summary>
        private readonly string carpeta = Directory.CreateTempSubdirectory().FullName;
        private readonly WebApplication servicio;
        private readonly RestApi api;

        public RestApiTests()
        {
            Cfdi("uno.xml", RFC, "I", "11111111-1111-1111-1111-111111111111", "2026-11-02T09:15:00");
            Cfdi("dos.xml", RFC, "E", "22222222-2222-2222-2222-222222222222", "2026-11-20T17:40:12");
            // Issued by a different rfc, so a listing for RFC must leave out the 3333 UUID.
            Cfdi("otro.xml", "BBB020202BBB", "I", "33333333-3333-3333-3333-333333333333", "2026-12-01T12:00:00");
            int puerto = PuertoLibre();
            servicio = Servicio.Crear(puerto, carpeta);
            // Blocks until the server is listening, so the first synchronous client call in a test
            // doesn't race server start-up.
            servicio.StartAsync().GetAwaiter().GetResult();
            api = new RestApi(new Uri($"http://127.0.0.1:{puerto}/servicio"));
        }

        public void Dispose()
        {
            servicio.StopAsync().GetAwaiter().GetResult();
            // The delete is recursive because tests may add files beyond the three written here.
            Directory.Delete(carpeta, true);
        }

        /// <summary>
        /// Writes the minimal cfdi the service's reader needs: Comprobante with TipoDeComprobante,
        /// an Emisor child with Rfc, and a TimbreFiscalDigital descendant with UUID and
        /// FechaTimbrado.
        /// </summary>
        private void Cfdi(string archivo, string rfc, string tipo, string uuid, string fecha) =>
            File.WriteAllText(Path.Combine(carpeta, archivo),
                $"<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/4\" TipoDeComprobante=\"{tipo}\"><cfdi:Emisor Rfc=\"{rfc}\" />" +
                $"<cfdi:Complemento><tfd:TimbreFiscalDigital xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" UUID=\"{uuid}\" FechaTimbrado=\"{fecha}\" /></cfdi:Complemento></cfdi:Comprobante>");

        /// <summary>
        /// Binding port 0 makes the OS pick a free loopback port. The listener is stopped at once
        /// so the service can bind that port.
        /// </summary>
        private static int PuertoLibre()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return puerto;
        }

        [Fact]
        public void GetToken_DaUnTokenBearerVigente()
        {
            Token token = api.GetToken(RFC, "INTEGRADOR");

            Assert.False(string.IsNullOrEmpty(token.access_token));
            Assert.Equal("bearer", token.token_type);
            Assert.Equal(Servicio.VIGENCIA, token.expires_in);
        }

        [Fact]
        public void GetDocumentos_DaSoloLosCfdiDelRfc()
        {
            // Sorted by UUID because the service lists files by name, which puts dos.xml (2222)
            // first. After sorting, 1111 comes before 2222, so documentos[1] is dos.xml.
            var documentos = api.GetDocumentos(api.GetToken(RFC, "INTEGRADOR")).OrderBy(d => d.UUID).ToList();

            Assert.Equal(new[] { Guid.Parse("11111111-1111-1111-1111-111111111111"), Guid.Parse("22222222-2222-2222-2222-222222222222") },
                documentos.Select(d => d.UUID));
            Assert.Equal(new[] { "I", "E" }, documentos.Select(d => d.TipoDocumento));
            // documentos[1] is the 2222 cfdi from dos.xml, so its stamp time must round-trip
            // unchanged.
            Assert.Equal(new DateTime(2026, 11, 20, 17, 40, 12), documentos[1].FechaTimbrado);
        }

        [Fact]
        public void GetClaveCertificado_DaLaMismaClaveAlRfc()
        {
            CertificadoClave clave = api.GetClaveCertificado(api.GetToken(RFC, "INTEGRADOR"));

            Assert.Equal(RFC, clave.rfc);
            Assert.NotEqual(Guid.Empty, clave.clave);
            // A second token for the same rfc must get the same key, since the service keeps one
            // key per rfc, matched ignoring case.
            Assert.Equal(clave.clave, api.GetClaveCertificado(api.GetToken(RFC, "INTEGRADOR")).clave);
        }

        [Fact]
        public void GetDocumento_DaElCfdiComoEstaEnSuArchivo()
        {
            string cfdi = api.GetDocumento(api.GetToken(RFC, "INTEGRADOR"), "22222222-2222-2222-2222-222222222222");

            // Compared with the file text exactly as read, so the client must return the body
            // without reformatting the XML.
            Assert.Equal(File.ReadAllText(Path.Combine(carpeta, "dos.xml")), cfdi);
        }

        [Fact]
        public void Errores_DelServicioLleganComoSuExcepcion()
        {
            // An access token the service never issued is rejected with a 401 FallaSesion, code
            // 202.
            var sesion = Assert.Throws<FallaSesion>(() => api.GetDocumentos(new Token { token_type = "bearer", access_token = "desconocido" }));
            Assert.NotEqual(0, sesion.Codigo);

            // An empty rfc fails form validation with code 101, and that failure carries a
            // suggestion.
            var validacion = Assert.Throws<FallaValidacion>(() => api.GetToken("", "INTEGRADOR"));
            Assert.NotEqual(0, validacion.Codigo);
            Assert.False(string.IsNullOrEmpty(validacion.Sugerencia));

            // The token is obtained first. Then the unparseable roto.xml makes the service's
            // folder read fail, which it returns as a 500 FallaAplicacion.
            Token token = api.GetToken(RFC, "INTEGRADOR");
            File.WriteAllText(Path.Combine(carpeta, "roto.xml"), "<cfdi:Comprobante");
            var aplicacion = Assert.Throws<FallaAplicacion>(() => api.GetDocumentos(token));
            Assert.NotEqual(0, aplicacion.Codigo);
        }

        [Fact]
        public void ErrorSinCuerpoJson_DaFallaAplicacion()
        {
            // Una dirección sin el servicio da 404 con el cuerpo vacío.
            Assert.Throws<FallaAplicacion>(() => new RestApi(new Uri(servicio.Urls.First() + "/otro")).GetToken(RFC, "INTEGRADOR"));

            // Second case: a server that answers the token route with an HTML 502, so the error
            // body isn't JSON.
            int puerto = PuertoLibre();
            WebApplication html = WebApplication.Create();
            html.Urls.Add($"http://127.0.0.1:{puerto}");
            html.MapPost("/servicio/Token", () => Results.Content("<html><body>Bad Gateway</body></html>", "text/html", statusCode: 502));
            html.StartAsync().GetAwaiter().GetResult();
            try
            {
                Assert.Throws<FallaAplicacion>(() => new RestApi(new Uri($"http://127.0.0.1:{puerto}/servicio")).GetToken(RFC, "INTEGRADOR"));
            }
            finally
            {
                // Stopped in finally so the port is released even when the assertion fails.
                html.StopAsync().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void SinRespuesta_DaFallaAplicacion()
        {
            // A port just freed with nothing listening, so the connection itself fails, and the
            // client must surface that as FallaAplicacion.
            var sinServicio = new RestApi(new Uri($"http://127.0.0.1:{PuertoLibre()}/servicio"));

            Assert.Throws<FallaAplicacion>(() => sinServicio.GetToken(RFC, "INTEGRADOR"));
        }
    }
}
