/*
 * Defines two license shapes built on the LicenseType from Standard.Licensing: one describes an
 * issued license and the other the input for creating one. Both default to LicenseType.Standard
 * and ProductType "0".
 */
using Standard.Licensing;
using System;
using System.Security;

namespace Backend.Models
{
    public class TestManagerLicense
    {
        /// <summary>
        /// A DateTime, so it reads DateTime.MinValue until set.
        /// </summary>
        public System.DateTime ExpirationDate { get; set; }
        public string Customer { get; set; }
        public string Email { get; set; }
        public LicenseType LicenseType { get; set; } = LicenseType.Standard;
        public string ProductType { get; set; } = "0";
        public string ConcurrentUser { get; set; } = "1";
        public string Transaction { get; set; } = "1";
        public string RunMode { get; set; }
        public string Active { get; set; }
    }

    public class CreateLicense
    {
        public string Customer { get; set; }
        public string Email { get; set; }
        public LicenseType licenseType { get; set; } = LicenseType.Standard;
        public string ProductType { get; set; } = "0";
        /// <summary>
        /// Unlike the string fields of TestManagerLicense, these are ints: 10 users, 50
        /// transactions and a RemainingDay of -1 unless given.
        /// </summary>
        public int ConcurrentUser { get; set; } = 10;
        public int RemainingDay { get; set; } = -1;
        public int Transaction { get; set; } = 50;
        public string PublicKey { get; set; }
        public string LicenseInfo { get; set; }
    }
}
