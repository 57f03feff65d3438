/*
 * Calls a remote HTTP service through blocking WebClient requests. GetToken posts rfc, integrador
 * and a fixed grant_type as form fields to /Token and deserializes the JSON reply into a Token;
 * the other public methods send that token in an Authorization header and GET a document list,
 * certificate key data, or one document's raw text, so a Token must be obtained first. Every
 * public method converts failures the same way: a WebException carrying an HTTP response goes
 * through ControlException, which maps the body's error name to one of the three Falla exceptions,
 * and anything else becomes FallaAplicacion with the original message. Each call creates and
 * disposes its own WebClient, so the base address is the only state shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Soltavel.RestAPI.Models;

namespace Soltavel.RestAPI
{
    public class RestApi
    {
        private const string ACTION_TOKEN = @"/Token";
        private const string GRANT_TYPE = @"authorization_token";

        private const string ACTION_DOCUMENTOS = @"/api/Documentos";
        private const string ACTION_CERTIFICADOS_CLAVE = @"/api/Certificados/Clave";

        /// <summary>
        /// Joined to the action paths by plain string concatenation; each path already begins with
        /// '/'.
        /// </summary>
        private string baseAddress { get; set; }

        public RestApi(Uri serviceURI)
        {
            baseAddress = serviceURI.ToString();
        }
        /// <summary>
        /// Método para obtener token de acceso
        /// </summary>
        /// <returns>Objeto con datos del token de acceso</returns>
        public Token GetToken(string rfc, string integrador)
        {
            NameValueCollection values = new NameValueCollection();
            values.Add("rfc", rfc);
            values.Add("integrador", integrador);
            values.Add("grant_type", GRANT_TYPE);

            using (WebClient wc = new WebClient())
            {
                try
                {
                    // UploadValues sends the collection as a form-encoded POST and returns the raw
                    // body bytes, decoded here as UTF-8.
                    byte[] rBody = wc.UploadValues(baseAddress + ACTION_TOKEN, values);
                    string response = Encoding.UTF8.GetString(rBody);
                    return JsonConvert.DeserializeObject<Token>(response);
                }
                catch (WebException e)
                {
                    // A null Response means no HTTP reply arrived, for example a refused
                    // connection or a timeout, so there is no error body for ControlException to
                    // read.
                    if (e.Response == null)
                        throw new Exceptions.FallaAplicacion(e.Message);
                    throw ControlException(e);
                }
                catch (Exception e)
                {
                    throw new Exceptions.FallaAplicacion(e.Message);
                }
            }
        }
        /// <summary>
        /// Método para obtener el listado con los cfdi vigentes del rfc del comprobante
        /// </summary>
        public List<DocumentoInfo> GetDocumentos(Token token)
        {
            using (WebClient wc = new WebClient())
            {
                try
                {
                    // Builds "<token_type> <access_token>", e.g. "bearer abc". A null token throws
                    // NullReferenceException inside the try block, which the general catch wraps
                    // as FallaAplicacion.
                    wc.Headers[HttpRequestHeader.Authorization] = token.token_type + " " + token.access_token;
                    string response = wc.DownloadString(baseAddress + ACTION_DOCUMENTOS);
                    // A body of JSON null deserializes to null, not an empty list.
                    return JsonConvert.DeserializeObject<List<DocumentoInfo>>(response);
                }
                catch (WebException e)
                {
                    if (e.Response == null)
                        throw new Exceptions.FallaAplicacion(e.Message);
                    throw ControlException(e);
                }
                catch (Exception e)
                {
                    throw new Exceptions.FallaAplicacion(e.Message);
                }
            }
        }
        /// <summary>
        /// Método para consultar los datos acerca de la clave de activación del certificado de sello digital de un rfc
        /// </summary>
        public CertificadoClave GetClaveCertificado(Token token)
        {
            using (WebClient wc = new WebClient())
            {
                try
                {
                    wc.Headers[HttpRequestHeader.Authorization] = token.token_type + " " + token.access_token;
                    string response = wc.DownloadString(baseAddress + ACTION_CERTIFICADOS_CLAVE);
                    return JsonConvert.DeserializeObject<CertificadoClave>(response);
                }
                catch (WebException e)
                {
                    if (e.Response == null)
                        throw new Exceptions.FallaAplicacion(e.Message);
                    throw ControlException(e);
                }
                catch (Exception e)
                {
                    throw new Exceptions.FallaAplicacion(e.Message);
                }
            }
        }
        /// <summary>
        /// Método para obtener el cfdi de manera individual
        /// </summary>
        public string GetDocumento(Token token, string hash)
        {
            using (WebClient wc = new WebClient())
            {
                try
                {
                    wc.Headers[HttpRequestHeader.Authorization] = token.token_type + " " + token.access_token;
                    // The hash is appended without URL encoding, and the body is returned as
                    // received, with no JSON parsing.
                    return wc.DownloadString(baseAddress + ACTION_DOCUMENTOS + '/' + hash);
                }
                catch (WebException e)
                {
                    if (e.Response == null)
                        throw new Exceptions.FallaAplicacion(e.Message);
                    throw ControlException(e);
                }
                catch (Exception e)
                {
                    throw new Exceptions.FallaAplicacion(e.Message);
                }
            }
        }

        /// <summary>
        /// Requires ex.Response to be non-null, which each caller checks first. It returns the
        /// exception instead of throwing it, so callers write "throw ControlException(e)".
        /// </summary>
        private Exception ControlException(WebException ex)
        {
            string response;
            // The error response and its stream are released once the body is read.
            using (WebResponse respuesta = ex.Response)
            {
                response = StreamToString(respuesta.GetResponseStream());
            }
            Error errorDetalle = null;
            try
            {
                errorDetalle = JsonConvert.DeserializeObject<Error>(response);
            }
            catch (JsonException)
            {
            }
            // The class name is resolved against the Exceptions namespace. An unknown or empty
            // name, or a body that is empty or isn't JSON, gives null and falls through to the
            // generic FallaAplicacion at the end.
            Type tipo = errorDetalle == null ? null : Type.GetType(typeof(Exceptions.FallaAplicacion).Namespace + '.' + errorDetalle.error);
            // Example: {"error":"FallaValidacion","error_code":301,...} resolves to
            // Soltavel.RestAPI.Exceptions.FallaValidacion and takes the branch that also keeps
            // error_suggestion. Any other type name that happens to resolve matches none of the
            // three checks and falls through to the end.
            if (tipo == typeof(Exceptions.FallaAplicacion))
                return new Exceptions.FallaAplicacion(errorDetalle.error_description, errorDetalle.error_code);
            if (tipo == typeof(Exceptions.FallaSesion))
                return new Exceptions.FallaSesion(errorDetalle.error_description, errorDetalle.error_code);
            if (tipo == typeof(Exceptions.FallaValidacion))
                return new Exceptions.FallaValidacion(errorDetalle.error_description, errorDetalle.error_code, errorDetalle.error_suggestion);
            // Fallback: only the WebException's own message is kept, and the response body is
            // discarded.
            return new Exceptions.FallaAplicacion(ex.Message);
        }

        /// <summary>
        /// Disposing the reader also closes the stream it wraps.
        /// </summary>
        private string StreamToString(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
