/*
 * Lazily builds one shared ICU collator: Initialize unpacks embedded ICU libraries and then
 * creates it, so Collator stays null until Initialize runs.
 */
using Icu;
using Icu.Collation;

namespace GarviVo.Parsers.PlayCounts.Sqlite
{
    static class Icu
    {
        public static RuleBasedCollator Collator { get; private set; }

        public static void Initialize()
        {
            if (Collator == null)
            {
                GarviVo.UnpackEmbeddedResource("icudt4n.dll", true);
                GarviVo.UnpackEmbeddedResource("icuin4n.dll", true);
                GarviVo.UnpackEmbeddedResource("icuuc4n.dll", true);

                Collator = new RuleBasedCollator("");
                // Digit runs compare by numeric value, so "2" sorts before "10".
                Collator.NumericCollation = NumericCollation.On;
            }
        }
    }
}
