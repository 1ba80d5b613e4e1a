/*
 * A settable set of analysis ids, plus a shared ANY_ID constant.
 */
using System.Collections.Generic;

namespace Obrinex.ApoIdentCore.SoftwareDevelopment.Spectra
{
    public interface IAnalysisId
    {
        public const string ANY_ID = "ANY_ID";

        HashSet<string> Ids { get; set; }
    }
}
