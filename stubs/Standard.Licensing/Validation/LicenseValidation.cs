// Stand-in for the NuGet package Standard.Licensing, which is not served here.
// Validation chain: license.Validate().ExpirationDate().When(...).And().Signature(key).AssertValidLicense().
namespace Standard.Licensing.Validation
{
    /// <summary>One reason a licence is not valid.</summary>
    public interface IValidationFailure
    {
        string Message { get; }
        string HowToResolve { get; }
    }

    public class LicenseExpiredValidationFailure : IValidationFailure
    {
        public string Message => "Licensing for this product has expired!";
        public string HowToResolve => "The license is past its expiration date. Ask the issuer for a renewed license.";
    }

    public class InvalidSignatureValidationFailure : IValidationFailure
    {
        public string Message => "License signature validation error!";
        public string HowToResolve => "The license text or its signature does not match the public key. Use the license and public key exactly as issued.";
    }

    /// <summary>
    /// A list of checks on one licence. Each check may be limited by a When predicate; AssertValidLicense
    /// runs the checks whose predicate holds and returns the failures (none when the licence is valid).
    /// </summary>
    public class LicenseValidationChain
    {
        private sealed class Check
        {
            public required Func<License, bool> IsValid { get; init; }
            public required IValidationFailure Failure { get; init; }
            public Predicate<License>? Condition { get; set; }
        }

        private readonly License _license;
        private readonly List<Check> _checks = new();

        internal LicenseValidationChain(License license) => _license = license;

        /// <summary>Fails when the licence's expiration is not in the future.</summary>
        public LicenseValidationChain ExpirationDate()
        {
            _checks.Add(new Check { IsValid = l => l.Expiration > DateTime.Now, Failure = new LicenseExpiredValidationFailure() });
            return this;
        }

        /// <summary>Fails when the licence's signature does not verify against publicKey.</summary>
        public LicenseValidationChain Signature(string publicKey)
        {
            _checks.Add(new Check { IsValid = l => l.VerifySignature(publicKey), Failure = new InvalidSignatureValidationFailure() });
            return this;
        }

        /// <summary>Runs the check added last only for licences matching the predicate.</summary>
        public LicenseValidationChain When(Predicate<License> predicate)
        {
            if (_checks.Count == 0)
                throw new InvalidOperationException("When must follow a validation.");
            _checks[^1].Condition = predicate;
            return this;
        }

        public LicenseValidationChain And() => this;

        public IEnumerable<IValidationFailure> AssertValidLicense() =>
            _checks.Where(c => (c.Condition == null || c.Condition(_license)) && !c.IsValid(_license))
                   .Select(c => c.Failure)
                   .ToList();
    }

    public static class LicenseValidationExtensions
    {
        public static LicenseValidationChain Validate(this License license) => new LicenseValidationChain(license);
    }
}
