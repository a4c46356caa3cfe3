/*
 * Unit tests of two API model helpers, with no host or services involved. RegexPatternAttribute
 * and AcceptableFileNamePattern validate and apply file-name patterns.
 * TimeSpanMillisecondsConverter writes TimeSpan values to JSON as milliseconds and reads them
 * back.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Documents;
using Newtonsoft.Json;
using Xunit;

namespace TelreTo.Tests;

// Settings: acceptable file-name patterns are checked by RegexPatternAttribute (008) and applied by the
// client's AcceptableFileNamePatternExtensions (010).
public class AcceptableFileNamePatternTests
{
    [Fact]
    public void Pattern_setting_rejects_a_regex_that_does_not_compile()
    {
        // A pattern is valid only if it compiles as a regex: '(unclosed' does not.
        var attribute = new RegexPatternAttribute();
        Assert.True(attribute.IsValid(@"^.*\.pdf$"));
        Assert.False(attribute.IsValid("(unclosed"));
        // null counts as valid, leaving whether a value is required to other checks. A non-string
        // such as 42 is not valid.
        Assert.True(attribute.IsValid(null));
        Assert.False(attribute.IsValid(42));
    }

    [Fact]
    public void Name_only_pattern_ignores_the_extension_and_case_unless_asked()
    {
        var pattern = new AcceptableFileNamePattern { Pattern = "^contract-[0-9]+$", MatchNameOnly = true };
        // With MatchNameOnly the extension is removed before matching, and case is ignored by
        // default, so CONTRACT-12.pdf matches.
        Assert.True(pattern.Matches("CONTRACT-12.pdf"));
        // Only the last extension is removed. contract-12.pdf.zip leaves contract-12.pdf, which
        // the pattern anchored at its digits rejects.
        Assert.False(pattern.Matches("contract-12.pdf.zip"));

        pattern.CaseSensitive = true;
        Assert.False(pattern.Matches("CONTRACT-12.pdf"));

        pattern.MatchNameOnly = false;
        // With MatchNameOnly off, the whole name contract-12.pdf is tested, and the trailing .pdf
        // fails the anchored pattern.
        Assert.False(pattern.Matches("contract-12.pdf"));
    }
}

public class TimeSpanMillisecondsConverterTests
{
    private class Timing
    {
        [JsonConverter(typeof(TimeSpanMillisecondsConverter))]
        public TimeSpan Wait { get; set; }

        [JsonConverter(typeof(TimeSpanMillisecondsConverter))]
        public TimeSpan? Optional { get; set; }
    }

    [Fact]
    public void Durations_travel_as_whole_milliseconds()
    {
        // 1.5 seconds is written as 1500, and an unset nullable value is written as null.
        var json = JsonConvert.SerializeObject(new Timing { Wait = TimeSpan.FromSeconds(1.5) });
        Assert.Equal("{\"Wait\":1500,\"Optional\":null}", json);
        // Reading keeps a fraction: 250.5 becomes 250.5 milliseconds, not a rounded value.
        Assert.Equal(TimeSpan.FromMilliseconds(250.5), JsonConvert.DeserializeObject<Timing>("{\"Wait\":250.5}").Wait);
    }

    [Fact]
    public void Null_is_refused_for_a_required_duration()
    {
        // null for the non-nullable TimeSpan throws, while the nullable property accepts it.
        Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<Timing>("{\"Wait\":null}"));
        Assert.Null(JsonConvert.DeserializeObject<Timing>("{\"Optional\":null}").Optional);
        // A time-span string such as 00:00:01 is refused; only numbers are read.
        Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<Timing>("{\"Wait\":\"00:00:01\"}"));
    }
}
