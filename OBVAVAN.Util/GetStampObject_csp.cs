/*
 * Pairs a certificate name with a PIN as one value type.
 */
namespace OBVAVAN.Util
{
    public struct GetStampObject_csp
    {
        public string certName;
        public string pin;
    }
}
