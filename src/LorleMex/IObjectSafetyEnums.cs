/*
 * Bit flags, combinable with bitwise OR, used for declaring object safety options.
 */
namespace LorleMex
{
    public class IObjectSafetyEnums
    {
        public const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        public const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;
    }
}
