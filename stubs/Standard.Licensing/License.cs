// Stand-in for the NuGet package Standard.Licensing, which is not served here.
// A licence is an XML document whose fields are signed with ECDSA (P-256, SHA-256).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Standard.Licensing
{
    /// <summary>Kind of licence; the code compares against Trial and defaults to Standard.</summary>
    public enum LicenseType
    {
        Trial = 1,
        Standard = 2
    }

    /// <summary>The licensee named in a licence.</summary>
    public class Customer
    {
        internal Customer(XElement element) => _element = element;

        private readonly XElement _element;

        public string Name => _element.Element("Name")?.Value ?? string.Empty;

        public string Email => _element.Element("Email")?.Value ?? string.Empty;
    }

    /// <summary>Named string values carried by a licence (e.g. product features).</summary>
    public class LicenseAttributes
    {
        internal LicenseAttributes(XElement element) => _element = element;

        private readonly XElement _element;

        /// <summary>Value of the named attribute, or null when the licence does not hold it.</summary>
        public string? Get(string name) =>
            _element.Elements("Feature").FirstOrDefault(e => (string?)e.Attribute("name") == name)?.Value;
    }

    /// <summary>
    /// A licence held as an XML element. Its fields are covered by the Signature element, which is an
    /// ECDSA signature over the element's text without the Signature element.
    /// </summary>
    public class License
    {
        private readonly XElement _xml;

        private License(XElement xml) => _xml = xml;

        public static LicenseBuilder New() => new LicenseBuilder();

        /// <summary>Parses a licence from the XML text made by <see cref="ToString"/>.</summary>
        public static License Load(string xmlData)
        {
            var xml = XElement.Parse(xmlData);
            if (xml.Name != "License")
                throw new FormatException("The text is not a license document.");
            return new License(xml);
        }

        public Guid Id => Guid.TryParse(_xml.Element("Id")?.Value, out var id) ? id : Guid.Empty;

        public LicenseType Type =>
            Enum.TryParse<LicenseType>(_xml.Element("Type")?.Value, out var type) ? type : default;

        public int Quantity =>
            int.TryParse(_xml.Element("Quantity")?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var q) ? q : 0;

        /// <summary>Expiry in local time (stored in UTC); DateTime.MinValue when absent or unreadable.</summary>
        public DateTime Expiration =>
            DateTime.TryParse(_xml.Element("Expiration")?.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var exp)
                ? exp.ToLocalTime()
                : DateTime.MinValue;

        public LicenseAttributes ProductFeatures => new LicenseAttributes(_xml.Element("ProductFeatures") ?? new XElement("ProductFeatures"));

        public Customer Customer => new Customer(_xml.Element("Customer") ?? new XElement("Customer"));

        public string? Signature => _xml.Element("Signature")?.Value;

        public override string ToString() => _xml.ToString();

        /// <summary>The text that the signature covers: the licence element without its Signature.</summary>
        private static byte[] SignedData(XElement xml)
        {
            var copy = new XElement(xml);
            copy.Elements("Signature").Remove();
            return Encoding.UTF8.GetBytes(copy.ToString(SaveOptions.DisableFormatting));
        }

        internal static License Sign(XElement xml, string privateKey, string passPhrase)
        {
            using var ecdsa = ECDsa.Create();
            ecdsa.ImportEncryptedPkcs8PrivateKey(passPhrase, Convert.FromBase64String(privateKey), out _);
            var signature = ecdsa.SignData(SignedData(xml), HashAlgorithmName.SHA256);
            xml.Add(new XElement("Signature", Convert.ToBase64String(signature)));
            return new License(xml);
        }

        /// <summary>True when the Signature element verifies against the given public key.</summary>
        internal bool VerifySignature(string? publicKey)
        {
            if (string.IsNullOrEmpty(publicKey) || string.IsNullOrEmpty(Signature))
                return false;
            try
            {
                using var ecdsa = ECDsa.Create();
                ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                return ecdsa.VerifyData(SignedData(_xml), Convert.FromBase64String(Signature), HashAlgorithmName.SHA256);
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return false;
            }
        }
    }

    /// <summary>Collects a licence's fields and signs them.</summary>
    public class LicenseBuilder
    {
        private Guid _id;
        private LicenseType _type = LicenseType.Standard;
        private DateTime _expiration = DateTime.MaxValue;
        private int _quantity;
        private IDictionary<string, string> _features = new Dictionary<string, string>();
        private string _name = string.Empty;
        private string _email = string.Empty;

        internal LicenseBuilder() { }

        public LicenseBuilder WithUniqueIdentifier(Guid id) { _id = id; return this; }

        public LicenseBuilder As(LicenseType type) { _type = type; return this; }

        public LicenseBuilder ExpiresAt(DateTime date) { _expiration = date; return this; }

        public LicenseBuilder WithMaximumUtilization(int utilization) { _quantity = utilization; return this; }

        public LicenseBuilder WithProductFeatures(IDictionary<string, string> productFeatures) { _features = productFeatures; return this; }

        public LicenseBuilder LicensedTo(string name, string email) { _name = name; _email = email; return this; }

        /// <summary>
        /// Builds the licence document and signs it with the encrypted private key made by
        /// <see cref="Security.Cryptography.KeyPair.ToEncryptedPrivateKeyString"/>, unlocked by passPhrase.
        /// </summary>
        public License CreateAndSignWithPrivateKey(string privateKey, string passPhrase)
        {
            var xml = new XElement("License",
                new XElement("Id", _id.ToString()),
                new XElement("Type", _type.ToString()),
                new XElement("Expiration", _expiration.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)),
                new XElement("Quantity", _quantity.ToString(CultureInfo.InvariantCulture)),
                new XElement("Customer", new XElement("Name", _name), new XElement("Email", _email)),
                new XElement("ProductFeatures", _features.Select(f => new XElement("Feature", new XAttribute("name", f.Key), f.Value))));
            return License.Sign(xml, privateKey, passPhrase);
        }
    }
}
