/*
 * Holds a set of install and license details as plain strings: an install timestamp, an
 * identifier, license values, an upgrade expiration and several yes/no-style flags. Each public
 * property reads and writes its own private field directly. There is no parsing, validation or
 * shared state, so a value comes back exactly as it was stored.
 */
namespace DalvaZa
{
    public class BBJSON
    {
        /// <summary>
        /// The timestamp is kept as text, so whatever format a caller stores is returned unchanged
        /// and must be parsed by the reader.
        /// </summary>
        public string InstallTimeStamp
        {
            get
            {
                return this.installTimeStamp;
            }

            set
            {
                this.installTimeStamp = value;
            }
        }

        public string GUID
        {
            get
            {
                return this.gUID;
            }

            set
            {
                this.gUID = value;
            }
        }

        public string License
        {
            get
            {
                return this.license;
            }

            set
            {
                this.license = value;
            }
        }

        public string EmailNotificationLicense
        {
            get
            {
                return this.emailNotificationLicense;
            }

            set
            {
                this.emailNotificationLicense = value;
            }
        }

        public string EmailLicenseUpgradeExpiration
        {
            get
            {
                return this.emailLicenseUpgradeExpiration;
            }

            set
            {
                this.emailLicenseUpgradeExpiration = value;
            }
        }

        /// <summary>
        /// The public name differs from the backing field: the property LicenseLifetime1 reads and
        /// writes the private field LicenseLifetime, so both names refer to one value.
        /// </summary>
        public string LicenseLifetime1
        {
            get
            {
                return this.LicenseLifetime;
            }

            set
            {
                this.LicenseLifetime = value;
            }
        }

        /// <summary>
        /// This flag and the ones after it are strings rather than booleans, so callers must
        /// compare or parse the text themselves, and an unset flag reads as null rather than false.
        /// </summary>
        public string IsBlacklisted
        {
            get
            {
                return this.isBlacklisted;
            }

            set
            {
                this.isBlacklisted = value;
            }
        }

        public string IsRefundedMainLicense
        {
            get
            {
                return this.isRefundedMainLicense;
            }

            set
            {
                this.isRefundedMainLicense = value;
            }
        }

        public string IsRefundedEmailUpgrade
        {
            get
            {
                return this.isRefundedEmailUpgrade;
            }

            set
            {
                this.isRefundedEmailUpgrade = value;
            }
        }

        public string WasLicenseTransferred
        {
            get
            {
                return this.wasLicenseTransferred;
            }

            set
            {
                this.wasLicenseTransferred = value;
            }
        }

        /// <summary>
        /// No field is given an initial value, so each string property returns null until it is
        /// set.
        /// </summary>
        private string installTimeStamp;
        private string gUID;
        private string license;
        private string emailNotificationLicense;
        private string emailLicenseUpgradeExpiration;
        private string LicenseLifetime;
        private string isBlacklisted;
        private string isRefundedMainLicense;
        private string isRefundedEmailUpgrade;
        private string wasLicenseTransferred;
    }
}
