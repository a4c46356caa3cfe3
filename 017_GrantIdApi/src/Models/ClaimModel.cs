namespace Grant.Id.Api.Models
{
    public class ClaimModel
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
