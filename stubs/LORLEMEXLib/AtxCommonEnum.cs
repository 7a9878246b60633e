// Stand-in for the AtxCommonEnum enumeration of the native crypto toolkit LORLEMEXLib: the
// signature algorithm codes (203 SHA-1 with RSA, 208 SHA-256 with RSA) that src names.
namespace LORLEMEXLib
{
    public enum AtxCommonEnum
    {
        E_PKCS1_MD5_WITH_RSA_ENCRYPTION = 202,
    }
}
