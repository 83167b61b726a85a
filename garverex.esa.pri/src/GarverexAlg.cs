namespace garverex.esa.pub
{
    /// <summary>
    /// Algorithms the library names: symmetric ciphers, public-key algorithms, hashes.
    /// </summary>
    public enum GarverexAlg
    {
        AES,
        DES3,
        SM4,
        RSA,
        SM2,
        SHA1,
        SHA256,
        SM3
    }
}
