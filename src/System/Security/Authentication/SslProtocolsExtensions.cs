/*
 * Re-exposes SslProtocols.Tls11 and Tls12 as constants of equal value.
 */
namespace System.Security.Authentication
{
    public static class SslProtocolsExtensions
    {
        public const SslProtocols Tls11 = SslProtocols.Tls11;
        public const SslProtocols Tls12 = SslProtocols.Tls12;
    }
}
