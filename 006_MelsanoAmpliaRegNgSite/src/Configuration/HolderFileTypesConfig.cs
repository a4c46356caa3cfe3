/*
 * Turns the HolderFileTypes configuration section into extra holder file types: each key becomes a
 * type code and each value becomes its display name. HolderFileTypesConfig only exposes the list.
 * The configurator appends to that list, skipping and logging invalid entries.
 */
using System;
using System.Collections.Generic;
using Melsano.AmpliaRegNg.Api;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using HolderFileType = Melsano.AmpliaRegNg.Api.HolderFileType;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class HolderFileTypesConfig
    {
        public readonly List<HolderFileType.ExtraHolderFileType> ExtraTypes = new List<HolderFileType.ExtraHolderFileType>();
    }

    public class HolderFileTypesConfigurator : IConfigureOptions<HolderFileTypesConfig>
    {
        public const string ConfigSection = "HolderFileTypes";

        private readonly IConfiguration configuration;
        private readonly ILogger<HolderFileTypesConfigurator> logger;

        public HolderFileTypesConfigurator(IConfiguration configuration, ILogger<HolderFileTypesConfigurator> logger)
        {
            this.configuration = configuration;
            this.logger = logger;
        }

        public void Configure(HolderFileTypesConfig options)
        {
            var dictionary = new Dictionary<string, string>();
            var nameMaxLength = 15;
            // When the section is absent, Bind leaves the dictionary empty, so no extra types are
            // added.
            configuration.Bind(ConfigSection, dictionary);

            foreach (var pair in dictionary)
            {
                var typeSuffix = pair.Key.Trim();
                var name = pair.Value.Trim();

                // The name is checked first, so an entry with a blank or whitespace name is
                // dropped with the no-name warning even when its key is also too long.
                if (!string.IsNullOrEmpty(name))
                {
                    // The 15 character limit applies to the trimmed key before the @ prefix is
                    // added, so an accepted Type can be up to 16 characters; for example, key
                    // Passport2 becomes @Passport2.
                    if (typeSuffix.Length > nameMaxLength)
                    {
                        logger.LogWarning("Encountered custom type '{Type}' with length {TypeLength}. Ignoring configuration because custom type max length is {MaxLength}.", typeSuffix, typeSuffix.Length, nameMaxLength);
                    }
                    else
                    {
                        options.ExtraTypes.Add(new HolderFileType.ExtraHolderFileType { Type = $"@{typeSuffix}", Name = name });
                    }
                }
                else
                {
                    logger.LogWarning("Encountered custom type '{Type}'. Ignoring configuration because no name was given.", typeSuffix);
                }
            }
        }
    }
}
