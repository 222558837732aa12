/// <summary>
/// Holds ten pieces of install and license state as plain get/set properties. Every value,
/// including timestamps and yes/no flags, is kept as a string with no conversion or checking, so
/// callers must parse them.
/// </summary>
public class BBJSON
{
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

    public string InstallTimeStamp { get => installTimeStamp; set => installTimeStamp = value; }
    public string GUID { get => gUID; set => gUID = value; }
    public string License { get => license; set => license = value; }
    public string EmailNotificationLicense { get => emailNotificationLicense; set => emailNotificationLicense = value; }
    public string EmailLicenseUpgradeExpiration { get => emailLicenseUpgradeExpiration; set => emailLicenseUpgradeExpiration = value; }
    /// <summary>
    /// The property has a 1 suffix because its backing field already uses the name LicenseLifetime,
    /// and C# does not allow two members of one class to share a name.
    /// </summary>
    public string LicenseLifetime1 { get => LicenseLifetime; set => LicenseLifetime = value; }
    public string IsBlacklisted { get => isBlacklisted; set => isBlacklisted = value; }
    public string IsRefundedMainLicense { get => isRefundedMainLicense; set => isRefundedMainLicense = value; }
    public string IsRefundedEmailUpgrade { get => isRefundedEmailUpgrade; set => isRefundedEmailUpgrade = value; }
    public string WasLicenseTransferred { get => wasLicenseTransferred; set => wasLicenseTransferred = value; }
}
