/*
 * Re-exposes three SecurityProtocolType members as constants, each equal to the enum value of the
 * same name.
 */
namespace System.Net
{
    public static class SecurityProtocolTypeExtensions
    {
        public const SecurityProtocolType SystemDefault = SecurityProtocolType.SystemDefault;
        public const SecurityProtocolType Tls11 = SecurityProtocolType.Tls11;
        public const SecurityProtocolType Tls12 = SecurityProtocolType.Tls12;
    }
}
