namespace FuzzyString
{
    /// <summary>
    /// [FuzzyString]: For use with FuzzyMatching algorithms.
    /// Used to specify the tolerance value passed to the 
    /// string comparison algorithm, defining the acceptable level
    /// of similarity between compared strings.
    /// </summary>
    public enum FuzzyStringComparisonTolerance
    {
        /// <summary>
        /// Ordered from strictest to loosest, with Manual last. Strong is zero, so it is the
        /// default of an unset field.
        /// </summary>
        Strong,     // Finds a small number of probable matches
        Normal,     // Balanced (recommended as a default)
        Weak,       // Finds more probable results and also may include a few results that are unlikely
        Manual      // Used to manually adjust the algorithm - values between 0.00 and 1.00 are the most useful.
    } //End of FuzzyStringComparisonTolerance enum
}
