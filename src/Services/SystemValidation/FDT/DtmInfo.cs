using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EmbeddedUI.Services.SystemValidation.FDT;

/// <summary>
/// Represents information of a DTM.
/// </summary>
public class DtmInfo
{
    /// <summary>
    /// All known FDT component categories.
    /// </summary>
    public enum CatId
    {
        FDT_DTM,
        FDT_DEVICE,
        FDT_MODULE,
        FDT_CHANNEL,
        FDT_COMMUNICATION,
        FDT_PRESENTATIONACTIVEXCONTROL,
        FDT_PRESENTATION,
        FDT_PROFIBUS_DPV0,
        FDT_HART,
        FDT_PROFIBUS_DPV1,
        FDT_BTM,
        FDT_DTM_CLR2,
        FDT_FF_STD_BLOCK,
        FDT_FF_H1,
        FDT_FF_HSE
    }

    /// <summary>
    /// All FDT component categories and their uuid's.
    /// </summary>
    private readonly IReadOnlyDictionary<string, CatId> _categoryByUuid = new Dictionary<string, CatId>()
    {
        { "{036D1490-387B-11D4-86E1-00E0987270B9}", CatId.FDT_DTM },
        { "{036D1491-387B-11D4-86E1-00E0987270B9}", CatId.FDT_DEVICE },
        { "{036D1492-387B-11D4-86E1-00E0987270B9}", CatId.FDT_MODULE },
        { "{036D1493-387B-11D4-86E1-00E0987270B9}", CatId.FDT_CHANNEL },
        { "{036D1494-387B-11D4-86E1-00E0987270B9}", CatId.FDT_COMMUNICATION },
        { "{036D1495-387B-11D4-86E1-00E0987270B9}", CatId.FDT_PRESENTATIONACTIVEXCONTROL },
        { "{036D1496-387B-11D4-86E1-00E0987270B9}", CatId.FDT_PRESENTATION },
        { "{036D1497-387B-11D4-86E1-00E0987270B9}", CatId.FDT_PROFIBUS_DPV0 },
        { "{036D1498-387B-11D4-86E1-00E0987270B9}", CatId.FDT_HART },
        { "{036D1499-387B-11D4-86E1-00E0987270B9}", CatId.FDT_PROFIBUS_DPV1 },
        { "{036D1690-387B-11D4-86E1-00E0987270B9}", CatId.FDT_BTM },
        { "{15E5ED7E-7D14-4E1C-9F83-C5C07730153F}", CatId.FDT_DTM_CLR2 },
        { "{036D1691-387B-11D4-86E1-00E0987270B9}", CatId.FDT_FF_H1 },
        { "{036D1692-387B-11D4-86E1-00E0987270B9}", CatId.FDT_FF_HSE },
        { "{036D1693-387B-11D4-86E1-00E0987270B9}", CatId.FDT_FF_STD_BLOCK },
    };

    private readonly HashSet<CatId> _categoryIds = new HashSet<CatId>();

    /// <summary>
    /// Gets the FDT component categories of a DTM.
    /// </summary>
    public IReadOnlyCollection<CatId> CategoryIds => _categoryIds;

    /// <summary>
    /// Adds an associate category.
    /// </summary>
    /// <param name="uuid">The uuid of the category.</param>
    /// <returns>true if the category is a known FDT component category.</returns>
    public bool AddCatId(string uuid)
    {
        // Registry uuids are upper-cased so they match the keys below regardless of case; braces
        // must still be present.
        var normedUuid = uuid.ToUpperInvariant();

        if (_categoryByUuid.ContainsKey(normedUuid))
        {
            // Duplicates are ignored by the set, so a category reported twice is stored once.
            _categoryIds.Add(_categoryByUuid[normedUuid]);
            return true;
        }

        // Unknown uuids return false and are not stored; callers use this to tell DTMs from other
        // COM classes.
        return false;
    }

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append("DTM(");
        builder.Append("Categories:");
        // Categories appear by enum name separated by spaces, for example "DTM(Categories:FDT_DTM
        // FDT_HART)".
        builder.Append(string.Join(" ", CategoryIds));
        builder.Append(")");

        return builder.ToString();
    }
}
