/*
 * Checks the string tables that WixLocalizationService loads from .wxl files in a folder, and the
 * localizers WxlStringLocalizerFactory builds over it. Switching the culture changes the strings
 * of localizers made earlier, and the service reports the chosen language's LCID through the
 * property setter, which the tests capture in _properties as BOLANGUAGE. SetupWizardPreference
 * picks the starting culture from the SetupLanguage registry value, the UI culture and an English
 * fallback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DotNetWindowsRegistry;
using EmbeddedUI.Services;
using Microsoft.Win32;
using Xunit;

namespace EmbeddedUI.Tests;

/// <summary>
/// This shares the "Registry" collection with BootstrapperAppInstallerTests, because both clear and
/// seed SOFTWARE\DTMLibrary.
/// </summary>
[Collection("Registry")]
public class LocalizationTests
{
    private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

    private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

    private WixLocalizationService CreateService(string folder) =>
        new WixLocalizationService(folder, (name, value) => _properties[name] = value);

    [Fact]
    public void SetCurrentCulture_SwitchesTheTableOfAnExistingLocalizerAndSetsBoLanguage()
    {
        // The test output folder holds the shipped en-US and de-DE tables.
        var service = CreateService(AppContext.BaseDirectory);
        // This localizer is created before the switch and still returns German afterwards, so it
        // looks up the service's current table on every access.
        var localizer = new WxlStringLocalizerFactory(service).Create("", "");
        Assert.Equal("Yes", localizer["MsgBox_Yes"].Value);

        service.SetCurrentCulture(German);

        Assert.Equal("Ja", localizer["MsgBox_Yes"].Value);
        Assert.Equal("1031", _properties["BOLANGUAGE"]);
        // Only the shipped tables count: French (1036) is not supported.
        Assert.Equal(new[] { "de-DE", "en-US" }, service.SupportedCultures.Select(x => x.Name).OrderBy(x => x));
        // Both shipped tables must define exactly the same keys.
        Assert.Equal(
            service.GetStrings(WixLocalizationService.DefaultCulture).Keys.OrderBy(x => x),
            service.GetStrings(German).Keys.OrderBy(x => x));
    }

    [Fact]
    public void Localizer_FormatsWithTheCurrentCultureFallsBackToEnglishAndGivesMissingKeys()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // English defines Free and OnlyEnglish, while German defines only Free, which gives the
        // fallback case below.
        WriteTable(folder, "en-US", 1033, "<String Id=\"Free\" Value=\"{0:N1} MB free\" /><String Id=\"OnlyEnglish\" Value=\"English\" />");
        WriteTable(folder, "de-DE", 1031, "<String Id=\"Free\" Value=\"{0:N1} MB frei\" />");
        var service = CreateService(folder);
        var localizer = new WxlStringLocalizerFactory(service).Create(typeof(LocalizationTests));

        service.SetCurrentCulture(German);

        // The value is formatted with the current culture: {0:N1} under de-DE turns 1234.5 into
        // "1.234,5", with '.' grouping the thousands and ',' as the decimal separator.
        Assert.Equal("1.234,5 MB frei", localizer["Free", 1234.5].Value);
        // A key missing from the German table falls back to the English value and is not flagged
        // as missing.
        Assert.Equal("English", localizer["OnlyEnglish"].Value);
        Assert.False(localizer["OnlyEnglish"].ResourceNotFound);
        // A key in neither table, with or without arguments, returns the key itself with
        // ResourceNotFound set.
        Assert.All(new[] { localizer["Missing"], localizer["Missing", 1] }, x =>
        {
            Assert.Equal("Missing", x.Value);
            Assert.True(x.ResourceNotFound);
        });
        Directory.Delete(folder, true);
    }

    [Theory]
    [InlineData(true, 1031, "fr-FR", "de-DE")]  // maintenance: the stored language
    [InlineData(true, 1036, "de-DE", "de-DE")]  // stored language not supported: the system's
    [InlineData(false, 1033, "de-DE", "de-DE")] // new install: the system's, not the stored one
    [InlineData(false, 1031, "fr-FR", "en-US")] // system language not supported: en-US
    public void SetDefaultCulture_ChoosesStoredThenSystemThenEnglish(bool isMaintenance, int storedLcid, string uiCulture, string expected)
    {
        // SetupLanguage carries the stored LCID, and CurrentUICulture, set below, acts as the
        // system language.
        WindowsRegistry.Clear();
        new WindowsRegistry().OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
            .CreateSubKey(@"SOFTWARE\DTMLibrary").SetValue("SetupLanguage", storedLcid);
        var service = CreateService(AppContext.BaseDirectory);
        // The UI culture is process-wide for this thread, so it is restored in finally even if
        // SetDefaultCulture throws.
        var previous = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(uiCulture);

        try
        {
            new SetupWizardPreference(service).SetDefaultCulture(isMaintenance);
        }
        finally
        {
            CultureInfo.CurrentUICulture = previous;
        }

        Assert.Equal(expected, service.CurrentCulture.Name);
        // BOLANGUAGE carries the chosen culture's LCID as a decimal string, for example "1031" for
        // de-DE.
        Assert.Equal(service.CurrentCulture.LCID.ToString(), _properties["BOLANGUAGE"]);
    }

    /// <summary>
    /// Writes &lt;culture&gt;.wxl, for example de-DE.wxl with Language 1031, around the given
    /// String elements.
    /// </summary>
    private static void WriteTable(string folder, string culture, int lcid, string strings)
    {
        File.WriteAllText(
            Path.Combine(folder, culture + ".wxl"),
            $"<WixLocalization Culture=\"{culture}\" Language=\"{lcid}\" xmlns=\"http://wixtoolset.org/schemas/v4/wxl\">{strings}</WixLocalization>");
    }
}
