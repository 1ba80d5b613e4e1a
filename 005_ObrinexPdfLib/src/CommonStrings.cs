/*
 * Holds heading strings for a substance overview PDF, each fetched once through Catalog.GetString
 * when the class is first used, so later changes to the catalog do not affect them.
 */
using System;
using Obrinex.Unix;

namespace Obrinex.PdfLib
{
    public static class CommonStrings
    {
        public static readonly string SUBSTANCE_OVERVIEW_TOC_AVAILABLE_INSERT = Catalog.GetString("Table of Contents - Available Substances with Sample Insert");
        public static readonly string SUBSTANCE_OVERVIEW_TOC_AVAILABLE = Catalog.GetString("Table of Contents - Available Substances");
        public static readonly string SUBSTANCE_OVERVIEW_TOC_NOT_MEASURABLE = Catalog.GetString("Table of Contents - Not Measurable Substances");
        public static readonly string SUBSTANCE_OVERVIEW_VERSION_FROM = Catalog.GetString("Version from");
    }
}
