/*
 * Reads application settings from the ApplicationSettings configuration section and writes them to
 * appsettings.json beside the executable. After writing, it reloads configuration so the next read
 * sees the change.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PlayRoomClient.Models;

namespace PlayRoomClient.Services;

public class SettingsService(ILogger<SettingsService> logger, IConfiguration configuration)
{
    public const string AppSettingsJson = "appsettings.json";

    public ApplicationSettings GetSettings()
    {
        // A missing section yields default settings instead of null.
        return configuration.GetSection("ApplicationSettings").Get<ApplicationSettings>() ?? new ApplicationSettings();
    }

    public void SaveSettings(ApplicationSettings settings)
    {
        var options = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
        };

        // Wrapping the settings under an ApplicationSettings key matches the section GetSettings
        // reads. Enums are written as camel-case names, and the file ends up holding only this
        // section.
        var json = new { ApplicationSettings = settings };
        var jsonString = JsonSerializer.Serialize(json, options);
        File.WriteAllText(Path.Combine(FileService.GetBaseDirectory(), AppSettingsJson), jsonString);

        logger.LogInformation("Changed settings {@settings}", settings);

        // Reload the app settings
        if (configuration is IConfigurationRoot root)
        {
            root.Reload();
        }
    }
}
