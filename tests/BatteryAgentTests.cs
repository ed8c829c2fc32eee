using System;
using System.IO;
using System.Linq;
using Evritra.Modern.Contracts.BatteryManagement;
using Evritra.Modern.Plugins.IdeaNotebookPlugin;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using IdeaNotebookAddin;
using Xunit;

// The agent and the parser are singletons and the stand-ins read environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BatteryAgentTests : IDisposable
{
    /// <summary>
    /// GetTempFileName creates an empty file, so the driver reads its defaults until a test appends
    /// a value: charge mode 1, night charge 2, EM support 1 and adapter status 1.
    /// </summary>
    private readonly string m_state = Path.GetTempFileName();
    private readonly string m_smbios = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// xUnit creates a new instance per test, so the file and folder are fresh each time, but the
    /// agent is the same singleton throughout.
    /// </summary>
    private readonly BatteryAgent m_agent = BatteryAgent.GetInstance();

    public BatteryAgentTests()
    {
        Environment.SetEnvironmentVariable("EM_DRIVER_STATE", m_state);
        Environment.SetEnvironmentVariable("SMBIOS_PATH", m_smbios);
    }

    public void Dispose()
    {
        File.Delete(m_state);
        Directory.Delete(m_smbios, true);
    }

    /// <summary>
    /// Appending is enough to override a default or an earlier line, because the driver loads lines
    /// in order and the last value for a key wins.
    /// </summary>
    private void Driver(string key, int value) => File.AppendAllText(m_state, key + "=" + value + "\n");

    /// <summary>
    /// Single throws if the key appears zero times or more than once. Call this only after an agent
    /// write, which rewrites the file with each key once.
    /// </summary>
    private string DriverValue(string key) =>
        File.ReadAllLines(m_state).Single(line => line.StartsWith(key + "=")).Substring(key.Length + 1);

    private void Smbios(string name, string value) => File.WriteAllText(Path.Combine(m_smbios, name), value + "\n");

    [Fact]
    public void StartGivesOneAgent()
    {
        Assert.Same(m_agent, BatteryAgent.GetInstance());
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(0, false)]
    public void InformationCapabilityTellsWhetherEmDriverIsInstalled(int emSupport, bool expected)
    {
        Driver("EmSupport", emSupport);
        // The cast selects the information contract's GetCapability rather than the management
        // one.
        Assert.Equal(expected, ((IBatteryInformation)m_agent).GetCapability().IsSupported);
    }

    [Theory]
    [InlineData(1, "Supported")]
    [InlineData(2, "Limited")]
    [InlineData(0, "NotSupported")]
    public void BatteryInformationGivesAdapterStatus(int status, string expected)
    {
        // Status 0 is neither 1 nor 2, so it takes the default branch.
        Driver("AdapterStatus", status);
        Assert.Equal(expected, m_agent.GetBatteryInformation().AdapterStatus);
    }

    [Theory]
    [InlineData("sys_vendor", "ANY", SupportedBatteryChargeModeType.Normal | SupportedBatteryChargeModeType.Express | SupportedBatteryChargeModeType.Storage)]
    [InlineData("bios_version", "8HCN31WW", SupportedBatteryChargeModeType.Normal | SupportedBatteryChargeModeType.Express)]
    [InlineData("product_name", "81AY0011US", SupportedBatteryChargeModeType.Normal | SupportedBatteryChargeModeType.Storage)]
    public void ManagementCapabilityTakesListedMachinesModesOut(string file, string value, SupportedBatteryChargeModeType expected)
    {
        // Each row writes one DMI file. A vendor matching no list keeps all three modes, 8HCN31WW
        // is expected to lose Storage, and 81AY0011US is expected to lose Express.
        Smbios(file, value);
        Assert.Equal(expected, ((IBatteryManagement)m_agent).GetCapability().SupportedChargeMode);
    }

    [Fact]
    public void ManagementCapabilityOffersNoModeWithoutEmDriver()
    {
        Driver("EmSupport", 0);
        Assert.Equal((SupportedBatteryChargeModeType)0, ((IBatteryManagement)m_agent).GetCapability().SupportedChargeMode);
    }

    [Fact]
    public void BatteryStatusDecodesAllThreeModes()
    {
        // Driver code 3 is Storage, and BatteryMode 5 is 1 | 4, which gives MaxRun |
        // QuickFullCharge. Night charge 1 is Enable.
        Driver("ChargeMode", 3);
        Driver("BatteryMode", 5);
        Driver("NightCharge", 1);
        BatteryMgmtResponse response = m_agent.GetBatteryStatus();
        Assert.Equal(BatteryChargeModeType.Storage, response.BatteryChargeMode);
        Assert.Equal(BatteryTemporaryModeType.BatteryMaxRun | BatteryTemporaryModeType.QuickFullCharge, response.BatteryTemporaryMode);
        Assert.Equal(BatteryNightChargeModeType.Enable, response.BatteryNightChargeMode);
    }

    [Fact]
    public void SetChargeModeWritesDriverAndReadsBack()
    {
        BatteryMgmtRequest request = new BatteryMgmtRequest { BatteryChargeMode = BatteryChargeModeType.Storage };
        Assert.Equal(BatteryChargeModeType.Storage, m_agent.SetBatteryChargeMode(request).BatteryChargeMode);
        // Storage is written as driver code 3, read back through DriverValue after the agent
        // rewrote the file.
        Assert.Equal("3", DriverValue("ChargeMode"));
        Assert.Equal(BatteryChargeModeType.Storage, m_agent.GetBatteryChargeMode().BatteryChargeMode);
    }

    [Fact]
    public void SetChargeModeRefusesNullUnknownAndUnofferedModes()
    {
        // This BIOS version leaves only Normal | Express, value 3. The combined request 3 passes
        // HasFlag but maps to driver code 0, while Storage (4) has code 3 but is not in the
        // supported flags. Both are therefore refused.
        Smbios("bios_version", "8HCN31WW");
        Assert.Throws<ArgumentNullException>(() => m_agent.SetBatteryChargeMode(null));
        Assert.Throws<NullReferenceException>(() => m_agent.SetBatteryChargeMode(new BatteryMgmtRequest()));
        foreach (BatteryChargeModeType mode in new[] { BatteryChargeModeType.Normal | BatteryChargeModeType.Express, BatteryChargeModeType.Storage })
        {
            // Assert.Throws demands the exact type, so a derived exception such as
            // ArgumentException would fail this check.
            Exception e = Assert.Throws<Exception>(() => m_agent.SetBatteryChargeMode(new BatteryMgmtRequest { BatteryChargeMode = mode }));
            Assert.Contains("is invalid", e.Message);
        }
        // No refused request reached the driver, so its default code 1, Normal, remains.
        Assert.Equal(BatteryChargeModeType.Normal, m_agent.GetBatteryChargeMode().BatteryChargeMode);
    }

    [Theory]
    [InlineData(1, BatteryChargeModeType.Normal)]
    [InlineData(0, BatteryChargeModeType.Storage)]
    public void RestoreChargeModeSetsNormalWhenEmDriverIsInstalled(int emSupport, BatteryChargeModeType expected)
    {
        // With EmSupport 0, restore only logs, and the Storage code 3 set just before stays.
        Driver("ChargeMode", 3);
        Driver("EmSupport", emSupport);
        m_agent.RestoreChargeMode();
        Assert.Equal(expected, m_agent.GetBatteryChargeMode().BatteryChargeMode);
    }

    [Fact]
    public void TemporaryModeIsRead()
    {
        // 6 is 2 | 4, which gives LimitCharging | QuickFullCharge.
        Driver("BatteryMode", 6);
        Assert.Equal(BatteryTemporaryModeType.LimitCharging | BatteryTemporaryModeType.QuickFullCharge,
            m_agent.GetBatteryTemporaryMode().BatteryTemporaryMode);
    }

    [Fact]
    public void NightChargeIsSetReadAndRestored()
    {
        BatteryMgmtRequest request = new BatteryMgmtRequest { BatteryNightChargeMode = BatteryNightChargeModeType.Enable };
        Assert.Equal(BatteryNightChargeModeType.Enable, m_agent.SetBatteryNightChargeMode(request).BatteryNightChargeMode);
        Assert.Equal(BatteryNightChargeModeType.Enable, m_agent.GetBatteryNightChargeMode().BatteryNightChargeMode);
        m_agent.RestoreNightChargeMode();
        // Restore writes 2, Disable, which is also the driver's default.
        Assert.Equal("2", DriverValue("NightCharge"));
    }

    [Fact]
    public void NightChargeRefusesNullAndInvalidModes()
    {
        Assert.Throws<ArgumentNullException>(() => m_agent.SetBatteryNightChargeMode(null));
        Assert.Throws<NullReferenceException>(() => m_agent.SetBatteryNightChargeMode(new BatteryMgmtRequest()));
        // 0 is NotSupported and 4 is outside the enum, and both must be refused with a plain
        // Exception.
        foreach (int mode in new[] { 0, 4 })
        {
            Assert.Throws<Exception>(() => m_agent.SetBatteryNightChargeMode(
                new BatteryMgmtRequest { BatteryNightChargeMode = (BatteryNightChargeModeType)mode }));
        }
        // Nothing was written, so the default 2, Disable, is still read.
        Assert.Equal(BatteryNightChargeModeType.Disable, m_agent.GetBatteryNightChargeMode().BatteryNightChargeMode);
    }

    [Fact]
    public void RestoreNightChargeLeavesUnsupportedDriverAlone()
    {
        // This appended 0 overrides the default 2, and restore must leave it in place.
        Driver("NightCharge", 0);
        m_agent.RestoreNightChargeMode();
        Assert.Equal("0", DriverValue("NightCharge"));
    }

    [Fact]
    public void EmDriverChecks()
    {
        // The expectations are that IsEmMissing holds only while the driver is present without EM
        // support, and that DriverPresent 0 clears it again.
        Driver("SpecVersion", 2);
        Assert.Equal(2, BatteryAgent.GetEmSpecVersion());
        Assert.True(m_agent.IsEmDriverInstalled());
        Assert.False(m_agent.IsEmMissing());
        Driver("EmSupport", 0);
        Assert.False(m_agent.IsEmDriverInstalled());
        Assert.True(m_agent.IsEmMissing());
        Driver("DriverPresent", 0);
        Assert.False(m_agent.IsEmMissing());
    }

    [Fact]
    public void FeatureListsMatchTheirMachines()
    {
        ListParser parser = ListParser.GetInstance();
        parser.Parse("QuickCharge");
        // The QuickCharge list is expected to hold 10 entries.
        Assert.Equal(10, parser.FilterList.Count);
        Smbios("product_name", "81AY0011US");
        // For a listed product the expected answers are null for a feature without a list, false
        // where the product is listed, and true for an unknown feature name.
        Assert.Null(m_agent.IsInSupportedList(new SmbInfo(), "ConservationMode"));
        Assert.False(m_agent.IsInSupportedList(new SmbInfo(), "QuickCharge"));
        Assert.True(m_agent.IsInSupportedList(new SmbInfo(), "NoSuchFeature"));
        // a feature without a list must not leave the last feature's name on an empty list
        Assert.False(m_agent.IsInSupportedList(new SmbInfo(), "QuickCharge"));
    }

    [Fact]
    public void UnknownRawModesDecodeToNull()
    {
        // Each value lies outside its decoder's codes: charge codes run 1 to 3, temporary bits sum
        // to at most 7, and night charge has no negative code.
        Assert.Null(m_agent.FillResponseWithCurrentChargingMode(4));
        Assert.Null(m_agent.FillResponseWithCurrentTemporaryMode(8));
        Assert.Null(m_agent.FillResponseWithCurrentNightChargeMode(-1));
    }

    [Fact]
    public void HexadecimalMarkersAreStripped()
    {
        // In the expected result, "0x", the spaces and the opening brace are removed while the
        // closing brace stays.
        Assert.Equal("1F,2B}", BatteryAgent.ReplaceHexadecimalSymbols("{0x1F, 0x 2B}"));
    }
}
