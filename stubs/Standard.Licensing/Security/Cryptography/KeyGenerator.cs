// Stand-in for the NuGet package Standard.Licensing, which is not served here.
// Key pairs are ECDSA P-256 keys from System.Security.Cryptography.
using System.Security.Cryptography;

namespace Standard.Licensing.Security.Cryptography
{
    /// <summary>Makes fresh ECDSA (P-256) key pairs for signing licences.</summary>
    public class KeyGenerator
    {
        private KeyGenerator() { }

        public static KeyGenerator Create() => new KeyGenerator();

        public KeyPair GenerateKeyPair() => new KeyPair(ECDsa.Create(ECCurve.NamedCurves.nistP256));
    }

    /// <summary>A generated key pair, exported as base64 text.</summary>
    public class KeyPair
    {
        private readonly ECDsa _key;

        internal KeyPair(ECDsa key) => _key = key;

        /// <summary>The private key as base64 of an encrypted PKCS#8 block, locked with passPhrase.</summary>
        public string ToEncryptedPrivateKeyString(string passPhrase) =>
            Convert.ToBase64String(_key.ExportEncryptedPkcs8PrivateKey(passPhrase,
                new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 100_000)));

        /// <summary>The public key as base64 of its SubjectPublicKeyInfo.</summary>
        public string ToPublicKeyString() => Convert.ToBase64String(_key.ExportSubjectPublicKeyInfo());
    }
}
