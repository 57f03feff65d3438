/*
 * Runs the RestApi client end to end against the service address in args[0]. It gets a token for
 * the rfc and integrador in args[1] and args[2]. It uses that one token to list the cfdi, read the
 * certificate activation key and download each cfdi's XML. Any FallaValidacion, FallaSesion or
 * FallaAplicacion is printed with its code.
 */
#:project ../src/RestApi.csproj
// Ejemplo de uso de RestApi.
// Uso: dotnet run examples/Ejemplo.cs -- <dirección del servicio> <rfc> <integrador>
using System;
using Soltavel.RestAPI;
using Soltavel.RestAPI.Exceptions;

RestApi api = new RestApi(new Uri(args[0]));
try
{
    var token = api.GetToken(args[1], args[2]);
    Console.WriteLine($"Token: {token.token_type} {token.access_token}, vigente {token.expires_in} s desde {token.service_datetime:s}");
    var documentos = api.GetDocumentos(token);
    Console.WriteLine($"{documentos.Count} cfdi de {args[1]}:");
    foreach (var documento in documentos)
        Console.WriteLine($"  {documento.UUID} {documento.TipoDocumento} {documento.FechaTimbrado:s}");
    var clave = api.GetClaveCertificado(token);
    Console.WriteLine($"Clave de activación del certificado de {clave.rfc}: {clave.clave}");
    // A second pass over the same list, so each cfdi is fetched by its UUID text only after the
    // whole listing and the key have printed.
    foreach (var documento in documentos)
        Console.WriteLine($"cfdi {documento.UUID}:{Environment.NewLine}{api.GetDocumento(token, documento.UUID.ToString())}");
}
catch (FallaValidacion e)
{
    Console.WriteLine($"{e.GetType().Name} {e.Codigo}: {e.Mensaje} (sugerencia: {e.Sugerencia})");
}
catch (FallaSesion e)
{
    Console.WriteLine($"{e.GetType().Name} {e.Codigo}: {e.Mensaje}");
}
catch (FallaAplicacion e)
{
    Console.WriteLine($"{e.GetType().Name} {e.Codigo}: {e.Mensaje}");
}
