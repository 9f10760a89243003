namespace NationalInstruments.SystemApi // Ignore Spelling: Reinstallation
{
    /// Corresponds to UpgradeState class values defined in nisysconfighal
    public enum FirmwareUpdateStatus : int
    {
        /// <summary>
        /// Negative values are states while an update is in progress; 0 and above are settled
        /// states.
        /// </summary>
        ReadyPendingAutoRestart = -4,
        VerifyingNewImage = -3,
        WritingFlashingNewImage = -2,
        UpdateModeWaitingForImage = -1,
        /// <summary>
        /// Zero is the corrupt state, so a default value is not a healthy status.
        /// </summary>
        CorruptCannotRun = 0,
        NoneInstalled = 1,
        InstalledNormalOperation = 2,
        ReadyPendingUserRestart = 3,
        ReadyPendingUserAction = 4,
        UpdateFailure = 5
    }
}
