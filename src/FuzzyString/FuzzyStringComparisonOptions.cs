using System;

namespace FuzzyString
{
    /// <summary>
    /// [FuzzyString]: For use with FuzzyMatching algorithms.
    /// Enum used to determine what algorithm to apply when calculating a comparison 
    /// value when using the FuzzyMatching library.
    /// </summary>
    public enum FuzzyStringComparisonOptions
    {
        UseHammingDistance,
        UseJaccardDistance,
        UseJaroDistance,
        UseJaroWinklerDistance,
        UseLevenshteinDistance,
        UseLongestCommonSubsequence,
        UseLongestCommonSubstring,
        UseNormalizedLevenshteinDistance,
        UseOverlapCoefficient,
        UseRatcliffObershelpSimilarity,
        UseSorensenDiceDistance,
        UseTanimotoCoefficient,
        /// <summary>
        /// CaseSensitive modifies a comparison instead of choosing an algorithm. The enum lacks
        /// Flags and values run 0 to 12, so it cannot be OR-ed with the others.
        /// </summary>
        CaseSensitive
    } //End of FuzzyStringComparisonOptions enum
}
