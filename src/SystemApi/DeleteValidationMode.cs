namespace NationalInstruments.SystemApi
{
    /// <summary>
    /// Mode to indicate how dependencies should be handled when deleting an item.
    ///    -1 : validate (only)
    ///     0 : delete (normal)
    ///     1 : delete item and delete dependencies
    ///     2 : delete item, leave broken dependencies
    /// </summary>
    public enum DeleteValidationMode : int
    {
        /// <summary>
        /// Negative values only validate; nonnegative values delete.
        /// </summary>
        ValidateOnlyWithoutDeleting = -1,
        Normal = 0,
        DeleteItemAndDependencies = 1,
        LeaveBrokenDependencies = 2
    }
}
