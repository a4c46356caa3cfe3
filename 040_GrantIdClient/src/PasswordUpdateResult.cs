namespace Grant.Id.Client
{
    /// <summary>
    /// Password update result.
    /// </summary>
    public class PasswordUpdateResult
    {
        public bool Succeeded { get; set; }

        public PasswordUpdateFailReasons? FailReason { get; set; }
    }
}
