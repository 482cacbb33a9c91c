using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DotNetWindowsRegistry;
using EmbeddedUI.Services.SystemValidation.FDT;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using static EmbeddedUI.Services.SystemValidation.FDT.DtmInfo;

namespace EmbeddedUI.Services.SystemValidation;

/// <summary>
/// Represents a prerequisite check to validate the presence of an earlier FDT 1.2.1 library version and the need for a registry migration.
/// </summary>
[SuppressMessage("Major Code Smell", "S101:Types should be named in PascalCase", Justification = "Defined by DTM key.")]
public class EarlierDtmLibraryCheck : IPrerequisiteCheck
{
    private readonly IRegistry _registry;
    private readonly IMigrationFileReader _reader;
    private readonly IStringLocalizer _stringLocalizer;
    private readonly ILogger<EarlierDtmLibraryCheck> _logger;

    /// <summary>
    /// Supported DTMs.
    /// </summary>
    private readonly string[] _goodProgIDs =
    {
        "DDCHEHFDT12Main.CFDT12BO",
        "DDCHEHIPCFDT12Main.CFDT12BO",
        "DDCHEHSCDIFDT12Main.CFDT12BO",
        "DDCHEHSPCPFDT12Main.CFDT12BO",
        "DDCPBEHFDT12Main.CFDT12BO",
        "DDFDTFrameWork.CA80xxEHStandardCode",
        "DDFDTFrameWork.CM442EHStandardCode",
        "DDFDTFrameWork.CM44xEHStandardCode",
        "DDFDTFrameWork.CSF22EHStandardCode",
        "DDFDTFrameWork.CSF48EHStandardCode",
        "DDFDTFrameWork.CSFxxEHStandardCode",
        "DDFDTFrameWork.CSP44EHStandardCode",
        "DDFDTFrameWork.CSPxxEHStandardCode",
        "DDFDTFrameWork.EHStandardCode",
        "EH.DTMLib121",
        "EH.DTMLibrary",
        "EH.Levelflex",
        "EH.LevelflexV2",
        "EH.ProToF",
        "EHW.ENGYCAL"
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="EarlierDtmLibraryCheck"/> class.
    /// </summary>
    public EarlierDtmLibraryCheck(
        IRegistry registry,
        IMigrationFileReader migrationFileReader,
        IStringLocalizer stringLocalizer,
        ILogger<EarlierDtmLibraryCheck> logger)
    {
        Title = stringLocalizer.GetString("PreviousSetupValidation_Text", "...");
        _registry = registry;
        _reader = migrationFileReader;
        _stringLocalizer = stringLocalizer;
        _logger = logger;
    }

    /// <summary>
    /// Gets the localized title of the prerequisite check.
    /// </summary>
    public LocalizedString Title { get; }

    /// <summary>
    /// Performs an asynchronous validation to determine if a migration has been previously performed
    /// and, if not, whether an earlier version of the FDT 1.2.1 library is present.
    /// </summary>
    public Task<PrerequisiteCheckResult> ValidateAsync()
    {
        return Task.Run(Validate);
    }

    private PrerequisiteCheckResult Validate()
    {
        // A recorded migration state of "done" ends the check before any file or registry work, so
        // an earlier library is never reported once migration has finished.
        if (DTMSetup.Registry.RegistryHelper.GetRegistryMigrationState() == "done")
        {
            return PrerequisiteCheckResult.Ok(_stringLocalizer.GetString("PreviousSetupValidation_Text", string.Empty));
        }

        // A pending migration file wins over a registry scan: the user is told to continue that
        // migration, with its date and the sorted list it holds.
        if (_reader.TryRead(out var previousList, out var date))
        {
            _logger.LogDebug("PreviousSetupValidation: {0} DTM(s) found in pending migration, continue migration.", previousList.Length);

            return PrerequisiteCheckResult.Warning(
                _stringLocalizer.GetString("PreviousSetupValidation_Pending", date, FormatDtmList(previousList)));
        }

        // Only reached when no migration file exists; a fresh scan that finds known DTMs asks for
        // a new migration without listing them.
        if (TryScan(out previousList))
        {
            _logger.LogDebug("PreviousSetupValidation: {0} DTM(s) found, migration is necessary.", previousList.Length);

            return PrerequisiteCheckResult.Warning(
                _stringLocalizer.GetString("PreviousSetupValidation_MigrationNeeded"));
        }

        _logger.LogDebug("PreviousSetupValidation: No DTMs found.");

        // Both the "done" path and the nothing-found path report Ok with the same text.
        return PrerequisiteCheckResult.Ok(_stringLocalizer.GetString("PreviousSetupValidation_Text", string.Empty));
    }

    /// <summary>
    /// Helper to scan the registry for the FDT components.
    /// </summary>
    private bool TryScan(out string[] dtmList)
    {
        // Any registry failure is logged and treated as no DTMs found, so a scan error never
        // blocks setup.
        try
        {
            var foundDtms = ScanRegistry();

            if (foundDtms.Any() == false)
            {
                dtmList = Array.Empty<string>();
                return false;
            }

            dtmList = foundDtms.ToArray();
            return true;
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "DTM Scanner: Error while scanning.");
            dtmList = Array.Empty<string>();
            return false;
        }
    }

