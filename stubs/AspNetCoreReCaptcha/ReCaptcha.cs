// Stand-in for the AspNetCore.ReCaptcha package (not served here): ReCaptchaSettings bound from a
// configuration section, AddReCaptcha and IReCaptchaService. The verify service cannot reach
// Google from here, so it answers every value as not verified.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace AspNetCore.ReCaptcha
{
    public class ReCaptchaSettings
    {
        public string SiteKey { get; set; }
        public string SecretKey { get; set; }
    }

    public class ReCaptchaResponse
    {
        public bool Success { get; set; }
        public double Score { get; set; }
        public string Action { get; set; }
        public DateTime ChallengeTimestamp { get; set; }
        public string Hostname { get; set; }
    }

    public interface IReCaptchaService
    {
        Task<ReCaptchaResponse> GetVerifyResponseAsync(string reCaptchaResponse);
    }

    public class ReCaptchaService : IReCaptchaService
    {
        public Task<ReCaptchaResponse> GetVerifyResponseAsync(string reCaptchaResponse) => Task.FromResult(new ReCaptchaResponse { Success = false });
    }

    public static class ReCaptchaHelper
    {
        public static IServiceCollection AddReCaptcha(this IServiceCollection services, IConfigurationSection configurationSection)
        {
            services.Configure<ReCaptchaSettings>(configurationSection);
            services.AddScoped<IReCaptchaService, ReCaptchaService>();
            return services;
        }
    }
}
