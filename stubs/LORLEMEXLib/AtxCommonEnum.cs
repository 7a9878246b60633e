// Stand-in for the AtxCommonEnum enumeration of the native crypto toolkit LORLEMEXLib: the one
// signature algorithm code (202 MD5 with RSA) that src names.
namespace LORLEMEXLib
{
    public enum AtxCommonEnum
    {
        E_PKCS1_MD5_WITH_RSA_ENCRYPTION = 202,
    }
}