    private List<string> ScanRegistry()
    {
        // The 32-bit registry view is opened explicitly, so on a 64-bit system only 32-bit COM
        // registrations are scanned.
        var clsidRootKey = _registry
            .OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32)
            .OpenSubKey("CLSID");

        var clsIdKeys = clsidRootKey.GetSubKeyNames();
        IRegistryKey subKey;
        var foundDtms = new List<string>();

        // search DTMs by category
        foreach (var uuid in clsIdKeys)
        {
            subKey = clsidRootKey.OpenSubKey(uuid);
            // Subkey names are keyed by lower case so the lookups below match regardless of how
            // the registry cased them; the original name is kept to reopen the key.
            var contentNames = new Dictionary<string, string>();

            foreach (var contentName in subKey.GetSubKeyNames())
            {
                contentNames.Add(contentName.ToLowerInvariant(), contentName);
            }

            // Only classes with both an implemented categories key and a ProgID key can be DTMs;
            // others are skipped.
            if (contentNames.ContainsKey(_keyCategories) &&
                contentNames.ContainsKey(_keyProgID))
            {
                HandleFdtSubKey(subKey, foundDtms, contentNames);
            }
        }

        return foundDtms;
    }

    private void HandleFdtSubKey(IRegistryKey subkey, List<string> foundDtms, Dictionary<string, string> contentNames)
    {
        var info = new DtmInfo();
        // Where with Any stops at the first uuid that is a known FDT category, so the DtmInfo may
        // not hold every category of the class.
        var isDtm = subkey.OpenSubKey(contentNames[_keyCategories])
            .GetSubKeyNames()
            .Where(uuid => info.AddCatId(uuid))
            .Any();

        if (isDtm)
        {
            // The default value of the ProgID key holds the ProgID itself; a key without one names
            // no known DTM.
            var progId = subkey.OpenSubKey(contentNames[_keyProgID]).GetValue(null)?.ToString();

            // A DTM counts only if its ProgID is in the supported list, compared without regard to
            // case.
            if (IsKnownProgId(progId))
            {
                foundDtms.Add(progId);
            }
        }
    }

    private static string FormatDtmList(string[] dtmList)
    {
        var stringBuilder = new StringBuilder();

        // Sorts the caller's array in place before joining it one entry per line.
        Array.Sort(dtmList);

        foreach (var dtm in dtmList)
        {
            stringBuilder.AppendLine(dtm);
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Validates that the provided programmatic identifier is well-known and in scope
    /// of the redistributed old DTM registry migration files.
    /// </summary>
    private bool IsKnownProgId(string progId)
    {
        return Array.Exists(_goodProgIDs, dtm => string.Compare(progId, dtm, true) == 0);
    }

    private const string _keyCategories = "implemented categories";
    private const string _keyProgID = "progid";
}
