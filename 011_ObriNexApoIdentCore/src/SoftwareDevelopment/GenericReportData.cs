/*
 * Supplies randomly generated sample values for report data on the model class ids in Ids: a date
 * string, a two-decimal number and a short lowercase string, each made with a fresh Random on
 * every call.
 */
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.AnalysisModule.Identification;
using Obrinex.Common.I18n;
using Obrinex.ApoIdentCore.SoftwareDevelopment.Spectra;
using System;
using System.Collections.Generic;

namespace Obrinex.ApoIdentCore.SoftwareDevelopment
{
    public class GenericReportData : IAnalysisId
    {
        public GenericReportData()
        {
            Ids = new HashSet<string>
            {
                "PLSA_002",
                "PLSA_003",
                "PLSA_004"
            };
        }

        /// <summary>
        /// Offsets now by 0 to 99 days. The US English locale gets month, day and year separated by
        /// dots; every other locale gets the culture's short date pattern.
        /// </summary>
        public string GetDateTime()
        {
            Random rnd = new Random();
            int offset_days = rnd.Next(0, 100);

            DateTime random_date = DateTime.Now.AddDays(offset_days);

            if (CatalogLocale.GetLocaleType() == CatalogLocale.LocaleType.EnglishUS)
            {
                return random_date.ToString("MM.dd.yyyy");
            }
            else
            {
                return random_date.ToString("d");
            }
        }

        /// <summary>
        /// NextDouble lies in [0,1), so the value lies in [0,100). "F2" rounds it to two decimals
        /// in the current culture, so 0.42137 scaled to 42.137 gives "42.14".
        /// </summary>
        public string GetDouble()
        {
            Random rnd = new Random();
            double val = rnd.NextDouble() * 100.0;
            val = Math.Abs(val);

            return val.ToString("F2");
        }

        /// <summary>
        /// Lengths above 10 are capped at 10 before characters are drawn from the lowercase letters
        /// a to z.
        /// </summary>
        public string GetString(int max_length)
        {
            if (max_length > 10)
            {
                max_length = 10;
            }

            string range = "abcdefghijklmnopqrstuvwxyz";
            var rnd = new Random();

            return rnd.GetString(range, max_length);
        }

        public HashSet<string> Ids { get; set; }
    }
}
