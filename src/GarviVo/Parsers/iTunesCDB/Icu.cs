/*
 * Holds this parser's shared ICU collator; Initialize unpacks the ICU libraries before building
 * it, and the null check makes repeat calls do nothing.
 */
using Icu;
using Icu.Collation;

namespace GarviVo.Parsers.iTunesCDB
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

                // An empty rule string adds no custom rules.
                Collator = new RuleBasedCollator("");
                Collator.NumericCollation = NumericCollation.On;
            }
        }
    }
}
